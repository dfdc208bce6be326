/*
 * Shows an external SCORM course in an iframe and keeps the signed-in member's progress for it in
 * step with a script-side ScormHelper. On first parameters it builds the course URL, loads the
 * stored progress, refreshes the member's cached copy and starts ScormHelper with a reference back
 * to this component and the saved location, status and data. The script then calls UpdateProgress,
 * which writes the new values to the latest matching progress record, saves the member and posts
 * the record to the API. Dispose tells ScormHelper to shut down.
 */
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Response;
using Microsoft.Extensions.Configuration;
using Garmerio.Services;

namespace Garmerio.Components.Client.LearningContent
{
    public class ExternalCourseViewComponent : ComponentBase, IDisposable
    {
        [Inject] protected IConfiguration Configuration { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        [Parameter] public ExternalCourse Content { get; set; }

        protected string Url { get; set; }

        [JSInvokable("UpdateProgress")]
        public async Task UpdateProgress(string location, string status, string data)
        {
            var currentUser = DataService.CurrentUser;

            if (currentUser is Member member)
            {
                // Of the member's progress records for this course, the one with the latest
                // DateCreated is updated; records whose Course entity is not loaded are skipped,
                // and with no match nothing is saved.
                var progress = member.CourseProgress.Where(p => p.Course.Entity != null && p.Course.Entity.Id == Content.Id).OrderByDescending(p => p.DateCreated).FirstOrDefault();

                if (progress != null)
                {
                    progress.ScormLocation = location;
                    progress.ScormStatus = status;
                    progress.ScormData = data;

                    // DateCompleted is stamped only while the record is not already completed and
                    // the status is "completed" or "passed"; other statuses just update the stored
                    // values.
                    if (!progress.Completed)
                    {
                        if (status == "completed" || status == "passed")
                            progress.DateCompleted = DateTime.UtcNow;
                    }

                    await DataService.SetCurrentUser(member);

                    await DataService.PostAsync<CourseProgress>(APIRouteService.ContentUrl("CourseProgress"), progress, null, 99, false, member.Id, "CourseProgress", null, false, 1);
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Runs once: after Url is set, later parameter changes neither rebuild it nor restart
            // ScormHelper. Url is assigned before the first await, so the iframe can render while
            // progress loads. For example, a file id is lowercased with hyphens removed, giving a
            // 32-character hex folder name.
            if (Content != null && Url == null)
            {
                Url = $"/external/{ Content.File.Entity.Id.ToString().ToLower().Replace("-", "")}/index.html";

                var location = "";
                var status = "incomplete";
                var data = "";

                var result = await DataService.GetAsync(APIRouteService.CourseProgress(Content.Id.Value));

                if (result.Status.Code == 200)
                {
                    if (DataService.CurrentUser is Member member)
                    {
                        var progress = (CourseProgress)result.Result;

                        var existing = member.CourseProgress.FirstOrDefault(p => p.Id == progress.Id);

                        if (existing != null)
                            member.CourseProgress.Remove(existing);

                        member.CourseProgress.Add(progress);

                        await DataService.SetCurrentUser(member);

                        location = progress.ScormLocation;
                        status = progress.ScormStatus;
                        data = progress.ScormData;
                    }
                }

                await JS.InvokeVoidAsync("ScormHelper.init", DotNetObjectReference.Create(this), location, status, data);
            }
        }

        public void Dispose()
        {
            JS.InvokeVoidAsync("ScormHelper.dispose");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Url.HasValue())
            {
                builder.OpenElement(0, "iframe");
                builder.AddAttribute(1, "class", "external-course");
                builder.AddAttribute(2, "src", Url);
                builder.CloseElement();
            }
        }
    }
}
