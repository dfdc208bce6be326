/*
 * Code-behind for a Blazor component that shows one kind of learning journey list, chosen by Type:
 * current assignments, history, or in-progress courses and articles. SetParametersAsync applies
 * the parameters and clears the list when Type or PageSize changes. The first load waits until
 * parameters are set and the first render has happened, and whichever of the two comes last calls
 * LoadMore. LoadMore appends to Assignments, and for history it also advances Start and HasMore.
 * Navigate opens a course or article page with a back-link label chosen by Type.
 */
using Garmerio.API.Models.APIRoutes;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Tewr.Blazor.FileReader;
using Garmerio.API.Models.Response.ResponseTypes;
using Garmerio.API.Models.Attachments;

namespace Garmerio.Components.Client.Reporting {
    public partial class CsLearningJourney : ComponentBase {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Parameter] public LearningJourneyType Type { get; set; }
        [Parameter] public int PageSize { get; set; } = 20;
        /// <summary>
        /// Null means nothing has been loaded since the last reset, and that is what starts a load.
        /// </summary>
        protected EntityList<Assignment> Assignments;
        /// <summary>
        /// Offset sent as start in history requests, advanced by each page's returned count.
        /// </summary>
        protected int Start = 0;
        protected bool HasMore = false;
        protected bool LoadingMore = false;
        protected bool ParametersSet = false;
        protected bool Rendered = false;

        protected async Task Navigate(DataEntity item) {
            if(item is Course) {
                // Label by Type: CurrentAssignments gives "Current Assignments", InProgress gives
                // "In-Progress Learning", anything else gives "Learning History". Items that are
                // neither Course nor Article are ignored.
                await StateService.NavigateWithBackLink(ClientRoutes.CoursePageUrl(item.Id), Type == LearningJourneyType.CurrentAssignments ? "Current Assignments" : (Type == LearningJourneyType.InProgress ? "In-Progress Learning" : "Learning History"));
            } else if(item is Article) {
                await StateService.NavigateWithBackLink(ClientRoutes.ArticlePageUrl(item.Id), Type == LearningJourneyType.CurrentAssignments ? "Current Assignments" : (Type == LearningJourneyType.InProgress ? "In-Progress Learning" : "Learning History"));
            }
            await Task.FromResult<object>(null);
        }

        protected async Task LoadMore() {
            // Rendering before the awaits lets the UI show the loading state while the request
            // runs.
            LoadingMore = true;
            StateHasChanged();
            if(Assignments == null) { Assignments = new EntityList<Assignment>(); }
            if(Type != LearningJourneyType.InProgress) {
                // Current assignments are fetched without paging; other types append start and
                // total, so Start 20 and PageSize 20 adds "&start=20&total=20".
                var result = await DataService.GetAsync(APIRouteService.LearningJourneyUrl((Type == LearningJourneyType.CurrentAssignments ? "current" : "history")) + (Type != LearningJourneyType.CurrentAssignments ? ("&start=" + Start.ToString()) : String.Empty) + (Type != LearningJourneyType.CurrentAssignments ? ("&total=" + PageSize.ToString()) : String.Empty));
                if(result.Status.Code == 200) {
                    foreach (Assignment a in result.Result as EntityList<Assignment>) {
                        Assignments.Add(a);
                    }
                    // If TotalResults is 45, two pages leave Count at 40 and HasMore true; a third
                    // page of 5 brings Count to 45 and HasMore to false. A non-200 status changes
                    // nothing.
                    Start += result.Paging.ReturnedResults;
                    HasMore = Assignments.Count() < result.Paging.TotalResults;
                }
            } else {
                // In-progress courses and articles are fetched in full and wrapped as Assignments
                // with DueDate set to DateTime.MaxValue; Start and HasMore stay as the reset left
                // them.
                var courseResult = await StateService.Get<EntityList<Course>>("Course", 0, false, true, null, null, new Dictionary<string, string>() { { "courses", "inprogress" } });
                if(courseResult.Response.Status.Code == 200) {
                    foreach (Course c in courseResult.ContentItem) {
                        Assignments.Add(new Assignment() { Item = c, CourseId = c.Id, CourseName = c.Name, Progress = c.CourseProgress, DueDate = DateTime.MaxValue });
                    }
                }
                var articleResult = await StateService.Get<EntityList<Article>>("Article", 0, false, true, null, null, new Dictionary<string, string>() { { "filter", "assignedinprogress" } });
                if(articleResult.Response.Status.Code == 200) {
                    foreach (Article a in articleResult.ContentItem) {
                        Assignments.Add(new Assignment() { Item = a, ArticleId = a.Id, ArticleName = a.Name, DueDate = DateTime.MaxValue });
                    }
                }
            }
            LoadingMore = false;
            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender) {
            await base.OnAfterRenderAsync(firstRender);
            if(firstRender) {
                Rendered = true;
                // Handles the case where parameters arrived before the first render.
                if(Assignments == null && ParametersSet && Rendered) {
                    await LoadMore();
                }
            }
        }
        
        public override async Task SetParametersAsync(ParameterView parameters) {
            // The old values are kept before base applies the new ones, so a change can be
            // detected.
            var previousType = Type;
            var previousPageSize = PageSize;
            await base.SetParametersAsync(parameters);
            if(!ParametersSet || Type != previousType || PageSize != previousPageSize) {
                Assignments = null;
                Start = 0;
                HasMore = false;
                LoadingMore = false;
            }
            ParametersSet = true;
            // Loads here only when the first render has already happened; otherwise
            // OnAfterRenderAsync does it.
            if(Assignments == null && ParametersSet && Rendered) {
                await LoadMore();
            }
        }
    }
}
