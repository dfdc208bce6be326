/*
 * Blazor component that shows one course's detail page, selected by the CourseId route parameter,
 * and lets the user launch, resume or complete it. A parameter change sets the spinner and resets
 * a render counter. OnAfterRenderAsync then forces two re-renders and, on the second, checks
 * authentication, loads the course and decides the URL that launching should open. BuildRenderTree
 * shows a spinner until loading ends, then builds a two-column grid from the RenderFragment
 * helpers, which all read the shared Content, failure, LoadUrl and loading fields. The launch and
 * complete buttons call back into OpenLinkedCourse, CompleteCourse or NavigationManager.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.ExternalAPI.eLearningBrothers;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.Client.General;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Garmerio.Components.Client.LearningContent {
    public class CsCourseDetail : ComponentBase {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ICacheService CacheService { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected HttpClient HttpClient { get; set; }

        [Parameter]
        public string CourseId { get; set; }

        private bool loading = true;
        /// <summary>
        /// Created once per component instance and passed to CsLoading as its WrapperId, so the
        /// spinner wrapper keeps one id across every reload.
        /// </summary>
        Guid loadingId = Guid.NewGuid();

        /// <summary>
        /// Stays null until the second after-render pass loads it. The render helpers dereference
        /// it freely, so they are only reached after a successful load: the sidebar checks for
        /// null, and the main column shows only the failure text when the lookup failed.
        /// </summary>
        private Course Content { get; set; }

        /// <summary>
        /// An empty string means no error. It is set to "Course was not found." when CourseId is
        /// not a GUID or the lookup returns no course, and RenderMainColumn then shows only this
        /// text.
        /// </summary>
        private string failure = "";

        /// <summary>
        /// The actual url to load for the course, this can be different than the URL for this course learning view.
        /// </summary>
        private string LoadUrl { get; set; }

        /// <summary>
        /// Used only for LinkedCourse launch buttons. It opens the external link in a new browser
        /// tab through the JsHelpers.openTab script function, then re-fetches this course's
        /// progress from the API.
        /// </summary>
        protected async Task OpenLinkedCourse(string url) {
            JS.InvokeVoidAsync("JsHelpers.openTab", url);
            var response = await DataService.GetAsync(APIRouteService.CourseProgress(this.Content.Id.Value));
            // Only a 200 response replaces the local progress. Otherwise the page keeps its old
            // progress and the cache is left alone.
            if (response.Status.Code == 200) {
                // Clears the cached "courseContent" entry before the new progress is applied, so
                // later reads through DataService do not return the progress from before the link
                // was opened.
                await DataService.CachePurge("courseContent");
                var progress = (CourseProgress)response.Result;
                this.Content.CourseProgress = progress;
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Reached only from the Complete button, which is rendered only when CourseProgress is
        /// non-null. It marks progress as 100% and stamps the completion time in UTC.
        /// </summary>
        protected async Task CompleteCourse() {
            this.Content.CourseProgress.PercentComplete = 1.0f;
            this.Content.CourseProgress.DateCompleted = DateTime.UtcNow;

            // Re-renders before the POST, so RenderActions already sees PercentComplete of 1,
            // swaps the launch text to "Completed" and hides the Complete button without waiting
            // for the server.
            this.StateHasChanged();

            // Sends the whole modified progress object to the CourseProgress content route. The
            // response is not inspected, so the local state stays completed even if the POST
            // fails.
            await this.DataService.PostAsync<CourseProgress>(
                this.APIRouteService.ContentUrl("CourseProgress", null, null),
                Content.CourseProgress
            );

        }

        // This is to cause a refresh after everything has rendered.
        int renderLoading = 0;
        /// <summary>
        /// renderLoading runs as a small state machine. At 0 the method re-renders and moves to 1.
        /// At 1 it re-renders, moves to 2 and performs the load. At 2 it does nothing until
        /// SetParametersAsync resets it to 0. So each parameter set triggers one load, two renders
        /// after the first render that follows it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender) {

            if (renderLoading < 2) {

                if (renderLoading == 0) {
                    StateHasChanged();
                    renderLoading = 1;
                } else if (renderLoading == 1) {

                    StateHasChanged();
                    renderLoading = 2;
                    // Passing false is the argument this component uses for the authentication
                    // check. If the user is still not authenticated afterwards, the block below is
                    // skipped, so loading stays true and the spinner remains.
                    await this.StateService.EnsureUserAuthenticated(false);

                    if (this.StateService.IsAuthenticated) {
                        // A CourseId that is not a GUID never reaches the lookup and goes straight
                        // to the not-found message.
                        if (Halide.Identify.IsGuid(this.CourseId)) {
                            var getResult = await this.StateService.Get<Course>(this.CourseId);
                            this.Content = getResult.ContentItem;
                            if (this.Content != null) {
                                this.loading = false;
                                this.failure = "";

                                // The launch URL depends on the course type. An ExternalCourse
                                // always opens this app's course view route. A LinkedCourse gets
                                // no LoadUrl, because its button calls OpenLinkedCourse with the
                                // link instead. Any other course is local and may resume from its
                                // bookmark.
                                if (this.Content is ExternalCourse) {
                                    this.LoadUrl = this.ClientRoutes.CourseViewUrl(this.Content.Id.Value);
                                } else if (!(this.Content is LinkedCourse)) {
                                    // This is a local course.
                                    var courseLessonsResponse = await this.DataService.GetAsync(this.APIRouteService.GetBookmarkUrl(this.Content.Id.Value));

                                    if (courseLessonsResponse.Status.Code == 200) {
                                        var coursePackage = (EditableContent)courseLessonsResponse.Result;

                                        // The course resumes at the bookmarked package URL only
                                        // when it is unfinished (no progress, or PercentComplete
                                        // below 1) and the bookmark has a URL. For example, a
                                        // course at 0.4 complete with a bookmark URL resumes
                                        // there, while a finished course or an empty bookmark
                                        // opens the course view route.
                                        if ((this.Content.CourseProgress == null || this.Content.PercentComplete < 1.0) && coursePackage != null && coursePackage.Url.HasValue()) {
                                            this.LoadUrl = coursePackage.Url;
                                        } else {
                                            // Launch the course.
                                            this.LoadUrl = this.ClientRoutes.CourseViewUrl(this.Content.Id.Value);
                                        }

                                    } else {
                                        // A failed bookmark request does not block the page. It
                                        // falls back to the plain course view route.
                                        this.LoadUrl = this.ClientRoutes.CourseViewUrl(this.Content.Id.Value);
                                    }
                                }

                            } else {
                                this.loading = false;
                                this.failure = "Course was not found.";
                            }
                        } else {
                            this.loading = false;
                            this.failure = "Course was not found.";
                        }

                        // Re-renders so the spinner gives way to the loaded content or the failure
                        // message.
                        this.renderLoading = 2;
                        this.StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Resetting the counter after the base call makes the next two renders run the load again
        /// for the new parameters, e.g. when navigation changes CourseId while the component stays
        /// alive.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters) {

            await base.SetParametersAsync(parameters);
            this.renderLoading = 0;
            this.StateHasChanged();
        }

        /// <summary>
        /// Puts the component back into the spinner state and clears any earlier error, so an old
        /// course or message is not shown while the new one loads.
        /// </summary>
        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
            loading = true;
            failure = "";
        }


        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// A null CourseId keeps the spinner even after loading ends. Otherwise the content is laid
        /// out as a grid with a 2fr main column and a 1fr sidebar at the tablet breakpoint.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-course-detail", true);

            if (loading || CourseId == null) {
                builder.OpenComponent<CsLoading>(2);
                builder.AddAttribute(3, "NoOuterMargin", true);
                builder.AddAttribute(4, "WrapperId", loadingId.ToString());
                builder.CloseComponent();
            } else {
                // This is the display word for the Course content type. It is reused in the button
                // texts, the Complete label and the sidebar sentence.
                string courseName = StateService.GetContentName(typeof(Course), false);

                builder.OpenComponent<CsGrid>(5);
                builder.AddAttribute(6, "TabpCols", "2fr 1fr");
                builder.AddAttribute(7, "RowGap", "2rem");
                builder.AddAttribute(8, "TabpRowGap", "2.25rem");
                builder.AddAttribute(9, "TabpColGap", "5%");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(columns => {
                    AddGridItem(columns, 0, RenderMainColumn(courseName));
                    // The sidebar is skipped when the course was not found, leaving only the main
                    // column with its failure message.
                    if (Content != null) AddGridItem(columns, 2, RenderSidebar(courseName));
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Uses two sequence numbers, sequence for the component and sequence + 1 for its
        /// ChildContent, which is why callers step their sequence values by 2 (0, 2, 4, …).
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, int sequence, RenderFragment childContent) {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", childContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// A failure message replaces the whole main column. Otherwise it stacks the summary, a
        /// like-only CsLikeDislike for the course, and the action buttons with the description.
        /// </summary>
        private RenderFragment RenderMainColumn(string courseName) => builder => {
            if (failure.HasValue()) {
                builder.OpenElement(0, "p");
                builder.AddContent(1, (MarkupString)failure);
                builder.CloseElement();
            } else {
                builder.OpenComponent<CsGrid>(2);
                builder.AddAttribute(3, "Cols", "1fr");
                builder.AddAttribute(4, "RowGap", "1.5rem");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(rows => {
                    AddGridItem(rows, 0, RenderSummary());

                    AddGridItem(rows, 2, likes => {
                        likes.OpenComponent<CsLikeDislike>(0);
                        likes.AddAttribute(1, "Content", (IInteractive)Content);
                        likes.AddAttribute(2, "LikeOnly", true);
                        likes.CloseComponent();
                    });

                    AddGridItem(rows, 4, RenderActions(courseName));
                }));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// The tablet two-column layout ("9rem auto") depends only on the main Thumbnail, but the
        /// image itself falls back to CardThumbnail. So a course with only a card thumbnail shows
        /// its image in a single-column layout.
        /// </summary>
        private RenderFragment RenderSummary() => builder => {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "1fr");
            builder.AddAttribute(2, "TabpCols", Content.Thumbnail.Entity != null ? "9rem auto" : "1fr");
            builder.AddAttribute(3, "RowGap", "1.5rem");
            builder.AddAttribute(4, "TabpColGap", "2rem");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(summary => {
                string thumbnailUrl = "";

                if (Content.Thumbnail.Entity != null) {
                    thumbnailUrl = Content.Thumbnail.Entity.Url;
                } else if (Content.CardThumbnail.Entity != null) {
                    thumbnailUrl = Content.CardThumbnail.Entity.Url;
                }

                if (thumbnailUrl.HasValue()) {
                    AddGridItem(summary, 0, image => {
                        image.OpenElement(0, "div");
                        image.AddAttribute(1, "class", "preview-image");
                        // Appends "?size=small" to the thumbnail URL, so the URL is expected to
                        // carry no query string of its own.
                        image.AddAttribute(2, "style", "background-image: url(" + thumbnailUrl + "?size=small);");
                        image.CloseElement();
                    });
                }

                AddGridItem(summary, 2, info => {
                    info.OpenComponent<CsBackLink>(0);
                    info.CloseComponent();

                    info.OpenComponent<CsHeading>(1);
                    info.AddAttribute(2, "ShowBottomMargin", true);
                    info.AddAttribute(3, "HeadingTag", "h1");
                    info.AddAttribute(4, "HeadingText", Content.Name);
                    info.CloseComponent();

                    info.OpenComponent<CsGrid>(5);
                    info.AddAttribute(6, "Cols", "6rem auto");
                    info.AddAttribute(7, "RowGap", "0.25rem");
                    info.AddAttribute(8, "ColGap", "1rem");
                    info.AddAttribute(9, "TopGap", "1.0rem");
                    info.AddAttribute(10, "ChildContent", RenderDetails());
                    info.CloseComponent();
                });
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Fills a two-column label/value grid, showing the first Category and first Instructor
        /// entry, or nothing when the list is empty.
        /// </summary>
        private RenderFragment RenderDetails() => builder => {
            AddGridItem(builder, 0, label => label.AddMarkupContent(0, "<strong>Category:</strong>"));
            AddGridItem(builder, 2, value => value.AddContent(0, Content.Category.FirstOrDefault()));
            AddGridItem(builder, 4, label => label.AddMarkupContent(0, "<strong>Instructor:</strong>"));
            AddGridItem(builder, 6, value => value.AddContent(0, Content.Instructor.FirstOrDefault()));

            // Estimated length is shown only for local courses that have a CompletionTime.
            if (!(Content is ExternalCourse) && !(Content is LinkedCourse) && Content.CompletionTime.HasValue) {
                AddGridItem(builder, 8, label => label.AddMarkupContent(0, "<strong>Estimated Length:</strong>"));
                AddGridItem(builder, 10, value => {
                    // Splits the value into whole units of 60 and a two-digit remainder. For
                    // example, 125 renders as "2:05" and 60 as "1:00".
                    value.AddContent(0, Content.CompletionTime.Value / 60);
                    value.AddContent(1, ":");
                    value.AddContent(2, (Content.CompletionTime.Value % 60).ToString("00"));
                });
            }
        };

        /// <summary>
        /// The default text is "Take This {courseName}". For a Member with progress, the text
        /// becomes "Continue" with the in-progress class when PercentComplete is below 1, and
        /// "Completed" otherwise. Other users, or members without progress, always see the default.
        /// </summary>
        private RenderFragment RenderActions(string courseName) => builder => {
            bool courseInProgress = false;
            bool completed = false;
            MarkupString buttonText = new MarkupString("<i class=\"fal fa-plus-circle\"></i>Take This " + courseName);

            if (StateService.CurrentUser is Member && Content.CourseProgress != null) {
                if (Content.CourseProgress.PercentComplete < 1f) {
                    courseInProgress = true;
                    buttonText = new MarkupString("<i class=\"fal fa-clock\"></i>Continue This " + courseName);
                } else {
                    completed = true;
                    buttonText = new MarkupString("<i class=\"fal fa-flag-checkered\"></i>" + courseName + " Completed");
                }
            }

            builder.OpenElement(0, "p");
            builder.OpenComponent<CsGrid>(1);
            builder.AddAttribute(2, "Cols", "min-content min-content");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttons => {
                AddGridItem(buttons, 0, launch => {
                    // Linked courses call OpenLinkedCourse so progress is re-fetched after the tab
                    // opens. All other courses navigate in-app to LoadUrl, which the load pass
                    // set.
                    if (Content is LinkedCourse linked) {
                        launch.OpenElement(0, "button");
                        launch.AddAttribute(1, "class", courseInProgress ? "in-progress" : "");
                        launch.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenLinkedCourse(linked.Link)));
                        launch.AddContent(3, buttonText);
                        launch.CloseElement();
                    } else {
                        launch.OpenElement(4, "button");
                        launch.AddAttribute(5, "class", courseInProgress ? "in-progress" : "");
                        launch.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(LoadUrl, false)));
                        launch.AddContent(7, buttonText);
                        launch.CloseElement();
                    }
                });

                AddGridItem(buttons, 2, complete => {
                    // Manual completion is offered only where the app cannot track completion
                    // itself: linked courses and external courses of the Link type. Even then, it
                    // appears only when progress exists and the course is not yet completed.
                    bool canComplete = Content is LinkedCourse
                        || (Content is ExternalCourse external && external.Type == ExternalCourseType.Link);

                    if (canComplete && Content.CourseProgress != null && !completed) {
                        complete.OpenElement(0, "button");
                        complete.AddAttribute(1, "class", "primary");
                        complete.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CompleteCourse()));
                        complete.AddContent(3, "Complete ");
                        complete.AddContent(4, courseName);
                        complete.CloseElement();
                    }
                });
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The description is added as raw markup after the button paragraph, so its HTML is
            // rendered rather than escaped.
            builder.AddContent(5, (MarkupString)Content.Description);
        };

        /// <summary>
        /// Builds a single panel headed "What You Will Learn...", then a sentence naming the course
        /// and the lowercased content-type word, then the topic list from RenderTopics.
        /// </summary>
        private RenderFragment RenderSidebar(string courseName) => builder => {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "RowGap", "1.5rem");
            builder.AddAttribute(2, "ColGap", "1.5rem");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(sidebar => {
                AddGridItem(sidebar, 0, item => {
                    item.OpenComponent<CsGenericPanel>(0);
                    item.AddAttribute(1, "CssClass", "sidebar");
                    item.AddAttribute(2, "ChildContent", (RenderFragment)(panel => {
                        panel.OpenComponent<CsHeading>(0);
                        panel.AddAttribute(1, "ShowBottomMargin", true);
                        panel.AddAttribute(2, "HeadingTag", "h3");
                        panel.AddAttribute(3, "HeadingText", "What You Will Learn...");
                        panel.CloseComponent();

                        panel.OpenElement(4, "p");
                        panel.AddContent(5, "Below are some of the topics covered in the ");
                        panel.OpenElement(6, "em");
                        panel.AddContent(7, Content.Name);
                        panel.CloseElement();
                        panel.AddContent(8, " ");
                        panel.AddContent(9, courseName.ToLower());
                        panel.AddContent(10, ".");
                        panel.CloseElement();

                        panel.OpenComponent<CsGrid>(11);
                        panel.AddAttribute(12, "Cols", "1rem auto");
                        panel.AddAttribute(13, "RowGap", "1rem");
                        panel.AddAttribute(14, "ColGap", "0.5rem");
                        panel.AddAttribute(15, "ChildContent", RenderTopics());
                        panel.CloseComponent();
                    }));
                    item.CloseComponent();
                });
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// External and linked courses take their topics from an HTML outline string. Local courses
        /// list their child lessons instead.
        /// </summary>
        private RenderFragment RenderTopics() => builder => {
            if (Content is ExternalCourse || Content is LinkedCourse) {
                string outline = null;

                if (Content is ExternalCourse externalCourse) {
                    outline = externalCourse.CourseOutline;
                } else if (Content is LinkedCourse linkedCourse) {
                    outline = linkedCourse.CourseOutline;
                }

                if (outline.HasValue()) {
                    // Removes list wrappers and opening tags but keeps the closing </li> or </p>,
                    // which then serves as the separator.
                    outline = outline.Replace("<ul>", "").Replace("<ol>", "").Replace("</ul>", "").Replace("</ol>", "").Replace("<p>", "").Replace("<li>", "");

                    // List items take priority over paragraphs. "<ul><li>A</li><li>B</li></ul>"
                    // becomes "A</li>B</li>" and splits into A and B. With no </li>,
                    // "<p>A</p><p>B</p>" splits on </p> the same way. RemoveEmptyEntries drops the
                    // empty piece after the final closing tag.
                    string[] topics = outline.Contains("</li>")
                        ? outline.Split("</li>", StringSplitOptions.RemoveEmptyEntries)
                        : outline.Split("</p>", StringSplitOptions.RemoveEmptyEntries);

                    foreach (string topic in topics) {
                        AddGridItem(builder, 0, icon => icon.AddMarkupContent(0, "<i class=\"fal fa-square icon\"></i>"));
                        AddGridItem(builder, 2, text => {
                            text.OpenElement(0, "p");
                            text.AddAttribute(1, "class", "index-item");
                            text.AddContent(2, new MarkupString(topic));
                            text.CloseElement();
                        });
                    }
                }
            } else {
                // Lessons are listed in SortOrder. A lesson that has any Units gets the fa-poll-h
                // icon, and the rest get a plain square.
                foreach (Lesson lesson in Content.Children.OrderBy(c => c.SortOrder)) {
                    AddGridItem(builder, 4, icon => {
                        string iconName = lesson != null && lesson.Units.Count() > 0 ? "fa-poll-h" : "fa-square";
                        icon.OpenElement(0, "i");
                        icon.AddAttribute(1, "class", "fal " + iconName + " icon");
                        icon.CloseElement();
                    });
                    AddGridItem(builder, 6, text => {
                        text.OpenElement(0, "p");
                        text.AddAttribute(1, "class", "index-item");
                        text.AddContent(2, lesson.Name);
                        text.CloseElement();
                    });
                }
            }
        };
    }
}
