/*
 * Renders a fixed panel with a heading, a short intro, an image and a three-step course timeline,
 * built by hand as a render tree of nested grid and grid-item components. Every parameter update
 * assigns a new element id from a fresh Guid and resets a render-stage counter. After rendering,
 * that counter drives one forced re-render and then, on the following render, a single awaited
 * authentication check through the state service, with a re-render if the user is authenticated.
 * The markup itself reads no state apart from the id.
 */
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.Reporting
{
    /// <summary>
    /// Only the navigation and state services are used here; the data, API route, client route and
    /// JS runtime services are injected but not read in this class.
    /// </summary>
    public class LearningJourneyComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Set to a new Guid-based id before the base class applies parameters, so a value passed
        /// in by the parent replaces the generated one, and the generated one is kept only when the
        /// parent passes none.
        /// </summary>
        [Parameter]
        public string JsId { get; set; }

        /// <summary>
        /// Forwards the URL to NavigationManager.NavigateTo.
        /// </summary>
        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        /// <summary>
        /// Render stage: 0 means a forced re-render is still owed, 1 means the authentication check
        /// is due, and 2 means both are done for the current parameters.
        /// </summary>
        private int renderLoading;
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Stages 0 and 1 run on whichever render comes. Once renderLoading is 2, nothing here
            // runs again until SetParametersAsync resets it.
            if (renderLoading == 0 || renderLoading == 1)
            {
                // Ensures Razor page is fully ready before making JavaScript calls
                if (renderLoading == 0)
                {
                    // Queues another render, whose OnAfterRenderAsync call then finds the stage at
                    // 1 and runs the authentication step.
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // Moved to 2 before the await so that any render finishing while the check is
                    // pending skips this block instead of starting a second check.
                    renderLoading = 2;

                    // Awaits the state service's check, passing false, then reads IsAuthenticated
                    // from the same service afterwards.
                    await StateService.EnsureUserAuthenticated(false);
                    // Re-renders only on success; an unauthenticated user gets no further render
                    // from this method.
                    if (StateService.IsAuthenticated)
                        StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Runs before each parameter update, including the first, so every update restarts the
        /// two-stage sequence above.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            JsId = Strings.GuidToId(Guid.NewGuid());
            renderLoading = 0;

            // Calling the base afterwards lets it assign incoming parameters and run the
            // initialization and parameters-set hooks.
            await base.SetParametersAsync(parameters);
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Sequence numbers 0 through 52 are fixed literals, one per call site, which the renderer
        /// uses to match output between renders; any new call needs its own number that is not used
        /// elsewhere in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div carries the generated or supplied JsId as its id.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "panel learning-journey-component");
            builder.AddAttribute(2, "id", JsId);
            // The outer grid holds two items stacked with a 1.25rem row gap: the header row and
            // the timeline row.
            builder.OpenComponent<SfGridComponent>(3);
            builder.AddAttribute(4, "RowGap", "1.25rem");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<SfGridItemComponent>(6);
                layout.AddAttribute(7, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<SfGridComponent>(8);
                    // The header grid gets two columns, 1.5fr for the intro and 1fr for the image,
                    // with a 2rem column gap.
                    headerRow.AddAttribute(9, "TabpCols", "1.5fr 1fr");
                    headerRow.AddAttribute(10, "RowGap", "1.25rem");
                    headerRow.AddAttribute(11, "TabpColGap", "2rem");
                    headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(headerGrid =>
                    {
                        headerGrid.OpenComponent<SfGridItemComponent>(13);
                        headerGrid.AddAttribute(14, "ChildContent", (RenderFragment)(intro =>
                        {
                            intro.AddMarkupContent(15, "<h3><i class=\"fal fa-map-marked-alt\"></i>Your Learning Journey</h3>\r\n                    ");
                            intro.AddMarkupContent(16, "<p>We’ve put together a series of courses to get you started on your journey at ABC Corp</p>");
                        }));
                        headerGrid.CloseComponent();
                        // Whitespace markup placed between grid items, as is done between the
                        // other sibling items below.
                        headerGrid.AddMarkupContent(17, "\r\n                ");
                        headerGrid.OpenComponent<SfGridItemComponent>(18);
                        headerGrid.AddAttribute(19, "ChildContent", (RenderFragment)(logo =>
                        {
                            logo.AddMarkupContent(20, "<img class=\"logo\" src=\"/_asset-cache/images/learning-journey-squiggle.svg\">");
                        }));
                        headerGrid.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                layout.CloseComponent();
                layout.AddMarkupContent(21, "\r\n        ");
                layout.OpenComponent<SfGridItemComponent>(22);
                layout.AddAttribute(23, "ChildContent", (RenderFragment)(timelineRow =>
                {
                    timelineRow.OpenComponent<SfGridComponent>(24);
                    // The single column is 20rem wide, and the two repeat values give three equal
                    // columns, one per timeline step, at 17.2rem or 25.45rem.
                    timelineRow.AddAttribute(25, "Cols", "20rem");
                    timelineRow.AddAttribute(26, "TabpCols", "repeat(3, 17.2rem)");
                    timelineRow.AddAttribute(27, "TablCols", "repeat(3, 25.45rem)");
                    timelineRow.AddAttribute(28, "RowGap", "2rem");
                    timelineRow.AddAttribute(29, "ChildContent", (RenderFragment)(timeline =>
                    {
                        timeline.OpenComponent<SfGridItemComponent>(30);
                        timeline.AddAttribute(31, "VerticalAlignItems", "flex-end");
                        // Only the first step has the done class, and its SVG and content div
                        // carry done as well.
                        timeline.AddAttribute(32, "CssClass", "first done");
                        timeline.AddAttribute(33, "ChildContent", (RenderFragment)(step =>
                        {
                            // Unlike the other two steps, this 126-high segment adds a
                            // white-filled path inside the group, and its connecting bar runs from
                            // y 18 to 80.
                            step.AddMarkupContent(34, "<svg class=\"timeline-segment done\" width=\"332\" height=\"126\" viewBox=\"0 0 332 126\" xmlns=\"http://www.w3.org/2000/svg\"><g fill=\"none\" fill-rule=\"evenodd\"><g class=\"BG\" fill=\"#000000\"><path d=\"m0 87h322l10 13.5-10 13.5h-322l10-13.232422z\"></path>\r\n                                <path d=\"m57 18h5v62h-5z\"></path>\r\n                                <circle cx=\"60\" cy=\"101\" r=\"25\"></circle>\r\n                                <circle cx=\"59.5\" cy=\"11.5\" r=\"11.5\"></circle></g>\r\n                            <g fill=\"#fff\"><circle cx=\"60\" cy=\"101\" r=\"20\"></circle>\r\n                                <path d=\"m57.4955566 15.9776367-4.0625-4.0625c-.2440674-.2440674-.2440674-.6397949 0-.8838867l.8838623-.8838867c.2440674-.24409182.6398194-.24409182.8838867 0l2.7366944 2.7366699 5.8616944-5.86166994c.2440673-.24406739.6398193-.24406739.8838867 0l.8838623.88388672c.2440674.24406739.2440674.63979493 0 .88388673l-7.1875 7.18752449c-.2440918.2440673-.6398194.2440673-.8838868-.0000245z\" fill-rule=\"nonzero\"></path></g></g></svg>\r\n                    ");
                            step.AddMarkupContent(35, "<div class=\"timeline-content done\"><p class=\"title\">New Hire Sales Orientation</p>\r\n                        <p class=\"excerpt\">Learn more about ABC Corp and your place on our growing team</p></div>\r\n                    ");
                            step.AddMarkupContent(36, "<div class=\"number\">1</div>");
                        }));
                        timeline.CloseComponent();
                        timeline.AddMarkupContent(37, "\r\n                ");
                        timeline.OpenComponent<SfGridItemComponent>(38);
                        timeline.AddAttribute(39, "VerticalAlignItems", "flex-end");
                        // The second and third steps share the same 182-high SVG, with the bar
                        // running from y 15 to 136, and differ only in CSS class, title, excerpt
                        // and number.
                        timeline.AddAttribute(40, "CssClass", "second");
                        timeline.AddAttribute(41, "ChildContent", (RenderFragment)(step =>
                        {
                            step.AddMarkupContent(42, "<svg class=\"timeline-segment\" width=\"332\" height=\"182\" viewBox=\"0 0 332 182\" xmlns=\"http://www.w3.org/2000/svg\"><g fill=\"none\" fill-rule=\"evenodd\"><g class=\"BG\" fill=\"#000000\"><path d=\"m0 143h322l10 13.5-10 13.5h-322l10-13.232422z\"></path>\r\n                                <path d=\"m57 15h5v121h-5z\"></path>\r\n                                <circle cx=\"60\" cy=\"157\" r=\"25\"></circle>\r\n                                <circle cx=\"59.5\" cy=\"11.5\" r=\"11.5\"></circle></g>\r\n                            <circle cx=\"60\" cy=\"157\" fill=\"#fff\" r=\"20\"></circle></g></svg>\r\n                    ");
                            // The Begin button is part of a static markup string, so it has no
                            // event binding from this component.
                            step.AddMarkupContent(43, "<div class=\"timeline-content\"><p class=\"title\">Product/Brand Knowledge Builder</p>\r\n                        <p class=\"excerpt\">Explore the brands and products that make ABC Corp great</p>\r\n                        <p class=\"button\"><button>Begin</button></p></div>\r\n                    ");
                            step.AddMarkupContent(44, "<div class=\"number\">2</div>");
                        }));
                        timeline.CloseComponent();
                        timeline.AddMarkupContent(45, "\r\n                ");
                        timeline.OpenComponent<SfGridItemComponent>(46);
                        timeline.AddAttribute(47, "VerticalAlignItems", "flex-end");
                        // The last step, numbered 3.
                        timeline.AddAttribute(48, "CssClass", "third");
                        timeline.AddAttribute(49, "ChildContent", (RenderFragment)(step =>
                        {
                            step.AddMarkupContent(50, "<svg class=\"timeline-segment\" width=\"332\" height=\"182\" viewBox=\"0 0 332 182\" xmlns=\"http://www.w3.org/2000/svg\"><g fill=\"none\" fill-rule=\"evenodd\"><g class=\"BG\" fill=\"#000000\"><path d=\"m0 143h322l10 13.5-10 13.5h-322l10-13.232422z\"></path>\r\n                                <path d=\"m57 15h5v121h-5z\"></path>\r\n                                <circle cx=\"60\" cy=\"157\" r=\"25\"></circle>\r\n                                <circle cx=\"59.5\" cy=\"11.5\" r=\"11.5\"></circle></g>\r\n                            <circle cx=\"60\" cy=\"157\" fill=\"#fff\" r=\"20\"></circle></g></svg>\r\n                    ");
                            step.AddMarkupContent(51, "<div class=\"timeline-content\"><p class=\"title\">Customer-Focused Selling</p>\r\n                        <p class=\"excerpt\">Discover how to match your customers with the right products</p>\r\n                        <p class=\"button\"><button>Begin</button></p></div>\r\n                    ");
                            step.AddMarkupContent(52, "<div class=\"number\">3</div>");
                        }));
                        timeline.CloseComponent();
                    }));
                    timelineRow.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            // Closes the outer grid and then the div, in reverse order of opening, as the builder
            // requires.
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
