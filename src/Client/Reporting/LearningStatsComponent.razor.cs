/*
 * A Blazor panel that shows the signed-in user's profile and, for members, learning counts taken
 * from their course progress. Each time parameters are set, SetParametersAsync gives the panel a
 * new element id and restarts a three-step loading counter. OnAfterRenderAsync then moves the
 * counter from 0 to 2 over two renders and checks authentication. Until the counter reaches 2 and
 * the user is authenticated, RenderGridContent shows only a loading indicator. After that it shows
 * the profile block built by RenderProfile, RenderProfilePhoto and RenderProfileInfo, plus metric
 * tiles built by RenderMetric.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.Reporting
{
    public class LearningStatsComponent : ComponentBase
    {
        #region Injectables
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected Services.IStateService StateService { get; set; }
        [Inject] protected Services.IDataService DataService { get; set; }
        [Inject] protected Services.IAPIRouteService APIRouteService { get; set; }
        [Inject] protected Services.IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        #endregion

        #region Parameters
        [Parameter] public string JsId { get; set; }
        #endregion

        #region RenderLoading
        /// <summary>
        /// Loading steps: 0 means parameters were just set, 1 means the first post-render refresh
        /// is queued, and 2 means the authentication check has started. Real content renders only
        /// at 2.
        /// </summary>
        int renderLoading = 0;
        #endregion

        #region Navigate     
        /// <summary>
        /// Shared by the photo and metric click handlers.
        /// </summary>
        void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }
        #endregion

        /// <summary>
        /// The first render shows the loading view. A second render is forced, and only after that
        /// second render is authentication awaited. isFirstRender is ignored, so the counter alone
        /// drives the sequence.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // #ASYNC_RENDER_LOADING
            if (renderLoading == 0 || renderLoading == 1)
            {
                if (renderLoading == 0)
                {
                    // The render queued here runs after this method returns. Its own after-render
                    // call then sees the counter at 1.
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // The counter is set to 2 before the await, so an after-render call that runs
                    // while authentication is pending skips this branch and does not start a
                    // second check.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated();

                    // If the user is not authenticated, no further render is queued and the
                    // loading view stays in place.
                    if (StateService.IsAuthenticated)
                    {
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The id is generated before the base call, so a JsId passed in as a parameter
            // overwrites this generated value.
            JsId = Fynydd.Halide.Strings.GuidToId(Guid.NewGuid());
            // Resetting here means every parameter update from the parent restarts the loading
            // sequence.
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

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "panel learning-stats-component");
            builder.AddAttribute(2, "id", JsId);

            builder.OpenComponent<SfGridComponent>(3);
            builder.AddAttribute(4, "Cols", "1fr 1fr");
            builder.AddAttribute(5, "RowGap", "1.25rem");
            builder.AddAttribute(6, "ColGap", "1rem");
            builder.AddAttribute(7, "TabpCols", "auto repeat(4, 6rem)");
            builder.AddAttribute(8, "TabpRowGap", "2.25rem");
            builder.AddAttribute(9, "TabpColGap", "1rem");
            // The grid's children come from RenderGridContent, which chooses between the loading
            // view and the real content.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderGridContent);
            builder.CloseComponent();

            builder.CloseElement();
        }

        void RenderGridContent(RenderTreeBuilder builder)
        {
            // Both conditions are required. An authenticated state seen before the counter reaches
            // 2 still renders the loading view.
            if (StateService.IsAuthenticated && renderLoading == 2)
            {
                builder.OpenComponent<SfGridItemComponent>(11);
                builder.AddAttribute(12, "ColStart", "1");
                builder.AddAttribute(13, "ColEnd", "-1");
                builder.AddAttribute(14, "TabpColStart", "1");
                builder.AddAttribute(15, "TabpColEnd", "2");
                builder.AddAttribute(16, "VerticalAlignItems", "center");
                builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderProfile);
                builder.CloseComponent();

                // Only Member users carry CourseProgress. Other authenticated users see the
                // profile block with no metrics.
                if (StateService.CurrentUser is Member member)
                {
                    // Only completed courses that have a final score count toward the average.
                    // Completed courses without a score are left out.
                    var scored = member.CourseProgress.Where(c => c.Completed && c.FinalScore.HasValue).ToList();
                    // The "0%" format multiplies by 100 and rounds. For example, scores 0.8 and
                    // 0.9 average to 0.85 and display as "85%". With no scored courses, the tile
                    // shows "N/A".
                    var averageScore = scored.Any() ? scored.Average(c => c.FinalScore.Value).ToString("0%") : "N/A";

                    // RenderMetric uses the given sequence number and the next two. The starting
                    // numbers 51, 60, 70 and 80 therefore stay clear of each other and of 11–17
                    // and 88–91.
                    RenderMetric(builder, 51, "metric assigned", "Assigned", "assigned", "2");
                    // In-Progress and Completed split every progress entry by its Completed flag,
                    // so together they equal the total count.
                    RenderMetric(builder, 60, "metric in-progress", "In-Progress", "in-progress", member.CourseProgress.Count(c => !c.Completed).ToString());
                    RenderMetric(builder, 70, "metric completed", "Completed", "completed", member.CourseProgress.Count(c => c.Completed).ToString());
                    RenderMetric(builder, 80, "metric average", "Average Score", null, averageScore);
                }
            }
            else
            {
                // This loading view fills the whole grid row and is shown until the sequence
                // finishes.
                builder.OpenComponent<SfGridItemComponent>(88);
                builder.AddAttribute(89, "ColStart", "1");
                builder.AddAttribute(90, "ColEnd", "-1");
                builder.AddAttribute(91, "ChildContent", (RenderFragment)(loading =>
                {
                    loading.OpenComponent<LoadingComponent>(0);
                    loading.AddAttribute(1, "RemSize", 2d);
                    loading.AddAttribute(2, "NoPadding", true);
                    loading.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Nests a second grid with two items: the photo or initials first, then the name and
        /// details.
        /// </summary>
        void RenderProfile(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "Cols", "1fr");
            builder.AddAttribute(2, "RowGap", "1.5rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "TabpCols", "6.5rem auto");
            builder.AddAttribute(5, "TablCols", "6.5rem auto");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfGridItemComponent>(0);
                grid.AddAttribute(1, "AlignItems", "center");
                grid.AddAttribute(2, "TabpAlignItems", "flex-start");
                grid.AddAttribute(3, "ChildContent", (RenderFragment)RenderProfilePhoto);
                grid.CloseComponent();

                grid.OpenComponent<SfGridItemComponent>(4);
                grid.AddAttribute(5, "AlignItems", "center");
                grid.AddAttribute(6, "TabpAlignItems", "flex-start");
                grid.AddAttribute(7, "ChildContent", (RenderFragment)RenderProfileInfo);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void RenderProfilePhoto(RenderTreeBuilder builder)
        {
            var user = StateService.CurrentUser;
            // When an avatar exists, it is shown as a background image with "?size=small"
            // appended. Otherwise the span shows initials instead.
            var avatar = user.Avatar.Entity;

            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "profile-photo");
            builder.AddAttribute(2, "title", "Your profile");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(ClientRouteService.ProfileUrl())));
            builder.AddAttribute(4, "style", avatar != null ? "background-image: url(" + avatar.Url + "?size=small);" : "");

            if (avatar == null)
            {
                // Initials appear only when both names have a value. For example, first name
                // "mary" and last name "smith" give "MS". If either name is missing, the span
                // shows "?".
                var initials = Fynydd.Halide.Strings.HasValue(user.FirstName) && Fynydd.Halide.Strings.HasValue(user.LastName)
                    ? Fynydd.Halide.Strings.Left(user.FirstName, 1).ToUpper() + Fynydd.Halide.Strings.Left(user.LastName, 1).ToUpper()
                    : "?";

                builder.AddContent(5, initials);
            }

            builder.CloseElement();
        }

        void RenderProfileInfo(RenderTreeBuilder builder)
        {
            var user = StateService.CurrentUser;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "profile-info");

            builder.OpenElement(2, "h2");
            builder.AddAttribute(3, "class", "h4");
            builder.AddContent(4, user.FullName);
            builder.CloseElement();

            // MarkupString inserts text as raw markup, so both the job title and the location are
            // HTML-encoded before being joined.
            string details = WebUtility.HtmlEncode(user.JobTitle);

            if (Fynydd.Halide.Strings.HasValue(user.Location))
            {
                // The comma appears only when there is a job title. Spaces are swapped for &nbsp;
                // after encoding, so the entity is not escaped and the location does not wrap.
                details = details + (Fynydd.Halide.Strings.HasValue(details) ? ", " : "") + WebUtility.HtmlEncode(user.Location).Replace(" ", "&nbsp;");
            }

            builder.OpenElement(5, "p");
            // A MarkupString is used so the &nbsp; entities added above render as spaces rather
            // than as literal text.
            builder.AddContent(6, new MarkupString(details));
            builder.CloseElement();

            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "href", ClientRouteService.ProfileUrl());
            builder.AddContent(9, "edit profile");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The inner fragment restarts its sequence numbers at 0. Only the outer item takes numbers
        /// from the sequence argument.
        /// </summary>
        void RenderMetric(RenderTreeBuilder builder, int sequence, string cssClass, string title, string filter, string value)
        {
            builder.OpenComponent<SfGridItemComponent>(sequence);
            builder.AddAttribute(sequence + 1, "VerticalAlignItems", "center");
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(metric =>
            {
                metric.OpenElement(0, "div");
                metric.AddAttribute(1, "class", cssClass);

                // A null filter leaves the tile without a click handler, as with the Average Score
                // tile.
                if (filter != null)
                {
                    // For example, the "in-progress" filter navigates to the my-learning URL with
                    // "?filter=in-progress" appended.
                    metric.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(ClientRouteService.MyLearningUrl() + "?filter=" + filter)));
                }

                metric.OpenElement(3, "h5");
                metric.AddContent(4, title);
                metric.CloseElement();

                metric.OpenElement(5, "h3");
                metric.AddContent(6, value);
                metric.CloseElement();

                metric.CloseElement();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
