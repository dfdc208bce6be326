/*
 * Renders a Blazor carousel of the signed-in member's course progress, chosen by WrapperCssClass,
 * or a message, sample slides or a loading indicator. Rendering is held back in stages.
 * SetParametersAsync resets renderLoading to 0. OnAfterRenderAsync moves it to 1, then to 2 after
 * the user check. BuildRenderTree shows content only at stage 2 for an authenticated Member. Each
 * slide is a RenderFragment built by SlideLayout from PreviewImage, CourseDetails or SampleSlide.
 * Reading Courses also updates CourseCount, which BuildRenderTree then reads to decide whether to
 * show the "See All" button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Components.UI;
using Garmerio.Services;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.LearningContent
{
    /// <summary>
    /// Builds its whole tree in code, so the sequence numbers restart inside each helper and each
    /// nested fragment, because each fragment gets its own builder.
    /// </summary>
    public class CourseCarouselComponent : ComponentBase
    {

        #region Services

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected Microsoft.JSInterop.IJSRuntime JS { get; set; }

        #endregion

        /// <summary>
        /// Render stage. 0 means parameters were just set. 1 means a second render has been asked
        /// for. 2 means the user check has run and real content may render. Any value below 2 keeps
        /// BuildRenderTree on the loading indicator.
        /// </summary>
        private int renderLoading;

        #region References

        /// <summary>
        /// Set by the reference capture in RenderCarousel and handed to every slide through
        /// RenderSlide, so it holds whichever carousel instance was captured last.
        /// </summary>
        private CarouselComponent CarouselComponent { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// SetParametersAsync sets this to a new GUID-based id before the base class applies
        /// parameters. A value passed by the parent therefore wins, and without one a fresh id is
        /// made on every parameter set.
        /// </summary>
        [Parameter]
        public string JsId { get; set; }

        /// <summary>
        /// Acts as both filter and mode. "in-progress" and "completed" pick real courses, while
        /// "assigned" and "explore" choose fallback content. The value is also appended to the
        /// carousel and button CSS classes.
        /// </summary>
        [Parameter]
        public string WrapperCssClass { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The query is lazy and rebuilt on each read, so Count, Any and foreach each walk the
        /// member's progress list again. Only "in-progress" and "completed" can match anything. For
        /// example, with one completed entry, one unfinished entry and one whose Course.Entity is
        /// null, "in-progress" yields one item.
        /// </summary>
        protected IEnumerable<CourseProgress> Courses
        {
            get
            {
                if (StateService.CurrentUser is API.Models.User.Member member)
                {
                    var result = member.CourseProgress.Where(c =>
                        c.Course.Entity != null && 
                        ((WrapperCssClass == "in-progress" && !c.Completed) || 
                        (WrapperCssClass == "completed" && c.Completed)));

                    // Side effect. CourseCount is only refreshed when this getter runs, so while
                    // BuildRenderTree shows the loading branch it keeps its earlier value, which
                    // starts at 0.
                    this.CourseCount = result.Count();
                    return result;
                }

                this.CourseCount = 0;
                return new List<CourseProgress>();
            }
        }

        public int CourseCount;

        #endregion

        #region Methods

        /// <summary>
        /// Thin wrapper so the "See All" callback has a single call to make.
        /// </summary>
        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        /// <summary>
        /// Rebuilds the same filtered sequence that produced the slides and indexes it by the slide
        /// number the carousel reports. This relies on the order being the same as in
        /// BuildRenderTree; an index outside the list throws.
        /// </summary>
        private void CarouselClick(int index)
        {
            var course = Courses.ToList()[index];

            if(course != null && course.Course != null && course.Course.Entity != null)
            {
                NavigationManager.NavigateTo(ClientRouteService.CoursePageUrl(course.Course.Entity.Id));
            }
        }

        #endregion

        #region Component lifecycle

        /// <summary>
        /// Stage 0 only asks for another render and moves to 1. Stage 1 sets 2 before awaiting, so
        /// any after-render call that arrives during the await skips the whole block.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (this.renderLoading < 2)
            {
                if (this.renderLoading == 0)
                {
                    this.StateHasChanged();

                    this.renderLoading = 1;
                }
                else if (this.renderLoading == 1)
                {
                    this.renderLoading = 2;

                    // Make sure the user has been checked if the user is authenticated.
                    await StateService.EnsureUserAuthenticated(false);

                    // No re-render is requested here for anyone who is not an authenticated
                    // Member, and BuildRenderTree keeps showing the loading indicator for them.
                    if (StateService.IsAuthenticated && StateService.CurrentUser is API.Models.User.Member)
                    {
                        this.StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every parameter update from the parent. Resetting to 0 replays the staged
        /// render, so the loading indicator shows again each time.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            this.JsId = Fynydd.Halide.Strings.GuidToId(Guid.NewGuid());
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
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The "See All" block sits outside the if/else. With "assigned", or with a CourseCount
        /// left over from an earlier render, the button appears even under the loading indicator.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (StateService.IsAuthenticated && this.renderLoading == 2 && StateService.CurrentUser is API.Models.User.Member member)
            {
                // Read once into a local, which also sets CourseCount before the button check
                // further down.
                var courses = Courses;

                if (courses.Any())
                {
                    // Real courses are clickable, and CarouselClick maps the reported slide index
                    // back to this same sequence.
                    RenderCarousel(builder, true, slides =>
                    {
                        var slideNum = 0;

                        foreach (var course in courses)
                        {
                            RenderSlide(slides, slideNum, CourseSlide(member, course));
                            slideNum++;
                        }
                    });
                }
                else if (WrapperCssClass == "in-progress")
                {
                    builder.AddMarkupContent(0, "<p class=\"none\">You are not currently taking any courses.</p>");
                }
                else if (WrapperCssClass == "assigned")
                {
                    // Courses never matches "assigned", so an authenticated member always sees
                    // these four fixed, non-clickable sample slides here.
                    RenderCarousel(builder, false, slides =>
                    {
                        RenderSlide(slides, 0, SampleSlide("sample-programming.jpg", "Functional Programming 101", "In this course you'll learn the basics of memory-safe functional programming using the F# language&hellip;"));
                        RenderSlide(slides, 1, SampleSlide("sample-umbraco.jpg", "Learning Umbraco CMS Development", "Umbraco CMS is an open source content management platform that can become most any kind of website&hellip;"));
                        RenderSlide(slides, 2, SampleSlide("sample-security.jpg", "Building Secure Software", "In this essential course you'll learn how to build secure software applications for the Internet&hellip;"));
                        RenderSlide(slides, 3, SampleSlide("sample-security.jpg", "Building Secure Software 2", "In this essential course you'll learn how to build secure software applications for the Internet&hellip;"));
                    });
                }
                else if (WrapperCssClass == "completed")
                {
                    builder.AddMarkupContent(1, "<p class=\"none\">You have not completed any courses.</p>");
                }
                else if (WrapperCssClass == "explore")
                {
                    builder.AddMarkupContent(2, "<p class=\"none\">There are no courses available.</p>");
                }
            }
            else
            {
                builder.OpenComponent<LoadingComponent>(3);
                builder.AddAttribute(4, "RemSize", 2d);
                builder.CloseComponent();
            }

            // Derives the target from the mode. For example, "completed" navigates to
            // MyLearningUrl() followed by "?filter=completed".
            if (this.CourseCount > 0 || WrapperCssClass == "assigned")
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "see-all");
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Navigate((WrapperCssClass == "explore" ? ClientRouteService.CourseListUrl() + "?filter=all" : ClientRouteService.MyLearningUrl()) + "?filter=" + WrapperCssClass)));
                builder.AddAttribute(9, "class", WrapperCssClass);
                builder.AddContent(10, "See All");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Wraps the slides in a CarouselComponent. OnClick is attached only when clickable is
        /// true, so sample slides ignore clicks.
        /// </summary>
        private void RenderCarousel(RenderTreeBuilder builder, bool clickable, RenderFragment slides)
        {
            builder.OpenComponent<CarouselComponent>(0);

            if (clickable)
            {
                builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<int>(this, CarouselClick));
            }

            // JsId becomes the carousel's Id, so a new JsId after each parameter set also gives
            // the carousel a new Id.
            builder.AddAttribute(2, "Id", JsId);
            builder.AddAttribute(3, "VisibleSlides", 1);
            builder.AddAttribute(4, "TabpVisibleSlides", 2);
            builder.AddAttribute(5, "TablVisibleSlides", 3);
            builder.AddAttribute(6, "CssClass", "course-carousel-wrapper " + WrapperCssClass);
            builder.AddAttribute(7, "ChildContent", slides);
            // Stores the rendered carousel so RenderSlide can pass it to each
            // CarouselItemComponent.
            builder.AddComponentReferenceCapture(8, value => this.CarouselComponent = (CarouselComponent)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Places content inside a div with class "course-slide" within a CarouselItemComponent.
        /// The item is tied to the captured carousel and numbered by slideNum.
        /// </summary>
        private void RenderSlide(RenderTreeBuilder builder, int slideNum, RenderFragment content)
        {
            builder.OpenComponent<CarouselItemComponent>(0);
            builder.AddAttribute(1, "Carousel", this.CarouselComponent);
            builder.AddAttribute(2, "SlideNum", slideNum);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(slide =>
            {
                slide.OpenElement(4, "div");
                slide.AddAttribute(5, "class", "course-slide");
                slide.AddContent(6, content);
                slide.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The CssClass attribute is left off entirely when cssClass is null, rather than passed as
        /// null.
        /// </summary>
        private static void RenderGridItem(RenderTreeBuilder builder, string cssClass, RenderFragment content)
        {
            builder.OpenComponent<SfGridItemComponent>(0);

            if (cssClass != null)
            {
                builder.AddAttribute(1, "CssClass", cssClass);
            }

            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// One-column grid with the preview first and then a "slide-content" item. That item holds
        /// an inner grid of the details, followed by extra when one is given; only "completed"
        /// slides pass an extra, a check mark.
        /// </summary>
        private static RenderFragment SlideLayout(RenderFragment preview, RenderFragment details, RenderFragment extra = null)
        {
            return builder =>
            {
                builder.OpenComponent<SfGridComponent>(0);
                builder.AddAttribute(1, "Cols", "1fr");
                builder.AddAttribute(2, "TablCols", "1fr");
                builder.AddAttribute(3, "RowGap", "0");
                builder.AddAttribute(4, "ColGap", "1.25rem");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    RenderGridItem(grid, null, preview);
                    RenderGridItem(grid, "slide-content no-overflow", content =>
                    {
                        content.OpenComponent<SfGridComponent>(0);
                        content.AddAttribute(1, "Cols", "1fr");
                        content.AddAttribute(2, "RowGap", "1rem");
                        content.AddAttribute(3, "ChildContent", details);
                        content.CloseComponent();

                        if (extra != null)
                        {
                            content.AddContent(4, extra);
                        }
                    });
                }));
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Strings are joined into raw markup rather than added as text, so the "&amp;hellip;"
        /// entities in the sample excerpts render as characters. The badge and duration are fixed.
        /// </summary>
        private static RenderFragment SampleSlide(string image, string title, string excerpt)
        {
            return SlideLayout(
                preview => preview.AddMarkupContent(0, "<div class=\"preview-image\" style=\"background-image: url('/_asset-cache/images/" + image + "');\"></div>"),
                details =>
                {
                    RenderGridItem(details, "display-grid", item => item.AddMarkupContent(0, "<p class=\"title\">" + title + "</p>"));
                    RenderGridItem(details, "display-grid", item => item.AddMarkupContent(0, "<p class=\"excerpt\">" + excerpt + "</p>"));
                    RenderGridItem(details, null, item => item.AddMarkupContent(0, "<p class=\"badge\">Software Development</p>"));
                    RenderGridItem(details, null, item => item.AddMarkupContent(0, "<p>60m</p>"));
                });
        }

        /// <summary>
        /// Only "in-progress" and "completed" reach this through Courses. Any mode without a case
        /// returns a null fragment.
        /// </summary>
        private RenderFragment CourseSlide(API.Models.User.Member member, CourseProgress course)
        {
            switch (WrapperCssClass)
            {
                case "explore":
                case "in-progress":
                    return SlideLayout(PreviewImage(course), CourseDetails(member, course));

                case "completed":
                    return SlideLayout(PreviewImage(course), CourseDetails(member, course),
                        check => check.AddMarkupContent(0, "<span class=\"check\"><i class=\"fal fa-check\"></i></span>"));

                default:
                    return null;
            }
        }

        /// <summary>
        /// The thumbnail is read when the fragment renders, not when it is created. When the
        /// thumbnail entity is null, no preview div is output.
        /// </summary>
        private static RenderFragment PreviewImage(CourseProgress course)
        {
            return builder =>
            {
                var thumbnail = course.Course.Entity.Thumbnail.Entity;

                if (thumbnail != null)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "preview-image");
                    builder.AddAttribute(2, "style", "background-image: url('" + thumbnail.Url + "');");
                    builder.CloseElement();
                }
            };
        }

        /// <summary>
        /// Title, excerpt and category always render. External courses stop there. "in-progress"
        /// then adds time left and a progress bar, and other modes add total duration when it is
        /// positive.
        /// </summary>
        private RenderFragment CourseDetails(API.Models.User.Member member, CourseProgress course)
        {
            return builder =>
            {
                var entity = course.Course.Entity;

                RenderGridItem(builder, "display-grid", item =>
                {
                    item.OpenElement(0, "p");
                    item.AddAttribute(1, "class", "title");
                    item.AddContent(2, entity.Name);
                    item.CloseElement();
                });

                RenderGridItem(builder, "display-grid", item =>
                {
                    item.OpenElement(0, "p");
                    item.AddAttribute(1, "class", "excerpt");
                    // The excerpt is cut to 20 words with a trailing "&hellip;" and cast to
                    // MarkupString, so any HTML in the excerpt is rendered as markup rather than
                    // shown as text.
                    item.AddContent(2, (MarkupString)Fynydd.Halide.Strings.Crop(entity.Excerpt, 20, Fynydd.Halide.Constants.StringCropType.Words, " ,.;:", "&hellip;"));
                    item.CloseElement();
                });

                RenderGridItem(builder, null, item =>
                {
                    item.OpenElement(0, "p");
                    item.AddAttribute(1, "class", "badge");
                    item.AddContent(2, entity.Category);
                    item.CloseElement();
                });

                // ExternalCourse entries get no timing or progress rows.
                if (entity is ExternalCourse)
                {
                    return;
                }

                if (WrapperCssClass == "in-progress")
                {
                    RenderGridItem(builder, null, item =>
                    {
                        // A missing or non-positive CompletionTime shows a fixed "0 min left"
                        // instead of calling the timer formatter.
                        if (entity.CompletionTime.HasValue && entity.CompletionTime.Value > 0)
                        {
                            item.OpenElement(0, "p");
                            // The time already done is subtracted before scaling by 60. For
                            // example, CompletionTime 90 and TimeCompleted 30 give (90 - 30) * 60
                            // = 3600, which is passed to FormatTimer.
                            item.AddContent(1, Fynydd.Halide.Temporal.FormatTimer((entity.CompletionTime.Value - member.TimeCompleted(entity.Id.Value)) * 60, " ", false));
                            item.AddContent(2, " left");
                            item.CloseElement();
                        }
                        else
                        {
                            item.AddMarkupContent(3, "<p>0 min left</p>");
                        }
                    });

                    RenderGridItem(builder, null, item =>
                    {
                        // The "0%" format multiplies by 100 and rounds, so 0.456 becomes "46%".
                        // The same string is used for the bar's CSS width and the label.
                        var percentage = course.PercentComplete.ToString("0%");

                        item.OpenComponent<SfGridComponent>(0);
                        item.AddAttribute(1, "Cols", "auto minmax(0, 3rem)");
                        item.AddAttribute(2, "ColGap", "0.5rem");
                        item.AddAttribute(3, "VerticalAlignItems", "center");
                        item.AddAttribute(4, "CssClass", "progress");
                        item.AddAttribute(5, "ChildContent", (RenderFragment)(progress =>
                        {
                            RenderGridItem(progress, null, bar =>
                            {
                                bar.OpenElement(0, "div");
                                bar.AddAttribute(1, "class", "progress-bar");
                                bar.OpenElement(2, "div");
                                bar.AddAttribute(3, "class", "progress-value");
                                bar.AddAttribute(4, "style", "width: " + percentage + ";");
                                bar.CloseElement();
                                bar.CloseElement();
                            });

                            // Opened by hand rather than through RenderGridItem so the AlignItems
                            // attribute can be set on the percentage cell.
                            progress.OpenComponent<SfGridItemComponent>(6);
                            progress.AddAttribute(7, "AlignItems", "flex-end");
                            progress.AddAttribute(8, "ChildContent", (RenderFragment)(value =>
                            {
                                value.OpenElement(0, "span");
                                value.AddAttribute(1, "class", "percentage");
                                value.AddContent(2, percentage);
                                value.CloseElement();
                            }));
                            progress.CloseComponent();
                        }));
                        item.CloseComponent();
                    });
                }
                else if (entity.CompletionTime.HasValue && entity.CompletionTime.Value > 0)
                {
                    // Outside "in-progress", only the full CompletionTime is shown, scaled by 60,
                    // with no progress bar.
                    RenderGridItem(builder, null, item =>
                    {
                        item.OpenElement(0, "p");
                        item.AddContent(1, Fynydd.Halide.Temporal.FormatTimer(entity.CompletionTime.Value * 60, " ", false));
                        item.CloseElement();
                    });
                }
            };
        }

        #endregion
    }
}
