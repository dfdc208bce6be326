/*
 * Shows a confirmation for deleting one content entity, runs the delete through the data service
 * and then navigates away. DeleteContent drives the flow: it blocks re-entry with Deleting, sets
 * the captured DeleteButton to a busy state, calls the API and, on success, clears the state and
 * data caches and updates the tree. It then navigates to the "ret" query parameter if that
 * resolves to the app's own scheme, host and port, otherwise to a route from ClientRoutes. The
 * render tree shows a loading block, the confirmation with two buttons, or a deleted notice, with
 * errorMessage beneath any of them. The button fields are replaced at render time by the rendered
 * instances, so state calls reach the buttons on screen.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.Services;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Extensions;
using Garmerio.API.Models.Content;
using System.Net;

namespace Garmerio.Components.Backoffice.Editor
{

    public class CsContentDelete :ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected Shared.Services.IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        /// <summary>
        /// Content needs an Id with a non-empty Guid before the confirmation and buttons render;
        /// until then a loading block shows.
        /// </summary>
        [Parameter] public Core.Models.DataEntity Content { get; set; }
        /// <summary>
        /// Passed to ClientRoutes to build the fallback edit and return URLs.
        /// </summary>
        [Parameter] public string RootContentId { get; set; }
        /// <summary>
        /// Optional; when set and the content has a parent, the deleted node is removed from this
        /// tree and the parent is selected.
        /// </summary>
        [Parameter] public Components.Navigation.CsTree CsTree { get; set; }

        /// <summary>
        /// Set only after a successful delete; switches the grid to the deleted notice.
        /// </summary>
        private bool ItemDeleted { get; set; }
        private bool Deleting { get; set; }
        /// <summary>
        /// A failed attempt sets this, which gives the delete button an "error" class on the next
        /// render.
        /// </summary>
        private bool DeletingError { get; set; }
        /// <summary>
        /// These initial instances only last until the first render, when
        /// AddComponentReferenceCapture stores the rendered buttons here.
        /// </summary>
        protected CsButton DeleteButton = new CsButton();
        protected CsButton CancelButton = new CsButton();
        string errorMessage = "";

        private async Task DeleteContent()
        {
            // Guards against a second click while a delete is in flight; after a failure Deleting
            // is reset and DeletingError is set, so the delete can be retried or cancelled.
            if (!Deleting)
            {
                Deleting = true;
                DeletingError = false;
                HttpResponseMessage response = new HttpResponseMessage();
                response.StatusCode = System.Net.HttpStatusCode.NotImplemented;

                await StateService.SetButtonState(DeleteButton, "Deleting...", "busy", 
                    new Action(() => {
                       StateHasChanged();
                    })
                );

                // Delete the node
                try
                {
                    System.Console.WriteLine("Deleting item");
                    response = await DataService.DeleteAsync(
                        APIRouteService.ContentUrl(typeof(Core.Models.DataEntity).Name, Content.Id));
                    // Only 200 OK counts as success; a 204 or 404 takes the error branch.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The parent's entry is also removed so that it reloads without the
                        // deleted child; only EditableContent carries a ParentId.
                        await StateService.CacheRemove(Content.Id.ToString());
                        var editableContent = Content as EditableContent;
                        if (editableContent != null && editableContent.ParentId != null)
                        {
                            await StateService.CacheRemove(editableContent.ParentId.ToString());
                        }
                        await StateService.SetButtonState(DeleteButton, "Content Deleted", "done", 
                            new Action(() => {
                                StateHasChanged();
                            })
                        );


                        // Keeps the "Content Deleted" label visible for about a second before the
                        // button is reset and the page navigates.
                        await Task.Delay(1000);
                        await StateService.SetButtonState(DeleteButton
                                        , new Action(() => {
                                            StateHasChanged();
                                        }));

                        // Set before navigating so any re-render shows the deleted notice instead
                        // of the buttons.
                        ItemDeleted = true;
                        // The return URL's "start" parameter is set to "0" before it goes through
                        // LocalReturnUrl, which drops it if it points elsewhere.
                        var ret = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret");
                        if (ret != null)
                        {
                            ret = ClientRouteService.SetQueryParam(ret, "start", "0");
                        }
                        ret = LocalReturnUrl(ret);

                        // Content with no parent, including any type other than EditableContent,
                        // is treated as top-level: the whole "courseContent" cache is purged and
                        // the course list is the fallback.
                        if (editableContent == null || editableContent.ParentId == null)
                        {
                            await this.DataService.CachePurge("courseContent");
                            NavigationManager.NavigateTo(ret ?? ClientRoutes.CourseListUrl(), false);
                        }
                        else
                        {
                            // Content with a parent only has its own "courseContent" entry
                            // removed.
                            await this.DataService.CacheRemove("courseContent", Content.Id.Value.ToString());

                            // we're removing a content from a tree
                            if (CsTree != null)
                            {
                                CsTree.DeleteItemByContentId(CsTree.RootContent, Content.Id.Value, null);
                                if (editableContent != null && editableContent.ParentId != null)
                                {
                                    CsTree.SetCurrentPageId(editableContent.ParentId);
                                }
                                // Runs after the tree node is removed and the parent selected, so
                                // the updated tree is what gets reported.
                                StateService.UpdateTreeState();
                            }
                            NavigationManager.NavigateTo(ret ?? ClientRoutes.GetEditReturnUrl(Content, RootContentId), false);
                        }
                    }
                    else
                    {
                        // For example, a 404 response gives "Could not delete the content
                        // (NotFound)".
                        errorMessage = "Could not delete the content (" + response.StatusCode.ToString() + ")";
                        DeletingError = true;
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Could not delete the content; " + ex.Message;
                    DeletingError = true;
                }

                // On failure Deleting is cleared and the button state reset, so the user can retry
                // or cancel.
                if (DeletingError)
                {
                    Deleting = false;
                    await StateService.SetButtonState(DeleteButton
                                    , new Action(() => {
                                        StateHasChanged();
                                    }));
                }
            }

            await Task.FromResult<object>(null);
        }

        private async Task Cancel()
        {
            // Cancel does nothing while a delete is in flight.
            if (!Deleting)
            {
                // Falls back to the edit URL for this content when "ret" is missing or not local.
                var ret = LocalReturnUrl(ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret"));
                NavigationManager.NavigateTo(ret ?? ClientRoutes.GetEditUrl(Content, RootContentId), false);
            }
            await Task.FromResult<object>(null);
        }

        private string LocalReturnUrl(string ret)
        {
            if (ret == null)
            {
                return null;
            }

            Uri target;
            try
            {
                target = NavigationManager.ToAbsoluteUri(ret);
            }
            catch (UriFormatException)
            {
                return null;
            }

            var baseUri = new Uri(NavigationManager.BaseUri);
            // Scheme, host and port are compared case-insensitively; paths are ignored.
            if (Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            return target.ToString();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until Content is supplied.
            if (Content != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "cs-content-delete", true);
                builder.OpenComponent<CsGrid>(2);
                builder.AddAttribute(3, "RowGap", "2.5rem");
                builder.AddAttribute(4, "TabpRowGap", "2.5rem");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildGridContent);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private void BuildGridContent(RenderTreeBuilder builder)
        {
            if (!ItemDeleted)
            {
                // A null Id or Guid.Empty counts as still loading.
                if (Content != null && Content.Id.HasValue && Content.Id.GetValueOrDefault() != Guid.Empty)
                {
                    AddGridItem(builder, 10, BuildConfirmation);
                    AddGridItem(builder, 20, BuildButtons);
                }
                else
                {
                    AddGridItem(builder, 30, loading =>
                        loading.AddMarkupContent(0, "<div class=\"loading\"><p><i class=\"fal fa-sync fa-spin\"></i></p></div>"));
                }
            }
            else
            {
                AddGridItem(builder, 40, BuildDeletedNotice);
            }

            // The error paragraph is added after whichever state is shown, so a failed delete
            // keeps the buttons and shows the message below them.
            if (Halide.Strings.HasValue(errorMessage))
            {
                AddGridItem(builder, 50, error =>
                {
                    error.OpenElement(0, "p");
                    error.AddAttribute(1, "sf-error", true);
                    error.AddContent(2, errorMessage);
                    error.CloseElement();
                });
            }
        }

        private void BuildConfirmation(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsHeading>(0);
            builder.AddAttribute(1, "ShowBottomMargin", Content.Id.HasValue);
            builder.AddAttribute(2, "HeadingTag", "h1");
            builder.AddAttribute(3, "HeadingText", "Delete &ldquo;" + Content.GetName() + "&rdquo;?");
            builder.CloseComponent();

            if (Content.Id.HasValue)
            {
                builder.OpenElement(4, "p");
                builder.AddContent(5, "Are you sure you want to ");
                builder.AddMarkupContent(6, "<strong>permanently delete</strong> this ");
                // Uses the runtime type name lowercased, so an EditableContent instance reads
                // "editablecontent".
                builder.AddContent(7, Content.GetType().Name.ToLower());
                builder.AddContent(8, "?");
                builder.CloseElement();
            }
        }

        private void BuildButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "TabpCols", "min-content min-content");
            builder.AddAttribute(2, "RowGap", "1rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttons =>
            {
                // The class reads "delete error" after a failure, "delete active" during a delete
                // and "delete" otherwise; the error state takes priority.
                AddGridItem(buttons, 10, item => AddButton(item, DeleteContent,
                    "delete" + (DeletingError ? " error" : (Deleting ? " active" : "")),
                    "Yes, delete this item", button => DeleteButton = button));
                // The cancel button gets the "disabled" class only while a delete is running.
                AddGridItem(buttons, 20, item => AddButton(item, Cancel,
                    Deleting ? "disabled" : "",
                    "No, cancel", button => CancelButton = button));
            }));
            builder.CloseComponent();
        }

        private static void BuildDeletedNotice(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsHeading>(0);
            builder.AddAttribute(1, "ShowBottomMargin", true);
            builder.AddAttribute(2, "HeadingTag", "h1");
            builder.AddAttribute(3, "HeadingText", "Item Is Deleted");
            builder.CloseComponent();
            builder.AddMarkupContent(4, "<p>This item has been banished to the land of wind and ghosts.</p>");
        }

        /// <summary>
        /// The EventCallback is bound to this component, so it re-renders after each click handler
        /// finishes; capture stores the rendered CsButton.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, Func<Task> onClick, string buttonClass, string label, Action<CsButton> capture)
        {
            builder.OpenComponent<CsButton>(0);
            builder.AddAttribute(1, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "ButtonClass", buttonClass);
            builder.AddAttribute(3, "DefaultLabel", label);
            builder.AddComponentReferenceCapture(4, value => capture((CsButton)value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses both sequence and sequence + 1, so callers space their sequence numbers by 10 to
        /// keep them distinct within one builder.
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, int sequence, RenderFragment childContent)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", childContent);
            builder.CloseComponent();
        }
    }
}
