/*
 * Renders a "Back to <title>" link from the back link held by the state service, or nothing when
 * none is stored. A click passes the same back-link object back to the state service, which
 * handles the navigation.
 */
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.Navigation
{
    public class CsBackLink : ComponentBase
    {
        #region Injected Functions

        [Inject]
        private IStateService _stateService { get; set; }

        #endregion

        #region Parameters

        [Parameter]
        public string CssClass { get; set; } = "";

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The back link is read on every render, so the link appears or disappears with
            // whatever the state service holds when the component re-renders.
            var backLink = _stateService.GetBackLink();

            if (backLink == null) return;

            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "cs-back-link", true);
            builder.AddAttribute(2, "class", CssClass);
            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _stateService.NavigateFromBackLink(backLink)));
            // The arrow icon and fixed text go in as raw markup, while the title at the next step
            // goes through AddContent and is written as text.
            builder.AddMarkupContent(5, "<i class=\"far fa-arrow-left\"></i>Back to ");
            builder.AddContent(6, backLink.Title);
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
