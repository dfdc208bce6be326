/*
 * Shows a confirmation page for deleting one piece of course content and performs the delete when
 * the user confirms. Until OnAfterRenderAsync has advanced the renderLoading gate to 2,
 * BuildRenderTree shows only a loading indicator; after that it shows the prompt with a delete
 * button and a cancel button. DeleteContent sends the delete request and drops cached entries for
 * the item and its parent. It then updates the optional course tree from the parent component and
 * navigates to the course list for a top-level item, or to the parent's edit page otherwise. The
 * Deleting, ItemDeleted and errorMessage fields are shared between the handlers and
 * BuildRenderTree, which reads them to choose button classes and which panel to show.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fynydd.Halide;

using Garmerio.Components;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Components.Navigation;
using Garmerio.Core.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Models;
using Garmerio.Services;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CourseContentDeleteComponent : ComponentBase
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
        protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// The item being deleted. Its Id, ParentId, Name and runtime type drive the cache keys,
        /// the navigation target and the prompt text.
        /// </summary>
        [Parameter]
        public EditableContent CourseContent { get; set; }

        /// <summary>
        /// Passed to Guid.Parse when edit URLs are built, so it must be a GUID string whenever a
        /// child item is deleted or Cancel is clicked.
        /// </summary>
        [Parameter]
        public string CourseId { get; set; }

        /// <summary>
        /// Optional. When null, DeleteContent skips the tree update and still navigates.
        /// </summary>
        [Parameter]
        public CourseTreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Placeholder instances until the reference captures in BuildRenderTree replace them with
        /// the rendered buttons. SetButtonState calls act on whichever instance is current.
        /// </summary>
        private SfButtonComponent DeleteButton = new SfButtonComponent();
        private SfButtonComponent CancelButton = new SfButtonComponent();

        /// <summary>
        /// Becomes true only after a successful delete. From then on BuildRenderTree shows the
        /// deleted message instead of the prompt.
        /// </summary>
        private bool ItemDeleted { get; set; } = false;
        /// <summary>
        /// True while a request is in flight. It blocks repeat deletes and Cancel, and adds the
        /// "active" and "disabled" button classes.
        /// </summary>
        private bool Deleting { get; set; } = false;
        private bool DeletingError { get; set; } = false;

        /// <summary>
        /// Empty means no error row is rendered. Any non-empty value is shown below the main panel
        /// as plain text.
        /// </summary>
        private string errorMessage = "";

        /// <summary>
        /// Guarded by Deleting so that repeated clicks while a request is in flight do nothing.
        /// Deleting is reset after a failed attempt, so the delete can be retried or cancelled.
        /// </summary>
        private async Task DeleteContent()
        {
            if (!Deleting)
            {
                Deleting = true;
                // Starts as NotImplemented, a non-OK status, until the real response replaces it.
                HttpResponseMessage statusResult = new HttpResponseMessage();

                statusResult.StatusCode = System.Net.HttpStatusCode.NotImplemented;

                // Switches the button to its busy label before the request starts. The callback
                // re-renders this component so the change appears.
                await StateService.SetButtonState(DeleteButton, "Deleting...", "busy", () => {
                    StateHasChanged();
                });

                try
                {
                    Console.WriteLine("Deleting item");

                    // The route is built from the name of the API CourseContent model type, not
                    // from the runtime type of the parameter, together with the item's Id.
                    statusResult = await DataService.DeleteAsync(
                        APIRouteService.ContentUrl(typeof(Garmerio.API.Models.Content.CourseContent).Name, CourseContent.Id)
                    );

                    // Only status 200 counts as success. For example, a 404 falls to the else
                    // branch and sets "Could not delete the content (NotFound)".
                    if (statusResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Drops the StateService cache entries keyed by the item's Id string and,
                        // when the item has a parent, by the parent's Id string.
                        await StateService.CacheRemove(CourseContent.Id.ToString());
                        if (CourseContent.ParentId != null)
                        {
                            await StateService.CacheRemove(CourseContent.ParentId.ToString());
                        }

                        await StateService.SetButtonState(DeleteButton, "Content Deleted", "done", () => {
                            StateHasChanged();
                        });

                        // Keeps the "Content Deleted" label visible for one second before the
                        // button is reset to its default.
                        await Task.Delay(1000);

                        await StateService.SetButtonState(DeleteButton, () => {
                            StateHasChanged();
                        });

                        // Set before navigating, so the check after the try block does not clear
                        // Deleting. Both buttons stay locked, and the next render shows the
                        // deleted message.
                        ItemDeleted = true;

                        // An item with no parent is top-level. The whole courseContent cache is
                        // purged and the user returns to the course list.
                        if (CourseContent.ParentId == null)
                        {
                            await DataService.CachePurge("courseContent");
                            NavigationManager.NavigateTo(ClientRouteService.CourseListUrl(), false);
                        }
                        else
                        {
                            // For a child item only its own courseContent entry is removed.
                            // Id.Value throws if Id is null, and the catch below turns that into
                            // an error message.
                            await DataService.CacheRemove("courseContent", CourseContent.Id.Value.ToString());

                            if (TreeComponent != null)
                            {
                                // Removes the node from the displayed tree and selects the parent.
                                // UpdateTreeState is called after both tree changes are made.
                                TreeComponent.DeleteItemByContentId(TreeComponent.CourseBranch, CourseContent.Id.Value);
                                TreeComponent.SetCurrentPageId(CourseContent.ParentId);
                                StateService.UpdateTreeState();
                            }

                            // Goes to the parent's edit page, passing ParentId as both the second
                            // and the third route argument.
                            NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(CourseId), CourseContent.ParentId, CourseContent.ParentId), false);
                        }

                        
                    }
                    else
                    {
                        errorMessage = "Could not delete the content (" + statusResult.StatusCode.ToString() + ")";
                    }
                }
                catch (Exception ex)
                {
                    // Network or parsing failures end up here; the message is shown.
                    errorMessage = "Could not delete the content; " + ex.Message;
                }

                // Runs after a non-OK status or a caught exception. It clears Deleting and
                // restores the button's default state, so the user can retry or cancel.
                if (!ItemDeleted)
                {
                    Deleting = false;
                    await StateService.SetButtonState(DeleteButton, () => {
                        StateHasChanged();
                    });
                }
            }

            await Task.FromResult(0);
        }

        private async Task Cancel()
        {
            if (!Deleting)
            {
                // Ignored while a delete is in flight. For a Course the last route argument is
                // null; for any other item it is the item's own Id, returning to its edit page.
                NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(CourseId), CourseContent.ParentId, CourseContent is Course ? null : CourseContent.Id), false);
            }

            await Task.FromResult(0);
        }

        /// <summary>
        /// Holds 0, 1 or 2. BuildRenderTree draws content only at 2. A typical trace: the first
        /// render runs at 0 and sets 1 with a re-render. The next after-render sets 2, checks
        /// authentication and re-renders with content.
        /// </summary>
        private int renderLoading = 0;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // States 0 and 1 proceed on any render, so the gate also advances after a parameter
            // change rewinds it.
            if (renderLoading == 0 || renderLoading == 1)
            {
                if (renderLoading == 0)
                {
                    // Requests another render so that OnAfterRenderAsync runs again and can move
                    // the gate from 1 to 2.
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // Set to 2 before the authentication await. Any render that happens during the
                    // await already draws content, and later after-renders do not enter this
                    // branch again.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated();
                    // If the user is not authenticated, ContentLoading is left unchanged and no
                    // extra render is requested here.
                    if (StateService.IsAuthenticated)
                    {
                        StateService.ContentLoading = false;
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            Console.WriteLine("CourseContentDeleteComponent => SetParametersAsync()");
            // Any parameter change rewinds the gate to 0. BuildRenderTree then shows the loading
            // indicator until OnAfterRenderAsync advances the gate again.
            renderLoading = 0;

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
            // Requires both the gate at 2 and a supplied CourseContent. Either one missing keeps
            // the loading component on screen.
            if (renderLoading == 2 && CourseContent != null)
            {
                // Sequence numbers are fixed per source position so that Blazor's diff can match
                // elements across renders. New elements need their own unused numbers.
                builder.OpenComponent<SfGridComponent>(0);
                builder.AddAttribute(1, "RowGap", "2.5rem");
                builder.AddAttribute(2, "TabpRowGap", "2.5rem");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    if (!ItemDeleted)
                    {
                        // An item without a non-empty Id gets a spinner instead of the prompt, so
                        // no delete button is offered.
                        if (CourseContent != null && CourseContent.Id.HasValue && CourseContent.Id.Value != Guid.Empty)
                        {
                            gridBuilder.OpenComponent<SfGridItemComponent>(4);
                            gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenElement(6, "h1");
                                itemBuilder.AddContent(7, "Delete “");
                                itemBuilder.AddContent(8, CourseContent.Name);
                                itemBuilder.AddContent(9, "”?");
                                itemBuilder.CloseElement();

                                itemBuilder.OpenElement(10, "p");
                                itemBuilder.AddContent(11, "Are you sure you want to ");
                                itemBuilder.AddMarkupContent(12, "<strong>permanently delete</strong> this ");
                                // Uses the runtime type name in lower case; for a Course instance
                                // this reads "course".
                                itemBuilder.AddContent(13, CourseContent.GetType().Name.ToLower());
                                itemBuilder.AddContent(14, " and everything inside of it?");
                                itemBuilder.CloseElement();
                            }));
                            gridBuilder.CloseComponent();

                            gridBuilder.OpenComponent<SfGridItemComponent>(15);
                            gridBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.OpenComponent<SfButtonComponent>(17);
                                // Every click reaches DeleteContent, which ignores clicks made
                                // while Deleting is true.
                                itemBuilder.AddAttribute(18, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteContent));
                                // Gives "delete error" when DeletingError is set, otherwise
                                // "delete active" while deleting, otherwise just "delete".
                                itemBuilder.AddAttribute(19, "ButtonClass", "delete" + (DeletingError ? " error" : Deleting ? " active" : ""));
                                itemBuilder.AddAttribute(20, "DefaultLabel", "Yes, delete this item");
                                // Captures the rendered button so that SetButtonState changes the
                                // instance the user actually sees.
                                itemBuilder.AddComponentReferenceCapture(21, value => DeleteButton = (SfButtonComponent)value);
                                itemBuilder.CloseComponent();

                                itemBuilder.OpenComponent<SfButtonComponent>(22);
                                itemBuilder.AddAttribute(23, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                                // Adds the disabled class while deleting. Cancel also checks
                                // Deleting itself, so a click in that state does nothing.
                                itemBuilder.AddAttribute(24, "ButtonClass", Deleting ? "disabled" : "");
                                itemBuilder.AddAttribute(25, "DefaultLabel", "No, cancel");
                                itemBuilder.AddComponentReferenceCapture(26, value => CancelButton = (SfButtonComponent)value);
                                itemBuilder.CloseComponent();
                            }));
                            gridBuilder.CloseComponent();
                        }
                        else
                        {
                            gridBuilder.OpenComponent<SfGridItemComponent>(27);
                            gridBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.AddMarkupContent(29, "<div class=\"loading\"><p><i class=\"fal fa-sync fa-spin\"></i></p></div>");
                            }));
                            gridBuilder.CloseComponent();
                        }
                    }
                    else
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(30);
                        gridBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            // Replaces the prompt after a successful delete and stays visible
                            // until navigation moves away.
                            itemBuilder.AddMarkupContent(32, "<h1>Item Is Deleted.</h1>");
                            itemBuilder.AddMarkupContent(33, "<p>This item has been banished to the land of wind and ghosts.</p>");
                        }));
                        gridBuilder.CloseComponent();
                    }

                    // Rendered below whichever panel is shown, including the deleted message.
                    // AddContent inserts the message as text, not markup.
                    if (Strings.HasValue(errorMessage))
                    {
                        gridBuilder.OpenComponent<SfGridItemComponent>(34);
                        gridBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenElement(36, "p");
                            itemBuilder.AddAttribute(37, "sf-error", true);
                            itemBuilder.AddContent(38, errorMessage);
                            itemBuilder.CloseElement();
                        }));
                        gridBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                // Shown until both the gate and CourseContent allow content, including after every
                // parameter update.
                builder.OpenComponent<LoadingComponent>(39);
                builder.AddAttribute(40, "NoPadding", true);
                builder.CloseComponent();
            }
        }
    }
}
