/*
 * Shows an external SCORM-style course in an iframe and keeps the learner's course progress in
 * step with it. The first time parameters arrive with content, OnParametersSetAsync purges a
 * cache, builds the iframe URL with the tracking endpoint, access token, actor and course id,
 * loads saved progress, and passes it with a .NET reference to the ScormHelper script. The script
 * then calls back into UpdateProgress, which copies the values into Content.CourseProgress, stores
 * the user locally and posts the progress to the API. It can also call Finish, which navigates to
 * the course page. Dispose tells the script that the view is going away.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Net;
using System.Threading.Tasks;
using Halide;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using System;

namespace Garmerio.Components.Client.LearningContent
{
    public class CsExternalCourseView : ComponentBase, IDisposable
    {
        // **************** properties ****************
        #region Properties
        // injected
        [Inject]
        protected IConfiguration Configuration { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected NavigationManager NavigationManager { get; set; }


        // parameters
        [Parameter]
        public ExternalCourse Content { get; set; }

        /// <summary>
        /// Stays null until the first parameter set that has content. That null check keeps setup
        /// from running again on later parameter updates, and rendering shows nothing until it is
        /// set.
        /// </summary>
        protected string Url { get; set; }


        #endregion


        #region Methods
        /// <summary>
        /// Called from script under this name; navigates back to the course page for the current
        /// content.
        /// </summary>
        [JSInvokable("Finish")]
        public async Task Finish()
        {
            NavigationManager.NavigateTo(ClientRoutes.CoursePageUrl(Content.Id));
            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// Called from script with the package's location, status, progress fraction and suspend
        /// data. It saves only for a member whose progress was loaded, so previews and missing
        /// progress make it a no-op.
        /// </summary>
        [JSInvokable("UpdateProgress")]
        public async Task UpdateProgress(string location, string status, double progress, string data)
        {
            var member = DataService.CurrentUser as Member;
            if (member != null && Content.CourseProgress != null)
            {
                // update content.progress
                Content.CourseProgress.ScormLocation = location;
                Content.CourseProgress.ScormStatus = status;
                Content.CourseProgress.ScormProgress = progress;
                Content.CourseProgress.ScormData = data;

                // update local progress so cards update
                if (!Content.CourseProgress.Completed)
                {
                    Content.CourseProgress.PercentComplete = (float)progress;
                    // For example, status "passed" with progress 0.4 stores 1 rather than 0.4 and
                    // stamps the current UTC time.
                    if (status == "completed" || status == "passed")
                    {
                        Content.CourseProgress.PercentComplete = 1;
                        Content.CourseProgress.DateCompleted = DateTime.UtcNow;
                    }
                }

                // save progress in user storage
                await DataService.SetCurrentUser(member, false); // <- arg controls if local only or not.

                // save progress on back end
                await DataService.PostAsync(APIRouteService.ContentUrl("CourseProgress"), Content.CourseProgress);
            }
        }
        #endregion

        // **************** life cycle ****************
        #region Initialization
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            if (Content != null && Url == null)
            {
                // this is so the next page results can be refetched later.
                await DataService.CachePurge("courseContent");

                // create url
                Url = $"/external/{Content.File.Entity.Id.ToString().ToLower().Replace("-", "")}/index.html?endpoint={APIRouteService.TinCanUrl()}&auth=Bearer%20{StateService.CurrentAccessToken.Token}&actor={WebUtility.UrlEncode($"{{\"name\": [\"{StateService.CurrentUser.FirstName} {StateService.CurrentUser.LastName}\"], \"mbox\": [\"mailto: {StateService.CurrentUser.Email}\"]}}")}&activity_id={Content.Id}&courseId={Content.Id}";

                // pass progress data to scorm variables
                var location = "";
                // These defaults are used for previews or when no saved progress is returned, so
                // the package starts fresh.
                var status = "incomplete";
                double progress = 0;
                string data = "";

                // get latest progress
                APIResponse progressResponse = await DataService.GetAsync(APIRouteService.CourseProgress(Content.Id.Value));

                // allow preview
                if (progressResponse.Status.Code == 200 && DataService.CurrentUser is Member)
                {
                    Content.CourseProgress = (CourseProgress)progressResponse.Result;
                    location = Content.CourseProgress.ScormLocation;
                    status = Content.CourseProgress.ScormStatus;
                    progress = Content.CourseProgress.ScormProgress;
                    data = Content.CourseProgress.ScormData;
                }

                // init scorm
                await JS.InvokeVoidAsync("ScormHelper.init", DotNetObjectReference.Create(this), location, status, progress, data);
            }
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until Url is set; the iframe's sequence numbers are fixed, as
            // the render tree builder expects.
            if (Strings.HasValue(Url))
            {
                builder.AddContent(0, "    ");
                builder.OpenElement(1, "iframe");
                builder.AddAttribute(2, "cs-external-course-view", true);
                builder.AddAttribute(3, "src", Url);
                builder.CloseElement();
                builder.AddMarkupContent(4, "\r\n");
            }
        }
        #endregion

        #region Cleanup
        public void Dispose()
        {
            // Issued without awaiting because Dispose is synchronous.
            JS.InvokeVoidAsync("ScormHelper.dispose");
        }
        #endregion

    }
}
