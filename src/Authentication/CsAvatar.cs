/*
 * Renders a user's avatar as a div that sets three avatar-size CSS variables, with contents chosen
 * by the state of User. A null User shows a spinner. A User without an Id shows one photo span. A
 * User with an Id shows an initials span and a clickable photo span. SetParametersAsync generates
 * a fresh element id before the base applies parameters, so a JsId passed in by the parent wins
 * over the generated one.
 */
using Garmerio.API.Models.User;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

using static Halide.Strings;

namespace Garmerio.Components.Authentication
{
    public class CsAvatar : ComponentBase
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
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }
        /// <summary>
        /// Becomes the div's id; it is regenerated on every parameter update unless the parent
        /// supplies it.
        /// </summary>
        [Parameter]
        public string JsId { get; set; }

        [Parameter]
        public string CssClass { get; set; }
        [Parameter]
        public string Size { get; set; } = "2.25rem";
        [Parameter]
        public string TabpSize { get; set; } = "3.25rem";
        [Parameter]
        public string TablSize { get; set; } = "3.25rem";
        [Parameter]
        public UserBase User { get; set; }

        /// <summary>
        /// Navigates only when someone is signed in and the shown user's Id equals the current
        /// user's Id; in every other case it does nothing.
        /// </summary>
        private async Task Navigate(string url)
        {            
            if (StateService.IsAuthenticated && User != null)
            {
                if (User.Id == StateService.CurrentUser.Id)
                {
                    NavigationManager.NavigateTo(url);
                }
            }

            // Awaits an already completed task, so the method does no real asynchronous work.
            await Task.FromResult((object)null);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Runs before base.SetParametersAsync so that an incoming JsId parameter overwrites
            // this generated value.
            JsId = GuidToId(Guid.NewGuid());
            await base.SetParametersAsync(parameters);
        }

        private string AvatarStyle()
        {
            // Appends ?size=small to the avatar URL, so "/a.png" becomes "background-image:
            // url(/a.png?size=small);"; with no avatar entity the style is empty.
            return User.Avatar.Entity != null ? "background-image: url(" + User.Avatar.Entity.Url + "?size=small);" : "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-avatar", true);
            // Prepends a space when CssClass has a value and yields an empty class otherwise.
            builder.AddAttribute(2, "class", HasValue(CssClass) ? " " + CssClass : "");
            builder.AddAttribute(3, "id", JsId);
            // With the defaults this gives "--avatar-size: 2.25rem; --tabp-avatar-size: 3.25rem;
            // --tabl-avatar-size: 3.25rem;".
            builder.AddAttribute(4, "style", "--avatar-size: " + Size + "; --tabp-avatar-size: " + TabpSize + "; --tabl-avatar-size: " + TablSize + ";");

            if (User != null && !User.Id.HasValue)
            {
                // A user with no Id gets only the photo, titled with the first name, and no click
                // handler.
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "title", User.FirstName);
                builder.AddAttribute(9, "class", "avatar photo");
                builder.AddAttribute(10, "style", AvatarStyle());
                builder.CloseElement();
            }
            else if (User != null)
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "avatar");
                // Initials need both names: "ada" and "lovelace" give "AL", and a missing first or
                // last name gives "?".
                builder.AddContent(16, HasValue(User.FirstName) && HasValue(User.LastName) ? Left(User.FirstName, 1).ToUpper() + Left(User.LastName, 1).ToUpper() : "?");
                builder.CloseElement();

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "title", User.FullName);
                builder.AddAttribute(21, "class", "avatar photo");
                builder.AddAttribute(22, "style", AvatarStyle());
                // Always wired to the profile URL, but Navigate drops the click unless the viewer
                // is this same user.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(ClientRoutes.ProfileUrl())));
                builder.CloseElement();
            }
            else
            {
                // Shown while User is null, as a loading spinner.
                builder.AddMarkupContent(26, "<span class=\"avatar\"><i class=\"fal fa-sync fa-spin\"></i></span>");
            }

            builder.CloseElement();
        }
    }
}
