using Garmerio.API.Models;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Garmerio.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CsContentSave : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }
        [Parameter]
        public bool Floating { get; set; } = true;
        [Parameter]
        public Func<CsContentProperties> ContentProperties { get; set; }
        [Parameter]
        public DataEntity Content { get; set; }
        [Parameter]
        public Func<CsTextbox> Title { get; set;}
        [Parameter]
        public CsTree CsTree { get; set; }
        [Parameter]
        public string RootContentId { get; set; }
        [Parameter]
        public EventCallback<DataEntity> ContentUpdated { get; set; }
        [Parameter]
        public EventCallback StartNew { get; set; }
        [Parameter]
        public bool? ShowDelete { get; set; }
        [Parameter]
        public bool? ShowVersions { get; set; }
        [Parameter]
        public bool? SaveNavigates { get; set; }
        protected CsButton SaveButton = new CsButton();
        protected CsButton PublishButton = new CsButton();
        protected CsButton UnpublishButton = new CsButton();
        protected CsButton ApproveButton = new CsButton();
        protected CsButton DeclineButton = new CsButton();
        protected int LoadingPreview;
        private bool Saving { get; set; }
        private bool SavingError { get; set; }
        private bool Publishing { get; set; }
        private bool PublishingError { get; set; }
        private bool Unpublishing { get; set; }
        private bool Declining { get; set; }
        private DataEntity OriginalContent;
        private string previewToken { get; set; }
        private string errorMessage = "";
        private string notificationClasses = "hidden";
        private string notificationText = "";
        private AuthenticationOktaSettings OktaSettings;
        /// <summary>
        /// Runs one save, publish or approval of Content and then brings the tree, the route and
        /// the bound instance in line with the server's copy. The call is ignored while any other
        /// save, publish, unpublish or decline is still running, so repeated clicks cannot overlap.
        /// </summary>
        public async Task Save(bool publish = false, bool navigate = true)
        {
            // When SaveNavigates is set, it overrides the caller's navigate argument in both
            // directions. This includes callers such as OpenPreview that pass false.
            if (SaveNavigates != null)
                navigate = (bool)SaveNavigates;

            if (!Saving && !Publishing && !Unpublishing && !Declining)
            {
                // An item counts as approvable when its type implements any closed form of the
                // open generic IApprovable<>. The render code uses the same test to show Approve
                // and Decline instead of Save.
                bool approving = Content.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IApprovable<>));

                var updateContent = Content;
                var returnContent = Content;
                var editableContent = updateContent as EditableContent;

                // For completion content, the button pressed does not decide whether to publish.
                // The item is published only when its latest version is the published one, so a
                // live item stays live and a draft stays a draft.
                if (Content is CourseCompletionContent) publish = Content.LatestVersion == Content.PublishedVersion;

                // Saving and Publishing are never both true. The render code reads them to mark
                // the matching button active and to disable the others.
                Saving = !publish;
                Publishing = publish;
                errorMessage = "";

                // Every button-state call uses the same approve, then publish, then save choice.
                // This keeps the busy, done, error and reset states on a single button, so change
                // all of them together.
                await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, "Preparing...", "busy", () => StateHasChanged());

                // The Title box is validated only for EditableContent and only when Title returns
                // a component. Because of the && short-circuit, it is not validated at all when
                // the property fields fail.
                if (await ContentProperties().Validate() && (!(updateContent is EditableContent) || Title() == null || await Title().Validate()))
                {
                    // List values are cleared before the form values are written back, so entries
                    // the user removed do not survive in the entity. Images and files are then
                    // prepared from the values just set.
                    ContentProperties().ClearListValues(updateContent);
                    ContentProperties().SetValues(updateContent);
                    ContentProperties().PreprocessImages(updateContent);
                    ContentProperties().ProcessFiles(updateContent);

                    // A new Member gets a random Guid string as its password when the loaded
                    // sign-in settings call for it. OktaSettings is only filled after the first
                    // render.
                    if (updateContent is Member member && OktaSettings.UseOkta && !updateContent.Id.HasValue)
                        member.Password = System.Guid.NewGuid().ToString();
                    else if (updateContent is UserBase userBase && userBase.NewPassword.HasValue())
                    {
                        // The entered password is moved into Password and cleared from
                        // NewPassword, so a later save does not send it again.
                        userBase.Password = userBase.NewPassword;
                        userBase.NewPassword = null;
                    }

                    // Code 0 is not 200 or 409, so if this value is ever reported it lands in the
                    // generic error branch.
                    APIResponse response = new APIResponse() { Status = new Status { Code = 0, Message = "Request failed after initialization" } };

                    if (approving)
                    {
                        // Approve is found by name and called with no arguments, so the type must
                        // expose a public parameterless Approve that returns a DataEntity. The
                        // result is a different object from Content, so editableContent is taken
                        // again for its parent fields.
                        MethodInfo approveMethodInfo = updateContent.GetType().GetMethod("Approve");
                        updateContent = (DataEntity)approveMethodInfo.Invoke(updateContent, new object[0]);
                        editableContent = updateContent as EditableContent;
                    }

                    // The progress text adds the percentage only when it is above zero. For
                    // example, 40 while saving shows "Saving Progress 40%", and 0 shows just
                    // "Saving Progress".
                    response = await DataService.PostAsync<DataEntity>(
                        APIRouteService.ContentUrl("DataEntity"),
                        updateContent,
                        progressDelegateMethod: async (pct) =>
                        await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, (approving ? "Approving" : publish ? "Publishing" : "Saving Progress") + (pct == 0 ? "" : " " + pct.ToString() + "%"), "busy", () => StateHasChanged()),
                        publish: publish,
                        parentId: editableContent?.ParentId,
                        parentProperty: editableContent?.ParentProperty,
                        parentRelationship: editableContent?.ParentRelationship
                    );

                    if (response.Status.Code == 200)
                    {
                        // After an approval, the entity that was edited (returnContent) is deleted
                        // by its type name and id, because the approved copy has just been posted
                        // in its place.
                        if (approving)
                            await DataService.DeleteAsync(APIRouteService.ContentUrl(returnContent.GetType().Name, returnContent.Id));
                        else if (updateContent is Course course && course.CompletionContent.Entity != null && !course.CompletionContent.Entity.Id.HasValue)
                            await DataService.PostAsync<CourseCompletionContent>(
                                APIRouteService.ContentUrl("DataEntity"),
                                course.CompletionContent.Entity,
                                publish: true,
                                parentId: course.Id,
                                parentProperty: "CompletionContent",
                                parentRelationship: RelationshipType.OneToOne
                                );

                        // The server's copy of the item is what gets copied back into Content and
                        // used for edit routes.
                        var preSavedContent = (DataEntity)response.Result;

                        var postSavedContent = preSavedContent as EditableContent;
                        // The response's ParentId is replaced with the one that was sent, so the
                        // tree refresh and edit URL below use the parent the editor chose.
                        if (postSavedContent != null)
                            postSavedContent.ParentId = editableContent.ParentId;

                        await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, "Finishing", "busy", () => StateHasChanged());

                        // Keeps the query string, including the '?', so that ret and other
                        // parameters survive the navigation below. For example,
                        // "/edit/5?ret=%2Flist" gives "?ret=%2Flist"; with no '?' the result is
                        // empty.
                        string queryParams = ClientRouteService.FullCurrentRoute.IndexOf('?') > -1 ? ClientRouteService.FullCurrentRoute.Substring(ClientRouteService.FullCurrentRoute.IndexOf('?'), ClientRouteService.FullCurrentRoute.Length - ClientRouteService.FullCurrentRoute.IndexOf('?')) : string.Empty;

                        // An approval only navigates, because Content is not the entity that was
                        // saved.
                        if (approving)
                        {
                            if (navigate)
                                NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(preSavedContent, RootContentId) + queryParams, false);
                        }
                        else if (editableContent != null && editableContent.Id.HasValue)
                        {
                            await ContentProperties().PostprocessImages(preSavedContent);
                            if (CsTree != null)
                            {
                                // The tree branch is given the server copy directly, so its title
                                // and state change without reloading children.
                                CsTree.SetBranchContent((System.Guid)preSavedContent.Id, preSavedContent);
                            }
                            else if (postSavedContent.ParentId.HasValue && Content == updateContent && navigate)
                            {
                                NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(preSavedContent, RootContentId) + queryParams, false);
                            }

                            // This is a reference comparison: it fails when the posted entity is
                            // not the bound instance. SynchronizeTo writes the server values into
                            // the same object the form is bound to, and the clone becomes the new
                            // baseline.
                            if (Content == updateContent)
                            {
                                preSavedContent.SynchronizeTo(Content);
                                OriginalContent = Content.Clone();
                            }
                        }
                        else
                        {
                            await ContentProperties().PostprocessImages(preSavedContent);
                            if (Content == updateContent)
                            {
                                if (CsTree != null)
                                {
                                    // A new item with no parent is a top-level item, so its edit
                                    // URL is built without a root id.
                                    if (postSavedContent != null && !postSavedContent.ParentId.HasValue)
                                    {
                                        if (navigate)
                                            NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(preSavedContent) + queryParams, false);
                                        else if (Content == updateContent)
                                        {
                                            preSavedContent.SynchronizeTo(Content);
                                            OriginalContent = Content.Clone();
                                        }
                                    }
                                    else
                                    {
                                        // The parent is looked up from the tree root by the
                                        // ParentId restored above, so that value must be set here.
                                        TreeItem parent = await CsTree.GetItemByIdAsync(CsTree.RootContent, (System.Guid)postSavedContent.ParentId);
                                        // A parent the tree hasn't loaded (an address typed
                                        // directly) has no branch to refresh.
                                        if (parent != null)
                                        {
                                            // Marking the parent unloaded makes LoadChildren fetch
                                            // again. HasChildren is set because the new item may be
                                            // the parent's first child.
                                            parent.DataLoaded = false;
                                            parent.HasChildren = true;
                                            await parent.LoadChildren();
                                            // The second argument says whether this parent is the
                                            // tree's root item.
                                            parent.LoadMenuItems(parent, parent.Id.ToString() == CsTree.RootContentId);
                                            StateService.UpdateTreeState();
                                        }

                                        if (navigate)
                                            NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(preSavedContent, RootContentId) + queryParams, false);
                                        else if (Content == updateContent)
                                        {
                                            preSavedContent.SynchronizeTo(Content);
                                            OriginalContent = Content.Clone();
                                        }
                                        parent = null;
                                    }
                                }
                                else
                                {
                                    if (navigate)
                                    {
                                        NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(preSavedContent, (string)null) + queryParams, false);
                                    }
                                    else if (Content == updateContent)
                                    {
                                        preSavedContent.SynchronizeTo(Content);
                                        OriginalContent = Content.Clone();
                                    }
                                }
                            }
                        }

                        // Listeners receive the bound Content instance, not the server response.
                        // When navigation replaced the synchronize step, Content still holds the
                        // values as sent.
                        await ContentUpdated.InvokeAsync(Content);

                        errorMessage = "";

                        await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, approving ? "Approved" : publish ? "Published " : "Progress Saved", "done", () => StateHasChanged());

                        preSavedContent = null;
                        postSavedContent = null;
                        queryParams = null;
                    }
                    else if (response.Status.Code == 409 && updateContent is Core.Models.User)
                    {
                        // A 409 for a User is taken to mean that the email address or username
                        // clashes with another record. Other types with 409 fall to the generic
                        // message.
                        errorMessage = "That email address or username is already being used";
                        SavingError = !publish;
                        PublishingError = publish;
                        await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, "Progress Not Saved", "error", () => StateHasChanged());
                    }
                    else
                    {
                        errorMessage = "There was an error during " + (approving ? "approval" : publish ? "publishing" : "saving") + ": " + response.Status.Message + " (" + response.Status.Code + ")";
                        SavingError = !publish;
                        PublishingError = publish;
                        await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, "Progress Not Saved", "error", () => StateHasChanged());
                    }

                    // Keeps the done or error label visible for one second before the button
                    // returns to its default.
                    await Task.Delay(1000);

                    await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, () => StateHasChanged());
                    response = null;
                    updateContent = null;
                    returnContent = null;
                    editableContent = null;
                }
                else
                {
                    errorMessage = "You may have missed some fields. Please check and try again.";
                    await StateService.SetButtonState(approving ? ApproveButton : publish ? PublishButton : SaveButton, () => StateHasChanged());
                }

                // The error flags only last until here. The render code sees them just during the
                // one-second pause above.
                SavingError = false;
                PublishingError = false;
                Saving = false;
                Publishing = false;

                // Any message, including the validation one, shows in the danger notification. An
                // empty message hides the bar.
                if (errorMessage.HasValue())
                {
                    notificationClasses = "danger";
                    notificationText = errorMessage;
                }
                else
                {
                    notificationClasses = "hidden";
                    notificationText = "";
                }

                StateHasChanged();
            }
        }
        /// <summary>
        /// Publishes or unpublishes depending on the current Published flag. The button labels
        /// always say unpublishing either way. On success, Content is replaced by the returned
        /// entity and the shared "courseContent" cache entry is purged.
        /// </summary>
        public async Task TogglePublish()
        {
            Unpublishing = true;
            await StateService.SetButtonState(UnpublishButton, "Unpublishing", "busy", () => StateHasChanged());
            var response = await DataService.GetAsync(Content.Published ? APIRouteService.UnpublishUrl(Content.Id) : APIRouteService.PublishUrl(Content.Id));
            if (response.Status.Code == 200)
            {
                await DataService.CachePurge("courseContent");
                Content = (DataEntity)response.Result;
                await StateService.SetButtonState(UnpublishButton, "Unpublished", "done", () => StateHasChanged());
                await ContentUpdated.InvokeAsync(Content);
                if (CsTree != null)
                {
                    // The tree branch receives the new entity so its published marker matches.
                    CsTree.SetBranchContent((System.Guid)Content.Id, Content);
                }
                notificationClasses = "hidden";
                notificationText = "";
            }
            else
            {
                await StateService.SetButtonState(UnpublishButton, "Could Not Unpublish", "error", () => StateHasChanged());
                notificationClasses = "danger";
                notificationText = response.Status.Message;
            }
            // Unpublishing stays true through the one-second pause, so the other buttons stay
            // disabled until the label resets.
            await Task.Delay(1000);
            await StateService.SetButtonState(UnpublishButton, () => StateHasChanged());
            Unpublishing = false;
        }
        /// <summary>
        /// Declining deletes the item by type name and id. On success it leaves the page, so
        /// Declining is not reset there.
        /// </summary>
        public async Task Decline()
        {
            Declining = true;
            await StateService.SetButtonState(DeclineButton, "Declining", "busy", () => StateHasChanged());
            if ((await DataService.DeleteAsync(APIRouteService.ContentUrl(Content.GetType().Name, Content.Id))).StatusCode == System.Net.HttpStatusCode.OK)
            {
                await StateService.SetButtonState(DeclineButton, "Declined", "done", () => StateHasChanged());
                string returnUrl = ClientRouteService.LocalUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));
                // A ret route is reopened at start=0, the first page of the list, because the
                // removed row can shift paging.
                if (returnUrl != null) returnUrl = ClientRouteService.SetQueryParam(returnUrl, "start", "0");
                // Without a ret value within the app's base address, the fallback is the edit
                // return route for Content under RootContentId.
                NavigationManager.NavigateTo(returnUrl ?? ClientRoutes.GetEditReturnUrl(Content, RootContentId), false);
            }
            else
            {
                await StateService.SetButtonState(DeclineButton, "Could Not Decline", "error", () => StateHasChanged());
                await Task.Delay(1000);
                await StateService.SetButtonState(DeclineButton, () => StateHasChanged());
                Declining = false;
                notificationClasses = "danger";
                notificationText = "Could not decline";
            }
        }
        /// <summary>
        /// Only EditableContent starts a new item. A saved item opens the add route under the same
        /// parent and root, saving first and keeping ret. An unsaved one can be saved and published
        /// first, then StartNew is raised. CsTree and its RootContent must be set for the first
        /// case.
        /// </summary>
        protected async Task CreateNew(bool saveFirst = false)
        {
            var content = Content as EditableContent;

            if (content != null)
            {
                if (Content.Id.HasValue)
                {
                    await Navigate(ClientRoutes.AddUrl(Content.GetType(), content.ParentId, content.ParentProperty, CsTree.RootContent.Id), true, true);
                }
                else
                {
                    if (saveFirst)
                    {
                        await Save(true, false);
                        if (errorMessage.HasValue())
                        {
                            return;
                        }
                    }
                    await StartNew.InvokeAsync();
                }
            }
        }

        /// <summary>
        /// url is expected without its own query string, because "?ret=" is appended. ret is
        /// URL-encoded so its own '?' and '&amp;' stay inside the one parameter.
        /// </summary>
        protected async Task Navigate(string url, bool maintainRet = false, bool saveFirst = false)
        {
            if (saveFirst)
            {
                await Save(true, false);
                if (errorMessage.HasValue())
                {
                    return;
                }
            }

            string ret = ClientRouteService.FullCurrentRoute;
            string returnUrl = ClientRouteService.GetQueryParam(ret, "ret");

            // With maintainRet, an existing ret is passed on, so the back link still leads to the
            // original list rather than this editor.
            if (maintainRet && returnUrl.HasValue()) ret = returnUrl;
            else
            {
                var settings = Content.GetType().GetCustomAttribute<SettingsObject>();
                // For settings objects, the return route gets a hash from the settings title with
                // punctuation and spaces removed. For example, "Site Settings" becomes
                // "SiteSettings".
                if (settings != null) ret = ClientRouteService.SetHash(ret, settings.Title.RemovePunctuation().Replace(" ", ""));
            }

            NavigationManager.NavigateTo(url + "?ret=" + System.Web.HttpUtility.UrlEncode(ret));
        }

        /// <summary>
        /// index picks which device icon shows a spinner: 1 phone, 2 tablet, 3 desktop, with 0
        /// meaning none. The item is saved without navigating first, so the preview shows the
        /// current values. The preview path is prefix + "preview/" + token + "/" + lowercase type
        /// name + "/" + id.
        /// </summary>
        public async Task OpenPreview(int index, int width, int height)
        {
            LoadingPreview = index;
            StateHasChanged();
            await Save(false, false);
            await JS.InvokeVoidAsync("JsHelpers.openPreview", ClientRouteService.ClientPrefix + "preview/" + previewToken + "/" + Content.GetType().Name.ToLower() + "/" + Content.Id.ToString(), width, height);
            LoadingPreview = 0;
            StateHasChanged();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // Settings are read once, after the first render. Until then OktaSettings is null.
                OktaSettings = await StateService.GetSetting<AuthenticationOktaSettings>();
            }
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (Content != null)
            {
                if (OriginalContent == null)
                {
                    // The baseline clone is taken only once. Later parameter sets keep it, and
                    // saves replace it.
                    OriginalContent = Content.Clone();
                }

                if (StateService.IsAuthenticated)
                {
                    // The token is packed again on every parameter set, so previews use the
                    // current access token.
                    previewToken = StateService.CurrentAccessToken.PackageAndEncode();
                }
            }
        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Starts with every flag clear and the two main buttons at their default state.
            Saving = false;
            Publishing = false;
            SavingError = false;
            PublishingError = false;
            errorMessage = "";
            await SaveButton.ResetToDefaultState();
            await PublishButton.ResetToDefaultState();
        }
    }
}
