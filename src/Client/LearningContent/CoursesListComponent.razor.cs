/*
 * Renders a searchable, paged list of course cards by building the Blazor render tree by hand. A
 * ContentPagingComponent child receives QueryParams and hands each page of content back through
 * ContentUpdated, which stores the list, flips renderLoading and re-renders. ShowSearch resets
 * state and pushes the search box text into that same paging child. Each card is matched against
 * the signed-in member's course progress to mark it in-progress or completed, show remaining time
 * and draw a progress bar. SearchRef and Paging are only set by reference capture during
 * rendering, so Reset and ShowSearch need a finished render first.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.LearningContent
{
    public class CoursesListComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected HttpClient HttpClient { get; set; }
        /// <summary>
        /// Assigned by the reference capture in RenderSearch and null until then; RenderTitle,
        /// Reset and ShowSearch all read it.
        /// </summary>
        public SfTextboxComponent SearchRef;

        // Params
        [Parameter] public string CoursesListId { get; set; } = Strings.GuidToId(Guid.NewGuid());
        [Parameter] public int MsBeforeShowingSpinner { get; set; } = 250;
        [Parameter] public int TimeoutMs { get; set; } = 15000;
        /// <summary>
        /// Replaced with a fresh id in SetParametersAsync. It is used as the list div's id and,
        /// with "-search" appended, as the search box id that every focus call selects.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        [Parameter] public bool FiltersOpen { get; set; }
        [Parameter] public bool AdminMode { get; set; }
        /// <summary>
        /// Null means nothing has been requested yet, so the title is empty, paging is not rendered
        /// and the spinner shows. A "courses" key selects a filtered view and hides the search box.
        /// </summary>
        [Parameter] public Dictionary<string, string> QueryParams { get; set; }

        // Misc
        protected string failure { get; set; }
        /// <summary>
        /// Stays null until the paging child first reports content. An empty list then renders "No
        /// courses found" instead of cards.
        /// </summary>
        private List<EditableContent> Courses { get; set; }
        private ContentPagingComponent Paging { get; set; }
        /// <summary>
        /// 0 means content is pending: the spinner shows and no cards or empty message render.
        /// ContentUpdated sets it to 1 and Reset sets it back to 0.
        /// </summary>
        protected int renderLoading = 0;

        /// <summary>
        /// Recomputed on every access. For a user who is not a Member it is empty, so no card is
        /// marked in progress or completed. Entries whose Course.Entity is null are dropped so the
        /// lookups in RenderCoursesList can read Entity.Id.
        /// </summary>
        protected IEnumerable<CourseProgress> MemberCourses
        {
            get
            {
                if (StateService.CurrentUser is Member member)
                {
                    return member.CourseProgress.Where(c => c.Course.Entity != null);
                }

                return new List<CourseProgress>();
            }
        }

        private void ContentLoading()
        {
        }

        /// <summary>
        /// The paging child calls this through its ContentUpdated callback. Setting renderLoading
        /// to 1 is what lets RenderCoursesList show cards or the empty message. The focus call
        /// afterwards is not awaited.
        /// </summary>
        private void ContentUpdated(List<EditableContent> content)
        {
            Courses = content;

            renderLoading = 1;

            StateHasChanged();

            JS.InvokeVoidAsync("JsHelpers.setFocusBySelector", $"#{JsId}-search input");
        }

        /// <summary>
        /// QueryParams becomes an empty dictionary rather than null, so paging stays rendered and
        /// the search box stays visible. With no search text, the title reads "Showing All
        /// Courses". Clearing the box calls into SearchRef, which must already be captured.
        /// </summary>
        public async Task Reset(bool emptySearch = true)
        {
            Courses = null;
            failure = "";
            renderLoading = 0;

            QueryParams = new Dictionary<string, string>();

            if (emptySearch)
            {
                await SearchRef.SetValue("");
            }
        }

        public async Task ShowSearch()
        {
            // Passes false so the typed text survives, because both the title and the query below
            // read it.
            await Reset(false);
            // Renders the spinner state before the query starts.
            StateHasChanged();

            // Hands the field spec string unchanged, plus the current search text, to the paging
            // child. The paging child reports results back through ContentUpdated.
            await Paging.UpdateSearchQuery("Name:10,Excerpt:5,Description:5", await SearchRef.GetValue());

            await JS.InvokeVoidAsync("JsHelpers.setFocusBySelector", $"#{JsId}-search input");
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                // Focus is only set after the first render because the search input does not exist
                // before then.
                await JS.InvokeVoidAsync("JsHelpers.setFocusBySelector", $"#{JsId}-search input");
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // A new id is generated each time parameters are set, so element ids change when the
            // parent re-renders. It is assigned before base.SetParametersAsync, so a JsId supplied
            // by the parent overrides it.
            JsId = Strings.GuidToId(Guid.NewGuid());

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

        private void OpenCourse(Course course)
        {
            // Id.Value requires a non-null Id. The admin edit URL is built with two null extra
            // arguments.
            string url = AdminMode
                ? ClientRouteService.EditUrl(course.Id.Value, null, null)
                : ClientRouteService.CoursePageUrl(course.Id.Value);

            NavigationManager.NavigateTo(url);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are hard-coded constants that run as one range from 0 to 132 across
            // all the helper render methods, each used by exactly one call site. Blazor's diff
            // matches frames across renders by these numbers, so any edit must keep each one
            // unique and unchanged per location.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-courses");

            builder.OpenComponent<SfGridComponent>(2);
            builder.AddAttribute(3, "Cols", "1fr");
            builder.AddAttribute(4, "RowGap", "1rem");
            builder.AddAttribute(5, "TabpCols", "4fr 1fr");
            builder.AddAttribute(6, "TabpRowGap", "2.5rem");
            builder.AddAttribute(7, "TabpColGap", "2rem");
            builder.AddAttribute(8, "ChildContent", new RenderFragment(RenderHeader));
            builder.CloseComponent();

            // Whitespace-only markup kept between the header grid and the list.
            builder.AddMarkupContent(38, "\r\n\r\n    ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "id", JsId);
            builder.AddAttribute(41, "class", "courses-list");

            builder.OpenComponent<SfGridComponent>(42);
            builder.AddAttribute(43, "Cols", "1fr");
            builder.AddAttribute(44, "TabpCols", "1fr 1fr");
            builder.AddAttribute(45, "TablCols", "1fr 1fr 1fr");
            builder.AddAttribute(46, "TabpColGap", "1.5rem");
            builder.AddAttribute(47, "RowGap", "1.5rem");
            builder.AddAttribute(48, "ChildContent", new RenderFragment(RenderCoursesList));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridItemComponent>(9);
            builder.AddAttribute(10, "ChildContent", new RenderFragment(RenderTitle));
            builder.CloseComponent();

            builder.AddMarkupContent(21, "\r\n        ");

            builder.OpenComponent<SfGridItemComponent>(22);
            builder.AddAttribute(23, "RowStart", "1");
            builder.AddAttribute(24, "RowEnd", "1");
            builder.AddAttribute(25, "TabpColStart", "2");
            builder.AddAttribute(26, "TabpColEnd", "-1");
            builder.AddAttribute(27, "ChildContent", new RenderFragment(RenderSearch));
            builder.CloseComponent();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            // Returning before opening the h1 leaves the title area empty until QueryParams
            // exists.
            if (QueryParams == null)
            {
                return;
            }

            builder.OpenElement(11, "h1");

            // Search text takes precedence over any "courses" filter. It is cropped by
            // Strings.Crop to a limit of 5 words, with an ellipsis appended.
            if (SearchRef != null && Strings.HasValue(SearchRef.Value))
            {
                builder.AddContent(12, "Searching ");
                builder.OpenElement(13, "em");
                builder.AddContent(14, Strings.Crop(SearchRef.Value, 5, Fynydd.Halide.Constants.StringCropType.Words, " ", "\u2026"));
                builder.CloseElement();
            }
            else if (QueryParams.ContainsKey("courses"))
            {
                // A "courses" value not listed here still emits the h1, but with no text in it.
                switch (QueryParams["courses"])
                {
                    case "my":
                        builder.AddContent(15, "Showing Assigned Courses");
                        break;

                    case "inprogress":
                        builder.AddContent(16, "Showing In-Progress Courses");
                        break;

                    case "notstarted":
                        builder.AddContent(17, "Showing Courses Not Yet Started");
                        break;

                    case "completed":
                        builder.AddContent(18, "Showing Completed Courses");
                        break;

                    case "favorites":
                        builder.AddContent(19, "Showing Favorite Courses");
                        break;
                }
            }
            else
            {
                builder.AddContent(20, "Showing All Courses");
            }

            builder.CloseElement();
        }

        private void RenderSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(28, "div");
            // The search box is still rendered when hidden, so SearchRef is captured even for
            // filtered views or before QueryParams is set.
            builder.AddAttribute(29, "class", QueryParams != null && !QueryParams.ContainsKey("courses") ? "" : "hide");

            builder.OpenComponent<SfTextboxComponent>(30);
            builder.AddAttribute(31, "InputType", "search");
            builder.AddAttribute(32, "Autocorrect", false);
            builder.AddAttribute(33, "Autocomplete", false);
            builder.AddAttribute(34, "Spellcheck", false);
            // Pressing Enter runs ShowSearch; the string the textbox passes is ignored, and the
            // text is read back through SearchRef instead.
            builder.AddAttribute(35, "PressEnterEvent", EventCallback.Factory.Create<string>(this, ShowSearch));
            builder.AddAttribute(36, "Id", JsId + "-search");
            builder.AddComponentReferenceCapture(37, component => SearchRef = (SfTextboxComponent)component);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderCoursesList(RenderTreeBuilder builder)
        {
            // An error message replaces any cards or the empty message.
            if (Strings.HasValue(failure))
            {
                builder.OpenComponent<SfGridItemComponent>(49);
                builder.AddAttribute(50, "ChildContent", new RenderFragment(RenderFailure));
                builder.CloseComponent();
            }
            else if (QueryParams != null && renderLoading > 0 && Courses != null && Courses.Any())
            {
                // The foreach casts each EditableContent to Course, so a list item of any other
                // type throws InvalidCastException here.
                foreach (Course course in Courses)
                {
                    // Both lookups match on course id. One record of each kind can be found for
                    // the same course, and the panel class and content then handle the overlap
                    // differently.
                    CourseProgress inProgressCourse = MemberCourses.FirstOrDefault(c => !c.Completed && c.Course.Entity.Id == course.Id);
                    CourseProgress completedCourse = MemberCourses.FirstOrDefault(c => c.Completed && c.Course.Entity.Id == course.Id);

                    builder.OpenComponent<SfGridItemComponent>(53);
                    builder.AddAttribute(54, "ChildContent", new RenderFragment(b => RenderCoursePanel(b, course, inProgressCourse, completedCourse)));
                    builder.CloseComponent();
                }
            }
            else if (QueryParams != null && renderLoading > 0 && Courses != null)
            {
                // Reached only once content has arrived and the list is empty.
                builder.OpenComponent<SfGridItemComponent>(112);
                builder.AddAttribute(113, "ChildContent", new RenderFragment(b =>
                {
                    b.AddMarkupContent(114, "<div class=\"no-content\">\r\n                        No courses found\r\n                    </div>");
                }));
                builder.CloseComponent();
            }

            // Paging is rendered whenever QueryParams exists, even while loading, so the child
            // stays mounted and can deliver content.
            if (QueryParams != null)
            {
                builder.OpenComponent<SfGridItemComponent>(115);
                builder.AddAttribute(116, "TabpColStart", "1");
                builder.AddAttribute(117, "TabpColEnd", "-1");
                builder.AddAttribute(118, "ChildContent", new RenderFragment(RenderPaging));
                builder.CloseComponent();
            }

            // The spinner appears alongside the paging control while renderLoading is 0.
            if (QueryParams == null || renderLoading == 0)
            {
                builder.OpenComponent<SfGridItemComponent>(127);
                builder.AddAttribute(128, "TabpColStart", "1");
                builder.AddAttribute(129, "TabpColEnd", "-1");
                builder.AddAttribute(130, "ChildContent", new RenderFragment(b =>
                {
                    b.OpenComponent<LoadingComponent>(131);
                    b.AddAttribute(132, "NoPadding", true);
                    b.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        private void RenderFailure(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(51, "<strong>Error:</strong> ");
            builder.AddContent(52, new MarkupString(failure));
        }

        private void RenderPaging(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ContentPagingComponent>(119);
            builder.AddAttribute(120, "QueryParams", QueryParams);
            builder.AddAttribute(121, "ListType", typeof(Course));
            builder.AddAttribute(122, "ContentLoading", EventCallback.Factory.Create<bool>(this, ContentLoading));
            builder.AddAttribute(123, "ContentUpdated", EventCallback.Factory.Create<List<EditableContent>>(this, ContentUpdated));
            // Five courses per page and three adjacent page buttons are fixed here.
            builder.AddAttribute(124, "PageSize", (int?)5);
            builder.AddAttribute(125, "AdjacentPageButtonCount", 3);
            // ShowSearch uses this captured reference to start a new query.
            builder.AddComponentReferenceCapture(126, component => Paging = (ContentPagingComponent)component);
            builder.CloseComponent();
        }

        private void RenderCoursePanel(RenderTreeBuilder builder, Course course, CourseProgress inProgressCourse, CourseProgress completedCourse)
        {
            builder.OpenElement(55, "div");
            // Each card's handler closes over its own course, so a click opens that course.
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCourse(course)));
            // In-progress wins over completed: a course with both records gets "course-panel
            // in-progress", and one with neither gets "course-panel " with a trailing space.
            builder.AddAttribute(57, "class", "course-panel " + (inProgressCourse != null ? "in-progress" : completedCourse != null ? "completed" : string.Empty));

            builder.OpenComponent<SfGridComponent>(58);
            builder.AddAttribute(59, "Cols", "1fr");
            builder.AddAttribute(60, "RowGap", "0");
            builder.AddAttribute(61, "ColGap", "1rem");
            builder.AddAttribute(62, "ChildContent", new RenderFragment(b => RenderCourseGrid(b, course, inProgressCourse, completedCourse)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderCourseGrid(RenderTreeBuilder builder, Course course, CourseProgress inProgressCourse, CourseProgress completedCourse)
        {
            builder.OpenComponent<SfGridItemComponent>(63);
            builder.AddAttribute(64, "ChildContent", new RenderFragment(b =>
            {
                b.OpenElement(65, "div");
                b.AddAttribute(66, "class", "preview-image");
                // Requests the thumbnail with "?size=small" appended. When there is no thumbnail
                // entity, the style is empty.
                b.AddAttribute(67, "style", course.Thumbnail.Entity != null ? "background-image: url('" + course.Thumbnail.Entity.Url + "?size=small');" : "");
                b.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(68, "\r\n                                ");

            builder.OpenComponent<SfGridItemComponent>(69);
            builder.AddAttribute(70, "CssClass", "no-overflow");
            builder.AddAttribute(71, "ChildContent", new RenderFragment(b => RenderCourseContent(b, course, inProgressCourse, completedCourse)));
            builder.CloseComponent();
        }

        private void RenderCourseContent(RenderTreeBuilder builder, Course course, CourseProgress inProgressCourse, CourseProgress completedCourse)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "slide-content");

            builder.OpenElement(74, "p");
            builder.AddAttribute(75, "class", "title");
            builder.AddContent(76, course.Name);
            builder.CloseElement();

            builder.AddMarkupContent(77, "\r\n                                        ");

            builder.OpenElement(78, "p");
            // The excerpt is cropped to a limit of 15 words, with " ,.;:" passed as the break
            // characters.
            builder.AddContent(79, Strings.Crop(course.Excerpt, 15, Fynydd.Halide.Constants.StringCropType.Words, " ,.;:", "\u2026"));
            builder.CloseElement();

            builder.AddMarkupContent(80, "\r\n                                        ");

            builder.OpenElement(81, "p");
            builder.AddAttribute(82, "class", "badge");
            builder.AddContent(83, course.Category);
            builder.CloseElement();

            // External courses show no time line and no progress bar.
            if (!(course is ExternalCourse))
            {
                // Remaining time applies only when the course is in progress and not also
                // completed. The cast to Member cannot fail here, because a non-null
                // inProgressCourse only comes from MemberCourses, which is empty for non-members.
                if (inProgressCourse != null && completedCourse == null)
                {
                    Course progressCourse = inProgressCourse.Course.Entity;

                    if (progressCourse.CompletionTime.HasValue && progressCourse.CompletionTime.Value > 0)
                    {
                        builder.OpenElement(84, "p");
                        // Uses the progress record's own course entity. Example: CompletionTime 45
                        // and TimeCompleted 20 give (45 - 20) * 60 = 1500 passed to FormatTimer.
                        // The line is skipped when CompletionTime is missing or not above 0.
                        builder.AddContent(85, Temporal.FormatTimer((progressCourse.CompletionTime.Value - ((Member)StateService.CurrentUser).TimeCompleted(progressCourse.Id.Value)) * 60, " ", false));
                        builder.AddContent(86, " left");
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(87, "p");
                    // The course's full CompletionTime, times 60, is formatted; without a value
                    // the literal "0m" is shown.
                    builder.AddContent(88, course.CompletionTime.HasValue ? Temporal.FormatTimer(course.CompletionTime.Value * 60, " ", false) : "0m");
                    builder.CloseElement();
                }

                // The bar shows whenever an in-progress record exists, even if a completed record
                // exists too.
                if (inProgressCourse != null)
                {
                    builder.OpenComponent<SfGridItemComponent>(89);
                    builder.AddAttribute(90, "ColStart", "1");
                    builder.AddAttribute(91, "ColEnd", "-1");
                    builder.AddAttribute(92, "ChildContent", new RenderFragment(b => RenderProgress(b, inProgressCourse)));
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        private void RenderProgress(RenderTreeBuilder builder, CourseProgress inProgressCourse)
        {
            builder.OpenComponent<SfGridComponent>(93);
            // The bar takes the remaining width, while the percentage label is capped at 3rem.
            builder.AddAttribute(94, "Cols", "auto minmax(0, 3rem)");
            builder.AddAttribute(95, "ColGap", "0.5rem");
            builder.AddAttribute(96, "VerticalAlignItems", "center");
            builder.AddAttribute(97, "ChildContent", new RenderFragment(b => RenderProgressItems(b, inProgressCourse)));
            builder.CloseComponent();
        }

        private void RenderProgressItems(RenderTreeBuilder builder, CourseProgress inProgressCourse)
        {
            builder.OpenComponent<SfGridItemComponent>(98);
            builder.AddAttribute(99, "ChildContent", new RenderFragment(b =>
            {
                b.OpenElement(100, "div");
                b.AddAttribute(101, "class", "progress-bar");
                b.OpenElement(102, "div");
                b.AddAttribute(103, "class", "progress-value");
                // The "0%" format multiplies by 100 and rounds to a whole number, so
                // PercentComplete 0.42 gives "width: 42%;".
                b.AddAttribute(104, "style", "width: " + inProgressCourse.PercentComplete.ToString("0%") + ";");
                b.CloseElement();
                b.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(105, "\r\n                                                        ");

            builder.OpenComponent<SfGridItemComponent>(106);
            builder.AddAttribute(107, "AlignItems", "flex-end");
            builder.AddAttribute(108, "ChildContent", new RenderFragment(b =>
            {
                b.OpenElement(109, "span");
                b.AddAttribute(110, "class", "percentage");
                // The label uses the same formatting, so it always matches the bar width.
                b.AddContent(111, inProgressCourse.PercentComplete.ToString("0%"));
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
