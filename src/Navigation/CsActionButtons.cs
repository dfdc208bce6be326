/*
 * Renders a grid of five navigation buttons for assigned learning, in-progress learning, courses,
 * articles and the community, but only once display names for courses and articles are known. The
 * names come from the state service after the first render, and an explicit re-render then fills
 * the grid. Each button is an anchor built by ButtonPanel. Its click handler works out the route
 * at click time and navigates there through NavigationManager.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Services;

namespace Garmerio.Components.Navigation
{
    public class CsActionButtons : ComponentBase
    {
        #region Injected Vars

        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Both names start as null, so the first render produces the wrapper and an empty grid.
        /// </summary>
        protected string
            CourseName,
            ArticleName;

        #endregion

        /// <summary>
        /// The names are read only on the first pass, so a name that changes in the state service
        /// later is not picked up.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (!firstRender) return;

            CourseName = StateService.GetContentName(typeof(Course));
            ArticleName = StateService.GetContentName(typeof(Article));
            
            // Changes made in OnAfterRenderAsync do not trigger a render on their own, so without
            // this call the grid would stay empty.
            StateHasChanged();
        }

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-action-buttons", true);

            builder.OpenComponent<CsGrid>(2);
            builder.AddAttribute(3, "RowGap", "1rem");
            builder.AddAttribute(4, "TabpCols", "repeat(5, auto)");
            builder.AddAttribute(5, "TabpColGap", "1rem");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                // Two of the labels are built from these names, so no button is rendered until
                // both are non-empty.
                if (Strings.HasValue(CourseName) && Strings.HasValue(ArticleName))
                {
                    grid.OpenComponent<CsGridItem>(7);
                    grid.AddAttribute(8, "ChildContent", ButtonPanel(() => ClientRoutes.LearningAssignments(), "assigned", "fa-tasks", "Assigned To Me"));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(9);
                    grid.AddAttribute(10, "ChildContent", ButtonPanel(() => ClientRoutes.LearningInProgress(), "in-progress", "fa-running", "In-Progress"));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(11);
                    grid.AddAttribute(12, "ChildContent", ButtonPanel(() => ClientRoutes.CourseListUrl(null, null), "courses", "fa-school", "Find a " + CourseName));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(13);
                    grid.AddAttribute(14, "ChildContent", ButtonPanel(() => ClientRoutes.ArticlesUrl(null, null), "articles", "fa-copy", "Browse " + Strings.PluralizeNoun(ArticleName, 0)));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(15);
                    grid.AddAttribute(16, "ChildContent", ButtonPanel(() => ClientRoutes.CommunityUrl(), "community", "fa-comments", "Visit the Community"));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Takes the route as a function rather than a string, so the URL is resolved from
        /// ClientRoutes only when the button is clicked. The fragment draws an anchor holding an
        /// icon span and a label span.
        /// </summary>
        private RenderFragment ButtonPanel(Func<string> route, string cssClass, string icon, string label) => panel =>
        {
            panel.OpenElement(0, "a");
            // Creating the callback with this as receiver makes the component re-render after the
            // click handler runs, as EventCallback does for its receiver.
            panel.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(route())));
            // The class combines the shared panel class with the per-button one, e.g. cssClass
            // "courses" gives "button-panel courses".
            panel.AddAttribute(2, "class", "button-panel " + cssClass);
            panel.OpenElement(3, "span");
            panel.OpenElement(4, "i");
            // For example, icon "fa-tasks" gives the class "fal fa-tasks".
            panel.AddAttribute(5, "class", "fal " + icon);
            panel.CloseElement();
            panel.CloseElement();
            panel.OpenElement(6, "span");
            panel.AddContent(7, label);
            panel.CloseElement();
            panel.CloseElement();
        };

        #endregion
    }
}
