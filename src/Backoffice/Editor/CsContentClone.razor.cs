/*
 * Shows a confirmation panel for duplicating one content item and everything inside it, then asks
 * the API to make the copy. The confirm button runs CloneContent. It uses the Cloning flag to
 * block a second run, updates the captured CloneButton through the state service, and on success
 * sets Cloned so the render tree shows a result message instead of the prompt. Courses switch
 * straight to a message whose wording depends on the notification setting. Other content shows a
 * done state for a second, purges the course content cache, and then goes to a same-origin "ret"
 * URL or reloads the parent node in the supplied tree. Failures are kept in errorMessage and shown
 * under the panel.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Settings;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// The Content parameter must be set before anything renders. CloneContent also expects
    /// Content.Id to have a value, because it reads it with a null-forgiving Value.
    /// </summary>
    public class CsContentClone : ComponentBase
    {
        #region Injects

        [Inject]
        protected NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        protected IStateService StateService { get; set; } = null!;

        [Inject]
        protected IDataService DataService { get; set; } = null!;

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; } = null!;

        [Inject]
        protected Shared.Services.IClientRoutes ClientRoutes { get; set; } = null!;

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; } = null!;
        #endregion

        #region Parameters
        /// <summary>
        /// While this is null, BuildRenderTree writes nothing. When its Id is missing or an empty
        /// Guid, a loading spinner is shown instead of the prompt.
        /// </summary>
        [Parameter]
        public DataEntity Content { get; set; } = null!;

        /// <summary>
        /// Only Cancel reads this, as part of the edit URL it falls back to when there is no usable
        /// "ret" URL.
        /// </summary>
        [Parameter]
        public string? RootContentId { get; set; }

        /// <summary>
        /// CloneContent checks this for null before refreshing the tree, so the component still
        /// works without one.
        /// </summary>
        [Parameter]
        public CsTree CsTree { get; set; } = null!;
        #endregion

        /// <summary>
        /// The reference capture replaces this instance once the confirm button renders, so later
        /// SetButtonState calls change the button the user actually sees.
        /// </summary>
        protected CsButton CloneButton = new();

        protected CsButton CancelButton = new();

        /// <summary>
        /// When true, the grid shows the result message instead of the confirmation prompt and
        /// buttons.
        /// </summary>
        protected bool Cloned { get; set; } = false;

        /// <summary>
        /// Set when a clone starts and reset only when it fails, so after a success Cancel does
        /// nothing and the cancel button keeps its disabled class.
        /// </summary>
        protected bool Cloning { get; set; } = false;

        /// <summary>
        /// A non-empty value gives the confirm button its error class and adds an error paragraph
        /// below the panel.
        /// </summary>
        protected string errorMessage = "";

        /// <summary>
        /// Refreshed from NotificationsGeneralSettings after a successful response, and used only
        /// to pick the wording shown for a duplicated course.
        /// </summary>
        protected bool NotificationsEnabled = true;

        protected async Task CloneContent()
        {
            // Returning early while a request is running stops repeated clicks from sending more
            // than one clone request.
            if (Cloning)
                return;
            Cloning = true;

            await StateService.SetButtonState(CloneButton, "Duplicating...", "busy", () => StateHasChanged());

            try
            {
                // Parent id, property and relationship come from Content only when it is
                // EditableContent; otherwise they are null, and the relationship falls back to
                // Paragraph. The final flag is true only for a Course.
                APIResponse response = await DataService.GetAsync(APIRouteService.CloneUrl(Content.Id!.Value, (Content as EditableContent)?.ParentId, (Content as EditableContent)?.ParentProperty, (Content as EditableContent)?.ParentRelationship ?? RelationshipType.Paragraph, null, Content is Course));

                // Only status 200 counts as success; any other code is turned into an error
                // message built from the response's status message.
                if (response.Status.Code == 200)
                {
                    NotificationsGeneralSettings notificationsGeneralSettings = await StateService.GetSetting<NotificationsGeneralSettings>();
                    NotificationsEnabled = notificationsGeneralSettings.EnableNotifications;

                    // A course switches to the result view right away, without the "done" button
                    // state or the delay used for other content.
                    if (Content is Course)
                    {
                        Cloned = true;
                        StateHasChanged();
                    }
                    else
                    {
                        await StateService.SetButtonState(CloneButton, "Content Duplicated", "done", () => StateHasChanged());

                        // The one-second pause keeps the "Content Duplicated" label visible before
                        // Cloned swaps the panel to the result message.
                        await Task.Delay(1000);

                        Cloned = true;
                        // This overload takes no label and resets the button, since the view is
                        // switching away from the prompt.
                        await StateService.SetButtonState(CloneButton, () => StateHasChanged());

                        // The "ret" query value passes through LocalReturnUrl, so only a URL on
                        // the app's own scheme and host is used for navigation.
                        string? ret = LocalReturnUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));

                        // The cache is purged before navigating or reloading the tree, so those
                        // loads do not reuse course content cached before the copy existed.
                        await DataService.CachePurge("courseContent");

                        if (ret.HasValue())
                        {
                            NavigationManager.NavigateTo(ret!);
                        }
                        else
                        {
                            // The tree is refreshed only when a tree, an editable item and a
                            // parent id are all present; otherwise the success message is the only
                            // feedback.
                            if (CsTree is not null && (Content as EditableContent) is not null && (Content as EditableContent)!.ParentId is not null)
                            {
                                TreeItem? treeItem = await CsTree.GetItemByIdAsync(CsTree.RootContent, (Content as EditableContent)!.ParentId!.Value);
                                // Clearing DataLoaded makes LoadChildren fetch again, and setting
                                // HasChildren keeps the parent expandable even if it had no
                                // children before the copy.
                                treeItem!.DataLoaded = false;
                                treeItem!.HasChildren = true;
                                await treeItem!.LoadChildren();
                                // The second argument is true only when the parent is the tree's
                                // root content.
                                treeItem!.LoadMenuItems(treeItem, treeItem.Id.ToString() == CsTree.RootContentId);

                                StateService.UpdateTreeState();
                            }
                        }
                    }
                }
                else
                {
                    // Resetting Cloning lets the user try again. The message appears when the
                    // component re-renders after the click handler finishes.
                    Cloning = false;
                    errorMessage = $"Could not duplicate the content ({response.Status.Message})";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the follow-up steps is handled like a non-200
                // response: retry is re-enabled and the exception text is shown.
                Cloning = false;
                errorMessage = $"Could not duplicate the content; {ex.Message}";
            }
        }

        protected async Task Cancel()
        {
            // While a clone is running, Cancel neither navigates nor changes state.
            if (!Cloning)
            {
                string? ret = LocalReturnUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));

                // A local "ret" URL wins; otherwise the user returns to the edit page for Content
                // under RootContentId.
                NavigationManager.NavigateTo(ret ?? ClientRoutes.GetEditUrl(Content, RootContentId));
            }

            await Task.FromResult(false);
        }

        /// <summary>
        /// Resolves the candidate against NavigationManager.BaseUri and returns the original string
        /// only when scheme, host and port match the base, compared case-insensitively. A relative
        /// path such as "/editor" resolves onto the base host and is returned unchanged. An
        /// absolute URL for another host, or any string Uri.TryCreate rejects, gives null.
        /// </summary>
        private string? LocalReturnUrl(string? url)
        {
            // Null or empty input gives null, so callers fall back to their default destination.
            if (!url.HasValue())
                return null;

            Uri baseUri = new(NavigationManager.BaseUri);
            return Uri.TryCreate(baseUri, url, out Uri? target)
                && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0
                ? url
                : null;
        }

        /// <summary>
        /// The tree is written by hand, so the sequence numbers must stay fixed for each call site
        /// so Blazor can compare renders correctly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content is null)
                return;

            // The display name comes from the MetaData attribute when the content type has one,
            // and from the CLR type name otherwise; it is lowercased inside sentences.
            MetaData? metaData = Content.GetType().GetCustomAttribute<MetaData>();
            string contentName = metaData is not null ? metaData.Name : Content.GetType().Name;

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-content-clone", true);
            builder.OpenComponent<CsGrid>(4);
            builder.AddAttribute(5, "RowGap", "2.5rem");
            builder.AddAttribute(6, "TabpRowGap", "2.5rem");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                if (!Cloned)
                {
                    // Content without a real id gets a spinner instead of the prompt, because
                    // cloning needs Content.Id.
                    if (Content is not null && Content.Id.HasValue && Content.Id.Value != Guid.Empty)
                    {
                        grid.OpenComponent<CsGridItem>(10);
                        grid.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<CsHeading>(13);
                            item.AddAttribute(14, "ShowBottomMargin", Content.Id.HasValue);
                            item.AddAttribute(15, "HeadingTag", "h1");
                            item.AddAttribute(16, "HeadingText", "Duplicate &ldquo;" + Extensions.ContentExtensions.GetName(Content) + "&rdquo;?");
                            item.CloseComponent();

                            if (Content.Id.HasValue)
                            {
                                item.OpenElement(19, "p");
                                item.AddContent(20, "Are you sure you want to ");
                                item.AddMarkupContent(21, "<strong>duplicate</strong> this ");
                                item.AddContent(22, contentName.ToLower());
                                item.AddContent(23, " and everything inside of it?");
                                item.CloseElement();
                            }
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<CsGridItem>(27);
                        grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<CsGrid>(30);
                            item.AddAttribute(31, "TabpCols", "min-content min-content");
                            item.AddAttribute(32, "RowGap", "1rem");
                            item.AddAttribute(33, "ColGap", "1rem");
                            item.AddAttribute(34, "ChildContent", (RenderFragment)(buttons =>
                            {
                                buttons.OpenComponent<CsGridItem>(36);
                                buttons.AddAttribute(37, "ChildContent", (RenderFragment)(cell =>
                                {
                                    cell.OpenComponent<CsButton>(39);
                                    cell.AddAttribute(40, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, CloneContent));
                                    // The error class takes precedence over the active class, so a
                                    // failed attempt stays marked even after Cloning has been
                                    // reset.
                                    cell.AddAttribute(41, "ButtonClass", errorMessage.HasValue() ? " error" : Cloning ? " active" : "");
                                    cell.AddAttribute(42, "DefaultLabel", "Yes, duplicate " + contentName.ToLower());
                                    // This capture is what points the CloneButton field at the
                                    // rendered button.
                                    cell.AddComponentReferenceCapture(43, value => CloneButton = (CsButton)value);
                                    cell.CloseComponent();
                                }));
                                buttons.CloseComponent();

                                buttons.OpenComponent<CsGridItem>(46);
                                buttons.AddAttribute(47, "ChildContent", (RenderFragment)(cell =>
                                {
                                    cell.OpenComponent<CsButton>(49);
                                    cell.AddAttribute(50, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                                    // The cancel button looks disabled while cloning, which
                                    // matches the guard in Cancel.
                                    cell.AddAttribute(51, "ButtonClass", Cloning ? "disabled" : "");
                                    cell.AddAttribute(52, "DefaultLabel", "No, cancel");
                                    cell.AddComponentReferenceCapture(53, value => CancelButton = (CsButton)value);
                                    cell.CloseComponent();
                                }));
                                buttons.CloseComponent();
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                    else
                    {
                        grid.OpenComponent<CsGridItem>(59);
                        grid.AddAttribute(60, "ChildContent", (RenderFragment)(item =>
                        {
                            item.AddMarkupContent(62, "<div class=\"loading\">\r\n                            <p><i class=\"fal fa-sync fa-spin\"></i></p>\r\n                        </div>\r\n                    ");
                        }));
                        grid.CloseComponent();
                    }
                }
                else
                {
                    grid.OpenComponent<CsGridItem>(65);
                    grid.AddAttribute(66, "ChildContent", (RenderFragment)(item =>
                    {
                        // Course wording says the copy is still being made, while other content
                        // says the copy has finished.
                        if (Content is Course)
                        {
                            item.OpenComponent<CsHeading>(69);
                            item.AddAttribute(70, "ShowBottomMargin", true);
                            item.AddAttribute(71, "HeadingTag", "h1");
                            item.AddAttribute(72, "HeadingText", contentName + " is being duplicated");
                            item.CloseComponent();

                            // The wording tells the user either to expect a notification or to
                            // look in the course list, depending on the setting loaded after the
                            // request succeeded.
                            if (NotificationsEnabled)
                            {
                                item.OpenElement(75, "p");
                                item.AddContent(76, "The ");
                                item.AddContent(77, contentName.ToLower());
                                item.AddContent(78, " is being duplicated now. You will receive a notification when it has completed.");
                                item.CloseElement();
                            }
                            else
                            {
                                item.OpenElement(81, "p");
                                item.AddContent(82, "The ");
                                item.AddContent(83, contentName.ToLower());
                                item.AddContent(84, " is being duplicated now. It will be available in the course list once it has completed.");
                                item.CloseElement();
                            }
                        }
                        else
                        {
                            item.OpenComponent<CsHeading>(87);
                            item.AddAttribute(88, "ShowBottomMargin", true);
                            item.AddAttribute(89, "HeadingTag", "h1");
                            item.AddAttribute(90, "HeadingText", contentName + " has been duplicated");
                            item.CloseComponent();

                            item.OpenElement(92, "p");
                            item.AddContent(93, "The ");
                            item.AddContent(94, contentName.ToLower());
                            item.AddContent(95, " has been duplicated successfully.");
                            item.CloseElement();
                        }
                    }));
                    grid.CloseComponent();
                }

                // The error paragraph sits outside the Cloned branch, so it shows under either
                // view whenever a message has been set.
                if (errorMessage.HasValue())
                {
                    grid.OpenComponent<CsGridItem>(100);
                    grid.AddAttribute(101, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(103, "p");
                        item.AddAttribute(104, "sf-error", true);
                        item.AddContent(105, errorMessage);
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
