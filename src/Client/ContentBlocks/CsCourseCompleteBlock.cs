/*
 * Renders a course completion certificate, but only when Content, CsTree and CsTree.Course are all
 * set and the page is in preview mode or CsTree.Completed is true. Course data and progress come
 * from the inherited CsTree, the learner's name from StateService, and the preview flag from
 * DataService. The HTTP context is used only to build a cache-busting query for the background
 * image. In preview mode, placeholder values stand in for progress data: a fixed 80% score, a
 * freshly generated certificate code and the current date. Outside preview, CourseProgress
 * supplies the score, code and issue date.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsCourseCompleteBlock : CsRenderComponent
    {
        /// <summary>
        /// Used only to hand the current HttpContext to Halide.Storage.MakeCacheBuster for the
        /// background image URL.
        /// </summary>
        [Inject]
        protected IHttpContextAccessor httpContextAccessor { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        /// <summary>
        /// Must be non-null for anything to render; its ShowFinalScore flag chooses between the
        /// score sentence and the plain completion sentence.
        /// </summary>
        [Parameter]
        public CourseCompleteUnit Content { get; set; }

        protected override async Task OnInitializedAsync() => await base.OnInitializedAsync();

        /// <summary>
        /// The integer passed to each builder call is a fixed sequence number that Blazor's diff
        /// uses to match frames between renders. Any new element needs its own unique literal, not
        /// a computed value.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content != null && CsTree != null && CsTree.Course != null)
            {
                // Preview skips the completion requirement, so the certificate shows for an
                // incomplete course too, filled with the placeholder values used further down.
                if (DataService.PreviewMode || CsTree.Completed)
                {
                    var hasQuiz = CsTree.Course.TotalQuizzes > 0;
                    // Passing wording needs both quizzes and MustPassQuizzes. For example,
                    // TotalQuizzes 0 with MustPassQuizzes true gives false, so neither " passing"
                    // nor " and passed" is rendered.
                    var hasPassing = hasQuiz && CsTree.Course.MustPassQuizzes;

                    __builder.AddContent(0, "    ");
                    __builder.OpenElement(1, "div");
                    __builder.AddAttribute(2, "cs-content-block", true);
                    __builder.AddAttribute(3, "class", "units-section top-shadow top-shadow-margin bottom-shadow bottom-shadow-margin");
                    __builder.AddMarkupContent(4, "\r\n        ");
                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "cs-unit", true);
                    __builder.AddAttribute(7, "style", "background-size: cover; background-position: center; background-repeat: no-repeat; background-image: url('/_asset-cache/images/certificate-background.jpg?cb=" + Halide.Storage.MakeCacheBuster("/_asset-cache/images/certificate-background.jpg", httpContextAccessor.HttpContext, "1") + "');");
                    __builder.AddMarkupContent(8, "\r\n            ");
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "cs-outer-wrapper", true);
                    __builder.AddMarkupContent(11, "\r\n                ");
                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "cs-inner-wrapper", true);
                    __builder.AddMarkupContent(14, "\r\n                    ");
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "cs-course-complete-block", true);
                    __builder.AddMarkupContent(17, "\r\n\r\n                        ");
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "summary");
                    __builder.AddMarkupContent(20, "\r\n                            ");
                    __builder.AddMarkupContent(21, "<h1>Certificate of Completion</h1>\r\n                            ");
                    __builder.AddMarkupContent(22, "<p>\r\n                                This is to certify that\r\n                            </p>\r\n                            ");
                    __builder.OpenElement(23, "h2");
                    // CurrentUser is dereferenced without a null check, so a user must be set
                    // whenever this branch renders.
                    __builder.AddContent(24, StateService.CurrentUser.FullName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(25, "\r\n");

                    // The score sentence needs ShowFinalScore, at least one quiz, and either
                    // preview mode or a recorded FinalScore. Example: ShowFinalScore true but
                    // FinalScore null outside preview falls through to the plain "has completed"
                    // sentence.
                    if (Content.ShowFinalScore && hasQuiz && (DataService.PreviewMode || (CsTree.Course.CourseProgress != null && CsTree.Course.CourseProgress.FinalScore.HasValue)))
                    {
                        __builder.AddContent(26, "                                ");
                        __builder.OpenElement(27, "p");
                        __builder.AddMarkupContent(28, "\r\n                                    has completed and received a");
                        __builder.AddContent(29, hasPassing ? " passing" : string.Empty);
                        __builder.AddContent(30, " score of ");
                        // The "0%" custom format multiplies by 100 and rounds to a whole number,
                        // so a FinalScore of 0.856 prints as "86%". The percent sign follows the
                        // current culture.
                        __builder.AddContent(31, DataService.PreviewMode ? "80%" : CsTree.Course.CourseProgress.FinalScore.Value.ToString("0%"));
                        __builder.AddMarkupContent(32, " for\r\n                                ");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(33, "\r\n");
                    }
                    else
                    {
                        __builder.AddContent(34, "                                ");
                        __builder.OpenElement(35, "p");
                        __builder.AddMarkupContent(36, "\r\n                                    has completed");
                        // Appends " and passed" only when hasPassing, giving either "has completed
                        // and passed" or just "has completed".
                        __builder.AddContent(37, hasPassing ? " and passed" : string.Empty);
                        __builder.AddMarkupContent(38, "\r\n                                ");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(39, "\r\n");
                    }

                    __builder.AddContent(40, "                            ");
                    __builder.OpenElement(41, "h3");
                    __builder.AddContent(42, CsTree.Course.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(43, "\r\n                        ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(44, "\r\n                        ");
                    // Three grid items follow, in order: the certificate code on the left, a badge
                    // icon in the middle, and the instructor signature with the issue date on the
                    // right.
                    __builder.OpenComponent<Garmerio.Components.UI.CsGrid>(45);
                    __builder.AddAttribute(46, "Cols", "1fr");
                    __builder.AddAttribute(47, "ColGap", "2rem");
                    __builder.AddAttribute(48, "RowGap", "1.5rem");
                    __builder.AddAttribute(49, "TabpCols", "16rem auto 16rem");
                    __builder.AddAttribute(50, "CssClass", "badge-area");
                    __builder.AddAttribute(51, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(52, "\r\n                            ");
                        __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(53);
                        __builder2.AddAttribute(54, "VerticalAlignItems", "end");
                        __builder2.AddAttribute(55, "CssClass", "footer-left");
                        __builder2.AddAttribute(56, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(57, "\r\n                                ");
                            __builder3.OpenElement(58, "p");
                            __builder3.AddMarkupContent(59, "\r\n                                    ");
                            __builder3.AddMarkupContent(60, "<strong>Certificate Code:</strong><br>");
                            // Outside preview, CourseProgress is dereferenced without a check, so
                            // a completed course must carry progress data. In preview, a new Guid
                            // is generated and shrunk on every render, so the displayed code
                            // changes each time the component re-renders.
                            __builder3.AddContent(61, DataService.PreviewMode ? Encoders.ShrinkGuid(Guid.NewGuid()) : CsTree.Course.CourseProgress.CertificateCode);
                            __builder3.AddMarkupContent(62, "\r\n                                ");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(63, "\r\n                                \r\n                            ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(64, "\r\n                            ");
                        __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(65);
                        __builder2.AddAttribute(66, "VerticalAlignItems", "end");
                        __builder2.AddAttribute(67, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(68, "\r\n                                ");
                            __builder3.AddMarkupContent(69, "<div class=\"status\">\r\n                                    <i class=\"fas fa-badge-check\"></i>\r\n                                </div>\r\n                            ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(70, "\r\n                            ");
                        __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(71);
                        __builder2.AddAttribute(72, "VerticalAlignItems", "end");
                        __builder2.AddAttribute(73, "CssClass", "footer-right");
                        __builder2.AddAttribute(74, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(75, "\r\n                                ");
                            __builder3.OpenElement(76, "p");
                            __builder3.AddAttribute(77, "class", "signature");
                            __builder3.AddMarkupContent(78, "\r\n                                    ");
                            // Shows only the first entry of Instructor; when Instructor is null,
                            // the null-conditional yields null and the paragraph stays empty.
                            __builder3.AddContent(79, CsTree.Course.Instructor?.FirstOrDefault());
                            __builder3.AddMarkupContent(80, "\r\n                                ");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(81, "\r\n");
                            // Preview shows today's local date. Otherwise, DateCompleted is used
                            // when present, and with no DateCompleted the issue-date paragraph is
                            // left out entirely. The "MMMM d, yyyy" pattern gives the full month
                            // name, the day without a leading zero and a four-digit year.
                            if (DataService.PreviewMode)
                            {
                                __builder3.AddContent(82, "                                    ");
                                __builder3.OpenElement(83, "p");
                                __builder3.AddMarkupContent(84, "\r\n                                        ");
                                __builder3.AddMarkupContent(85, "<strong>Date of Issue:</strong> ");
                                __builder3.AddContent(86, DateTime.Now.ToString("MMMM d, yyyy"));
                                __builder3.AddMarkupContent(87, "\r\n                                    ");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(88, "\r\n");
                            }
                            else if (CsTree.Course.CourseProgress.DateCompleted.HasValue)
                            {
                                __builder3.AddContent(89, "                                    ");
                                __builder3.OpenElement(90, "p");
                                __builder3.AddMarkupContent(91, "\r\n                                        ");
                                __builder3.AddMarkupContent(92, "<strong>Date of Issue:</strong> ");
                                __builder3.AddContent(93, CsTree.Course.CourseProgress.DateCompleted.Value.ToString("MMMM d, yyyy"));
                                __builder3.AddMarkupContent(94, "\r\n                                    ");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(95, "\r\n");
                            }
                            __builder3.AddContent(96, "                            ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(97, "\r\n                        ");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(98, "\r\n                    ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(99, "\r\n                ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(100, "\r\n            ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(101, "\r\n        ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(102, "\r\n    ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(103, "\r\n");
                }
            }
        }
    }
}
