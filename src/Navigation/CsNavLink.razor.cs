/*
 * Renders a navigation anchor and sets its "selected" class and arrow icon from whether the loaded
 * page type or the current client route matches this link. It also offers a static check for
 * whether a whole section is active. BuildRenderTree asks the injected route service about the
 * current route and query string on every render. A click hands Url to the Navigate callback
 * instead of navigating directly.
 */
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Garmerio.Components.Navigation
{
    public class CsNavLink : ComponentBase
    {
        /******************** Dependencies ********************/

        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IStateService StateService { get; set; }

        /******************** Properties ********************/

        [Parameter] public string Label { get; set; }
        [Parameter] public Type LoadedType { get; set; }
        [Parameter] public Type LinkType { get; set; }
        [Parameter] public string LinkRoute { get; set; }
        [Parameter] public string Url { get; set; }
        [Parameter] public EventCallback<string> Navigate { get; set; }
        [Parameter] public string CssClass { get; set; }
        /// <summary>
        /// Query parameter names that must all be missing from the current route before a type
        /// match can mark the link selected; a route match on LinkRoute selects it regardless.
        /// </summary>
        [Parameter] public List<string> AbsentParameters { get; set; }
        [Parameter] public bool ShowArrow { get; set; } = true;
        

        /******************** Methods ********************/

        public static bool IsSectionActive(Type[] coreTypes, string[] routes, Type loadedType, IClientRouteService routeService, Type[] notCoreTypes = null)
        {
            //class core check:
            bool active = false;
            if (loadedType != null)
            {
                // loadedType counts as active if it equals or derives from any core type;
                // coreTypes is enumerated whenever loadedType is non-null, so it must not be null
                // then.
                foreach (Type coreType in coreTypes)
                    if (loadedType == coreType || loadedType.IsSubclassOf(coreType))
                    {
                        active = true;
                        break;
                    }
                // Any match among notCoreTypes clears the flag again, so exclusions win; a type
                // deriving from both a core and an excluded type ends inactive here.
                if (notCoreTypes != null)
                    foreach (Type notCoreType in notCoreTypes)
                        if (loadedType == notCoreType || loadedType.IsSubclassOf(notCoreType))
                        {
                            active = false;
                            break;
                        }
            }

            //route check:
            if (!active && routeService != null)
                foreach (string route in routes)
                    if (routeService.RouteDoesMatch(route))
                    {
                        // This route fallback only runs when the type check left the section
                        // inactive and a route service is supplied, so a matching route can still
                        // activate a section whose type was excluded.
                        active = true;
                        break;
                    }

            return active;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Null AbsentParameters means no restriction; otherwise any listed parameter found in
            // the current route's query string blocks the type-based selection.
            bool noAbsentParameterPresent = AbsentParameters == null
                || !AbsentParameters.Any(p => ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, p) != null);
            bool selected = (noAbsentParameterPresent && LinkType != null && LoadedType == LinkType)
                || ClientRouteService.RouteDoesMatch(LinkRoute);

            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", (selected ? "selected" : "") + " " + CssClass);
            // Clicking only invokes Navigate with Url; the parent decides how navigation happens.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate.InvokeAsync(Url)));
            builder.AddMarkupContent(3, "\r\n    ");

            string arrow = "";
            if (ShowArrow)
            {
                // Unlike selected, this ignores AbsentParameters, so the arrow can be visible on a
                // link without the selected class.
                bool current = (LinkType != null && LoadedType == LinkType) || ClientRouteService.RouteDoesMatch(LinkRoute);
                // When ShowArrow is set the icon is always emitted and only hidden through
                // visibility, so labels keep the same indent whether or not it shows.
                arrow = "<i class=\"fas fa-angle-right fa-fw\" style=\"visibility:" + (current ? "visible" : "hidden") + "\"></i>";
            }
            // Label is cast to MarkupString, so any HTML in it is rendered as markup instead of
            // escaped text.
            builder.AddContent(4, (MarkupString)(arrow + Label));

            builder.AddMarkupContent(5, "\r\n");
            builder.CloseElement();
        }
    }
}
