/*
 * Code-behind for a discussion component that lists a content item's posts through PostList and
 * lets the user step down into a post's replies and back up again. ViewReplies pushes the current
 * Content onto Parents and makes the post the new Content, while ViewParent pops the previous item
 * back. Both then scroll to the element named by JsId through JS interop and reload PostList by
 * the new Content's Id. Posted replies are passed on through the ReplyPosted callback.
 */
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Services;
using System;
using System.Collections.Generic;
using Garmerio.Components.Backoffice.Editor;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using static Halide.Strings;

namespace Garmerio.Components.Client.Community
{
    public partial class CsCommunityDiscussion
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



        [Parameter]
        public IDiscussable Content { get; set; }

        [Parameter]
        public string JsId { get; set; }

        protected CsContentList PostList { get; set; }

        [Parameter]
        public EventCallback<Post> ReplyPosted { get; set; }

        public bool RepliesLoaded { get; set; } = false;

        /// <summary>
        /// Holds the items left by ViewReplies, newest on top; Pop on an empty stack throws
        /// InvalidOperationException, so ViewParent needs at least one earlier ViewReplies.
        /// </summary>
        protected Stack<IDiscussable> Parents { get; set; } = new Stack<IDiscussable>();

        [Parameter]
        public int Level { get; set; } = 0;

        protected void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        public async Task Refresh(bool force = false)
        {
            // Reloads only when forced or when the list has nothing yet, where null and zero items
            // count alike.
            if (force || PostList.Content == null || PostList.Content.Count == 0)
            {
                await PostList.Refresh();
            }
        }

        public async Task ViewReplies(Post post)
        {
            Parents.Push(Content);
            Content = post;
            await JS.InvokeVoidAsync("window.CoreHelpers.scrollToObject", JsId);
            await PostList.Refresh(Content.Id);
        }

        public async Task ViewParent()
        {
            Content = Parents.Pop();
            await JS.InvokeVoidAsync("window.CoreHelpers.scrollToObject", JsId);
            await PostList.Refresh(Content.Id);
        }

        public async Task ReplyPostedEvent(Post reply)
        {
            await ReplyPosted.InvokeAsync(reply);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // A new id is made on every parameter pass before base assigns parameters, so it
            // stands only when the parent supplies no JsId.
            JsId = GuidToId(Guid.NewGuid());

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
    }
}
