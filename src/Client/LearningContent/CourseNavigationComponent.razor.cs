/*
 * Renders a Previous/Next button pair for moving through course content, enabled from the current
 * CourseContent's PrevContent, NextContent and NextContentAccessible. Content arrives as a
 * parameter or through Refresh, which replaces it and re-renders, and the click handlers read it
 * at click time. A click closes the menu named by MenuWrapperId through JS interop and then
 * navigates. The target is the item's own Url, or else a view URL built from the TreeComponent's
 * root Id and the item's Id.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.LearningContent
{
    public class CourseNavigationComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }


        #region Parameters

        [Parameter]
        public string MenuWrapperId { get; set; }

        /// <summary>
        /// Supplies the RootContent whose Id is used to build view URLs. While it is null, clicks
        /// do nothing even if a button looks enabled.
        /// </summary>
        [Parameter]
        public TreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Current position in the course. When it is null, both buttons are rendered as static
        /// disabled markup.
        /// </summary>
        [Parameter]
        public CourseContent Content { get; set; }

        #endregion

        #region Action Methods

        /// <summary>
        /// Lets any holder of a reference to this component swap the content and re-render without
        /// a parameter update. A later parameter set from the parent can overwrite the value.
        /// </summary>
        public void Refresh(CourseContent content)
        {
            this.Content = content;
            StateHasChanged();
        }

        /// <summary>
        /// The interop call is awaited, so navigation starts only after it returns; if it throws,
        /// no navigation happens.
        /// </summary>
        private async Task Navigate(string url)
        {
            await JS.InvokeVoidAsync("JsHelpers.closeMenu", MenuWrapperId);
            NavigationManager.NavigateTo(url, false);
        }

        #endregion

        #region Events

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            await base.OnAfterRenderAsync(isFirstRender);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "course-navigation");
            builder.OpenComponent<SfGridComponent>(2);
            builder.AddAttribute(3, "Cols", "1fr");
            builder.AddAttribute(4, "TabpCols", "75fr 25fr");
            builder.AddAttribute(5, "TabpColGap", "1rem");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(outerGrid =>
            {
                // This empty item fills the first column (75fr under TabpCols), which leaves the
                // buttons in the 25fr column.
                outerGrid.OpenComponent<SfGridItemComponent>(7);
                outerGrid.CloseComponent();
                outerGrid.AddMarkupContent(8, "\r\n        ");
                outerGrid.OpenComponent<SfGridItemComponent>(9);
                outerGrid.AddAttribute(10, "ChildContent", (RenderFragment)(buttonsItem =>
                {
                    buttonsItem.OpenComponent<SfGridComponent>(11);
                    buttonsItem.AddAttribute(12, "ColGap", "1rem");
                    buttonsItem.AddAttribute(13, "Cols", "1fr 1fr");
                    buttonsItem.AddAttribute(14, "ChildContent", (RenderFragment)(buttonsGrid =>
                    {
                        buttonsGrid.OpenComponent<SfGridItemComponent>(15);
                        buttonsGrid.AddAttribute(16, "ChildContent", (RenderFragment)(previousItem =>
                        {
                            if (Content != null)
                            {
                                previousItem.OpenElement(17, "span");
                                // Content and PrevContent are read at click time, so content
                                // replaced through Refresh is used. With no previous entity or no
                                // TreeComponent, the handler returns a completed task and does
                                // nothing.
                                previousItem.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                                {
                                    var previous = Content.PrevContent.Entity;

                                    if (previous == null || TreeComponent == null)
                                    {
                                        return Task.Delay(0);
                                    }

                                    // Prefers the target's own Url; otherwise it builds a view URL
                                    // from the tree root Id and the target Id.
                                    return Navigate(Strings.HasValue(previous.Url) ? previous.Url : ClientRouteService.ViewUrl(TreeComponent.RootContent.Id.Value, previous.Id.Value));
                                }));
                                previousItem.AddAttribute(19, "class", "previous-button");
                                previousItem.OpenElement(20, "button");
                                // Marked disabled only when there is no previous entity;
                                // TreeComponent is not checked here.
                                previousItem.AddAttribute(21, "class", Content.PrevContent.Entity == null ? "disabled" : "");
                                previousItem.AddMarkupContent(22, "<i class=\"far fa-chevron-left\"></i>Previous");
                                previousItem.CloseElement();
                                previousItem.CloseElement();
                                return;
                            }

                            // With no Content the button is plain markup with no click handler.
                            previousItem.AddMarkupContent(23, "<span class=\"previous-button\"><button class=\"disabled\"><i class=\"far fa-chevron-left\"></i>Previous</button></span>");
                        }));
                        buttonsGrid.CloseComponent();
                        buttonsGrid.AddMarkupContent(24, "\r\n                ");
                        buttonsGrid.OpenComponent<SfGridItemComponent>(25);
                        buttonsGrid.AddAttribute(26, "ChildContent", (RenderFragment)(nextItem =>
                        {
                            if (Content != null)
                            {
                                nextItem.OpenElement(27, "span");
                                nextItem.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                                {
                                    var next = Content.NextContent.Entity;

                                    // Next also requires NextContentAccessible, so a next item
                                    // that exists but is not accessible cannot be reached.
                                    if (next == null || !Content.NextContentAccessible || TreeComponent == null)
                                    {
                                        return Task.Delay(0);
                                    }

                                    return Navigate(Strings.HasValue(next.Url) ? next.Url : ClientRouteService.ViewUrl(TreeComponent.RootContent.Id.Value, next.Id.Value));
                                }));
                                nextItem.AddAttribute(29, "class", "next-button");
                                nextItem.OpenElement(30, "button");
                                // Uses the same conditions as the click handler, except for the
                                // TreeComponent check.
                                nextItem.AddAttribute(31, "class", Content.NextContent.Entity == null || !Content.NextContentAccessible ? "disabled" : "");
                                nextItem.AddMarkupContent(32, "Next<i class=\"far fa-chevron-right\"></i>");
                                nextItem.CloseElement();
                                nextItem.CloseElement();
                                return;
                            }

                            nextItem.AddMarkupContent(33, "<span class=\"next-button\"><button class=\"disabled\"><i class=\"far fa-chevron-right\"></i>Next</button></span>");
                        }));
                        buttonsGrid.CloseComponent();
                    }));
                    buttonsItem.CloseComponent();
                }));
                outerGrid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion
    }
}
