/*
 * Loads or creates the quiz for the current page, turns its questions into view models, and
 * handles answer submission, quiz submission and retakes. OnParametersSetAsync calls GenerateQuiz
 * when the page id changes. GenerateQuiz reuses the member's stored quiz or requests a new one,
 * then fills Questions and BrowserQuestions. SubmitAnswer and SubmitQuiz each send a request, swap
 * the returned Quiz into the member's quiz list, save the user, and refresh the selector and
 * carousel. SubmitQuiz sets SubmittingQuiz so that OnAfterRenderAsync adds the summary slide after
 * the next render.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public partial class QuizComponent : RenderComponent
    {
        #region Injected services
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ICachingService CachingService { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        #endregion

        #region Parameters
        /// <summary>
        /// Supplies the carousel and slide ids through its Id, decides through RevealAnswers
        /// whether the correct answer is shown, and is the value passed to OnComplete.
        /// </summary>
        [Parameter] public QuizUnit Content { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Page id the quiz was last built for. Parameters can be set many times, and regenerating
        /// on each pass would also reshuffle the answers.
        /// </summary>
        protected Guid? LastPageId { get; set; }

        /// <summary>
        /// Filled by reference capture in BuildRenderTree, so it is null until the first render.
        /// </summary>
        protected CarouselComponent CarouselComponent { get; set; }
        public const bool ScrollToComplete = false;
        public Quiz Quiz { get; set; }
        /// <summary>
        /// View models in SortOrder; a question's list index is also its slide number, and the
        /// summary slide takes index Questions.Count.
        /// </summary>
        public List<QuizQuestion> Questions { get; set; }

        /// <summary>
        /// Listbox options mapping a label to a slide index held as a string.
        /// </summary>
        protected Dictionary<string, object> BrowserQuestions { get; set; }
        protected SfListboxComponent QuestionSelector { get; set; }
        protected SfButtonComponent CompleteButton { get; set; }
        protected SfButtonComponent RetakeButton { get; set; }
        /// <summary>
        /// Set by SubmitQuiz and cleared by OnAfterRenderAsync, which runs after the render that
        /// follows the handler.
        /// </summary>
        protected bool SubmittingQuiz { get; set; }
        #endregion

        #region Event handlers
        /// <summary>
        /// forceNew skips the member's stored quiz, so a fresh quiz is always requested.
        /// StateHasChanged lets the new label show during the await.
        /// </summary>
        protected async Task Retake()
        {
            await RetakeButton.SetLabel("Starting new quiz...");
            StateHasChanged();
            await GenerateQuiz(CurrentPageId.Value, true);
            if (QuestionSelector != null)
                await QuestionSelector.SetValue(DefaultSlide, true);
        }

        /// <summary>
        /// Only a Member reaches the server. The response's Quiz replaces the entry with the same
        /// Id in member.Quizzes, so the saved user keeps one current copy. OnComplete fires only
        /// when the returned quiz is passed.
        /// </summary>
        protected async Task SubmitQuiz()
        {
            UserBase currentUser = StateService.CurrentUser;
            if(currentUser is Member)
            {
                Member member = currentUser as Member;

                await CompleteButton.SetLabel("Submitting Quiz...");
                StateHasChanged();

                string respondUrl = APIRouteService.CompleteQuizUrl(Quiz.Id.Value);

                APIResponse response = await DataService.GetAsync(respondUrl);
                if (response.Status.Code == 200)
                {
                    member.Quizzes.RemoveAll(q => q.Id == Quiz.Id);
                    Quiz = (Quiz)response.Result;
                    member.Quizzes.Add(Quiz);

                    await DataService.SetCurrentUser(member);

                    if (Quiz.Passed)
                        await OnComplete.InvokeAsync(Content);
                }
            }
            else
            {
                // For a non-member, completion is only stamped locally; nothing is sent.
                Quiz.DateCompleted = DateTime.UtcNow;
            }

            // Rebuilt so the selector gains the Summary entry once Quiz.Completed is true.
            RegenerateQuestionSelector();

            // Defers adding the summary slide until the carousel has rendered the new markup.
            SubmittingQuiz = true;
        }

        /// <summary>
        /// value is a slide index parsed from a listbox option value.
        /// </summary>
        protected async Task SelectQuestion(int value)
        {
            await CarouselComponent.SelectSlide(value);
        }

        /// <summary>
        /// The summary slide comes after the question slides: with 5 questions, slides 0–4 are
        /// questions and slide 5 is the summary.
        /// </summary>
        protected async Task ViewSummary()
        {
            await CarouselComponent.SelectSlide(Questions.Count());
        }

        /// <summary>
        /// Guid.Empty is the radio list's starting value, so it means nothing is selected yet and
        /// the method does nothing. A non-member's answer is not sent; only the selector labels are
        /// rebuilt.
        /// </summary>
        protected async Task SubmitAnswer(QuizQuestion question)
        {
            if ((Guid)question.AnswerComponent.Value != Guid.Empty)
            {
                UserBase currentUser = StateService.CurrentUser;
                if(currentUser is Member)
                {
                    Member member = currentUser as Member;

                    string respondUrl = APIRouteService.RespondToQuestionUrl(Quiz.Id.Value, question.Question.Id.Value, (Guid)question.AnswerComponent.Value);

                    await question.SubmitButton.SetLabel("Submitting Answer...");
                    // Forces a render so the busy label is visible while the request runs.
                    StateHasChanged();

                    APIResponse response = await DataService.GetAsync(respondUrl);
                    if (response.Status.Code == 200)
                    {
                        member.Quizzes.RemoveAll(q => q.Id == Quiz.Id);
                        Quiz = (Quiz)response.Result;
                        member.Quizzes.Add(Quiz);
                        await DataService.SetCurrentUser(member);

                        // Looks up the response the server recorded for this question in the
                        // refreshed quiz.
                        MultipleChoiceResponse mcResponse = (MultipleChoiceResponse)Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
                        if (mcResponse != null)
                        {
                            // Only the first chosen answer is compared, with the first answer
                            // marked correct; with none marked correct, it is wrong.
                            bool isCorrect = mcResponse.AnswerId.First() == ((MultipleChoiceQuestion)question.Question).Answers.FirstOrDefault(a => a.IsCorrect)?.Id;
                            // The question's position in Questions, which is its slide number; for
                            // the third question this gives 2.
                            int questionIndex = Questions.Select((q, index) => new { q, index }).First(qu => qu.q.Question.Id.Value == question.Question.Id.Value).index;
                            await CarouselComponent.SetNodeState(questionIndex, isCorrect);
                        }
                    }

                    // Runs whatever the status code, so the label is always restored.
                    await question.SubmitButton.SetLabel(question.SubmitButton.DefaultLabel);
                }

                RegenerateQuestionSelector();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns Questions.Count (the summary slide) when the quiz is completed, otherwise the
        /// first question without a response. With 4 questions and responses for the first two, the
        /// result is 2. If every question is answered but the quiz is not completed, the loop never
        /// breaks and the result stays 0. A null or empty Questions also gives 0.
        /// </summary>
        protected int DefaultSlide
        {
            get
            {
                int defaultSlide = 0;

                if (Questions != null && Questions.Count() > 0)
                {
                    if (Quiz.Completed)
                    {
                        defaultSlide = Questions.Count();
                    }
                    else
                    {
                        for (int i = 0; i < Questions.Count(); i++)
                        {
                            if (!Quiz.Responses.Any(r => r.QuestionId == Questions.ElementAt(i).Question.Id.Value))
                            {
                                defaultSlide = i;
                                break;
                            }
                        }
                    }
                }
                return defaultSlide;
            }
        }
        #endregion

        #region Logic methods
        /// <summary>
        /// Builds the map again from scratch each call. Each key contains its question number, so
        /// keys never collide and Add does not throw.
        /// </summary>
        protected void RegenerateQuestionSelector()
        {
            BrowserQuestions = new();
            for (int i = 0; i < Questions.Count(); i++)
            {
                var question = Questions.ElementAt(i);

                // Requires every question to be a MultipleChoiceQuestion; any other type throws
                // here.
                var mcQuestion = (MultipleChoiceQuestion)question.Question;
                QuestionResponse? qrResponse = Quiz.Responses.FirstOrDefault(r => r.QuestionId == question.Question.Id.Value);
                bool correct = false;
                if (qrResponse != null)
                {
                    MultipleChoiceResponse mcResponse = (MultipleChoiceResponse)qrResponse;
                    // Correct only when the chosen answer ids are exactly the correct ones.
                    var correctIds = mcQuestion.Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value);
                    // With correct ids {A,B}: choosing {A,B} gives 2==2 and length 2, so it is
                    // correct; {A} gives 1≠2; {A,B,C} passes the intersect test but fails the
                    // length test (3≠2).
                    correct = correctIds.Intersect(mcResponse.AnswerId).Count() == correctIds.Count() && mcResponse.AnswerId.Length == correctIds.Count();
                }

                // The marker depends on unanswered, correct or incorrect, followed by a one-based
                // position: i=0 of 3 reads "Question 1 of 3".
                string optionText = $"{(qrResponse == null ? "&#9744;" : correct ? "&#9745;" : "&#9746;")} Question {i + 1} of {Questions.Count()}";

                BrowserQuestions.Add(optionText, i.ToString());
            }
            if (Quiz.Completed)
            {
                // Appended last, with value Questions.Count to match the summary slide index.
                BrowserQuestions.Add("Summary", Questions.Count().ToString());
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Keeps the listbox in step with the carousel, passing the index as a string to match the
        /// option values.
        /// </summary>
        protected async Task OnSlide(int index)
        {
            await QuestionSelector.SetValue(index.ToString(), false);
        }
        #endregion

        #region Logic methods
        /// <summary>
        /// Clearing Quiz and Questions first makes BuildRenderTree show the loading component while
        /// this runs.
        /// </summary>
        protected async Task GenerateQuiz(Guid contentId, bool forceNew = false)
        {
            Quiz = null;
            Questions = null;

            if (!forceNew)
            {
                Member member = StateService.CurrentUser as Member;
                if (member != null)
                {
                    // Use the most recently updated quiz for this content
                    Quiz = member.Quizzes.Where(q => q.Lesson.Entity != null && q.Lesson.Entity.Id.Value == contentId).OrderByDescending(q => q.LastUpdated).FirstOrDefault();
                }
            }

            // Reached for guests, for a forced retake, or when the member has no stored quiz for
            // this content. The empty Quiz remains if the request does not return 200.
            if (Quiz == null)
            {
                Quiz = new Quiz();

                string generateUrl = APIRouteService.GenerateQuizUrl(contentId);

                APIResponse response = await DataService.GetAsync(generateUrl);
                if (response.Status.Code == 200)
                {
                    Quiz = (Quiz)response.Result;

                    Member member = StateService.CurrentUser as Member;
                    if (member != null)
                    {
                        // Stored on the member and saved, so the stored-quiz branch above finds it
                        // the next time the page loads.
                        member.Quizzes.Add(Quiz);
                        await DataService.SetCurrentUser(member);
                    }
                }
            }

            if (Quiz != null)
            {
                Questions = new();
                foreach (MultipleChoiceQuestion question in Quiz.Questions.OrderBy(q => q.SortOrder))
                {
                    Dictionary<string, object> answers = new();

                    // Ordering by a new Guid shuffles the answers each time this runs.
                    foreach (MultipleChoiceAnswer answer in question.Answers.OrderBy(a => Guid.NewGuid()))
                    {
                        // The label is an optional image tag followed by the answer text.
                        string answerString = (answer.AnswerImage.Entity != null ? $"<img class=\"answer-image\" src=\"{answer.AnswerImage.Entity.Url}\" />" : String.Empty) + answer.AnswerText;

                        // When two answers produce the same label, only the first one in shuffled
                        // order is offered, so which id survives varies between runs.
                        if (!answers.Keys.Contains(answerString))
                            answers.Add(answerString, answer.Id.Value);
                    }

                    Questions.Add(new QuizQuestion
                    {
                        Question = question,
                        Answers = answers
                    });
                }

                RegenerateQuestionSelector();
            }
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// CurrentPageId is compared with LastPageId, so the quiz is rebuilt only when the page
        /// changes.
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
        /// The flag is cleared before the await so the slide is added once per submission. The
        /// slide id is the content id plus "-" plus Questions.Count, the summary slide index.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (SubmittingQuiz)
            {
                SubmittingQuiz = false;

                await CarouselComponent.AddSlide(Content.Id.GuidToId() + "-" + Questions.Count());
            }
        }
        #endregion
    }
}
