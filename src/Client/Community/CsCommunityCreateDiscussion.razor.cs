/*
 * Blazor component that builds a form for starting a community discussion under the entity named
 * by ParentId, then saves it and opens the new discussion's page. After a render, it loads the
 * parent and builds a new Post from it. Until that Post exists, only an empty wrapper div renders.
 * RenderProperties captures the CsContentProperties editor and RenderButtons captures the Save
 * button, and Save uses both: it validates, copies the form values into the Post, posts it and
 * reports progress and errors through the button's label. Save only works after the properties
 * editor has rendered.
 */
using System;
using System.Linq;
using System.Threading.Tasks;


using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Newtonsoft.Json;

using Halide;

using Garmerio.Core.Models;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Team;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Course;
using Garmerio.API.Models.Interfaces;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.Models;
using Garmerio.Extensions;
using Garmerio.Components;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Components.Utility;




namespace Garmerio.Components.Client.Community
{
    public class CsCommunityCreateDiscussion : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Any value passed in is replaced by a freshly generated id on every SetParametersAsync
        /// call.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        [Parameter] public Guid? ParentId { get; set; }

        /// <summary>
        /// Stays null until the parent loads. It both gates rendering and stops OnAfterRenderAsync
        /// from loading again.
        /// </summary>
        protected Post Content { get; set; }
        /// <summary>
        /// Assigned by the reference capture in RenderProperties, so it is null before the form
        /// first renders.
        /// </summary>
        protected CsContentProperties ContentProperties { get; set; }
        protected IDiscussable Parent { get; set; }
        /// <summary>
        /// Set for the whole of Save. It blocks a second concurrent save and drives the button
        /// classes.
        /// </summary>
        protected bool Saving { get; set; }
        protected bool SavingError { get; set; }
        protected CsButton SaveButton { get; set; }


        /// <summary>
        /// Holds HTML markup built by Save and is cleared at the start of each save attempt.
        /// </summary>
        private string errorMessage = "";

        protected async Task Save()
        {
            // A click that arrives while an earlier save is still awaiting is ignored rather than
            // queued.
            if (!Saving)
            {
                Saving = true;
                errorMessage = "";

                await StateService.SetButtonState(SaveButton, "Saving...", "busy", () => { StateHasChanged(); });

                if (await ContentProperties.Validate())
                {
                    // The form values are copied first, so IsPrivate and PrivateMembers reflect
                    // what the user entered.
                    ContentProperties.SetValues(Content);

                    if (Content.IsPrivate)
                    {
                        // The Id check keeps the author from being added twice. Nothing is added
                        // when the current user is not a Member.
                        if (StateService.CurrentUser is Member currentMember && !Content.PrivateMembers.Any(m => m.Id == currentMember.Id)) Content.PrivateMembers.Add(currentMember);
                        // Members is rebuilt from PrivateMembers on every save, e.g. two private
                        // members give an array of their two Guids.
                        Content.Members = Content.PrivateMembers.Select(m => (Guid)m.Id).ToArray();
                    }


                    APIResponse resp = new APIResponse()
                    {
                        Status = new Status()
                        {
                            Code = 0,
                            Message = "Failed to save the discussion"
                        }
                    };

                    // Posts the Post to the DataEntity content route, attached to ParentId under
                    // the "Posts" relationship. The callback turns upload progress into the button
                    // label.
                    resp = await DataService.PostAsync(APIRouteService.ContentUrl("DataEntity"), Content, null, 0, true, ParentId, "Posts", RelationshipType.Manual, async (pct) =>
                    {
                        // A pct of 0 shows "Saving...", while 45 shows "Saving... 45%".
                        await StateService.SetButtonState(SaveButton, "Saving..." + (pct == 0 ? "" : " " + pct.ToString() + "%"), "busy", () => { StateHasChanged(); });
                    });
                    // Only status 200 counts as success; any other code takes the error path.
                    if (resp.Status.Code == 200)
                    {
                        // Content is replaced with the server's result, so the navigation below
                        // uses the Id the save returned.
                        Content = (Post)resp.Result;
                        NavigationManager.NavigateTo(ClientRoutes.CommunityDiscussionPageUrl(Content.Id));
                    }
                    else
                    {
                        // The server message is HTML-encoded before being embedded. The status
                        // code follows it in parentheses, e.g. "... (500)".
                        errorMessage = "<div cs-row sf-error><strong>There was an error saving:</strong> " + System.Net.WebUtility.HtmlEncode(resp.Status.Message) + " (" + resp.Status.Code + ")</span><div>";
                        SavingError = true;
                        await StateService.SetButtonState(SaveButton, "Discussion Not Saved", "error", () => { StateHasChanged(); });

                    }
                    // Runs after both success and failure, keeping the last label on screen for
                    // one second before the button is reset.
                    await Task.Delay(1000);
                    await StateService.SetButtonState(SaveButton, () => { StateHasChanged(); });

                }
                else
                {
                    errorMessage = "<div cs-row><strong>You may have missed some fields. Please check and try again.</strong><div>";
                    await StateService.SetButtonState(SaveButton, () => { StateHasChanged(); });
                }

                // Both flags reset however the save ended. The "error" button class therefore
                // shows only while the delay above runs.
                SavingError = false;
                Saving = false;
                StateHasChanged();
            }
        }


        /// <summary>
        /// The parent is loaded after rendering, not during initialisation. The Content null check
        /// makes this happen once. If the load fails, Content stays null and the load is retried
        /// after the next render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (Content == null)
            {


                if (ParentId != null)
                {
                    var parent = await StateService.Get<DataEntity>(ParentId.ToString(), 0);
                    if (parent.Response.Status.Code == 200)
                    {
                        // The cast assumes the loaded entity implements IDiscussable and throws
                        // otherwise.
                        Parent = (IDiscussable)parent.ContentItem;
                        // A discussion started under a user is private, and the author is always
                        // in the reply-to list.
                        Content = new Post()
                        {
                            IsPrivate = Parent is UserBase,
                            ReplyingToMembers = new Guid[] { (Guid)StateService.CurrentUser.Id }
                        };

                        Content.Member.Entity = StateService.CurrentUser;
                        // Needed because completing OnAfterRenderAsync does not trigger a
                        // re-render on its own.
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            // A new Guid is generated each time parameters arrive, so the wrapper's id attribute
            // changes whenever the parent re-renders this component.
            this.JsId = Strings.GuidToId(Guid.NewGuid());
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The tree is built by hand. The sequence numbers are fixed constants so that Blazor's
        /// diffing can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-create-discussion", true);
            builder.AddAttribute(2, "id", JsId);

            if (Content != null)
            {
                builder.OpenComponent<CsGrid>(3);
                builder.AddAttribute(4, "RowGap", "2rem");
                // The "private" class is applied from the current IsPrivate value, which is
                // initially true only for user parents.
                builder.AddAttribute(5, "CssClass", Content.IsPrivate ? "private" : "");
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(7);
                    grid.AddAttribute(8, "ChildContent", (RenderFragment)RenderHeading);
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(9);
                    grid.AddAttribute(10, "ChildContent", (RenderFragment)RenderProperties);
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(11);
                    grid.AddAttribute(12, "ChildContent", (RenderFragment)RenderButtons);
                    grid.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void RenderHeading(RenderTreeBuilder builder)
        {
            string headingText = "";
            string headingIcon = "";

            // A user parent gets the private heading. Any other parent is cast to DataEntity so
            // its name can go into the heading.
            if (Parent is UserBase)
            {
                headingText = "Create a new private discussion";
                headingIcon = "fal fa-comment-alt-exclamation";
            }
            else
            {
                // The parent's name is wrapped in the HTML entities for curly quotation marks.
                headingText = "Create a new discussion in &ldquo;" + ((DataEntity)Parent).GetName() + "&rdquo;";
                headingIcon = "fal fa-comment-alt-plus";
            }

            builder.OpenComponent<CsHeading>(0);
            builder.AddAttribute(1, "HeadingTag", "h1");
            builder.AddAttribute(2, "HeadingIcon", headingIcon);
            builder.AddAttribute(3, "HeadingText", headingText);
            builder.CloseComponent();
        }

        private void RenderProperties(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "RowGap", "1.5rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsContentProperties>(3);
                grid.AddAttribute(4, "Content", (DataEntity)Content);
                grid.AddAttribute(5, "AllowDragables", false);
                // The PrivateMembers field is hidden unless the parent is a user, which matches
                // the IsPrivate default chosen on load.
                grid.AddAttribute(6, "HideProperties", Parent is UserBase ? null : new string[] { "PrivateMembers" });
                // Save depends on this capture to validate the form and read its values.
                grid.AddComponentReferenceCapture(7, value => ContentProperties = (CsContentProperties)value);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "10rem 10rem");
            builder.AddAttribute(2, "RowGap", "1rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(5);
                grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsButton>(7);
                    item.AddAttribute(8, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save()));
                    item.AddAttribute(9, "DefaultButtonClass", "full");
                    // "error" takes precedence over "active" when both flags are set.
                    item.AddAttribute(10, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
                    item.AddAttribute(11, "DefaultLabel", "Save");
                    item.AddComponentReferenceCapture(12, value => SaveButton = (CsButton)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(13);
                grid.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsButton>(15);
                    // Cancel returns to the topic page for ParentId. While saving it only receives
                    // the "disabled" class; its click handler stays attached.
                    item.AddAttribute(16, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(ClientRoutes.CommunityTopicPageUrl(ParentId))));
                    item.AddAttribute(17, "DefaultButtonClass", "full");
                    item.AddAttribute(18, "ButtonClass", Saving ? "disabled" : "");
                    item.AddAttribute(19, "DefaultLabel", "Cancel");
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }


    }
}
