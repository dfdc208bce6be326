/*
 * Renders the quiz by hand with RenderTreeBuilder. It shows a question-browser listbox and a
 * carousel with one slide per question, plus a summary slide once the quiz is completed. A loading
 * component is shown until Questions exists. Reference captures fill the fields the other half of
 * the class acts on: QuestionSelector, CarouselComponent, CompleteButton, RetakeButton, and each
 * QuizQuestion's AnswerComponent and SubmitButton. Each builder call carries a fixed literal
 * sequence number that render diffing matches between renders. A new call needs its own unused
 * constant, not a computed one.
 */
using Fynydd.Halide;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garmerio.Components.Client.ContentBlocks
{
    public partial class QuizComponent
    {
        /// <summary>
        /// Pairs a question with its label-to-answer-id map and the radio list and submit button
        /// rendered for it. The two component fields are set by reference capture, so they are null
        /// before the slide first renders.
        /// </summary>
        public class QuizQuestion
        {
            public Question Question { get; set; }
            /// <summary>
            /// Keys are the display HTML built in GenerateQuiz; values are boxed answer Guids.
            /// </summary>
            public Dictionary<string, object> Answers { get; set; }
            public Garmerio.Components.FormInput.SfRadioListComponent AnswerComponent;
            public Garmerio.Components.FormInput.SfButtonComponent SubmitButton;
        }

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Questions != null && Questions.Count() > 0)
            {
                int slideNum = 0;

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "carousel-wrapper units-quiz-wrapper");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "quiz-status");
                builder.OpenComponent<SfListboxComponent>(4);
                builder.AddAttribute(5, "Options", BrowserQuestions);
                builder.AddAttribute(6, "OptionType", typeof(string));
                // Option values are index strings, so they are parsed back into a slide number.
                builder.AddAttribute(7, "ChangeEvent", EventCallback.Factory.Create<object>(this, value => SelectQuestion(int.Parse(value.ToString()))));
                // On first render the listbox starts at DefaultSlide. Later renders pass back its
                // own current value, so a rerender does not jump the selection.
                builder.AddAttribute(8, "Value", QuestionSelector == null ? (object)DefaultSlide : QuestionSelector.Value);
                builder.AddAttribute(9, "IncludeEmptySelection", false);
                builder.AddAttribute(10, "SelectText", "Browse Questions");
                builder.AddAttribute(11, "MobileUseFullWidth", true);
                builder.AddComponentReferenceCapture(12, value => QuestionSelector = (SfListboxComponent)value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n        ");
                builder.OpenComponent<Garmerio.Components.UI.CarouselComponent>(14);
                builder.AddAttribute(15, "Id", Content.Id.GuidToId());
                builder.AddAttribute(16, "DefaultSlide", DefaultSlide);
                builder.AddAttribute(17, "OnSlide", EventCallback.Factory.Create<int>(this, OnSlide));
                builder.AddAttribute(18, "ShowNodes", false);
                builder.AddAttribute(19, "TabpShowNodes", true);
                builder.AddAttribute(20, "CorrectIncorrectMode", true);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(slidesBuilder =>
                {
                    // The fragment can run on every carousel render, so the counter is reset;
                    // otherwise slide numbers would keep counting up from the previous run.
                    slideNum = 0;
                    foreach (QuizQuestion question in Questions)
                        RenderQuestionSlide(slidesBuilder, question, slideNum++);

                    // The summary slide exists only for a completed quiz and takes number
                    // Questions.Count, the value SubmitQuiz and ViewSummary rely on.
                    if (Quiz.Completed)
                        RenderSummarySlide(slidesBuilder, slideNum++);
                }));
                builder.AddComponentReferenceCapture(110, value => CarouselComponent = (Garmerio.Components.UI.CarouselComponent)value);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // With Content set but no questions yet, a loading indicator is shown; with no
            // Content, nothing renders.
            if (Content != null)
            {
                builder.OpenComponent<LoadingComponent>(111);
                builder.AddAttribute(112, "NoPadding", false);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Computes a slide's starting state: null when unanswered; otherwise true only if the
        /// first chosen answer equals the first answer marked correct. With no answer marked
        /// correct, correctAnswerId stays Guid.Empty and the comparison is made against that.
        /// </summary>
        private void RenderQuestionSlide(RenderTreeBuilder builder, QuizQuestion question, int slideNum)
        {
            MultipleChoiceResponse response = null;
            Guid correctAnswerId = Guid.Empty;

            var correctAnswers = ((MultipleChoiceQuestion)question.Question).Answers.Where(a => a.IsCorrect);
            if (correctAnswers.Count() > 0)
                correctAnswerId = correctAnswers.First().Id.Value;

            QuestionResponse questionResponse = Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
            if (questionResponse != null)
                response = (MultipleChoiceResponse)questionResponse;

            // A response with an empty AnswerId is treated as unanswered, which keeps First from
            // throwing.
            bool? defaultState = response != null && response.AnswerId.Count() != 0
                ? response.AnswerId.First() == correctAnswerId
                : (bool?)null;

            builder.OpenComponent<CarouselItemComponent>(22);
            // CarouselComponent is still null on the first render, because its capture happens
            // after this content is built.
            builder.AddAttribute(23, "Carousel", CarouselComponent);
            builder.AddAttribute(24, "SlideNum", slideNum);
            builder.AddAttribute(25, "DefaultState", defaultState);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(contentBuilder => RenderQuestionContent(contentBuilder, question, response, correctAnswerId)));
            builder.CloseComponent();
        }

        private void RenderQuestionContent(RenderTreeBuilder builder, QuizQuestion question, MultipleChoiceResponse response, Guid correctAnswerId)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "slide-wrapper");

            if (question.Question.QuestionImage.Entity != null)
            {
                builder.OpenElement(29, "img");
                builder.AddAttribute(30, "class", "question-image");
                builder.AddAttribute(31, "src", question.Question.QuestionImage.Entity.Url);
                builder.CloseElement();
            }

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "question-text");
            // The question text is inserted as raw markup through MarkupString rather than
            // encoded.
            builder.AddContent(34, (MarkupString)question.Question.QuestionText);
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                        ");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "question-answers");
            builder.OpenComponent<SfRadioListComponent>(38);
            // Priority is the recorded answer, then the radio list's current selection (kept
            // across rerenders), then Guid.Empty, which SubmitAnswer reads as no selection.
            builder.AddAttribute(39, "Value", response != null
                ? (object)response.AnswerId.FirstOrDefault()
                : question.AnswerComponent != null ? question.AnswerComponent.Value : (object)Guid.Empty);
            builder.AddAttribute(40, "Radios", question.Answers);
            builder.AddAttribute(41, "Required", true);
            builder.AddAttribute(42, "RequiredText", "Please select an answer");
            // Once a response exists the choice is locked.
            builder.AddAttribute(43, "ReadOnly", response != null);
            // The correct answer is passed only when the content block allows revealing it;
            // otherwise null.
            builder.AddAttribute(44, "CorrectValue", Content.RevealAnswers ? correctAnswerId : (Guid?)null);
            // Keying on the QuizQuestion object means a retake, which creates new QuizQuestion
            // objects, gets new radio list instances instead of reusing old ones with stale
            // selections.
            builder.SetKey(question);
            builder.AddComponentReferenceCapture(45, value => question.AnswerComponent = (SfRadioListComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n                        ");

            builder.OpenComponent<SfGridComponent>(47);
            builder.AddAttribute(48, "Cols", "50fr 50fr");
            builder.AddAttribute(49, "TabpCols", "50fr 50fr");
            builder.AddAttribute(50, "RowGap", "3%");
            builder.AddAttribute(51, "ColGap", "2%");
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(53);
                gridBuilder.AddAttribute(54, "AlignItems", "flex-start");
                gridBuilder.AddAttribute(55, "VerticalAlignItems", "flex-start");
                gridBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(itemBuilder => RenderAnswerButton(itemBuilder, question, response)));
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(63, "\r\n                            ");
                gridBuilder.OpenComponent<SfGridItemComponent>(64);
                gridBuilder.AddAttribute(65, "AlignItems", "flex-end");
                gridBuilder.AddAttribute(66, "VerticalAlignItems", "flex-start");
                gridBuilder.AddAttribute(67, "ChildContent", (RenderFragment)RenderQuizButton);
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the submit button only while the question has no response, then a static Answered
        /// marker. The button is keyed to its question so each instance stays with its own
        /// question.
        /// </summary>
        private void RenderAnswerButton(RenderTreeBuilder builder, QuizQuestion question, MultipleChoiceResponse response)
        {
            if (response == null)
            {
                builder.OpenComponent<SfButtonComponent>(57);
                builder.AddAttribute(58, "ButtonClass", "submit-answer");
                builder.AddAttribute(59, "DefaultLabel", "Submit Answer");
                builder.AddAttribute(60, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitAnswer(question)));
                builder.SetKey(question);
                builder.AddComponentReferenceCapture(61, value => question.SubmitButton = (SfButtonComponent)value);
                builder.CloseComponent();
                return;
            }

            builder.AddMarkupContent(62, "<a role=\"button\" class=\"submitted-answer\"><i class=\"fa fa-check\" aria-hidden=\"true\"></i> Answered</a>");
        }

        /// <summary>
        /// Shows Submit Quiz when the response count equals the question count and the quiz is not
        /// completed, and Summary once it is completed. Otherwise nothing is shown: for example,
        /// with 5 questions and 4 responses. Only the counts are compared, not which questions were
        /// answered.
        /// </summary>
        private void RenderQuizButton(RenderTreeBuilder builder)
        {
            if (Quiz.Responses.Count() == Quiz.Questions.Count() && !Quiz.Completed)
            {
                builder.OpenComponent<SfButtonComponent>(68);
                builder.AddAttribute(69, "ButtonClass", "submit-quiz");
                builder.AddAttribute(70, "DefaultLabel", "Submit Quiz <i class='fal fa-long-arrow-right' aria-hidden='true'></i>");
                builder.AddAttribute(71, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitQuiz()));
                builder.AddComponentReferenceCapture(72, value => CompleteButton = (SfButtonComponent)value);
                builder.CloseComponent();
                return;
            }

            if (Quiz.Completed)
            {
                builder.OpenComponent<SfButtonComponent>(73);
                builder.AddAttribute(74, "ButtonClass", "submit-quiz");
                builder.AddAttribute(75, "DefaultLabel", "Summary <i class='fal fa-long-arrow-right' aria-hidden='true'></i>");
                builder.AddAttribute(76, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewSummary()));
                builder.CloseComponent();
            }
        }

        private void RenderSummarySlide(RenderTreeBuilder builder, int slideNum)
        {
            // Counts responses whose first chosen id equals the first correct answer's id. Each
            // response's QuestionId must match a question in Quiz.Questions and have at least one
            // AnswerId, or First throws.
            int numCorrect = Quiz.Responses.Count(r =>
                ((MultipleChoiceResponse)r).AnswerId.First() ==
                ((MultipleChoiceQuestion)Quiz.Questions.First(q => q.Id == r.QuestionId)).Answers.FirstOrDefault(a => a.IsCorrect)?.Id);

            builder.OpenComponent<CarouselItemComponent>(77);
            builder.AddAttribute(78, "Carousel", CarouselComponent);
            builder.AddAttribute(79, "SlideNum", slideNum);
            builder.AddAttribute(80, "NodeLabel", "<i class='fas fa-flag-checkered'></i>");
            builder.AddAttribute(81, "ChildContent", (RenderFragment)(summaryBuilder =>
            {
                summaryBuilder.OpenElement(82, "div");
                summaryBuilder.AddAttribute(83, "class", "slide-wrapper quiz-complete");
                summaryBuilder.OpenElement(84, "div");
                summaryBuilder.AddAttribute(85, "class", "status");
                if (Quiz.Passed)
                    summaryBuilder.AddMarkupContent(86, "<i class=\"fas fa-check-circle passed\"></i> You Passed!\r\n");
                else
                    summaryBuilder.AddMarkupContent(87, "<i class=\"fal fa-frown failed\" aria-hidden=\"true\"></i> You did not pass.\r\n");
                summaryBuilder.CloseElement();
                summaryBuilder.AddMarkupContent(88, "\r\n                        ");

                summaryBuilder.OpenElement(89, "div");
                summaryBuilder.AddAttribute(90, "class", "grade");
                summaryBuilder.AddMarkupContent(91, "\r\n                            You answered ");
                summaryBuilder.AddContent(92, numCorrect);
                summaryBuilder.AddContent(93, " out of ");
                summaryBuilder.AddContent(94, Quiz.Questions.Count());
                summaryBuilder.AddMarkupContent(95, " questions correctly<br>\r\n                            for a final score of ");
                summaryBuilder.OpenElement(96, "strong");
                // FinalScore must have a value. The "0%" format multiplies by 100, so 0.75
                // displays as 75%.
                summaryBuilder.AddContent(97, Quiz.FinalScore.Value.ToString("0%"));
                summaryBuilder.CloseElement();
                summaryBuilder.CloseElement();

                // Retake is offered only after a failed attempt.
                if (!Quiz.Passed)
                {
                    summaryBuilder.OpenElement(98, "div");
                    summaryBuilder.AddAttribute(99, "class", "retake");
                    summaryBuilder.OpenElement(100, "div");
                    summaryBuilder.AddContent(101, "A grade of ");
                    // PassingPercentage is printed as it is, with a literal % after it, unlike
                    // FinalScore, which goes through the percent format.
                    summaryBuilder.AddContent(102, Quiz.PassingPercentage);
                    summaryBuilder.AddContent(103, "% or higher is required to pass");
                    summaryBuilder.CloseElement();
                    summaryBuilder.AddMarkupContent(104, "\r\n\r\n                                ");
                    summaryBuilder.OpenComponent<SfButtonComponent>(105);
                    summaryBuilder.AddAttribute(106, "ButtonClass", "retake-quiz");
                    summaryBuilder.AddAttribute(107, "DefaultLabel", "Retake <i class='fa fa-long-arrow-right' aria-hidden='true'></i>");
                    summaryBuilder.AddAttribute(108, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retake()));
                    summaryBuilder.AddComponentReferenceCapture(109, value => RetakeButton = (SfButtonComponent)value);
                    summaryBuilder.CloseComponent();
                    summaryBuilder.CloseElement();
                }

                summaryBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
