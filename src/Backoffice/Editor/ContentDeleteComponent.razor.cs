/*
 * Shows a confirmation screen for permanently deleting an editable content item, and performs the
 * delete when the user confirms. The delete button runs DeleteContent. That method sends an HTTP
 * delete through the data service and moves the button through busy, done and reset states via the
 * state service. It then clears cached copies of the item and its parent and navigates away. The
 * Deleting, ItemDeleted and errorMessage fields are shared between the click handlers and
 * rendering: they block repeat clicks and mid-delete cancellation, swap in a deleted notice, and
 * surface failures. Top-level items return to the course list, while child items are pruned from
 * the supplied tree and return to their parent's editor.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Net;
using System.Threading.Tasks;


namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// Confirmation component whose render output depends on Content plus the three private state
    /// flags below.
    /// </summary>
    public class ContentDeleteComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// The item to delete; nothing renders while it is null, and its Id, ParentId and Name
        /// drive both the request and the navigation targets.
        /// </summary>
        [Parameter] public EditableContent Content { get; set; }
        /// <summary>
        /// Passed to Guid.Parse in both navigation paths, so it must be a parseable Guid string by
        /// the time either handler navigates.
        /// </summary>
        [Parameter] public string RootContentId { get; set; }
        /// <summary>
        /// Optional; when null, a child deletion still clears caches and navigates but leaves the
        /// tree object untouched.
        /// </summary>
        [Parameter] public TreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Preset instances give SetButtonState an object to work on; the reference captures in the
        /// render tree replace them with the rendered buttons.
        /// </summary>
        protected SfButtonComponent DeleteButton = new();
        protected SfButtonComponent CancelButton = new();

        /// <summary>
        /// ItemDeleted swaps the whole view to the deleted notice, and Deleting blocks re-entry and
        /// Cancel; DeletingError is only read when building the delete button's class.
        /// </summary>
        private bool ItemDeleted { get; set; }
        private bool Deleting { get; set; }
        private bool DeletingError { get; set; }
        private string errorMessage = "";


        /// <summary>
        /// Runs the whole delete sequence; every exit path except success clears Deleting again, so
        /// the user can retry or cancel.
        /// </summary>
        private async Task DeleteContent()
        {
            // Ignores clicks that arrive while a delete is already in flight.
            if (!this.Deleting)
            {
                this.Deleting = true;
                // Starts from a NotImplemented response so deleteResult is never null; DeleteAsync
                // normally replaces it, and the catch block handles the case where it throws.
                var deleteResult = new System.Net.Http.HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.NotImplemented
                };

                // The callback re-renders so the busy label appears before the request starts.
                await this.StateService.SetButtonState(this.DeleteButton, "Deleting...", "busy",
                    new Action(() =>
                    {
                        this.StateHasChanged();
                    }));

                try
                {
                    System.Console.WriteLine("Deleting item");
                    // The route's type segment is always the CourseContent type name, whatever
                    // runtime type Content has, combined with the item's Id.
                    deleteResult = await this.DataService.DeleteAsync(
                                   APIRouteService.ContentUrl(typeof(CourseContent).Name, this.Content.Id));

                    // Only 200 counts as success; a 204, for example, falls to the else branch and
                    // yields "Could not delete the content (NoContent)".
                    if (deleteResult.StatusCode == HttpStatusCode.OK)
                    {
                        // cache removals
                        await this.StateService.CacheRemove(Content.Id.ToString());

                        // remove parent cache if item has a parent
                        if (Content.ParentId is not null)
                            await this.StateService.CacheRemove(Content.ParentId.ToString());

                        // update button to done
                        await this.StateService.SetButtonState(this.DeleteButton, "Content Deleted", "done",
                            new Action(() =>
                            {
                                this.StateHasChanged();
                            }));

                        // give user time to read delete message
                        await Task.Delay(1000);
                        // After the one-second pause the label-less overload is applied, before
                        // ItemDeleted switches the view away from the buttons.
                        await this.StateService.SetButtonState(this.DeleteButton, new Action(() =>
                        {
                            this.StateHasChanged();
                        }));

                        // mark as deleted so UI shows deleted state
                        this.ItemDeleted = true;

                        // A null ParentId marks a top-level item: the whole courseContent cache is
                        // purged and the user leaves for the list. Otherwise only this entry is
                        // removed and the user returns to the parent.
                        if (Content.ParentId is null)
                        {
                            // purge cache so tree node removal is reflected
                            await this.DataService.CachePurge("courseContent");

                            // redirect to list
                            NavigationManager.NavigateTo(this.ClientRouteService.CourseListUrl());
                        }
                        else
                        {
                            // delete just deleted item
                            await this.DataService.CacheRemove("courseContent", this.Content.Id.Value.ToString());

                            // delete item from tree object
                            if (this.TreeComponent is not null)
                            {
                                // Removes the node starting from the tree's root, selects the
                                // parent as the current page, and then notifies the state service
                                // so the tree re-renders.
                                this.TreeComponent.DeleteItemByContentId(this.TreeComponent.RootContent, this.Content.Id.Value);

                                TreeComponent.SetCurrentPageId(Content.ParentId);

                                StateService.UpdateTreeState();
                            }

                            // redirect to parent
                            NavigationManager.NavigateTo(this.ClientRouteService.EditUrl(Guid.Parse(this.RootContentId), this.Content.ParentId, this.Content.ParentId));
                        }
                    }
                    else
                    {
                        // Non-OK statuses leave ItemDeleted false, so the reset block below
                        // re-enables the buttons.
                        this.errorMessage = $"Could not delete the content ({deleteResult.StatusCode.ToString()})";
                    }
                }
                catch (Exception ex)
                {
                    // Network or parsing failures end up here with the exception text shown,
                    // instead of propagating out of the click handler.
                    this.errorMessage = $"Could not delete the content; {ex.Message}";
                }

                // Runs after both failure paths; on success the view has already switched and
                // navigation has started, so the button is left alone.
                if (!this.ItemDeleted)
                {
                    this.Deleting = false;
                    await this.StateService.SetButtonState(this.DeleteButton, new Action(() =>
                    {
                        this.StateHasChanged();
                    }));
                }
            }

            // Completes immediately and has no effect on the result.
            await Task.FromResult(0);
        }

        /// <summary>
        /// Returns to the editor without deleting; clicks while a delete is running do nothing.
        /// </summary>
        private async Task Cancel()
        {
            // The Id is compared to RootContentId as strings, so a match requires the same
            // lowercase hyphenated form Guid.ToString produces; on a match the root item gets null
            // as the third argument.
            if (!Deleting)
                NavigationManager.NavigateTo(ClientRouteService.EditUrl(
                    Guid.Parse(RootContentId),
                    Content.ParentId,
                    Content.Id.ToString() == RootContentId ? null : Content.Id));

            await Task.FromResult(0);
        }


        /// <summary>
        /// Emits nothing until Content is set; the sequence numbers are fixed constants that Blazor
        /// uses to diff successive renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (this.Content is not null)
            {
                __builder.OpenComponent<SfGridComponent>(0);
                __builder.AddAttribute(1, "RowGap", "2.5rem");
                __builder.AddAttribute(2, "TabpRowGap", "2.5rem");
                __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    // Picks one of three views: confirmation, loading spinner, or deleted notice.
                    if (!ItemDeleted)
                    {
                        // A null or empty Id means the item is not loaded yet, so the spinner
                        // branch is taken.
                        if (this.Content is not null && Content.Id is not null && !Content.Id.Equals(Guid.Empty))
                        {
                            __builder2.OpenComponent<SfGridItemComponent>(4);
                            __builder2.AddAttribute(5, "ChildContent", (RenderFragment)((__builder3) =>
                            {
                                __builder3.OpenElement(6, "h1");
                                __builder3.AddContent(7, "Delete “");
                                __builder3.AddContent(8, Content.Name);
                                __builder3.AddContent(9, "”?");
                                __builder3.CloseElement();
                                if (Content.Id is not null)
                                {
                                    __builder3.OpenElement(10, "p");
                                    __builder3.AddContent(11, "Are you sure you want to ");
                                    __builder3.AddMarkupContent(12, "<strong>permanently delete</strong> this ");
                                    // Shows the runtime type name lowercased, so a CourseContent
                                    // instance reads as "coursecontent".
                                    __builder3.AddContent(13, this.Content.GetType().Name.ToLower());
                                    __builder3.AddContent(14, " and everything inside of it?");
                                    __builder3.CloseElement();
                                }
                            }
                            ));
                            __builder2.CloseComponent();
                            __builder2.AddMarkupContent(15, "\r\n                ");
                            __builder2.OpenComponent<SfGridItemComponent>(16);
                            __builder2.AddAttribute(17, "ChildContent", (RenderFragment)((__builder3) =>
                            {
                                __builder3.OpenComponent<SfButtonComponent>(18);
                                __builder3.AddAttribute(19, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DeleteContent)));
                                // Produces "delete error", "delete active" or plain "delete";
                                // DeletingError takes precedence over Deleting.
                                __builder3.AddAttribute(20, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("delete" + (DeletingError ? " error" : Deleting ? " active" : "")));
                                __builder3.AddAttribute(21, "DefaultLabel", "Yes, delete this item");
                                // Keeps DeleteButton pointing at the rendered instance, so
                                // DeleteContent's state changes reach the visible button.
                                __builder3.AddComponentReferenceCapture(22, (__value) =>
                                {
                                    DeleteButton = (SfButtonComponent)__value;
                                }
                                );
                                __builder3.CloseComponent();
                                __builder3.AddMarkupContent(23, "\r\n                    ");
                                __builder3.OpenComponent<SfButtonComponent>(24);
                                __builder3.AddAttribute(25, "OnClickEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel)));
                                // Marks Cancel as disabled during a delete, matching the guard
                                // inside Cancel itself.
                                __builder3.AddAttribute(26, "ButtonClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Deleting ? "disabled" : ""));
                                __builder3.AddAttribute(27, "DefaultLabel", "No, cancel");
                                __builder3.AddComponentReferenceCapture(28, (__value) =>
                                {
                                    CancelButton = (SfButtonComponent)__value;
                                }
                                );
                                __builder3.CloseComponent();
                            }
                            ));
                            __builder2.CloseComponent();
                        }
                        else
                        {
                            __builder2.OpenComponent<SfGridItemComponent>(29);
                            __builder2.AddAttribute(30, "ChildContent", (RenderFragment)((__builder3) =>
                            {
                                __builder3.AddMarkupContent(31, "<div class=\"loading\"><p><i class=\"fal fa-sync fa-spin\"></i></p></div>");
                            }
                            ));
                            __builder2.CloseComponent();
                        }
                    }
                    else
                    {
                        __builder2.OpenComponent<SfGridItemComponent>(32);
                        __builder2.AddAttribute(33, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            // Shown once ItemDeleted is set, which happens just before navigation
                            // away.
                            __builder3.AddMarkupContent(34, "<h1>Item Is Deleted.</h1>\r\n                ");
                            __builder3.AddMarkupContent(35, "<p>This item has been banished to the land of wind and ghosts.</p>");
                        }
                        ));
                        __builder2.CloseComponent();
                    }

                    // The error block renders beneath whichever view is active, so a failure
                    // message stays visible next to the re-enabled buttons.
                    if (this.errorMessage.HasValue())
                    {
                        __builder2.OpenComponent<SfGridItemComponent>(36);
                        __builder2.AddAttribute(37, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            // render error
                            __builder3.OpenElement(38, "p");
                            // A true boolean value makes Blazor write sf-error as a bare attribute
                            // on the paragraph.
                            __builder3.AddAttribute(39, "sf-error", true);
                            __builder3.AddContent(40, this.errorMessage);
                            __builder3.CloseElement();
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                }
                ));
                __builder.CloseComponent();
            }
        }
    }
}
