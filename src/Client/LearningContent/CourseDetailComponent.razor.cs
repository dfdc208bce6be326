/*
 * Shows one course's detail page: a header with an optional thumbnail, the name, category and
 * instructor, a button to start or continue the course, its description, and a sidebar outline.
 * Loading runs from OnAfterRenderAsync rather than from initialization. SetParametersAsync resets
 * renderLoading and OnParametersSetAsync sets loading, so every parameter set restarts a two-pass
 * render cycle that ends in fetching the course and a bookmark. BuildRenderTree reads the shared
 * fields loading, failure, Content and LoadUrl. It shows a spinner until the fetch settles, then
 * either the failure text or the course. The button's target, LoadUrl, is chosen during loading,
 * not at click time.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interaction;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.LearningContent
{
    /// <summary>
    /// Stays on the spinner for unauthenticated users, because OnAfterRenderAsync neither clears
    /// loading nor re-renders when StateService.IsAuthenticated is false after
    /// EnsureUserAuthenticated.
    /// </summary>
    public class CourseDetailComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ICachingService CachingService { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected HttpClient HttpClient { get; set; }

        /// <summary>
        /// Checked with Identify.IsGuid before any fetch, and a value that fails that check sets
        /// the not-found failure. BuildRenderTree shows the spinner whenever this is null, whatever
        /// failure holds.
        /// </summary>
        [Parameter]
        public string CourseId { get; set; }


        #region Fields

        /// <summary>
        /// True from each parameter set until OnAfterRenderAsync settles the load; while it is
        /// true, BuildRenderTree renders only the spinner.
        /// </summary>
        private bool loading = true;

        /// <summary>
        /// The fetched course. It is not cleared when parameters change, so during a reload it is
        /// the loading flag, not a null Content, that hides the previous course.
        /// </summary>
        private Course Content { get; set; }

        /// <summary>
        /// Fixed for the life of the instance and passed to LoadingComponent as its WrapperId.
        /// </summary>
        private Guid loadingId = Guid.NewGuid();

        /// <summary>
        /// Empty means no error. A non-empty value replaces the main column with this text,
        /// inserted as raw markup, and leaves the side column empty.
        /// </summary>
        private string failure = "";

        /// <summary>
        /// Target of the start/continue button. It is the bookmark's Url when the bookmark request
        /// returns 200 and that Url has a value, and otherwise the course view URL from
        /// ClientRouteService.
        /// </summary>
        private string LoadUrl { get; set; }

        /// <summary>
        /// Phase counter for OnAfterRenderAsync. At 0 it forces one more render; at 1 it forces
        /// another and starts the load; at 2 the load has started and later renders do nothing.
        /// SetParametersAsync resets it to 0.
        /// </summary>
        private int renderLoading = 0;

        #endregion

        #region Action Methods

        /// <summary>
        /// Runs the load on the second after-render pass. Trace: parameters set, render, here with
        /// 0, StateHasChanged, phase 1; then render, here with 1, StateHasChanged, phase 2,
        /// followed by authentication and the fetches. Any render after that falls through the
        /// outer check.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (renderLoading < 2)
            {
                if (renderLoading == 0)
                {
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    StateHasChanged();
                    // Set to 2 before the first await, so the render triggered just above, and any
                    // render during the fetches, skips this branch instead of starting a second
                    // load.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated();

                    // When this is false nothing more happens: loading stays true and no further
                    // StateHasChanged is issued, so the spinner remains.
                    if (StateService.IsAuthenticated)
                    {
                        if (Identify.IsGuid(CourseId))
                        {
                            var result = await StateService.Get<Course>(CourseId, 1, replaceForMember: true);

                            Content = result.ContentItem;

                            // A null ContentItem is treated the same way as a CourseId that is not
                            // a Guid: loading ends with the not-found message.
                            if (Content != null)
                            {
                                loading = false;
                                failure = "";

                                // Requests the bookmark for this course through DataService with
                                // cacheMinutes 99. Any status other than 200 falls back to the
                                // course view URL.
                                APIResponse memberResponse = await DataService.GetAsync(APIRouteService.GetBookmarkUrl(Content.Id.Value), cacheMinutes: 99);

                                if (memberResponse.Status.Code == (int)HttpStatusCode.OK)
                                {
                                    // Result is cast directly to EditableContent. A null bookmark,
                                    // or one whose Url has no value, also falls back to the course
                                    // view URL.
                                    EditableContent bookmark = (EditableContent)memberResponse.Result;

                                    LoadUrl = bookmark != null && Strings.HasValue(bookmark.Url) ? bookmark.Url : ClientRouteService.CourseViewUrl(Content.Id.Value);
                                }
                                else
                                {
                                    LoadUrl = ClientRouteService.CourseViewUrl(Content.Id.Value);
                                }
                            }
                            else
                            {
                                loading = false;
                                failure = "Course was not found.";
                            }
                        }
                        else
                        {
                            loading = false;
                            failure = "Course was not found.";
                        }

                        renderLoading = 2;
                        // Re-renders with the outcome, replacing the spinner with either the
                        // course or the failure text.
                        StateHasChanged();
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Awaiting base.SetParametersAsync runs OnParametersSetAsync first, which sets loading and
        /// clears failure. Only then is renderLoading reset, so the two-pass load in
        /// OnAfterRenderAsync starts again for the new parameters.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            renderLoading = 0;
            StateHasChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Brings back the spinner on every parameter set, even when CourseId is unchanged,
            // until OnAfterRenderAsync completes a new load.
            loading = true;
            failure = "";
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Every branch uses fixed sequence numbers so that Blazor's diff can match nodes between
        /// renders; the sidebar loop reuses 93 to 97 for each lesson.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-course");

            // The spinner also covers a missing CourseId, or a missing course with no failure
            // message, not only an active load.
            if (loading || CourseId == null || (Content == null && !Strings.HasValue(failure)))
            {
                builder.OpenComponent<LoadingComponent>(2);
                builder.AddAttribute(3, "NoPadding", true);
                builder.AddAttribute(4, "WrapperId", loadingId.ToString());
                builder.CloseComponent();
            }
            else
            {
                // Page grid with a main column and a side column; with TabpCols "2fr 1fr" the main
                // column takes two of the three fractional units.
                builder.OpenComponent<SfGridComponent>(5);
                builder.AddAttribute(6, "TabpCols", "2fr 1fr");
                builder.AddAttribute(7, "RowGap", "2rem");
                builder.AddAttribute(8, "TabpRowGap", "2.25rem");
                builder.AddAttribute(9, "TabpColGap", "5%");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(pageGrid =>
                {
                    pageGrid.OpenComponent<SfGridItemComponent>(11);
                    pageGrid.AddAttribute(12, "ChildContent", (RenderFragment)(mainColumn =>
                    {
                        // On failure the main column shows only the message, inserted as raw
                        // markup, and returns before touching Content, which may be null at this
                        // point.
                        if (Strings.HasValue(failure))
                        {
                            mainColumn.OpenElement(13, "p");
                            mainColumn.AddContent(14, (MarkupString)failure);
                            mainColumn.CloseElement();
                            return;
                        }

                        mainColumn.OpenComponent<SfGridComponent>(15);
                        mainColumn.AddAttribute(16, "Cols", "1fr");
                        mainColumn.AddAttribute(17, "RowGap", "1.5rem");
                        mainColumn.AddAttribute(18, "ChildContent", (RenderFragment)(mainGrid =>
                        {
                            mainGrid.OpenComponent<SfGridItemComponent>(19);
                            mainGrid.AddAttribute(20, "ChildContent", (RenderFragment)(headerItem =>
                            {
                                headerItem.OpenComponent<SfGridComponent>(21);
                                headerItem.AddAttribute(22, "Cols", "1fr");
                                // The header uses a thumbnail column plus an info column only when
                                // a thumbnail entity exists; otherwise the info takes the single
                                // column.
                                headerItem.AddAttribute(23, "TabpCols", Content.Thumbnail.Entity != null ? "9rem auto" : "1fr");
                                headerItem.AddAttribute(24, "RowGap", "1.5rem");
                                headerItem.AddAttribute(25, "TabpColGap", "2rem");
                                headerItem.AddAttribute(26, "ChildContent", (RenderFragment)(headerGrid =>
                                {
                                    if (Content.Thumbnail.Entity != null)
                                    {
                                        headerGrid.OpenComponent<SfGridItemComponent>(27);
                                        headerGrid.AddAttribute(28, "ChildContent", (RenderFragment)(imageItem =>
                                        {
                                            imageItem.OpenElement(29, "div");
                                            imageItem.AddAttribute(30, "class", "preview-image");
                                            // The thumbnail is drawn as a CSS background image,
                                            // with ?size=small appended to the entity Url.
                                            imageItem.AddAttribute(31, "style", "background-image: url(" + Content.Thumbnail.Entity.Url + "?size=small);");
                                            imageItem.CloseElement();
                                        }));
                                        headerGrid.CloseComponent();
                                    }

                                    headerGrid.OpenComponent<SfGridItemComponent>(32);
                                    headerGrid.AddAttribute(33, "ChildContent", (RenderFragment)(infoItem =>
                                    {
                                        infoItem.OpenElement(34, "h1");
                                        infoItem.AddContent(35, Content.Name);
                                        infoItem.CloseElement();
                                        infoItem.AddMarkupContent(36, "\r\n                                    ");
                                        infoItem.OpenComponent<SfGridComponent>(37);
                                        infoItem.AddAttribute(38, "Cols", "9rem auto");
                                        infoItem.AddAttribute(39, "RowGap", "0.25rem");
                                        infoItem.AddAttribute(40, "ColGap", "1.5rem");
                                        infoItem.AddAttribute(41, "TopGap", "1.0rem");
                                        infoItem.AddAttribute(42, "ChildContent", (RenderFragment)(detailsGrid =>
                                        {
                                            detailsGrid.OpenComponent<SfGridItemComponent>(43);
                                            detailsGrid.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                                            {
                                                cell.AddMarkupContent(45, "<strong>Category:</strong>");
                                            }));
                                            detailsGrid.CloseComponent();
                                            detailsGrid.AddMarkupContent(46, "\r\n                                        ");
                                            detailsGrid.OpenComponent<SfGridItemComponent>(47);
                                            detailsGrid.AddAttribute(48, "ChildContent", (RenderFragment)(cell =>
                                            {
                                                cell.AddContent(49, Content.Category);
                                            }));
                                            detailsGrid.CloseComponent();
                                            detailsGrid.AddMarkupContent(50, "\r\n                                        ");
                                            detailsGrid.OpenComponent<SfGridItemComponent>(51);
                                            detailsGrid.AddAttribute(52, "ChildContent", (RenderFragment)(cell =>
                                            {
                                                cell.AddMarkupContent(53, "<strong>Instructor:</strong>");
                                            }));
                                            detailsGrid.CloseComponent();
                                            detailsGrid.AddMarkupContent(54, "\r\n                                        ");
                                            detailsGrid.OpenComponent<SfGridItemComponent>(55);
                                            detailsGrid.AddAttribute(56, "ChildContent", (RenderFragment)(cell =>
                                            {
                                                cell.AddContent(57, Content.Instructor);
                                            }));
                                            detailsGrid.CloseComponent();

                                            // External courses leave out the Estimated Length row.
                                            if (!(Content is ExternalCourse))
                                            {
                                                detailsGrid.OpenComponent<SfGridItemComponent>(58);
                                                detailsGrid.AddAttribute(59, "ChildContent", (RenderFragment)(cell =>
                                                {
                                                    cell.AddMarkupContent(60, "<strong>Estimated Length:</strong>");
                                                }));
                                                detailsGrid.CloseComponent();
                                                detailsGrid.AddMarkupContent(61, "\r\n                                            ");
                                                detailsGrid.OpenComponent<SfGridItemComponent>(62);
                                                detailsGrid.AddAttribute(63, "ChildContent", (RenderFragment)(cell =>
                                                {
                                                    cell.AddContent(64, "00:00");
                                                }));
                                                detailsGrid.CloseComponent();
                                            }
                                        }));
                                        infoItem.CloseComponent();
                                    }));
                                    headerGrid.CloseComponent();
                                }));
                                headerItem.CloseComponent();
                            }));
                            mainGrid.CloseComponent();
                            mainGrid.AddMarkupContent(65, "\r\n                        ");
                            mainGrid.OpenComponent<SfGridItemComponent>(66);
                            mainGrid.AddAttribute(67, "ChildContent", (RenderFragment)(descriptionItem =>
                            {
                                // Button state comes from the current user's progress. A Member
                                // with a CourseProgress entry for this course that is not
                                // Completed gets the Continue label and the in-progress class. A
                                // completed entry, no entry, or a user who is not a Member gets
                                // Take This Course.
                                bool inProgress = false;
                                MarkupString buttonLabel = new MarkupString("<i class=\"fal fa-plus-circle\"></i>Take This Course");
                                // Parsed again from the string. This branch is reached only when
                                // failure is empty and loading is false, which for the current
                                // CourseId means it passed Identify.IsGuid.
                                Guid courseId = new Guid(CourseId);

                                Member member = StateService.CurrentUser as Member;

                                if (member != null)
                                {
                                    // Entries whose Course entity is null are skipped, and when
                                    // several entries match, the first one is used.
                                    CourseProgress progress = member.CourseProgress
                                        .Where(c => c.Course.Entity != null && c.Course.Entity.Id.Value == courseId)
                                        .FirstOrDefault();

                                    if (progress != null && !progress.Completed)
                                    {
                                        inProgress = true;
                                        buttonLabel = new MarkupString("<i class=\"fal fa-clock\"></i>Continue This Course");
                                    }
                                }

                                descriptionItem.OpenElement(68, "p");
                                descriptionItem.OpenElement(69, "button");
                                descriptionItem.AddAttribute(70, "class", inProgress ? "in-progress" : "");
                                // The handler reads LoadUrl at click time, so it follows whichever
                                // target OnAfterRenderAsync last chose.
                                descriptionItem.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(LoadUrl, false)));
                                descriptionItem.AddContent(72, buttonLabel);
                                descriptionItem.CloseElement();
                                descriptionItem.CloseElement();
                                descriptionItem.AddMarkupContent(73, "\r\n                            ");
                                // The description is inserted as raw markup, not as encoded text.
                                descriptionItem.AddContent(74, (MarkupString)Content.Description);
                            }));
                            mainGrid.CloseComponent();
                        }));
                        mainColumn.CloseComponent();
                    }));
                    pageGrid.CloseComponent();
                    pageGrid.AddMarkupContent(75, "\r\n            ");
                    pageGrid.OpenComponent<SfGridItemComponent>(76);
                    pageGrid.AddAttribute(77, "ChildContent", (RenderFragment)(sideColumn =>
                    {
                        // On failure the side column renders nothing.
                        if (Strings.HasValue(failure))
                        {
                            return;
                        }
                        sideColumn.OpenComponent<SfGridComponent>(78);
                        sideColumn.AddAttribute(79, "RowGap", "1.5rem");
                        sideColumn.AddAttribute(80, "ColGap", "1.5rem");
                        sideColumn.AddAttribute(81, "ChildContent", (RenderFragment)(sideGrid =>
                        {
                            sideGrid.OpenComponent<SfGridItemComponent>(82);
                            sideGrid.AddAttribute(83, "ChildContent", (RenderFragment)(sidebar =>
                            {
                                sidebar.OpenElement(84, "div");
                                sidebar.AddAttribute(85, "class", "panel sidebar");
                                sidebar.AddMarkupContent(86, "<h3>What You Will Learn...</h3>\r\n                            ");
                                sidebar.OpenElement(87, "p");
                                sidebar.AddContent(88, "Below are some of the topics covered in the ");
                                sidebar.OpenElement(89, "em");
                                sidebar.AddContent(90, Content.Name);
                                sidebar.CloseElement();
                                sidebar.AddContent(91, " course.");
                                sidebar.CloseElement();

                                // External courses supply their outline as raw markup in
                                // CourseOutline. Other courses list their Children lessons ordered
                                // by SortOrder.
                                if (Content is ExternalCourse externalCourse)
                                {
                                    sidebar.AddContent(92, new MarkupString(externalCourse.CourseOutline));
                                }
                                else
                                {
                                    foreach (Lesson lesson in Content.Children.OrderBy(c => c.SortOrder))
                                    {
                                        // A lesson with at least one unit gets the fa-poll-h icon;
                                        // otherwise it gets fa-square.
                                        string icon = lesson != null && lesson.Units.Count() > 0 ? "fa-poll-h" : "fa-square";

                                        sidebar.OpenElement(93, "p");
                                        sidebar.AddAttribute(94, "class", "index-item");
                                        sidebar.OpenElement(95, "i");
                                        sidebar.AddAttribute(96, "class", "fal " + icon + " icon");
                                        sidebar.CloseElement();
                                        sidebar.AddContent(97, lesson.Name);
                                        sidebar.CloseElement();
                                    }
                                }

                                sidebar.CloseElement();
                            }));
                            sideGrid.CloseComponent();
                        }));
                        sideColumn.CloseComponent();
                    }));
                    pageGrid.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        #endregion
    }
}
