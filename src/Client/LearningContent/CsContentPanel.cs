/*
 * Renders one clickable summary card for a course or article. Each render picks the title,
 * excerpt, category badge, thumbnail, a time label, a progress bar and a state CSS class from the
 * Content entity and the optional override parameters. Clicking the card runs Navigate. In admin
 * mode it goes to the item's edit page and keeps a return URL, either in the data cache for an
 * exact Course or in a "ret" query parameter otherwise. Outside admin mode it goes to the course
 * or article page with a back link. While Content is null, only a loading indicator is drawn.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.LearningContent
{
    public class CsContentPanel : ComponentBase
    {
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
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        /// <summary>
        /// The entity being shown. Only Course and Article (or their subtypes) get text, image and
        /// navigation; other types render an empty card.
        /// </summary>
        [Parameter]
        public DataEntity Content { get; set; }
        /// <summary>
        /// When false, clicks still reach Navigate, but Navigate does nothing.
        /// </summary>
        [Parameter]
        public bool EnableClick { get; set; } = true;
        [Parameter]
        public bool AdminMode { get; set; } = false;
        /// <summary>
        /// Optional override: true forces the "completed" class. For a course, an unfinished
        /// CourseProgress still takes precedence and gives "in-progress". Null or false defers to
        /// the entity's own progress.
        /// </summary>
        [Parameter]
        public bool? Completed { get; set; }
        /// <summary>
        /// Optional override that forces "in-progress", checked before any completed state. It is
        /// only read for courses, so it has no effect on articles.
        /// </summary>
        [Parameter]
        public bool? InProgress { get; set; }

        #region Methods

        /// <summary>
        /// Handles a card click. Navigate itself returns without doing anything when EnableClick is
        /// false or when Content is neither a Course nor an Article outside admin mode.
        /// </summary>
        protected async Task Navigate()
        {
            if (EnableClick)
            {
                if (AdminMode)
                {
                    // The URL string is fetched from the browser through the CoreHelpers.getUrl
                    // function, so the editor can return here. This happens before the type check
                    // because both admin branches use it.
                    string url = await JS.InvokeAsync<string>("CoreHelpers.getUrl");
                    // This is an exact-type comparison, not an "is" test. A type derived from
                    // Course therefore falls to the else branch and gets the URL as an encoded
                    // "?ret=" query parameter instead of a cache entry.
                    if (Content.GetType() == typeof(API.Models.Content.Course))
                    {
                        // An exact Course keeps the return URL in the data cache under
                        // "courseContent"/"course-ret" rather than in its edit link. The cache
                        // write is awaited before navigating so the entry exists when the edit
                        // page loads.
                        await DataService.CacheAdd<string>("courseContent", "course-ret", url);
                        // Content.Id.Value requires Id to be set; a null Id throws here.
                        NavigationManager.NavigateTo(ClientRoutes.EditUrl(Content.Id.Value));
                    }
                    else
                        NavigationManager.NavigateTo(ClientRoutes.EditUrl(Content.Id.Value) + "?ret=" + HttpUtility.UrlEncode(url));
                }
                else if (Content is Course)
                {
                    // The back link label is built from the configured display name of the content
                    // type, e.g. a name "Course" gives "Course List".
                    var name = StateService.GetContentName(typeof(Course));
                    await StateService.NavigateWithBackLink(ClientRoutes.CoursePageUrl(Content.Id), $"{name} List");
                }
                else if (Content is Article)
                {
                    var name = StateService.GetContentName(typeof(Article));
                    await StateService.NavigateWithBackLink(ClientRoutes.ArticlePageUrl(Content.Id), $"{name} List");
                }
            }

            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// Renders the card when Content is set; otherwise it renders a loading placeholder. The
        /// sequence numbers are fixed literals, unique across the whole method, including the
        /// placeholder's 73 to 75. The diffing uses them to match elements between renders, so they
        /// must stay constant and never be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content != null)
            {
                // These four values are filled per content type and captured by the nested render
                // fragments below. Content of any other type keeps them empty.
                var stateClass = string.Empty;
                var name = string.Empty;
                var excerpt = string.Empty;
                var category = string.Empty;

                if (Content is Course course)
                {
                    name = course.Name;
                    excerpt = course.Excerpt;
                    // When Category is null or empty, the badge shows "Uncategorized"; otherwise
                    // it shows the first category.
                    category = course.Category != null && course.Category.Any() ? course.Category.First() : "Uncategorized";

                    // In-progress is checked first, so it wins over completed. Example: Completed
                    // = true but CourseProgress exists with Completed false gives "in-progress".
                    // With no overrides and a null CourseProgress, stateClass stays empty.
                    if ((InProgress.HasValue && InProgress.Value) || (course.CourseProgress != null && !course.CourseProgress.Completed))
                        stateClass = "in-progress";
                    else if ((Completed.HasValue && Completed.Value) || (course.CourseProgress != null && course.CourseProgress.Completed))
                        stateClass = "completed";
                }
                else if (Content is Article article)
                {
                    // Articles have no progress data, so only the Completed parameter can mark
                    // them.
                    if (Completed.HasValue && Completed.Value)
                        stateClass = "completed";

                    name = article.Name;
                    excerpt = article.Excerpt;
                    // The category falls back to "Uncategorized" when Strings.HasValue rejects the
                    // first entry returned by FirstOrDefault.
                    category = Strings.HasValue(article.Category.FirstOrDefault()) ? article.Category.First() : "Uncategorized";
                }

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "cs-content-panel", true);
                // The click handler is attached to every card; Navigate checks EnableClick itself.
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Navigate));
                // When stateClass is empty, this leaves a trailing space in the class attribute,
                // which has no effect.
                builder.AddAttribute(3, "class", "Content-panel " + stateClass);
                builder.OpenComponent<CsGrid>(4);
                builder.AddAttribute(5, "Cols", "1fr");
                builder.AddAttribute(6, "RowGap", "0");
                builder.AddAttribute(7, "ColGap", "1rem");
                // The single "1fr" column stacks the image item above the content item.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(outerGrid =>
                {
                    outerGrid.OpenComponent<CsGridItem>(9);
                    outerGrid.AddAttribute(10, "ChildContent", (RenderFragment)(imageItem =>
                    {
                        string imageUrl = "";
                        if (Content is Course thumbCourse)
                        {
                            // Courses prefer the card-specific thumbnail and fall back to the
                            // general thumbnail. When neither has an entity, imageUrl stays empty.
                            if (thumbCourse.CardThumbnail.Entity != null)
                                imageUrl = thumbCourse.CardThumbnail.Entity.Url;
                            else if (thumbCourse.Thumbnail.Entity != null)
                                imageUrl = thumbCourse.Thumbnail.Entity.Url;
                        }
                        else if (Content is Article thumbArticle && thumbArticle.Thumbnail.Entity != null)
                        {
                            imageUrl = thumbArticle.Thumbnail.Entity.Url;
                        }

                        imageItem.OpenElement(11, "div");
                        imageItem.AddAttribute(12, "class", "preview-image");
                        // The medium-size variant is requested by appending "?size=medium" to the
                        // image URL. When there is no URL, the style is left empty so no
                        // background image is set.
                        imageItem.AddAttribute(13, "style", Strings.HasValue(imageUrl) ? "background-image: url('" + imageUrl + "?size=medium');" : "");
                        imageItem.CloseElement();
                    }));
                    outerGrid.CloseComponent();

                    outerGrid.OpenComponent<CsGridItem>(14);
                    outerGrid.AddAttribute(15, "CssClass", "no-overflow");
                    outerGrid.AddAttribute(16, "ChildContent", (RenderFragment)(contentItem =>
                    {
                        contentItem.OpenElement(17, "div");
                        contentItem.AddAttribute(18, "class", "slide-content");
                        contentItem.OpenComponent<CsGrid>(19);
                        contentItem.AddAttribute(20, "RowGap", "1rem");
                        contentItem.AddAttribute(21, "ChildContent", (RenderFragment)(slideGrid =>
                        {
                            slideGrid.OpenComponent<CsGridItem>(22);
                            slideGrid.AddAttribute(23, "ChildContent", (RenderFragment)(textItem =>
                            {
                                textItem.OpenElement(24, "p");
                                textItem.AddAttribute(25, "class", "title");
                                textItem.AddContent(26, name);
                                textItem.CloseElement();
                                textItem.OpenElement(27, "p");
                                textItem.AddAttribute(28, "class", "excerpt");
                                // The excerpt is cropped with Strings.Crop using a limit of 15,
                                // the break characters " ,.;:" and an ellipsis entity. The result
                                // is cast to MarkupString so "&hellip;" renders as an ellipsis,
                                // which also means any markup in the excerpt is rendered as HTML.
                                textItem.AddContent(29, (MarkupString)Strings.Crop(excerpt, 15, StringCropType.Complete, " ,.;:", "&hellip;"));
                                textItem.CloseElement();
                            }));
                            slideGrid.CloseComponent();

                            slideGrid.OpenComponent<CsGridItem>(30);
                            slideGrid.AddAttribute(31, "ChildContent", (RenderFragment)(metaItem =>
                            {
                                metaItem.OpenComponent<CsGrid>(32);
                                metaItem.AddAttribute(33, "Cols", "auto auto");
                                metaItem.AddAttribute(34, "ColGap", "2rem");
                                metaItem.AddAttribute(35, "ChildContent", (RenderFragment)(metaGrid =>
                                {
                                    metaGrid.OpenComponent<CsGridItem>(36);
                                    metaGrid.AddAttribute(37, "ChildContent", (RenderFragment)(badgeItem =>
                                    {
                                        badgeItem.OpenElement(38, "p");
                                        badgeItem.AddAttribute(39, "class", "badge");
                                        // This badge text is the value chosen earlier, including
                                        // the "Uncategorized" fallback.
                                        badgeItem.AddContent(40, category);
                                        badgeItem.CloseElement();
                                    }));
                                    metaGrid.CloseComponent();

                                    metaGrid.OpenComponent<CsGridItem>(41);
                                    metaGrid.AddAttribute(42, "AlignItems", "end");
                                    metaGrid.AddAttribute(43, "ChildContent", (RenderFragment)(timeItem =>
                                    {
                                        // The time label is shown only for plain courses;
                                        // ExternalCourse and LinkedCourse instances get an empty
                                        // cell.
                                        if (Content is Course timeCourse && !(timeCourse is ExternalCourse) && !(timeCourse is LinkedCourse))
                                        {
                                            if (timeCourse.CourseProgress != null && !timeCourse.CourseProgress.Completed)
                                            {
                                                // An unfinished course shows the remaining time, but
                                                // only when CompletionTime is positive. Example:
                                                // CompletionTime 45 and TimeCompleted 30 give (45 -
                                                // 30) * 60 = 900 passed to FormatTimer, followed by
                                                // " left". A null or zero CompletionTime shows
                                                // nothing.
                                                if (timeCourse.CompletionTime.HasValue && timeCourse.CompletionTime.Value > 0)
                                                {
                                                    timeItem.OpenElement(44, "p");
                                                    timeItem.AddContent(45, Temporal.FormatTimer((timeCourse.CompletionTime.Value - timeCourse.TimeCompleted) * 60, " ", false));
                                                    timeItem.AddContent(46, " left");
                                                    timeItem.CloseElement();
                                                }
                                            }
                                            else
                                            {
                                                // This branch covers both no progress record and a
                                                // completed course. It shows the full CompletionTime
                                                // scaled by 60, or the literal "0m" when
                                                // CompletionTime is null.
                                                timeItem.OpenElement(47, "p");
                                                timeItem.AddContent(48, timeCourse.CompletionTime.HasValue ? Temporal.FormatTimer(timeCourse.CompletionTime.Value * 60, " ", false) : "0m");
                                                timeItem.CloseElement();
                                            }
                                        }
                                    }));
                                    metaGrid.CloseComponent();
                                }));
                                metaItem.CloseComponent();
                            }));
                            slideGrid.CloseComponent();

                            slideGrid.OpenComponent<CsGridItem>(49);
                            slideGrid.AddAttribute(50, "ChildContent", (RenderFragment)(progressItem =>
                            {
                                // The progress bar appears only for courses with an unfinished
                                // progress record; linked courses are excluded entirely.
                                if (Content is Course progressCourse && !(progressCourse is LinkedCourse) && progressCourse.CourseProgress != null && !progressCourse.CourseProgress.Completed)
                                {
                                    // External courses show the bar only once some progress is
                                    // recorded (PercentComplete > 0). Other courses show it even
                                    // at 0%.
                                    if (!(progressCourse is ExternalCourse) || progressCourse.CourseProgress.PercentComplete > 0f)
                                    {
                                        progressItem.OpenComponent<CsGridItem>(51);
                                        progressItem.AddAttribute(52, "ColStart", "1");
                                        progressItem.AddAttribute(53, "ColEnd", "-1");
                                        progressItem.AddAttribute(54, "ChildContent", (RenderFragment)(progressRow =>
                                        {
                                            progressRow.OpenComponent<CsGrid>(55);
                                            // The bar takes the flexible first column, and the
                                            // percentage label sits in a second column capped at
                                            // 3rem.
                                            progressRow.AddAttribute(56, "Cols", "auto minmax(0, 3rem)");
                                            progressRow.AddAttribute(57, "ColGap", "0.5rem");
                                            progressRow.AddAttribute(58, "VerticalAlignItems", "center");
                                            progressRow.AddAttribute(59, "ChildContent", (RenderFragment)(progressGrid =>
                                            {
                                                // The "0%" format multiplies by 100 and rounds, so
                                                // PercentComplete 0.456 becomes "46%". The same
                                                // string is used as the CSS width of the bar fill
                                                // and as the visible label, so the two always agree.
                                                var percent = progressCourse.CourseProgress.PercentComplete.ToString("0%");

                                                progressGrid.OpenComponent<CsGridItem>(60);
                                                progressGrid.AddAttribute(61, "ChildContent", (RenderFragment)(barItem =>
                                                {
                                                    barItem.OpenElement(62, "div");
                                                    barItem.AddAttribute(63, "class", "progress-bar");
                                                    barItem.OpenElement(64, "div");
                                                    barItem.AddAttribute(65, "class", "progress-value");
                                                    // The inner element's width is the filled part of
                                                    // the outer "progress-bar" track.
                                                    barItem.AddAttribute(66, "style", "width: " + percent + ";");
                                                    barItem.CloseElement();
                                                    barItem.CloseElement();
                                                }));
                                                progressGrid.CloseComponent();

                                                progressGrid.OpenComponent<CsGridItem>(67);
                                                progressGrid.AddAttribute(68, "AlignItems", "end");
                                                progressGrid.AddAttribute(69, "ChildContent", (RenderFragment)(percentItem =>
                                                {
                                                    percentItem.OpenElement(70, "span");
                                                    percentItem.AddAttribute(71, "class", "percentage");
                                                    percentItem.AddContent(72, percent);
                                                    percentItem.CloseElement();
                                                }));
                                                progressGrid.CloseComponent();
                                            }));
                                            progressRow.CloseComponent();
                                        }));
                                        progressItem.CloseComponent();
                                    }
                                }
                            }));
                            slideGrid.CloseComponent();
                        }));
                        contentItem.CloseComponent();
                        contentItem.CloseElement();
                    }));
                    outerGrid.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                // Returning here skips the loading placeholder below, which is only for a null
                // Content.
                return;
            }

            // This placeholder keeps the "Content-panel" class, so the loading state occupies the
            // same styled box as a real card.
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "Content-panel");
            builder.OpenComponent<CsLoading>(75);
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion
    }
}
