/*
 * Lets an editor reorder course content by drag and drop, then posts the new order. Drag events
 * hold the dragged item in dragUnit until OnDrop moves its SortOrder next to the target, while JS
 * interop toggles an "active" class on drop zone elements. Save posts the whole content, and on
 * success copies child sort orders into the tree component, purges the cache, reloads the tree and
 * navigates to the edit page. A render counter, reset on each parameter set, runs the
 * authentication check on the second render afterwards.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.Backoffice.Editor.Unit;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Linq;
using Garmerio.Components.FormInput;
using System.Threading.Tasks;
using Garmerio.Services;
using Garmerio.API.Models.Response;
using Garmerio.Components.Navigation;

namespace Garmerio.Components.Backoffice.Editor {
    public partial class CourseContentSortComponent : ComponentBase {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public string CourseId { get; set; }

        [Parameter]
        public EditableContent CourseContent { get; set; }

        [Parameter]
        public CourseTreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Render phase: 0 after parameters are set, 1 after the first render requested another, 2
        /// once the authentication check has started.
        /// </summary>
        private int renderLoading = 0;
        public string itemTypeName { get; set; } = "";

        private SfButtonComponent SaveButton = new SfButtonComponent();

        private bool Saving { get; set; }
        private bool SavingError { get; set; }

        private CourseContent dragUnit { get; set; }

        public async Task OnDragStart(CourseContent item) {
            // Takes the item of each new drag start, so a drag that ended without a drop does not
            // keep its item held.
            if (dragUnit != item) {
                dragUnit = item;
                System.Console.WriteLine("DRAG START - " + item.Name);
            }
            await Task.FromResult(default(object));
        }

        public async Task OnDragEnd(CourseContent item) {
            if (dragUnit != null) {
                System.Console.WriteLine("DRAG END - " + dragUnit.Name + " onto " + item.Name);
            }
            await Task.FromResult(default(object));
        }


        public async Task OnDragEnter(CourseContent item, string position) {
            // Element ids join the item id and the position, such as "{id}-bottom", so each drop
            // zone of an item is highlighted separately.
            await JS.InvokeVoidAsync("SfHelpers.addClassById", item.Id.ToString() + "-" + position, "active");
        }

        public async Task OnDragLeave(CourseContent item, string position) {
            await JS.InvokeVoidAsync("SfHelpers.removeClassById", item.Id.ToString() + "-" + position, "active");
        }


        public async Task OnDrop(CourseContent item, string position) {
            // Removes the highlight that OnDragEnter added to this zone before the drop is
            // handled.
            await JS.InvokeVoidAsync("SfHelpers.removeClassById", item.Id.ToString() + "-" + position, "active");

            System.Console.WriteLine("DROPPING "+dragUnit?.Name+" ONTO "+item.Name);

            if (dragUnit != null) {
                System.Console.WriteLine("DROPPED " + dragUnit.Name + " ONTO " + item.Name);

                // Dropping an item onto itself leaves its order unchanged but still clears the
                // drag.
                if(dragUnit.Id != item.Id) {

                    // Places the dragged item 5 past or before the target: target 20 gives 25 for
                    // "bottom" and 15 for any other position. Only the in-memory SortOrder changes
                    // until Save posts it.
                    if(position == "bottom") {
                        dragUnit.SortOrder = item.SortOrder + 5;
                    } else {
                        dragUnit.SortOrder = item.SortOrder - 5;
                    }
                }


                // Cleared once the drop has used it.
                dragUnit = null;

                StateHasChanged();
            }
        }

        private async Task Save() {

            // Further clicks are ignored while a save is in progress.
            if(!Saving) {
                // Placeholder status, replaced by the post's response.
                APIResponse response = new APIResponse {
                    Status = new Status {
                        Code = 0,
                        Message = "Request failed after initialization"
                    }
                };

                Saving = true;
                SavingError = false;
                await StateService.SetButtonState(SaveButton, "Saving Sort Order...", "busy", () => { StateHasChanged(); });
                await Task.Delay(1000);

                // Posts to the "Course" route when the content is a Course, otherwise to "Lesson".
                // Progress updates the button label, so 40 shows "Saving Sort 40%" and 0 shows
                // "Saving Sort".
                response = await DataService.PostAsync($"{APIRouteService.ContentUrl(CourseContent is Course ? "Course" : "Lesson")}",
                    CourseContent, setResult: true,
                    onPercentProcessed: async (pct) => { await StateService.SetButtonState(SaveButton, $"Saving Sort{(pct == 0 ? "" : " " + pct.ToString() + "%")}", "busy", () => { StateHasChanged(); }); });
                if (response.Status.Code == 200) {
                    // Only when the content's runtime type derives from CourseContent are its
                    // children's sort orders copied onto the tree items with the same id in
                    // CourseBranch.
                    if (CourseContent.GetType().IsSubclassOf(typeof(CourseContent))) {
                        foreach (CourseContent child in ((CourseContent)CourseContent).Children.OrderBy(c => c.SortOrder)) {
                            TreeComponent.GetItemById(TreeComponent.CourseBranch, (Guid)child.Id).SortOrder = child.SortOrder;
                        }
                    }
                    // Purges the "courseContent" cache entry, then reloads the tree and re-expands
                    // it to the current page.
                    await DataService.CachePurge("courseContent");
                    await TreeComponent.ReloadCourse();
                    await TreeComponent.ExpandToCurrentPage();
                    // A Course passes null as the content id to the edit URL, so only its parent
                    // id is used; a lesson passes its own id.
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(CourseId), CourseContent.ParentId, CourseContent is Course ? null : CourseContent.Id),false);
                } else {
                    // Any status other than 200 is logged, and SavingError stops the saved label
                    // from showing.
                    System.Console.WriteLine($"POST Error {response.Status.Code} - {response.Status.Message}");
                    SavingError = true;
                }
                // The saved label shows only after a successful post; either way the button then
                // returns to its normal state.
                if (!SavingError) {
                    await StateService.SetButtonState(SaveButton, "Sort Order Saved", "done", () => { StateHasChanged(); });
                    await Task.Delay(1000);
                }
                // This overload returns the button to its default state.
                await StateService.SetButtonState(SaveButton, () => { StateHasChanged(); });
                Saving = false;
                StateHasChanged();
            }
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            // The first render after a parameter change only requests another render. The second
            // moves to phase 2, so the authentication check runs once per parameter set.
            if (renderLoading == 0 || renderLoading == 1) {
                if (renderLoading == 0) {
                    StateHasChanged();
                    renderLoading = 1;
                } else if (renderLoading == 1) {
                    renderLoading = 2;

                    // ContentLoading is cleared only when the user is authenticated.
                    await StateService.EnsureUserAuthenticated(false);
                    if (StateService.IsAuthenticated) {
                        StateService.ContentLoading = false;
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters) {
            // Resetting the phase makes every parameter change repeat the two-render sequence in
            // OnAfterRenderAsync.
            renderLoading = 0;
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
        }
    }
}
