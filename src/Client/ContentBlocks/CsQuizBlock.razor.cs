/*
 * Renders a multiple-choice quiz for a content unit as a carousel with one slide per question,
 * plus a summary slide once the quiz is completed. GenerateQuiz loads the member's latest saved
 * quiz or requests a new one, then builds the Questions list that the render methods and the
 * question selector read. SubmitAnswer and SubmitQuiz post to the API, swap the returned Quiz into
 * Content.Quizzes, clear the cached content and rebuild the selector labels. Submitting the quiz
 * sets SubmittingQuiz so that the next OnAfterRenderAsync appends the summary slide to the
 * carousel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.API.Models.Content;
using Halide;
using static Halide.Objects;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.API.Models.Response;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuizBlock : CsRenderComponent
    {
        public const bool ScrollToComplete = false;

        /// <summary>
        /// Pairs a question with its answer options, keyed by display label with the answer id as
        /// value, and holds the input and button components captured while the slide renders.
        /// </summary>
        public class QuizQuestion
        {
            public Question Question { get; set; }

            public Dictionary<string, object> Answers { get; set; }

            public Components.FormInput.CsListInput AnswerComponent;

            public Components.FormInput.CsButton SubmitButton;
        }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ICacheService CacheService { get; set; }

        [Inject]
        protected Services.IStateService StateService { get; set; }

        [Inject]
        protected Services.IDataService DataService { get; set; }

        [Inject]
        protected Services.IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected Services.IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected Microsoft.JSInterop.IJSRuntime JS { get; set; }

        [Parameter]
        public QuizUnit Content { get; set; }

        /// <summary>
        /// Page id the current quiz was generated for; OnParametersSetAsync compares against it so
        /// repeated parameter updates do not rebuild and reset an in-progress quiz.
        /// </summary>
        protected Guid? LastPageId { get; set; }

        protected UI.CsCarousel CsCarousel { get; set; }

        public Quiz Quiz { get; set; }

        public List<QuizQuestion> Questions { get; set; }

        /// <summary>
        /// Options for the "Browse Questions" listbox, rebuilt by RegenerateQuestionSelector
        /// whenever the set of responses or the completion state changes.
        /// </summary>
        protected List<Components.FormInput.ListboxOption> BrowserQuestions { get; set; }

        protected Components.FormInput.CsListbox QuestionSelector { get; set; }

        protected Components.FormInput.CsButton CompleteButton { get; set; }
        protected Components.FormInput.CsButton RetakeButton { get; set; }

        /// <summary>
        /// Starts a fresh quiz: forceNew skips the saved quiz, so a new one is always requested,
        /// and the selector is then moved to the new default slide, which is 0 for a quiz with no
        /// responses.
        /// </summary>
        protected async Task Retake()
        {
            await RetakeButton.SetLabel("Starting new quiz...");
            StateHasChanged();

            await GenerateQuiz(CurrentPageId.Value, true);
            if (QuestionSelector != null)
            {
                await QuestionSelector.SetValue(DefaultSlide);
            }
        }
        /// <summary>
        /// Set at the end of SubmitQuiz and cleared by OnAfterRenderAsync, which needs the
        /// re-render to finish before it can add the summary slide to the carousel.
        /// </summary>
        protected bool SubmittingQuiz { get; set; }

        protected async Task SubmitQuiz()
        {
            // Only a member outside preview mode is graded by the API; in every other case
            // completion is only recorded locally on the Quiz object.
            if (!PreviewMode && StateService.CurrentUser is API.Models.User.Member)
            {
                await CompleteButton.SetLabel("Submitting Quiz...");
                StateHasChanged();

                var response = await this.DataService.GetAsync(this.APIRouteService.CompleteQuizUrl(Quiz.Id.Value)) as APIResponse;
                if (response.Status.Code == 200)
                {
                    // Replaces the stale copy of this quiz in Content.Quizzes with the graded one
                    // from the server, so a later GenerateQuiz picks up the completed state.
                    Content.Quizzes.RemoveAll(q => q.Id == Quiz.Id);
                    Quiz = response.Result as Quiz;
                    Content.Quizzes.Add(Quiz);

                    // Removes the cached content entry so that the next load reflects the updated
                    // quiz list.
                    await StateService.CacheRemove(Content.Id.ToString());

                    // OnComplete fires only when the quiz is passed; a failed quiz leaves the unit
                    // incomplete and the summary offers a retake.
                    if (Quiz.Passed)
                    {
                        await OnComplete.InvokeAsync(Content);
                    }
                }
            }
            else
            {
                Quiz.DateCompleted = DateTime.UtcNow;
            }

            // Rebuilds the selector so it gains the "Summary" option now that the quiz may be
            // completed.
            RegenerateQuestionSelector();

            SubmittingQuiz = true;
        }

        protected async Task SelectQuestion(int value)
        {
            await CsCarousel.SelectSlide(value);
        }

        /// <summary>
        /// The summary slide sits right after the last question, so its index equals
        /// Questions.Count, e.g. 5 for a five-question quiz.
        /// </summary>
        protected async Task ViewSummary()
        {
            await CsCarousel.SelectSlide(Questions.Count);
        }



        /// <summary>
        /// Sends the selected answer ids for one question, then updates the carousel node for that
        /// question and moves on to the next slide.
        /// </summary>
        protected async Task SubmitAnswer(QuizQuestion question)
        {
            // Nothing happens in preview mode or when no answer is selected; the selector is also
            // only rebuilt when this check passes.
            if (!PreviewMode && question.AnswerComponent.Value != null && question.AnswerComponent.Value.Any())
            {
                if (StateService.CurrentUser is API.Models.User.Member)
                {
                    // Multiple selected answers are sent as one comma-separated list of ids.
                    string respondUrl = this.APIRouteService.RespondToQuestionUrl(Quiz.Id.Value, question.Question.Id.Value, string.Join(',', question.AnswerComponent.Value.Select(v => v.ToString()).ToArray()));
                    await question.SubmitButton.SetLabel("Submitting Answer...");
                    StateHasChanged();

                    var response = await this.DataService.GetAsync(respondUrl) as APIResponse;
                    if (response.Status.Code == 200)
                    {
                        Content.Quizzes.RemoveAll(q => q.Id == Quiz.Id);
                        Quiz = response.Result as Quiz;
                        Content.Quizzes.Add(Quiz);

                        await StateService.CacheRemove(Content.Id.ToString());

                        // The response is looked up in the returned quiz, not taken from the
                        // input, so the node state reflects what the server stored.
                        var savedResponse = Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
                        // Finds the position of this question in Questions, which is also its
                        // slide index.
                        var qIndex = Questions.Select((q, e) => new { q = q, i = e }).First(qu => qu.q.Question.Id.Value == question.Question.Id.Value).i;
                        if (savedResponse != null)
                        {
                            MultipleChoiceResponse mcResponse = (MultipleChoiceResponse)savedResponse;
                            var correctAnswers = (question.Question as MultipleChoiceQuestion).Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value);
                            // Correct only when the given ids are exactly the correct set: for
                            // correct {A,B}, a response {A,B} passes both counts, {A} fails the
                            // intersect count (1 vs 2), and {A,B,C} fails the length check (3 vs
                            // 2).
                            bool correctAnswered = correctAnswers.Intersect(mcResponse.AnswerId).Count() == correctAnswers.Count() && mcResponse.AnswerId.Length == correctAnswers.Count();
                            await CsCarousel.SetNodeState(qIndex, correctAnswered);
                        }

                        // Advances automatically unless this is the last question, or when
                        // RevealAnswers is on, in which case the user stays to see the correct
                        // answers.
                        if (qIndex < Questions.Count - 1 && !Content.RevealAnswers)
                        {
                            await SelectQuestion(qIndex + 1);
                        }
                    }

                    // Restores the button label whether or not the request succeeded.
                    await question.SubmitButton.SetLabel(question.SubmitButton.DefaultLabel);
                }
                RegenerateQuestionSelector();
            }
        }

        /// <summary>
        /// Slide shown on load: the summary (index Questions.Count) for a completed quiz, otherwise
        /// the first question without a response. With five questions and responses for questions 0
        /// and 1 it returns 2; if all are answered but not yet submitted it stays at 0.
        /// </summary>
        protected int DefaultSlide
        {
            get
            {
                int startSlide = 0;
                if (Questions != null && Questions.Count > 0)
                {
                    if (Quiz.Completed)
                    {
                        startSlide = Questions.Count;
                    }
                    else
                    {
                        for (int i = 0; i < Questions.Count; i++)
                        {
                            if (!Quiz.Responses.Any(r => r.QuestionId == Questions.ElementAt(i).Question.Id.Value))
                            {
                                startSlide = i;
                                break;
                            }
                        }
                    }
                }
                return startSlide;
            }
        }

        /// <summary>
        /// Builds one option per question, whose value is the slide index as a string, with a label
        /// showing position and status, e.g. "Question 2 of 5", prefixed by a marker for
        /// unanswered, correct or incorrect.
        /// </summary>
        protected void RegenerateQuestionSelector()
        {
            BrowserQuestions = new List<Components.FormInput.ListboxOption>();
            for (int i = 0; i < Questions.Count; i++)
            {
                var question = Questions.ElementAt(i);
                var mcQuestion = (question.Question as MultipleChoiceQuestion);
                var response = Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
                bool correct = false;
                if (response != null)
                {
                    MultipleChoiceResponse mcResponse = (MultipleChoiceResponse)response;
                    var correctIds = mcQuestion.Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value);
                    // Uses the same exact-set comparison as SubmitAnswer and RenderSlides, so the
                    // selector marker and the carousel node agree.
                    correct = correctIds.Intersect(mcResponse.AnswerId).Count() == correctIds.Count() && mcResponse.AnswerId.Length == correctIds.Count();
                }

                string label = (response == null ? "&#9744;" : correct ? "&#9745;" : "&#9746;") + " Question " + (i + 1) + " of " + Questions.Count;
                BrowserQuestions.Add(new Components.FormInput.ListboxOption(label, i.ToString()));
            }
            // The summary option is added only after completion because the summary slide exists
            // only then.
            if (Quiz.Completed)
            {
                BrowserQuestions.Add(new Components.FormInput.ListboxOption("Summary", Questions.Count.ToString()));
            }
        }

        /// <summary>
        /// Keeps the listbox in step when the carousel changes slide; the false argument is passed
        /// so that setting the value here does not run the change callback back into
        /// SelectQuestion.
        /// </summary>
        protected async Task OnSlide(int index)
        {
            await QuestionSelector.SetValue(index.ToString(), false);
        }

        /// <summary>
        /// Loads or creates the quiz for a page and rebuilds Questions from it.
        /// </summary>
        protected async Task GenerateQuiz(Guid contentId, bool forceNew = false)
        {
            // Clearing both first makes the next render fall into the loading branch of
            // BuildRenderTree (Questions null while Content is set).
            Quiz = null;
            Questions = null;

            //Load saved Quiz if User is logged-in
            if (!forceNew && this.StateService.CurrentUser is API.Models.User.Member)
            {
                // A member resumes the most recently created quiz for this lesson; forceNew skips
                // this so Retake always gets a new one.
                Quiz = this.Content.Quizzes.Where(q => q.LessonId == contentId).OrderByDescending(q => q.DateCreated).FirstOrDefault();
            }

            if (Quiz == null)
            {
                // The blank Quiz is kept if the generate request does not return 200.
                Quiz = new Quiz();
                var response = await this.DataService.GetAsync(this.APIRouteService.GenerateQuizUrl(contentId)) as APIResponse;

                if (response.Status.Code == 200)
                {
                    Quiz = response.Result as Quiz;

                    //Save this quiz
                    if (this.StateService.CurrentUser is API.Models.User.Member)
                    {
                        Content.Quizzes.Add(Quiz);
                        // Clears the cached lesson so a later load includes the quiz just added to
                        // Content.Quizzes.
                        await StateService.CacheRemove(StateService.GetCacheKey<Lesson>(CurrentPageId.ToString()));
                    }
                }
            }

            Questions = new List<QuizQuestion>();

            if (Quiz != null)
            {
                // Every question must be a MultipleChoiceQuestion; the foreach cast throws
                // InvalidCastException otherwise.
                foreach (MultipleChoiceQuestion question in Quiz.Questions.OrderBy(q => q.SortOrder))
                {
                    Dictionary<string, object> answers = new Dictionary<string, object>();
                    var random = new Random();
                    // When RandomizeAnswerOrder is set each answer gets a random sort key,
                    // shuffling the options; otherwise they follow SortOrder.
                    foreach (var answer in question.Answers.OrderBy(a => question.RandomizeAnswerOrder ? random.Next() : a.SortOrder))
                    {
                        // The label is the answer text, prefixed by an image tag when the answer
                        // has an image.
                        string label = (answer.AnswerImage.Entity != null ? "<img class=\"answer-image\" src=\"" + answer.AnswerImage.Entity.Url + "\" />" : string.Empty) + answer.AnswerText;
                        // Labels are dictionary keys, so a second answer with the same label and
                        // image is dropped and only the first id is offered.
                        if (!answers.Keys.Contains(label))
                        {
                            answers.Add(label, answer.Id.Value);
                        }
                    }
                    Questions.Add(new QuizQuestion()
                    {
                        Question = question as MultipleChoiceQuestion,
                        Answers = answers
                    });
                }

                RegenerateQuestionSelector();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Rebuilds the quiz only when a page id is present and differs from the one last used.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (CurrentPageId != null && CurrentPageId != LastPageId)
            {
                LastPageId = CurrentPageId;
                await GenerateQuiz(CurrentPageId.Value);
            }
        }

        /// <summary>
        /// Runs after the render triggered by SubmitQuiz, when the summary CsCarouselItem exists;
        /// the slide id joins the content id and the summary index, e.g. "&lt;id&gt;-5" for five
        /// questions.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (SubmittingQuiz)
            {
                SubmittingQuiz = false;
                await CsCarousel.AddSlide(Strings.GuidToId(Content.Id) + "-" + Questions.Count);
            }
        }

        /// <summary>
        /// Three states: questions available (selector plus carousel), an empty Questions list (not
        /// enough questions), or Questions null with Content set (loading).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-quiz-block", true);

            if (Questions != null && Questions.Count > 0)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "cs-quiz-block-wrapper", true);
                builder.AddAttribute(6, "carousel-wrapper", true);

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "quiz-status");
                builder.OpenComponent<Components.FormInput.CsListbox>(11);
                builder.AddAttribute(12, "Options", BrowserQuestions);
                builder.AddAttribute(13, "OptionType", typeof(string));
                builder.AddAttribute(14, "ChangeEvent", EventCallback.Factory.Create<object>(this, i => SelectQuestion(int.Parse(i.ToString()))));
                // Before the listbox reference is captured the default slide is used; after that
                // its current value is passed back so a re-render does not jump the selection.
                builder.AddAttribute(15, "Value", QuestionSelector == null ? (object)DefaultSlide : QuestionSelector.Value);
                builder.AddAttribute(16, "IncludeEmptySelection", false);
                builder.AddAttribute(17, "SelectText", "Browse Questions");
                builder.AddAttribute(18, "MobileUseFullWidth", true);
                builder.AddComponentReferenceCapture(19, value => QuestionSelector = (Components.FormInput.CsListbox)value);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenComponent<UI.CsCarousel>(22);
                builder.AddAttribute(23, "Id", Strings.GuidToId(Content.Id));
                builder.AddAttribute(24, "DefaultSlide", DefaultSlide);
                builder.AddAttribute(25, "OnSlide", EventCallback.Factory.Create<int>(this, OnSlide));
                builder.AddAttribute(26, "ShowNodes", false);
                // The name "TabpShowNodes" is passed exactly as the carousel parameter is spelled;
                // renaming it here would stop the carousel from receiving the value.
                builder.AddAttribute(27, "TabpShowNodes", true);
                builder.AddAttribute(28, "CorrectIncorrectMode", Content.RevealAnswers);
                builder.AddAttribute(29, "ChildContent", (RenderFragment)RenderSlides);
                builder.AddComponentReferenceCapture(163, value => CsCarousel = (UI.CsCarousel)value);
                builder.CloseComponent();

                builder.CloseElement();
            }
            else if (Questions != null)
            {
                builder.OpenElement(167, "p");
                builder.AddMarkupContent(168, "There are not enough questions that apply to this quiz.  At least ");
                // Assumes NumQuizQuestions has a value; .Value throws InvalidOperationException
                // when it is null. The verb then agrees with the count, e.g. "At least 1 is
                // needed" versus "At least 3 are needed".
                builder.AddContent(169, Content.NumQuizQuestions.Value);
                builder.AddContent(170, " ");
                builder.AddContent(171, Content.NumQuizQuestions.Value == 1 ? "is" : "are");
                builder.AddMarkupContent(172, " needed.");
                builder.CloseElement();
            }
            else if (Content != null)
            {
                builder.OpenComponent<UI.CsLoading>(175);
                builder.AddAttribute(176, "NoOuterMargin", false);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one carousel item per question in Questions order, so slide indices match
        /// positions in Questions, followed by the summary item when the quiz is completed.
        /// </summary>
        private void RenderSlides(RenderTreeBuilder builder)
        {
            int counter = 0;

            foreach (var question in Questions)
            {
                MultipleChoiceResponse response = null;
                var mcQuestion = (MultipleChoiceQuestion)question.Question;
                var correctAnswers = mcQuestion.Answers.Where(a => a.IsCorrect);
                var savedResponse = Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
                if (savedResponse != null)
                {
                    response = (MultipleChoiceResponse)savedResponse;
                }

                // A response with no answer ids counts as unanswered.
                bool answered = response != null && response.AnswerId.Any();
                bool correctAnswered = false;
                if (answered)
                {
                    var correctIds = correctAnswers.Select(a => a.Id.Value);
                    correctAnswered = correctIds.Intersect(response.AnswerId).Count() == correctIds.Count() && response.AnswerId.Length == correctIds.Count();
                }

                builder.OpenComponent<UI.CsCarouselItem>(32);
                builder.AddAttribute(33, "Carousel", CsCarousel);
                builder.AddAttribute(34, "SlideNum", counter++);
                // Null leaves the node neutral for unanswered questions; true or false marks it
                // correct or incorrect.
                builder.AddAttribute(35, "DefaultState", answered ? correctAnswered : (bool?)null);
                builder.AddAttribute(36, "ChildContent", (RenderFragment)(slideBuilder => RenderQuestionSlide(slideBuilder, question, response, correctAnswers)));
                builder.CloseComponent();
            }

            // The score counts over Quiz.Questions; First requires that each question has a
            // response, which holds once the quiz is completed through the answer flow.
            if (Quiz.Completed)
            {
                int numCorrect = 0;
                foreach (MultipleChoiceQuestion question in Quiz.Questions)
                {
                    var correctIds = question.Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value);
                    IEnumerable<Guid> givenIds = ((MultipleChoiceResponse)Quiz.Responses.First(r => r.QuestionId == question.Id.Value)).AnswerId;
                    // Adds one for each exactly correct response, e.g. 4 of 5 questions answered
                    // with exactly the correct set gives numCorrect 4.
                    numCorrect += correctIds.Intersect(givenIds).Count() == correctIds.Count() && givenIds.Count() == correctIds.Count() ? 1 : 0;
                }

                builder.OpenComponent<UI.CsCarouselItem>(116);
                builder.AddAttribute(117, "Carousel", CsCarousel);
                builder.AddAttribute(118, "SlideNum", counter++);
                builder.AddAttribute(119, "NodeLabel", "<i class='fas fa-flag-checkered'></i>");
                builder.AddAttribute(120, "ChildContent", (RenderFragment)(summaryBuilder => RenderSummary(summaryBuilder, numCorrect)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Renders one question: optional image, question text as raw markup, the answer input, and
        /// a row with the answer button and the quiz buttons.
        /// </summary>
        private void RenderQuestionSlide(RenderTreeBuilder builder, QuizQuestion question, MultipleChoiceResponse response, IEnumerable<MultipleChoiceAnswer> correctAnswers)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "slide-wrapper");

            if (question.Question.QuestionImage.Entity != null)
            {
                builder.OpenElement(42, "img");
                builder.AddAttribute(43, "class", "question-image");
                builder.AddAttribute(44, "src", question.Question.QuestionImage.Entity.Url);
                builder.CloseElement();
            }

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "question-text");
            builder.AddContent(49, (MarkupString)question.Question.QuestionText);
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "question-answers");
            builder.OpenComponent<Components.FormInput.CsListInput>(54);
            // A saved response's ids take priority; otherwise the value already in the captured
            // input is passed back so an unsubmitted selection survives re-rendering.
            builder.AddAttribute(55, "Value", response != null ? response.AnswerId.Select(id => (object)id).ToArray() : question.AnswerComponent != null ? question.AnswerComponent.Value : null);
            builder.AddAttribute(56, "Radios", question.Answers);
            builder.AddAttribute(57, "Required", true);
            builder.AddAttribute(58, "RequiredText", "Please select an answer");
            // Once a response exists the answers are locked.
            builder.AddAttribute(59, "ReadOnly", response != null);
            // Correct answers are passed only when RevealAnswers is set, so they are shown only in
            // that mode.
            builder.AddAttribute(60, "CorrectValues", Content.RevealAnswers ? correctAnswers.Select(a => (object)a.Id.Value).ToArray() : null);
            // Multiple selection is allowed when the question has more than one correct answer,
            // which the exact-set check needs to be answerable.
            builder.AddAttribute(61, "Multiselect", correctAnswers.Count() > 1);
            builder.AddAttribute(62, "ShowChecks", false);
            // Keying by the QuizQuestion keeps each input instance tied to its own question, so
            // the captured AnswerComponent reference stays correct as slides re-render.
            builder.SetKey(question);
            builder.AddComponentReferenceCapture(63, value => question.AnswerComponent = (Components.FormInput.CsListInput)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<UI.CsGrid>(66);
            builder.AddAttribute(67, "Cols", "50fr 50fr");
            builder.AddAttribute(68, "TabpCols", "50fr 50fr");
            builder.AddAttribute(69, "RowGap", "3%");
            builder.AddAttribute(70, "ColGap", "2%");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<UI.CsGridItem>(73);
                gridBuilder.AddAttribute(74, "AlignItems", "start");
                gridBuilder.AddAttribute(75, "VerticalAlignItems", "start");
                gridBuilder.AddAttribute(76, "ChildContent", (RenderFragment)(itemBuilder => RenderAnswerButton(itemBuilder, question, response)));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<UI.CsGridItem>(90);
                gridBuilder.AddAttribute(91, "AlignItems", "end");
                gridBuilder.AddAttribute(92, "VerticalAlignItems", "start");
                gridBuilder.AddAttribute(93, "ChildContent", (RenderFragment)RenderQuizButtons);
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows a submit button for an unanswered question and a static "Answered" marker once a
        /// response exists.
        /// </summary>
        private void RenderAnswerButton(RenderTreeBuilder builder, QuizQuestion question, MultipleChoiceResponse response)
        {
            if (response == null)
            {
                builder.OpenComponent<Components.FormInput.CsButton>(79);
                builder.AddAttribute(80, "ButtonClass", "submit-answer");
                builder.AddAttribute(81, "DefaultLabel", "Submit Answer");
                builder.AddAttribute(82, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitAnswer(question)));
                builder.AddAttribute(83, "Disabled", PreviewMode);
                builder.SetKey(question);
                builder.AddComponentReferenceCapture(84, value => question.SubmitButton = (Components.FormInput.CsButton)value);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(87, "<a role=\"button\" class=\"submitted-answer\">Answered</a>");
            }
        }

        /// <summary>
        /// "Submit Quiz" appears only when every question has a response and the quiz is not
        /// completed; a completed quiz shows a "Summary" button instead, and nothing is shown
        /// otherwise.
        /// </summary>
        private void RenderQuizButtons(RenderTreeBuilder builder)
        {
            if (Quiz.Responses.Count() == Quiz.Questions.Count() && !Quiz.Completed)
            {
                builder.OpenComponent<Components.FormInput.CsButton>(96);
                builder.AddAttribute(97, "ButtonClass", "submit-quiz");
                builder.AddAttribute(98, "DefaultLabel", "Submit Quiz <i class='fal fa-long-arrow-right' aria-hidden='true'></i>");
                builder.AddAttribute(99, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitQuiz()));
                builder.AddAttribute(100, "Disabled", PreviewMode);
                builder.AddComponentReferenceCapture(101, value => CompleteButton = (Components.FormInput.CsButton)value);
                builder.CloseComponent();
            }
            else if (Quiz.Completed)
            {
                builder.OpenComponent<Components.FormInput.CsButton>(104);
                builder.AddAttribute(105, "ButtonClass", "submit-quiz");
                builder.AddAttribute(106, "DefaultLabel", "Summary <i class='fal fa-long-arrow-right' aria-hidden='true'></i>");
                builder.AddAttribute(107, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewSummary()));
                builder.AddAttribute(108, "Disabled", PreviewMode);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Shows pass or fail, the count of exactly correct answers against the total, and the
        /// final score; a failed quiz also shows the pass mark and a retake button.
        /// </summary>
        private void RenderSummary(RenderTreeBuilder builder, int numCorrect)
        {
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "slide-wrapper quiz-complete");

            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "status");
            if (Quiz.Passed)
            {
                builder.AddMarkupContent(128, "<i class=\"fas fa-check-circle passed\"></i> You Passed!");
            }
            else
            {
                builder.AddMarkupContent(129, "<i class=\"fal fa-frown failed\" aria-hidden=\"true\"></i> You did not pass.");
            }
            builder.CloseElement();

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "grade");
            builder.AddMarkupContent(134, "You answered ");
            builder.AddContent(135, numCorrect);
            builder.AddContent(136, " out of ");
            builder.AddContent(137, Quiz.Questions.Count());
            builder.AddMarkupContent(138, " questions correctly<br>\r\n for a final score of ");
            builder.OpenElement(139, "strong");
            // Assumes FinalScore has a value; the "0%" format multiplies by 100 and rounds, so 0.8
            // renders as "80%".
            builder.AddContent(140, Quiz.FinalScore.Value.ToString("0%"));
            builder.CloseElement();
            builder.CloseElement();

            if (!Quiz.Passed)
            {
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "retake");
                builder.OpenElement(147, "div");
                builder.AddContent(148, "A grade of ");
                // PassingPercentage is printed as stored, followed by a percent sign.
                builder.AddContent(149, Quiz.PassingPercentage);
                builder.AddContent(150, "% or higher is required to pass");
                builder.CloseElement();
                builder.OpenComponent<Components.FormInput.CsButton>(152);
                builder.AddAttribute(153, "ButtonClass", "retake-quiz");
                builder.AddAttribute(154, "DefaultLabel", "Retake <i class='fa fa-long-arrow-right' aria-hidden='true'></i>");
                builder.AddAttribute(155, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retake()));
                builder.AddComponentReferenceCapture(156, value => RetakeButton = (Components.FormInput.CsButton)value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
