/*
 * Tests surveys at three levels. The first level is UI flows on the phone: the list and menu
 * badge, answering each question type, resuming after leaving and after a relaunch, and
 * submitting. The second is the rules of SurveyQuestion and BindableSurvey for moving choices,
 * validity and percent complete. The third is the storage helpers SurveyHelpers.UpdateResponses
 * and FentadexDatabase.SyncWithServer. UI tests tap through Phone and read the screen as the text
 * Describe returns, while direct service calls go through MainLoop via Run. The helpers at the end
 * build questions and surveys in memory and flatten answers to "question:choice:value" strings, so
 * whole answer sets compare in one assertion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Fentadex.Controls;
using Fentadex.Launcher;
using Fentadex.Model;
using Fentadex.Services.Data;
using Fentadex.Services.Surveys;
using Fentadex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fentadex.Tests
{
    /// <summary>
    /// The surveys list and badge, and taking a survey. Eva (u5) gets s1 (every question type) and s2
    /// (two single-choice questions) and submits both; liam (u12) only looks at his list (s1, never answered).
    /// </summary>
    [Collection("app")]
    public class SurveyTests
    {
        const string Eva = "eva@northwind.example", Liam = "liam@northwind.example";
        readonly AppFixture app;

        public SurveyTests(AppFixture app)
        {
            this.app = app;
        }

        Phone Phone => app.Phone;

        [Fact]
        public void SurveysPageListsTheOpenSurveysAndTheMenuBadgeCountsThem()
        {
            app.SignIn(Liam);
            // The number after the menu entry is the open-survey badge. The trailing newline makes
            // the match exact, so 1 cannot also match 10.
            Menu("] Surveys 1\n");
            Phone.Tap("Surveys");

            var screen = Phone.WaitFor("Workplace survey 2025");
            // The row carries name, icon code, end date and percent complete. It shows 0% because
            // this account has answered nothing, and the other survey is not among its open ones.
            Assert.Contains("Workplace survey 2025 {f017} Ends 12/31/2099 at 00:00 0%", screen);
            Assert.DoesNotContain("Canteen feedback", screen);
        }

        [Fact]
        public void TakingASurveySavesEachAnswerKeepsItAcrossLeavingAndRestartingAndSubmitCompletesIt()
        {
            app.SignIn(Eva);
            Menu("] Surveys 2\n");
            Phone.Tap("Surveys");
            Phone.WaitFor("Canteen feedback");
            Phone.Tap("Workplace survey");

            // Range: Next waits for a value; no Submit before the last question.
            var screen = Phone.WaitFor("How happy are you at work");
            Assert.Contains("button NEXT (disabled)", screen);
            Assert.DoesNotContain("SUBMIT", screen);
            // Controls are addressed by the bracketed index that Describe prints before them, and
            // Number pulls it out.
            Phone.Type(Number(screen, "slider"), "7");
            Next("Order these benefits");

            // Ordered: a long press drags the first choice (coloured while dragged) to the third place.
            var first = (ReordableViewCell)MainLoop.Run(() => ((ITemplatedItemsView<Cell>)Find<ReordableListView>(Platform.ShownPages.OfType<TakeSurveyPage>().Single())).TemplatedItems[0]);
            var dragging = new List<bool>();
            first.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(first.IsDragging)) dragging.Add(first.IsDragging); };
            Phone.Drag(0, 2);
            // Exactly one true and then one false: dragging starts once and ends once.
            Assert.Equal(new[] { true, false }, dragging);
            // Moving index 0 to index 2 puts the former first choice, Flexible hours, third, and
            // the two after it shift up.
            Assert.Matches(@"#0 Training.*\n#1 Gym.*\n#2 Flexible hours", Phone.Describe());
            Next("How do you usually get to work?");

            Assert.Contains("button NEXT (disabled)", Phone.Describe());
            Phone.Tap("Bus or train");
            Next("Which events would you attend?");
            Phone.Tap("Summer party");
            Phone.Tap("Sports day");
            Next("What should we improve first?");
            Phone.Type(Number(Phone.Describe(), "editor"), "More plants");
            Assert.Contains("button SUBMIT", Next("Describe your ideal working day."));

            // Range and text answers have an empty choice id and carry the value. Ordered choices
            // carry their new position, so s1q2-0, first before the drag, now holds 2. Single and
            // multi choices carry no value. The last text question is recorded with an empty value
            // because it has been shown.
            var expected = new[] { "s1q1::7", "s1q2:s1q2-1:0", "s1q2:s1q2-2:1", "s1q2:s1q2-0:2", "s1q2:s1q2-3:3", "s1q3:s1q3-1:", "s1q4:s1q4-0:", "s1q4:s1q4-2:", "s1q5::More plants", "s1q6::" };
            // The same answers are checked twice, once in the local database and once as the
            // server returns them with the incomplete survey.
            Assert.Equal(expected, Answers(Run(FentadexDatabase.GetAllResponsesAsync).Single(r => r.SurveyId == "s1")));
            Assert.Equal(expected, Answers(Run(SurveyApi.GetIncompleteSurveysForUserAsync).Single(s => s.Survey.Id == "s1").Response));

            // Leaving and coming back.
            Phone.Back();
            // 83% is five committed questions out of six. The last question is shown but not
            // committed before submit.
            Assert.Contains("Workplace survey 2025 {f017} Ends 12/31/2099 at 00:00 83%", Phone.WaitFor("83%"));
            Phone.Tap("Workplace survey");
            Assert.Contains("slider 7 ", Phone.WaitFor("How happy are you at work"));
            Phone.Back();

            // Restarting: the app goes to the background, and a new process holds no surveys in memory, so they come
            // from the server merged with SQLite.
            Phone.WaitFor("== SURVEYS ==");
            Phone.Sleep();
            // Clearing the shared survey model on the main loop means the relaunch starts with no
            // surveys in memory.
            MainLoop.Run(AmbientSurveyModel.UnInitialize);
            // The longer 30-second wait covers a full relaunch through to the news page.
            app.Launch().WaitFor("== NEWS ==", 30000);
            Phone.Tap("menu");
            Phone.Tap("Surveys");
            Assert.Contains("Workplace survey 2025 {f017} Ends 12/31/2099 at 00:00 83%", Phone.WaitFor("83%"));
            Phone.Tap("Workplace survey");
            Assert.Contains("slider 7 ", Phone.WaitFor("How happy are you at work"));
            Assert.Matches(@"#0 Training.*\n#1 Gym.*\n#2 Flexible hours", Next("Order these benefits"));
            Assert.Contains("{f058} Bus or train", Next("How do you usually get to work?"));
            // The two selected events and the unselected one between them carry different icon
            // codes, matched in list order with no # between them.
            Assert.Matches(@"\{f058\} Summer party[^#]*\{f10c\} Christmas dinner[^#]*\{f058\} Sports day", Next("Which events"));
            Assert.Contains("\"More plants\"", Next("What should we improve first?"));
            Next("Describe your ideal working day.");

            // Submit completes the survey on the server and the list updates.
            Phone.Tap("SUBMIT");
            screen = Phone.WaitFor("Canteen feedback");
            Assert.DoesNotContain("Workplace survey", screen);
            // After submit the server no longer lists s1 as incomplete, and the badge drops to 1.
            Assert.DoesNotContain(Run(SurveyApi.GetIncompleteSurveysForUserAsync), s => s.Survey.Id == "s1");
            Menu("] Surveys 1\n");
            Phone.Tap("menu");

            // Submit can't run until the last question is answered.
            Phone.Tap("Canteen feedback");
            Phone.WaitFor("The canteen food is good value.");
            Phone.Tap("Agree");
            // SUBMIT appears on the last question of this two-question survey but stays disabled
            // while that question has no choice.
            Assert.Contains("button SUBMIT (disabled)", Next("How often do you eat in the canteen?"));
            Phone.Tap("SUBMIT");
            // Tapping the disabled SUBMIT leaves the page on the same question.
            Assert.Contains("How often do you eat in the canteen?", Phone.Settle());
            Phone.Tap("Weekly");
            Phone.Tap("SUBMIT");

            // Submitting the last open survey empties the list, and the badge then shows no count.
            Phone.WaitFor("You don't have any surveys yet!");
            Assert.Empty(Run(SurveyApi.GetIncompleteSurveysForUserAsync));
            Menu("] Surveys\n");
            Phone.Tap("menu");
        }

        [Fact]
        public void MovingAChoiceReordersTheListAndRenumbersEveryChoice()
        {
            var question = Question(SurveyQuestionType.Ordered, "a", "b", "c", "d");

            // The results match removing the choice at the first index, inserting it at the
            // second, and renumbering every choice to its index. For example, moving a from 0 to 2
            // gives b0 c1 a2 d3, and moving d from 3 to 0 then gives d0 b1 c2 a3.
            question.HandleMove(0, 2);
            Assert.Equal("b0 c1 a2 d3", Order(question));
            question.HandleMove(3, 0);
            Assert.Equal("d0 b1 c2 a3", Order(question));
            question.HandleMove(1, 3);
            Assert.Equal("d0 c1 a2 b3", Order(question));
        }

        [Fact]
        public void AQuestionCountsAsAnsweredOnceSeenAndAnsweredForItsType()
        {
            var range = Question(SurveyQuestionType.Range);
            range.RangeValue = 5;
            // A range question is invalid until seen, even with a value, and -1 counts as no
            // value.
            Assert.False(range.IsValid);
            range.WasSeen = true;
            Assert.True(range.IsValid);
            range.RangeValue = -1;
            Assert.False(range.IsValid);

            var single = Question(SurveyQuestionType.Single, "a", "b");
            single.WasSeen = true;
            Assert.False(single.IsValid);
            single.ToggleSelectedItemCommand.Execute(single.Choices[0]);
            single.ToggleSelectedItemCommand.Execute(single.Choices[1]);
            single.ToggleSelectedItemCommand.Execute(single.Choices[1]);
            // Single choice selects the tapped choice and clears the others. Tapping the selected
            // one again keeps it selected, so b ends up as the only selection.
            Assert.Equal(new[] { false, true }, single.Choices.Select(c => c.IsSelected));
            Assert.True(single.IsValid);

            var multi = Question(SurveyQuestionType.Multi, "a", "b");
            multi.WasSeen = true;
            multi.ToggleSelectedItemCommand.Execute(multi.Choices[0]);
            multi.ToggleSelectedItemCommand.Execute(multi.Choices[1]);
            multi.ToggleSelectedItemCommand.Execute(multi.Choices[0]);
            // Multi choice toggles each choice on its own: a on, b on, a off leaves only b.
            Assert.Equal(new[] { false, true }, multi.Choices.Select(c => c.IsSelected));
            multi.ToggleSelectedItemCommand.Execute(multi.Choices[1]);
            // Clearing b leaves nothing selected, which makes the multi question invalid.
            Assert.False(multi.IsValid);

            // Ordered and both text types need no input, so being seen is enough.
            foreach (var type in new[] { SurveyQuestionType.Ordered, SurveyQuestionType.Text, SurveyQuestionType.AnalyzableText })
            {
                var seen = Question(type);
                Assert.False(seen.IsValid);
                seen.WasSeen = true;
                Assert.True(seen.IsValid);
            }
        }

        [Fact]
        public void PercentCompleteCountsTheCommittedQuestions()
        {
            var survey = new BindableSurvey { Definition = new SurveyDefinition(), Responses = new List<SurveyQuestionResponse>() };
            // A definition with no questions yields 0 rather than failing.
            Assert.Equal(0, survey.PercentComplete);
            for (var i = 0; i < 4; i++)
                survey.Definition.Questions.Add(new SurveyQuestion { Id = "q" + i, SortOrder = i, WasSeen = true, Committed = i < 3 });

            // Three of four questions are committed, which gives 75, and RemainingPercent is the
            // complement, 25.
            Assert.Equal(75, survey.PercentComplete);
            Assert.Equal(25, survey.RemainingPercent);
        }

        [Fact]
        public void UpdateResponsesRecordsEveryAnsweredQuestionByTypeAndStampsTheStartOnce()
        {
            var definition = new SurveyDefinition();
            var range = Question(SurveyQuestionType.Range);
            range.RangeValue = 7.5;
            var ordered = Question(SurveyQuestionType.Ordered, "x", "y");
            ordered.HandleMove(1, 0);
            var multi = Question(SurveyQuestionType.Multi, "m", "n", "o");
            multi.Choices[0].IsSelected = multi.Choices[2].IsSelected = true;
            var text = Question(SurveyQuestionType.Text);
            text.TextValue = "Hi";
            var unseen = Question(SurveyQuestionType.Text);
            // Ids and sort orders follow insertion order, q0 to q4, and only the last text
            // question stays unseen.
            foreach (var q in new[] { range, ordered, multi, text, unseen })
            {
                q.Id = "q" + definition.Questions.Count;
                q.SortOrder = definition.Questions.Count;
                q.WasSeen = q != unseen;
                definition.Questions.Add(q);
            }
            var response = new SurveyResponse();
            // The list starts with a stale entry, and the expected result shows UpdateResponses
            // replaces the contents instead of appending.
            var responses = new List<SurveyQuestionResponse> { new SurveyQuestionResponse { QuestionId = "stale" } };

            var culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, so expecting 7.5 checks that values are
            // written culture-invariantly. The finally block restores the culture for the tests
            // that follow.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { SurveyHelpers.UpdateResponses(definition, response, responses); }
            finally { CultureInfo.CurrentCulture = culture; }

            // The unseen q4 is absent. Ordered lists y then x with their new positions, multi
            // lists only the selected m and o, and value types have empty choice ids.
            var expected = new[] { "q0::7.5", "q1:y:0", "q1:x:1", "q2:m:", "q2:o:", "q3::Hi" };
            Assert.Equal(expected, Answers(response));
            Assert.Equal(expected, responses.Select(r => r.QuestionId + ":" + r.ChoiceId + ":" + r.Value));
            var started = response.StartedOn;
            Assert.NotNull(started);
            SurveyHelpers.UpdateResponses(definition, response, responses);
            Assert.Equal(started, response.StartedOn);
        }

        [Fact]
        public async Task SyncWithServerKeepsTheLocalAnswersOfQuestionsTheServerStillAsksAndTakesTheRestFromTheServer()
        {
            // Runs signed out and seeds the local database directly. The finally block deletes all
            // local data, so later tests start empty.
            app.SignOut();
            try
            {
                var local = Question(SurveyQuestionType.Single, "a", "b");
                local.Id = "t1q1";
                // Local state: t1q1 is answered with choice b and committed, t1q0 holds a range
                // value, and a second survey t2 will be missing from the server's list.
                local.WasSeen = local.Committed = local.Choices[1].IsSelected = true;
                var dropped = Question(SurveyQuestionType.Range);
                dropped.Id = "t1q0";
                dropped.RangeValue = 3;
                await FentadexDatabase.SaveOrUpdateAllAsync(new[] { Survey("t1", local, dropped), Survey("t2", Question(SurveyQuestionType.Text)) });
                await FentadexDatabase.SaveOrUpdateAsync(new SurveyResponse { SurveyId = "t1", Responses = "[{\"QuestionId\":\"t1q1\"}]" });

                var asked = Question(SurveyQuestionType.Single, "a", "b", "c");
                asked.Id = "t1q1";
                asked.Text = "Reworded";
                var added = Question(SurveyQuestionType.Range);
                added.Id = "t1q2";
                var fromServer = new SurveyResponse { SurveyId = "t1" };
                // The server returns only t1. In it, t1q1 is reworded and has a third choice, t1q0
                // is gone, and t1q2 is new.
                await FentadexDatabase.SyncWithServer(new[] { new SurveyWithResponse { Survey = Survey("t1", asked, added), Response = fromServer } });

                // Single() shows that t2, absent from the server's list, has been removed locally.
                var survey = (await FentadexDatabase.GetAllSurveysAsync()).Single();
                var questions = survey.GetDefinition().Questions.ToDictionary(q => q.Id);
                Assert.Equal(new[] { "t1q1", "t1q2" }, questions.Keys.OrderBy(k => k));
                Assert.Equal("Reworded", questions["t1q1"].Text);
                // The server's wording wins for t1q1, but the local seen, committed and selected
                // state carries over, and the new third choice stays unselected.
                Assert.True(questions["t1q1"].WasSeen && questions["t1q1"].Committed);
                Assert.Equal(new[] { false, true, false }, questions["t1q1"].Choices.Select(c => c.IsSelected));
                Assert.False(questions["t1q2"].WasSeen);
                // The new question starts unseen, with -1 as its range value for no answer.
                Assert.Equal(-1, questions["t1q2"].RangeValue);
                // The stored response is replaced by the server's, leaving a single response with
                // the server's id.
                Assert.Equal(fromServer.Id, (await FentadexDatabase.GetAllResponsesAsync()).Single().Id);
            }
            finally
            {
                await FentadexDatabase.DeleteAllDataAsync();
            }
        }

        // Opens the menu and waits for it to show the text.
        void Menu(string text)
        {
            Phone.Tap("menu");
            Phone.WaitFor(text);
        }

        // Taps NEXT and waits for the next question and for its answers to be saved.
        string Next(string question)
        {
            Phone.Tap("NEXT");
            Phone.WaitFor(question);
            // Polls DialogHost.Busy every 50 ms until it is null. The screen and stored answers
            // are read only after the save that NEXT starts has finished.
            while (Acr.UserDialogs.DialogHost.Busy != null)
                System.Threading.Thread.Sleep(50);
            return Phone.Describe();
        }

        /// <summary>
        /// Describe prints controls as "[n] kind". This returns the first n for the given kind, or
        /// an empty string when none matches.
        /// </summary>
        static string Number(string screen, string kind) => System.Text.RegularExpressions.Regex.Match(screen, @"\[(\d+)\] " + kind).Groups[1].Value;

        /// <summary>
        /// Sends the async service call through MainLoop.InvokeAsync and blocks the test thread
        /// until its result is ready.
        /// </summary>
        static T Run<T>(Func<Task<T>> call) => MainLoop.InvokeAsync(call).GetAwaiter().GetResult();

        static IEnumerable<string> Answers(SurveyResponse response) =>
            response.GetResponses().Select(r => r.QuestionId + ":" + r.ChoiceId + ":" + r.Value);

        /// <summary>
        /// Produces one id-plus-sort-order token per choice, such as "b0 c1 a2 d3", so a whole
        /// ordering compares as one string.
        /// </summary>
        static string Order(SurveyQuestion question) => string.Join(" ", question.Choices.Select(c => c.Id + c.SortOrder));

        /// <summary>
        /// Each given string becomes a choice's id and text, with its index as the sort order.
        /// </summary>
        static SurveyQuestion Question(SurveyQuestionType type, params string[] choices)
        {
            var question = new SurveyQuestion { Type = type };
            for (var i = 0; i < choices.Length; i++)
                question.Choices.Add(new SurveyQuestionChoice { Id = choices[i], Text = choices[i], SortOrder = i });
            return question;
        }

        static Survey Survey(string id, params SurveyQuestion[] questions)
        {
            var definition = new SurveyDefinition();
            foreach (var question in questions)
                definition.Questions.Add(question);
            // Each survey built here uses its id as its name and ends one day from now.
            var survey = new Survey { Id = id, Name = id, EndedOn = DateTimeOffset.UtcNow.AddDays(1) };
            survey.SetDefinition(definition);
            return survey;
        }

        static T Find<T>(Element element) where T : Element =>
            element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);
    }
}
