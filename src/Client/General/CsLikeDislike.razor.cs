/*
 * Blazor component that shows a like/dislike control for one interactive content item and posts
 * the user's choice to the API. Rendering depends on Content: while it is null a loading indicator
 * shows, when the user already liked or disliked a single remove link shows, otherwise a Like link
 * and, unless LikeOnly is set, a Dislike link. Each link calls Interact, which hides the item
 * during the request, sets the interaction flags, posts them, and on success adjusts counts, calls
 * a likes or dislikes endpoint, clears the cached item and raises Interacted before restoring
 * Content.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.API.Models;
using Garmerio.Services;
using Garmerio.Core.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.General
{
    public class CsLikeDislike : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Parameter] public IInteractive Content { get; set; }
        [Parameter] public EventCallback<IInteractive> Interacted { get; set; }
        /// <summary>
        /// When set, only the like option is shown.
        /// </summary>
        [Parameter] public bool LikeOnly { get; set; }
        /// <summary>
        /// The like argument picks which flag and counter change, and inc is 1 to add or -1 to
        /// remove; for example Interact(true, -1) clears both flags, lowers Likes by one and calls
        /// LikesUrl with false.
        /// </summary>
        public async Task Interact(bool like, int inc)
        {
            var temp = Content;
            // Clearing Content before any await makes the render show the loading component, so
            // the links cannot be clicked again while the request runs; temp keeps the item.
            Content = null; StateHasChanged();
            // The casts require the current user to be a DataEntity and both Ids to hold Guid
            // values.
            if (temp.Interaction is null) temp.Interaction = new ContentInteraction { MemberId = (Guid)((DataEntity)StateService.CurrentUser).Id, ContentId = (Guid)temp.Id };
            // The old flags are kept so a failed post can put them back.
            var wasLiked = temp.Interaction.Liked;
            var wasDisliked = temp.Interaction.Disliked;
            // For inc of 1 exactly one flag ends up true; for inc of -1 both are cleared.
            temp.Interaction.Liked = inc > 0 && like;
            temp.Interaction.Disliked = inc > 0 && !like;
            // Only status code 200 counts as success; any other code takes the revert path.
            if ((await DataService.PostAsync(APIRouteService.ContentUrl("ContentInteraction"), temp.Interaction)).Status.Code == 200)
            {
                if (like) temp.Likes += inc;
                else temp.Dislikes += inc;
                // The result of this call is not used; the count change above happens locally.
                await DataService.GetAsync(like ? APIRouteService.LikesUrl((Guid)temp.Id, inc > 0) : APIRouteService.DislikesUrl((Guid)temp.Id, inc > 0));
                // Drops the cache entry keyed by the item's Id so later reads do not return the
                // old counts.
                await StateService.CacheRemove(temp.Id.ToString());
                await Interacted.InvokeAsync(temp);
            }
            else
            {
                temp.Interaction.Liked = wasLiked;
                temp.Interaction.Disliked = wasDisliked;
            }
            // Content is restored and re-rendered on both the success and failure paths.
            Content = temp;
            StateHasChanged();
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers identify frames for Blazor's diffing and must stay unique and fixed
            // per source position; the loading branch uses 30 to 36 even though it comes first.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-like-dislike", true);
            builder.AddMarkupContent(2, "\r\n");
            if (Content is null)
            {
                builder.AddContent(30, "        ");
                builder.OpenComponent<CsLoading>(31);
                builder.AddAttribute(32, "RemSize", 1d);
                builder.AddAttribute(33, "NoOuterMargin", true);
                builder.AddAttribute(34, "InnerPadding", "0");
                builder.AddAttribute(35, "ShowDottedLine", false);
                builder.CloseComponent();
                builder.AddMarkupContent(36, "\r\n");
            }
            else if (Content.Interaction != null && (Content.Interaction.Liked || Content.Interaction.Disliked))
            {
                builder.AddContent(3, "            ");
                builder.OpenElement(4, "p");
                builder.AddMarkupContent(5, "\r\n                ");
                builder.OpenElement(6, "a");
                // Passing Interaction.Liked as like makes a liked item lower Likes and a disliked
                // item lower Dislikes.
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Interact(Content.Interaction.Liked, -1)));
                builder.AddMarkupContent(8, "\r\n                    ");
                builder.OpenElement(9, "i");
                // Gives fa-heart for a like and fa-heart-broken for a dislike.
                builder.AddAttribute(10, "class", "fal fa-heart" + (Content.Interaction.Liked ? "" : "-broken"));
                builder.CloseElement();
                builder.AddContent(11, " Remove ");
                builder.AddContent(12, Content.Interaction.Liked ? "like" : "dislike");
                builder.AddMarkupContent(13, "\r\n                ");
                builder.CloseElement();
                builder.AddMarkupContent(14, "\r\n            ");
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n");
            }
            else
            {
                // Reached when there is no interaction yet or both flags are false.
                builder.AddContent(16, "            ");
                builder.OpenElement(17, "p");
                builder.AddMarkupContent(18, "\r\n                ");
                builder.OpenElement(19, "a");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Interact(true, 1)));
                builder.AddMarkupContent(21, "<i class=\"fal fa-heart\"></i>Like");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n");
                if (!LikeOnly)
                {
                    builder.AddMarkupContent(23, " &nbsp; \r\n                    ");
                    builder.OpenElement(24, "a");
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Interact(false, 1)));
                    builder.AddMarkupContent(26, "<i class=\"fal fa-heart-broken\"></i>Dislike");
                    builder.CloseElement();
                    builder.AddMarkupContent(27, "\r\n");
                }
                builder.AddContent(28, "            ");
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n");
            }
            builder.CloseElement();
        }
    }
}
