/*
 * Renders a reply form (heading, rich text editor, submit button) under a discussable content item
 * and posts the entered text as a new Post attached to that item's Posts. The render tree captures
 * references to the editor and the button, and SubmitPost later uses them to validate, read and
 * reset the form, so a submit can only run after the first render. SubmittingPost blocks a second
 * submit while one is in flight, and SubmittedPost hides the form once a post succeeds. A
 * successful post reaches the parent through ReplyPosted. ReplyPostedEvent is a separate handler
 * that also updates Content's post count and member list before it forwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Halide;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Types;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Configs;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Settings;
using Garmerio.Components.FormInput;
using Garmerio.Components.Modal;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityReply:ComponentBase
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
        /// <summary>
        /// If the caller leaves this unset, SetParametersAsync replaces it with a new generated id
        /// on every parameter pass. A value the caller passes always wins.
        /// </summary>
        [Parameter]
        public string JsId { get; set; }
        [Parameter]
        public EventCallback<Post> ReplyPosted { get; set; }
        [Parameter]
        public string Title { get; set; } = "Post a Message";
        /// <summary>
        /// Captured on the grid item that wraps the editor and button. It is null until first
        /// render and again after a successful submit, when that item is no longer rendered.
        /// </summary>
        protected Components.UI.CsGridItem ReplySection { get; set; }
        protected FormInput.CsRichTextEditor ReplyText { get; set; }
        protected FormInput.CsButton ReplyButton { get; set; }
        [Parameter]
        public string ButtonText { get; set; } = "Submit";
        /// <summary>
        /// Re-entry guard for SubmitPost. It is set before the button goes busy and cleared on both
        /// the success and the validation-failure paths.
        /// </summary>
        bool SubmittingPost { get; set; } = false;
        /// <summary>
        /// It is only ever set to true, and only after a 200 response, so once a post succeeds the
        /// form stays hidden for this component's lifetime.
        /// </summary>
        bool SubmittedPost { get; set; } = false;
        /// <summary>
        /// Stays null until the first OnAfterRenderAsync has loaded it, so it is not available
        /// during the first render.
        /// </summary>
        protected CommunityModerationSettings ModerationSettings { get; set; }
        /// <summary>
        /// Changes the shared Content object in place before forwarding the reply. The reply's
        /// Member.Entity.Id must be set, because Value is read without a check.
        /// </summary>
        protected async Task ReplyPostedEvent(Post reply)
        {
            // Update reply count and member count if needed
            Content.NumTotalPosts++;
            // Adds the author only when they are new. For example, with Members {A}, a reply by B
            // gives {A, B}, while a reply by A leaves the list as it is. A null list becomes a
            // one-element array.
            if (Content.Members is null || !Content.Members.Contains(reply.Member.Entity.Id.Value))
            {
                if (Content.Members is null)
                    Content.Members = new Guid[] { reply.Member.Entity.Id.Value };
                else
                    Content.Members = Content.Members.Append(reply.Member.Entity.Id.Value).ToArray();
            }
            // Forwards the original reply object to the parent after the counts have changed.
            await ReplyPosted.InvokeAsync(reply);
        }
        /// <summary>
        /// Handles the button click. It validates the editor, builds the Post, sends it, clears the
        /// post cache, and on success clears and hides the form and notifies the parent.
        /// </summary>
        protected async Task SubmitPost()
        {
            if (!SubmittingPost )
            {
                this.SubmittingPost = true;
                // The button shows the busy label before validation starts, so both branches below
                // must restore it.
                await StateService.SetButtonState(ReplyButton, "Submitting...", "busy", () => StateHasChanged());
                if (await ReplyText.Validate())
                {
                    // This is null when Content is not itself a Post, such as a topic or a user.
                    // In that case no reply chain or member list is inherited.
                    Post parentPost = this.Content as Post;
                    Post post = new Post()
                    {
                        Name = $"Post by {StateService.CurrentUser.FullName} on {Content.Id}",
                        Content = ReplyText.Value,
                    };
                    post.Member.Entity = StateService.CurrentUser;
                    // Extends the parent's chain with the current user. For example, parent [A, B]
                    // replied to by C gives [A, B, C]. With no parent chain it starts as [C]. The
                    // append does not check for duplicates.
                    if (parentPost is not null && parentPost.ReplyingToMembers is not null)
                        post.ReplyingToMembers = parentPost.ReplyingToMembers.Append(StateService.CurrentUser.Id.Value).ToArray();
                    else
                        post.ReplyingToMembers = new Guid[] { StateService.CurrentUser.Id.Value };
                    // Private discussions (Content is a user) and replies to private posts are
                    // marked private. Only a parent Post passes on its Members array, and that
                    // array is shared, not copied.
                    if (this.Content is UserBase || (parentPost is not null && parentPost.IsPrivate))
                    {
                        post.IsPrivate = true;
                        if (parentPost is not null)
                            post.Members = parentPost.Members;
                    }
                    // The parent's id and the property name "Posts" are passed with the post, so
                    // the new Post is attached to Content's Posts.
                    APIResponse response = await DataService.PostAsync(APIRouteService.ContentUrl("DataEntity", null, null), post, null, 0, true,
                        this.Content.Id, "Posts");
                    // This runs whatever the response status was, so the next read of this
                    // content's Posts outline goes back to the server.
                    await StateService.CacheRemoveAll($"post/{Content.Id}/outline/?property=Posts");
                    await StateService.SetButtonState(ReplyButton, () => StateHasChanged());
                    SubmittingPost = false;
                    // Only status 200 counts as success. Any other code leaves the typed text in
                    // the editor so the user can retry.
                    if (response.Status.Code == 200)
                    {
                        ReplyText.SetValue("");
                        SubmittedPost = true;
                    }
                    // Re-renders before notifying the parent, so the form is already hidden when
                    // the parent reacts to the new post.
                    StateHasChanged();
                    if (response.Status.Code == 200)
                    {
                        await ReplyPosted.InvokeAsync(post);
                    }
                }
                else
                {
                    // Validation failed: the button is reset and the guard cleared. The editor
                    // shows its RequiredText message itself.
                    await StateService.SetButtonState(ReplyButton, () => StateHasChanged());
                    SubmittingPost = false;
                }
            }
        }
        /// <summary>
        /// The id is assigned before base applies the parameters, so that a JsId passed in can
        /// overwrite it.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            JsId = $"{Strings.GuidToId(Guid.NewGuid())}";
            await base.SetParametersAsync(parameters);
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
        /// <summary>
        /// Settings are fetched once, after the first render. Later renders reuse the stored value.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                ModerationSettings = await StateService.GetSetting<CommunityModerationSettings>();
            }
        }
        protected override async Task OnInitializedAsync()
        {   
            await base.OnInitializedAsync();
        }
        /// <summary>
        /// The sequence numbers are fixed literals so Blazor can compare frames between renders.
        /// Keep each one unique and unchanged when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no content there is nothing to reply to, so not even the wrapper div is
            // rendered.
            if (Content is null)
                return;

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-community-reply", true);
            builder.AddAttribute(3, "id", JsId);
            builder.OpenComponent<Components.UI.CsGridItem>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(outerItem =>
            {
                outerItem.OpenComponent<Components.UI.CsGrid>(8);
                outerItem.AddAttribute(9, "RowGap", "0.75rem");
                outerItem.AddAttribute(10, "TabpRowGap", "1rem");
                outerItem.AddAttribute(11, "ChildContent", (RenderFragment)(outerGrid =>
                {
                    // After a successful submit only the empty outer grid remains, which removes
                    // the heading, the editor and the button.
                    if (!SubmittedPost)
                    {
                        outerGrid.OpenComponent<Components.UI.CsGridItem>(14);
                        outerGrid.AddAttribute(15, "ChildContent", (RenderFragment)(headingItem =>
                        {
                            headingItem.OpenComponent<Components.UI.CsHeading>(17);
                            headingItem.AddAttribute(18, "HeadingTag", "h3");
                            headingItem.AddAttribute(19, "HeadingText", Title);
                            headingItem.CloseComponent();
                        }));
                        outerGrid.CloseComponent();

                        outerGrid.OpenComponent<Components.UI.CsGridItem>(22);
                        outerGrid.AddAttribute(23, "ChildContent", (RenderFragment)(sectionItem =>
                        {
                            sectionItem.OpenComponent<Components.UI.CsGrid>(25);
                            sectionItem.AddAttribute(26, "RowGap", "0.5rem");
                            sectionItem.AddAttribute(27, "ColGap", "1rem");
                            sectionItem.AddAttribute(28, "ChildContent", (RenderFragment)(formGrid =>
                            {
                                formGrid.OpenComponent<Components.UI.CsGridItem>(30);
                                formGrid.AddAttribute(31, "ChildContent", (RenderFragment)(editorItem =>
                                {
                                    editorItem.OpenComponent<FormInput.CsRichTextEditor>(33);
                                    editorItem.AddAttribute(34, "SimpleMode", true);
                                    editorItem.AddAttribute(35, "Required", true);
                                    editorItem.AddAttribute(36, "RequiredText", "Please enter a comment");
                                    // SubmitPost calls Validate, Value and SetValue through this
                                    // reference.
                                    editorItem.AddComponentReferenceCapture(37, value => ReplyText = (FormInput.CsRichTextEditor)value);
                                    editorItem.CloseComponent();
                                }));
                                formGrid.CloseComponent();

                                formGrid.OpenComponent<Components.UI.CsGridItem>(40);
                                formGrid.AddAttribute(41, "ChildContent", (RenderFragment)(buttonItem =>
                                {
                                    buttonItem.OpenComponent<FormInput.CsButton>(43);
                                    buttonItem.AddAttribute(44, "DefaultLabel", ButtonText);
                                    // Clicks go to SubmitPost, whose guard ignores a second click
                                    // while a post is being sent.
                                    buttonItem.AddAttribute(45, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitPost));
                                    buttonItem.AddComponentReferenceCapture(46, value => ReplyButton = (FormInput.CsButton)value);
                                    buttonItem.CloseComponent();
                                }));
                                formGrid.CloseComponent();
                            }));
                            sectionItem.CloseComponent();
                        }));
                        outerGrid.AddComponentReferenceCapture(50, value => ReplySection = (Components.UI.CsGridItem)value);
                        outerGrid.CloseComponent();
                    }
                }));
                outerItem.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
