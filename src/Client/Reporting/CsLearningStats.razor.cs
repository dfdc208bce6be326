/*
 * Renders a panel with the signed-in user's avatar, name, job title and location. For Member users
 * it adds four clickable metrics: assigned, in-progress and completed items, and an average quiz
 * score. SetParametersAsync resets the counter renderLoading to 0 once, and OnAfterRenderAsync
 * moves it from 0 to 1 to 2 over successive renders, loading the figures once on the last step.
 * Each count adds a course total to an article total, both read from the paging totals of list
 * requests. The average score is requested only when something is in progress or completed. Until
 * the counter reaches 2 and the user is authenticated, a loading indicator fills the grid.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.Authentication;
using Garmerio.Components.UI;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;

namespace Garmerio.Components.Client.Reporting {

    public class CsLearningStats : ComponentBase {

        #region Injections

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }

        [Inject] protected IClientRoutes ClientRoutes { get; set; }

        [Inject] protected IJSRuntime JS { get; set; }


        #endregion Injections

        #region Parameters

        [Parameter] public string JsId { get; set; }

        #endregion Parameters

        #region State

        /// <summary>
        /// Load-cycle counter: 0 after the first parameter set, 1 after the extra first render, 2
        /// once loading has begun. RenderStatsContent shows the stats only at 2.
        /// </summary>
        int renderLoading;
        /// <summary>
        /// Ensures renderLoading is reset only on the first SetParametersAsync call, so later
        /// parameter updates don't restart the load cycle.
        /// </summary>
        bool parametersSet;

        /// <summary>
        /// The counts keep 0, and AverageScore keeps null, whenever their requests return a non-200
        /// status or the user is not a Member.
        /// </summary>
        protected int NumAssigned = 0;
        protected int NumInProgress = 0;
        protected int NumCompleted = 0;
        protected double? AverageScore = null;

        #endregion State

        #region Methods

        private void Navigate(string url) { NavigationManager.NavigateTo(url); }

        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            // && binds tighter than ||, so this reads (isFirstRender && renderLoading == 0) ||
            // renderLoading == 1. Once the counter is 2, every later render skips the whole block.
            if (isFirstRender && renderLoading == 0 || renderLoading == 1) {
                // The first render only asks for another render and advances the counter, so the
                // loading work runs in the after-render call that follows.
                if (renderLoading == 0) {
                    StateHasChanged();
                    renderLoading = 1;
                    return;
                }
                else if (renderLoading == 1) {
                    // The counter moves to 2 before the first await, so an after-render call that
                    // arrives while requests are pending does not start a second load.
                    // RenderStatsContent may therefore show the profile while the counts are still
                    // zero.
                    renderLoading = 2;
                    await StateService.EnsureUserAuthenticated(requireAdministrator: false);
                    if (StateService.IsAuthenticated) {
                        if (StateService.CurrentUser is Member) {
                            // Each figure is a course request followed by an article request, and
                            // the article total is added to the course total. For example, totals
                            // of 3 and 2 give NumAssigned 5. If the article request fails,
                            // NumAssigned stays 3; if the course request fails, the field keeps
                            // its prior value and only the articles are added.
                            GetResult<EntityList<Course>> numAssignedCourses = await StateService.Get<EntityList<Course>>("Course", levels: 0, queryParams: new Dictionary<string, string> { { "courses", "my" } }, total: 0);
                            if (numAssignedCourses.Response.Status.Code == 200) {
                                NumAssigned = numAssignedCourses.Response.Paging.TotalResults;
                            }
                            GetResult<EntityList<Article>> numAssignedArticles = await StateService.Get<EntityList<Article>>("Article", levels: 0, queryParams: new Dictionary<string, string> { { "filter", "my" } }, total: 0);
                            if (numAssignedArticles.Response.Status.Code == 200) {
                                NumAssigned += numAssignedArticles.Response.Paging.TotalResults;
                            }

                            // The two result variables are reused for the in-progress and
                            // completed queries, despite their names.
                            numAssignedCourses = await StateService.Get<EntityList<Course>>("Course", levels: 0, queryParams: new Dictionary<string, string> { { "courses", "inprogress" } }, total: 0);
                            if (numAssignedCourses.Response.Status.Code == 200) {
                                NumInProgress = numAssignedCourses.Response.Paging.TotalResults;
                            }
                            numAssignedArticles = await StateService.Get<EntityList<Article>>("Article", levels: 0, queryParams: new Dictionary<string, string> { { "filter", "assignedinprogress" } }, total: 0);
                            if (numAssignedArticles.Response.Status.Code == 200) {
                                NumInProgress += numAssignedArticles.Response.Paging.TotalResults;
                            }

                            numAssignedCourses = await StateService.Get<EntityList<Course>>("Course", levels: 0, queryParams: new Dictionary<string, string> { { "courses", "completed" } }, total: 0);
                            if (numAssignedCourses.Response.Status.Code == 200) {
                                NumCompleted = numAssignedCourses.Response.Paging.TotalResults;
                            }
                            numAssignedArticles = await StateService.Get<EntityList<Article>>("Article", levels: 0, queryParams: new Dictionary<string, string> { { "filter", "completed" } }, total: 0);
                            if (numAssignedArticles.Response.Status.Code == 200) {
                                NumCompleted += numAssignedArticles.Response.Paging.TotalResults;
                            }

                            // When nothing is in progress or completed, no score is requested and
                            // AverageScore stays null.
                            if (NumInProgress > 0 || NumCompleted > 0) {
                                APIResponse response = await DataService.GetAsync(APIRouteService.AverageQuizScoreUrl());
                                if (response.Status.Code == 200) {
                                    AverageScore = ((AverageScore)response.Result).Score;
                                }
                            }
                        }
                        // Only an authenticated user triggers this render. Otherwise the panel
                        // keeps showing the loading indicator, because RenderStatsContent checks
                        // IsAuthenticated.
                        StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The generated id and the initial loading state are set before base.SetParametersAsync applies the
        /// incoming parameters. A JsId passed by the parent therefore overrides the generated one.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters) {
            // A new id is generated on every call, so a component without a parent-supplied JsId
            // gets a different id after each parameter update.
            JsId = Strings.GuidToId(Guid.NewGuid());
            if (!parametersSet) {
                renderLoading = 0;
                parametersSet = true;
            }
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
        }

        #endregion Methods

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // The panel wraps a grid, which wraps the stats content. The RenderFragment delegates
            // run at render time, so they read the current field values.
            builder.OpenComponent<CsGenericPanel>(0);
            builder.AddAttribute(1, "CssClass", "learning-stats");
            builder.AddAttribute(2, "FloatOnTablet", true);
            builder.AddAttribute(3, "JsId", JsId);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderStatsGrid);
            builder.CloseComponent();
        }

        private void RenderStatsGrid(RenderTreeBuilder builder) {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "1fr 1fr");
            builder.AddAttribute(2, "RowGap", "1.25rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "TabpCols", "auto repeat(4, 6rem)");
            builder.AddAttribute(5, "TablCols", "auto repeat(4, 8rem)");
            builder.AddAttribute(6, "TabpRowGap", "2.25rem");
            builder.AddAttribute(7, "TabpColGap", "1rem");
            builder.AddAttribute(8, "VerticalAlignItems", "center");
            builder.AddAttribute(9, "CollapseWhitespace", true);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderStatsContent);
            builder.CloseComponent();
        }

        private void RenderStatsContent(RenderTreeBuilder builder) {
            // Profile and metrics appear only after loading has started for an authenticated user;
            // every other case falls through to the loading indicator.
            if (StateService.IsAuthenticated && renderLoading == 2) {
                builder.OpenComponent<CsGridItem>(0);
                builder.AddAttribute(1, "ColStart", "1");
                builder.AddAttribute(2, "ColEnd", "-1");
                builder.AddAttribute(3, "TabpColStart", "1");
                builder.AddAttribute(4, "TabpColEnd", "2");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderProfile);
                builder.CloseComponent();

                // Users who are not Members see only the profile row, without metrics.
                if (StateService.CurrentUser is Member) {
                    // Sequences 10 to 13 are the regions opened by RenderMetric, one per metric.
                    RenderMetric(builder, 10, "Assigned", NumAssigned, null, () => ClientRoutes.LearningAssignments());
                    RenderMetric(builder, 11, "In-Progress", NumInProgress, null, () => ClientRoutes.LearningInProgress());
                    RenderMetric(builder, 12, "Completed", NumCompleted, null, () => ClientRoutes.LearningHistory());
                    // "0%" is a .NET custom numeric format, which multiplies by 100 and rounds to
                    // a whole number, so 0.853 reads as 85%.
                    RenderMetric(builder, 13, "Average", AverageScore, "0%", () => ClientRoutes.LearningHistory());
                }
            }
            else {
                // This branch uses sequences from 20 upward, distinct from the other branch, so
                // the renderer's diff treats switching between loading and stats as different
                // frames.
                builder.OpenComponent<CsGridItem>(20);
                builder.AddAttribute(21, "ColStart", "1");
                builder.AddAttribute(22, "ColEnd", "-1");
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(loading => {
                    loading.OpenComponent<CsLoading>(0);
                    loading.AddAttribute(1, "RemSize", 2d);
                    loading.AddAttribute(2, "NoOuterMargin", true);
                    loading.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        private void RenderProfile(RenderTreeBuilder builder) {
            // One column by default, with the avatar above the info. The Tabp and Tabl column
            // settings place the avatar in a 6.5rem column beside the info.
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "1fr");
            builder.AddAttribute(2, "RowGap", "1.5rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "TabpCols", "6.5rem auto");
            builder.AddAttribute(5, "TablCols", "6.5rem auto");
            builder.AddAttribute(6, "CollapseWhitespace", true);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(profile => {
                profile.OpenComponent<CsGridItem>(0);
                profile.AddAttribute(1, "AlignItems", "center");
                profile.AddAttribute(2, "TabpAlignItems", "start");
                profile.AddAttribute(3, "ChildContent", (RenderFragment)RenderAvatar);
                profile.CloseComponent();

                profile.OpenComponent<CsGridItem>(4);
                profile.AddAttribute(5, "AlignItems", "center");
                profile.AddAttribute(6, "TabpAlignItems", "start");
                profile.AddAttribute(7, "ChildContent", (RenderFragment)RenderProfileInfo);
                profile.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderAvatar(RenderTreeBuilder builder) {
            builder.OpenComponent<CsAvatar>(0);
            builder.AddAttribute(1, "User", (UserBase)StateService.CurrentUser);
            builder.AddAttribute(2, "Size", "7.5rem");
            builder.AddAttribute(3, "TabpSize", "6.5rem");
            builder.AddAttribute(4, "TablSize", "6.5rem");
            builder.CloseComponent();
        }

        private void RenderProfileInfo(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "profile-info");

            builder.OpenElement(2, "h2");
            // The name is added as plain text, which the renderer encodes itself, unlike the
            // MarkupString details below.
            builder.AddContent(3, StateService.CurrentUser.FullName);
            builder.CloseElement();

            // The job title and location are HTML-encoded here because the result is emitted as a
            // MarkupString, which is not encoded again. The comma appears only when a job title is
            // present. For example, "Engineer" and "New York" become "Engineer, New&nbsp;York",
            // and a location alone becomes "New&nbsp;York".
            string details = WebUtility.HtmlEncode(StateService.CurrentUser.JobTitle);
            if (Strings.HasValue(StateService.CurrentUser.Location)) {
                details = details + (Strings.HasValue(details) ? ", " : "") + WebUtility.HtmlEncode(StateService.CurrentUser.Location).Replace(" ", "&nbsp;");
            }

            builder.OpenElement(4, "p");
            builder.AddContent(5, (MarkupString)details);
            builder.CloseElement();

            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "href", ClientRoutes.ProfileUrl());
            builder.AddContent(8, "edit profile");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderMetric(RenderTreeBuilder builder, int sequence, string label, object value, string formatString, Func<string> route) {
            // The region gives each metric its own sequence scope, so all four metrics can reuse
            // the inner numbers 0 to 7 without clashing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(metric => {
                metric.OpenComponent<CsMetric>(0);
                metric.AddAttribute(1, "Label", label);
                metric.AddAttribute(2, "Value", value);
                metric.AddAttribute(3, "ValueSize", "2.5rem");
                metric.AddAttribute(4, "TablValueSize", "2.25rem");
                // When formatString is null the attribute is not set at all, leaving CsMetric with
                // its own default.
                if (formatString != null) {
                    metric.AddAttribute(5, "ValueFormatString", formatString);
                }
                metric.AddAttribute(6, "BackgroundColorName", "light");
                // The route delegate runs on each click rather than at render, so the URL is
                // computed when the user clicks.
                metric.AddAttribute(7, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(route())));
                metric.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion Rendering

    }

}
