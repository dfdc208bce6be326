/*
 * Lets an editor pick an earlier saved version of a course or course item and revert to it. After
 * parameters are set, OnAfterRenderAsync moves renderLoading from 0 to 2 over two renders, checks
 * authentication and fetches the versions into courseContentVersions. The render code in the other
 * partial file turns that list into a radio list. Save reads the chosen version from that radio
 * list and calls the revert endpoint, showing progress through the save button's states in
 * StateService. It then updates the course tree and navigates back to the editor. Cancel navigates
 * back without reverting, but only while no save is running.
 */
using Garmerio.Models;
using Garmerio.Core.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.Navigation;
using Garmerio.Components.FormInput;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Garmerio.API.Models.StatusCodes;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CourseContentVersionsComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// Course id as a string; loading requires it to pass IsGuid, and Cancel and the non-course
        /// branch of Save parse it with Guid.Parse.
        /// </summary>
        [Parameter] public string CourseId { get; set; }
        /// <summary>
        /// The item whose versions are listed; when it is a Course, Save purges the cache and
        /// reloads the whole tree instead of resyncing one branch.
        /// </summary>
        [Parameter] public EditableContent CourseContent { get; set; }
        /// <summary>
        /// Optional tree to update after a revert; Save checks it for null before using it.
        /// </summary>
        [Parameter] public CourseTreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Filled by the component reference captured in RenderVersions; its Value holds the
        /// selected radio's version, and Save treats a null Value as no choice.
        /// </summary>
        private SfRadioListComponent VersionsList { get; set; }

        /// <summary>
        /// True while Save runs; a second click returns early, and the buttons render as active and
        /// disabled.
        /// </summary>
        private bool Saving { get; set; }
        /// <summary>
        /// Set after a failed revert so the save button renders with the error class until Save
        /// clears it.
        /// </summary>
        private bool SavingError { get; set; }
        /// <summary>
        /// Load stage: 0 before the first render, 1 after it, 2 once versions are requested;
        /// BuildRenderTree shows the grid only at 2.
        /// </summary>
        private int renderLoading = 0;
        /// <summary>
        /// Id of the item the current list was fetched for; compared with CourseContent.Id to
        /// decide whether to fetch again.
        /// </summary>
        private Guid? versionsContentId;
 
        /// <summary>
        /// Created in OnInitializedAsync, so it exists before OnAfterRenderAsync calls Any on it.
        /// </summary>
        private List<DataEntity> courseContentVersions { get; set; }

        protected async Task Save()
        {
            // A missing choice sets the message and returns before Saving is set, so the buttons
            // stay usable.
            if (VersionsList?.Value == null) { errorMessage = "<sf-row sf-error><strong>Please choose a version.</strong></span></sf-row>"; return; }
            if (Saving) { return; }

            APIResponse apiResponse = new APIResponse();
            // Set before the first await, so a click during the request returns at the check
            // above.
            Saving = true;

            // Init API Response
            apiResponse.Status = new Status()
            {
                Code = 0,
                Message = "Request failed after initialization"
            };

            // Set Save Button State
            await this.StateService.SetButtonState(this.SaveButton, "Reverting Content...", "busy", () => { StateHasChanged(); });

            // for demo purpose, force sleep
            await Task.Delay(1000);
            
            // API Call 
            apiResponse = await DataService.GetAsync(APIRouteService.RevertToVersionUrl(CourseContent.Id.Value, VersionsList.Value));
            
            // Response
            if (apiResponse.Status.Code == 200)
            {
                // Set SaveButton State
                await this.StateService.SetButtonState(this.SaveButton, "Content Reverted", "done", () => { StateHasChanged(); });

                // Reverting a whole course purges the cached course content before the tree is
                // reloaded and the course root edit page is opened with no parent or item id.
                if (this.CourseContent is Course)
                {
                    await this.DataService.CachePurge("courseContent");
                    if (this.TreeComponent != null) { await this.TreeComponent.ReloadCourse(); }
                    this.NavigationManager.NavigateTo(this.ClientRouteService.EditUrl(this.CourseContent.Id.Value, null, null), false);
                }
                else
                {
                    if (this.TreeComponent != null)
                    {
                        // The item is looked up first; only when it is in the tree is its parent
                        // found through its ParentId.
                        if (this.TreeComponent.GetItemById(this.TreeComponent.CourseBranch, this.CourseContent.Id.Value) != null)
                        {
                            CourseTreeItem temp = this.TreeComponent.GetItemById(this.TreeComponent.CourseBranch, this.TreeComponent.GetItemById(this.TreeComponent.CourseBranch, this.CourseContent.Id.Value).ParentId.Value);

                            if (temp != null)
                            {
                                // The reverted item is removed from the tree, and the parent's
                                // branch is then synced by the parent's Id.
                                this.TreeComponent.DeleteItemByContentId(this.TreeComponent.CourseBranch, this.CourseContent.Id.Value);
                                await this.TreeComponent.RunSync(temp.Id);
                            }
                        }
                    }
                    
                    // Returns to the item's own edit page, built from the course id, the item's
                    // parent and the item's id.
                    this.NavigationManager.NavigateTo(this.ClientRouteService.EditUrl(Guid.Parse(this.CourseId), this.CourseContent.ParentId, this.CourseContent.Id), false);
                }
            }
            else
            {
                // The API message is HTML-encoded because errorMessage is rendered as raw markup.
                errorMessage = "<sf-row sf-error><strong>There was an error during save:</strong> " + System.Net.WebUtility.HtmlEncode(apiResponse.Status.Message) + " (" + apiResponse.Status.Code + ")</span></sf-row>";
                this.SavingError = true;
                await this.StateService.SetButtonState(this.SaveButton, "Content Not Reverted", "error", () => { StateHasChanged(); });
            }

            // for demo purposes, force sleep
            await Task.Delay(1000);

            // If no changes, reset button
            await this.StateService.SetButtonState(this.SaveButton, () => { StateHasChanged(); });

            // Reset Flags
            this.SavingError = false;
            // Both flags are cleared after success and failure alike, once the button has been
            // reset.
            this.Saving = false;

            StateHasChanged();
        }

        protected async Task Cancel()
        {
            if (!this.Saving)
            {
                // For a Course the item id is passed as null, so the course-level edit page opens;
                // while a save runs, nothing happens.
                this.NavigationManager.NavigateTo(this.ClientRouteService.EditUrl(Guid.Parse(this.CourseId), this.CourseContent.ParentId, this.CourseContent is API.Models.Content.Course ? null : this.CourseContent.Id), false);
            }

            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// Loads the version list over two renders. The first render only sets renderLoading to 1
        /// and asks for another render. The second render sets it to 2 and fetches the versions.
        /// A value of 2 stops further loading until the next parameter set resets it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // renderLoading is reset to 0 in SetParametersAsync, so the load steps run again on
            // any render until the value reaches 2.
            if (isFirstRender || this.renderLoading != 2)
            {
                // First stage: requests another render and moves to stage 1, while the loading
                // view stays on screen.
                if (this.renderLoading == 0)
                {
                    StateHasChanged();
                    this.renderLoading = 1;
                }

                // Initialized
                else if (this.renderLoading == 1)
                {
                    // Stage 2 is set before the awaits below, so a render that happens during them
                    // does not start a second load.
                    this.renderLoading = 2;

                    await this.StateService.EnsureUserAuthenticated(false);

                    // Render
                    if (this.StateService.IsAuthenticated)
                    {
                        // Clears the shared loading flag once the user is known to be
                        // authenticated.
                        this.StateService.ContentLoading = false;

                        // Versions already in the list are kept while they belong to the same
                        // item, so a new parameter set for that item does not fetch them again.
                        if (!this.courseContentVersions.Any() || this.versionsContentId != this.CourseContent?.Id)
                        {
                            // Clears any message left from an earlier item before loading.
                            this.errorMessage = "";

                            // Initial Loading
                            if (this.CourseContent != null && this.CourseId.IsGuid())
                            {
                                APIResponse apiResponse = new APIResponse();

                                // Init API Response
                                apiResponse.Status = new Status()
                                {
                                    Code = 0,
                                    Message = "Request failed after initialization"
                                };

                                try
                                {
                                    StopWatch timer = new StopWatch();
                                    timer.Start();

                                    // Sent as request parameters along with the versions URL.
                                    Dictionary<string, dynamic> requestParameters = new Dictionary<string, dynamic>()
                                    {
                                        { "total", "all" }
                                    };

                                    // The list is cleared and its owner recorded before the
                                    // request. After a failed request the list is empty, so the
                                    // next load still fetches again.
                                    this.courseContentVersions.Clear();
                                    this.versionsContentId = this.CourseContent.Id;

                                    // API Call 
                                    apiResponse = await DataService.GetAsync(APIRouteService.VersionsUrl(this.CourseContent.Id), requestParameters);

                                    if (apiResponse.Status.Code == 200)
                                    {
                                        // The result is cast through object to a list of
                                        // DataEntity; a null or empty result leaves the list
                                        // empty.
                                        List<DataEntity> temp = (List<DataEntity>)(object)apiResponse.Result;

                                        if (temp != null && temp.Any())
                                        {
                                            foreach (DataEntity item in temp)
                                            {
                                                this.courseContentVersions.Add(item);
                                            }
                                        }

                                        // A 200 response with no versions is shown as a message
                                        // rather than as an error code.
                                        if (!this.courseContentVersions.Any())
                                        {
                                            this.errorMessage = $"<sf-row sf-error>No content versions were found.</sf-row>";
                                        }

                                        timer.Stop();
                                        System.Console.WriteLine("Versions loaded in " + timer.GetTime<int>() + " ms");
                                    }
                                    else
                                    {
                                        // A status other than 200 shows its code and the
                                        // HTML-encoded message.
                                        this.errorMessage = $"<sf-row sf-error>Course versions could not be loaded ({(int)apiResponse.Status.Code}; {System.Net.WebUtility.HtmlEncode(apiResponse.Status.Message)}).</sf-row>";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.errorMessage = $"<sf-row sf-error>Course versions could not be loaded ({ex.Message}).</sf-row>";
                                }
                            }
                            else
                            {
                                // Missing content, or a CourseId that is not a Guid, stops loading
                                // with a general message.
                                this.errorMessage = "<sf-row sf-error>Could not initialize</sf-row>";
                            }
                        }

                        // Renders again so the grid replaces the loading view now that stage 2 is
                        // reached, whether or not versions were fetched.
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Reset before the base call, so the render caused by new parameters already shows the
            // loading view.
            this.renderLoading = 0;
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Created after the base call and before OnAfterRenderAsync first runs.
            this.courseContentVersions = new List<DataEntity>();
            System.Console.WriteLine("Versions INIT");
        }
    }
}
