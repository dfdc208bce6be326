/*
 * Loads the learning items for one journey type and feeds them to a carousel, sending a click on
 * an item to its course or article page. Loading starts only once the component has both rendered
 * for the first time and received parameters. Whichever of those two happens last triggers
 * LoadAssignments. The null check on Assignments limits this to a single load. Assignment and
 * history items come from one learning journey request, while in-progress items are merged from
 * separate course and article queries.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.Client.Reporting;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using static Halide.Strings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.LearningContent {
    public partial class CsLearningCarousel : ComponentBase {
        #region ..Dependency Injection
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        #endregion

        #region ..Component References
        private CsCarousel CsCarousel { get; set; }
        #endregion

        #region ..Component Params
        /// <summary>
        /// Replaced with a freshly generated id on every SetParametersAsync call, so any value a
        /// parent supplies does not survive.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        [Parameter] public LearningJourneyType Type { get; set; }
        #endregion

        #region ..Variables
        protected int ContentCount = 0;
        /// <summary>
        /// Rendered and ParametersSet together gate the single call to LoadAssignments.
        /// </summary>
        private bool Rendered = false;
        private bool ParametersSet = false;
        #endregion

        #region ..Properties
        protected bool Loading = true;
        protected bool HasMore = false;
        protected EntityList<Assignment> Assignments;
        #endregion

        #region ..External Methods
        protected async Task ShowAll() {
            // Assignments opens the assignments list, InProgress opens the in-progress list, and
            // every other type falls through to history.
            NavigationManager.NavigateTo(Type == LearningJourneyType.Assignments ? ClientRoutes.LearningAssignments() : Type == LearningJourneyType.InProgress ? ClientRoutes.LearningInProgress() : ClientRoutes.LearningHistory(), false);
            await Task.FromResult<dynamic>(null);
        }
        protected async Task CarouselClick(int index) {
            // The index is a position in Assignments; an item that is neither a Course nor an
            // Article leads to no navigation.
            Assignment _assignment = Assignments.ElementAt(index);
            if (_assignment.Item is Course) {
                await StateService.NavigateWithBackLink(ClientRoutes.CoursePageUrl(_assignment.Item.Id), "Dashboard");
            }
            else if (_assignment.Item is Article) {
                await StateService.NavigateWithBackLink(ClientRoutes.ArticlePageUrl(_assignment.Item.Id), "Dashboard");
            }
        }
        protected async Task LoadAssignments() {
            // Creating the list before any await makes later null checks fail, so a second trigger
            // arriving mid-load does not start another load.
            if (Assignments is null) {
                Assignments = new EntityList<Assignment>();
            }

            if (Type != LearningJourneyType.InProgress) {
                // The Assignments type requests "current" with nothing appended; any other type
                // here requests "history" with "&total=10" appended to the route.
                APIResponse _response = await DataService.GetAsync(APIRouteService.LearningJourneyUrl(Type == LearningJourneyType.Assignments ? "current" : "history") + (Type == LearningJourneyType.Assignments ? string.Empty : "&total=10"));
                // On a non-200 status the list stays empty and HasMore stays false, but Loading is
                // still cleared below.
                if (_response.Status.Code == 200) {
                    foreach (Assignment _assignment in _response.Result as EntityList<Assignment>) {
                        this.Assignments.Add(_assignment);
                    }
                    // For example, 10 items loaded against a TotalResults of 25 sets HasMore to
                    // true.
                    this.HasMore = this.Assignments.Count() < _response.Paging.TotalResults;
                }
            }
            else {
                // No paging information is read for in-progress items, so HasMore stays false for
                // this type. DueDate is set to DateTime.MaxValue because these items are built
                // here without a due date.
                GetResult<EntityList<Course>> _result1 = await this.StateService.Get<EntityList<Course>>("Course", 0, false, true, null, null, new Dictionary<string, string>() { { "courses", "inprogress" } });
                if (_result1.Response.Status.Code == 200) {
                    foreach (Course _course in _result1.ContentItem) {
                        this.Assignments.Add(new Assignment() {
                            Item = _course,
                            CourseId = _course.Id,
                            CourseName = _course.Name,
                            Progress = _course.CourseProgress,
                            DueDate = DateTime.MaxValue
                        });
                    }
                }
                // Each query's status is checked on its own, so a failed course query still lets
                // articles be added.
                GetResult<EntityList<Article>> _result2 = await this.StateService.Get<EntityList<Article>>("Article", 0, false, true, null, null, new Dictionary<string, string>() { { "filter", "assignedinprogress" } });
                if (_result2.Response.Status.Code == 200) {
                    foreach (Article _article in _result2.ContentItem) {
                        this.Assignments.Add(new Assignment() {
                            Item = _article,
                            ArticleId = _article.Id,
                            ArticleName = _article.Name,
                            DueDate = DateTime.MaxValue
                        });
                    }
                }
            }

            this.ContentCount = this.Assignments.Count;
            this.Loading = false;
            // Needed because this runs after awaits inside lifecycle methods, where the updated
            // list and Loading flag would otherwise not be re-rendered.
            StateHasChanged();
        }
        #endregion

        #region ..Overrides
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender) {
                this.Rendered = true;

                // SetParametersAsync runs before the first render, so this branch is normally the
                // one that starts the load; later parameter updates find Assignments already set
                // and skip it.
                if (Assignments is null && this.ParametersSet && this.Rendered) {
                    await LoadAssignments();
                }
            }
        }
        public override async Task SetParametersAsync(ParameterView parameters) {
            await base.SetParametersAsync(parameters);

            this.JsId = GuidToId(Guid.NewGuid());

            this.ParametersSet = true;

            if (Assignments is null && this.ParametersSet && this.Rendered) {
                await LoadAssignments();
            }
        }
        #endregion
    }
}
