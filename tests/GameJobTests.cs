using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;
using Xunit;
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // The local game on one device (the TV hosts it), by taps: set up, lobby, a round of questions, the end and quitting.
    [Collection("Host")]
    public class GameJobTests
    {
        /// <summary>
        /// Tests in the "Host" collection run one at a time, which the single Photon client per
        /// process requires.
        /// </summary>
        readonly ServersFixture servers;
        public GameJobTests(ServersFixture servers) { this.servers = servers; }

        [Fact]
        public void J4_J5_TheSetUpGameStartsItsFirstTurnInARoomWithItsQuestions()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>().GameData;
                Assert.Equal(Game.Type.Standard, game.GameType);
                // Compared sorted, so the order of the players in the game doesn't matter.
                Assert.Equal(new[] { "Bea", "Carl" }, game.Players.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal(2, game.Players.Select(p => p.CharacterName).Distinct().Count());
                // The six chosen categories each carry a different colour.
                Assert.Equal(6, game.Categories.Take(6).Select(c => c.CategoryColor).Distinct().Count());
                // The hosting TV made the room, so it is its master client.
                Assert.True(Photon.Pun.PhotonNetwork.InRoom && Photon.Pun.PhotonNetwork.IsMasterClient);
                Assert.All(game.Categories.Take(6), c => Assert.NotEmpty(game.UnansweredQuestions[c.Category]));
                Assert.NotEmpty(game.UnansweredFinalRoundQuestions);
                Assert.Contains(game.CurrentPlayer.Name, scene.Screen());
            }
            finally { End(scene); }
        }

        // J4: the categories' filter (All categories, CATEGORIES YOU OWN, Core, Everyone, Family) and sort (Latest, Price,
        // Recommended) by their lists: the Family group in its order after the pack holding one of them, then by price
        // (the owned first).
        [Fact]
        public void J4_TheCategoriesFilterByGroupAndSortByTheirLists()
        {
            var scene = ToCategories();
            try
            {
                var list = Field<UIList>(scene.View("SelectCategoriesView"), "categoriesList");
                // SequenceEqual compares in order, so these checks assert the sort as well as the
                // members.
                bool Listed(params string[] names) => list.Cells.Select(c => c.GetComponent<UICategoryCell>().CategoryName.text).SequenceEqual(names);
                // Option 4 of (All categories, CATEGORIES YOU OWN, Core, Everyone, Family) is
                // Family.
                Pick(scene, "SelectCategoriesView.filterDropdown", 4);
                Until(scene, () => Listed("Explorers", "Animals", "Music", "Film and TV"), "the Family group");
                Assert.Equal("Family", scene.Get<CategoriesModel>().CurrentFilter);
                // Option 1 of (Latest, Price, Recommended) is Price. The pack stays first, and
                // Animals moves to the end.
                Pick(scene, "SelectCategoriesView.sortByDropdown", 1);
                Until(scene, () => Listed("Explorers", "Music", "Film and TV", "Animals"), "sorted by price");
            }
            finally { End(scene); }
        }

        // J6: the turn player's category button (its first choice asks the board: the physical one) → its intro → its
        // question with its four answers.
        internal static QuestionView Question(Scene scene, int category)
        {
            Tap(scene, "SelectQuestionView.CategoryButtons " + category);
            // The board type is asked only on the first choice; later choices go straight to the
            // intro.
            if (scene.View("SelectBoardTypeView").IsVisible)
            {
                Tap(scene, "SelectBoardTypeView.physicalBoard");
                Tap(scene, "SelectBoardTypeView.ButtonConfirmTapped");
            }
            Shown(scene, "QuestionIntroView");
            var view = (QuestionView)scene.View("QuestionView");
            // Waits up to 60 seconds until all four answers have text.
            Until(scene, () => view.IsVisible && view.Answers.All(a => a.Answer.text.Length > 0), "question", 60);
            return view;
        }

        // A question answered by its button: the right one or a wrong one; the result overlay shows.
        internal static void Answer(Scene scene, QuestionView view, bool right)
        {
            var correct = scene.Get<GameModel>().GameData.CurrentQuestion.CorrectAnswer;
            // When right is true this taps the correct button, otherwise the first wrong one. No
            // match gives -1, and that tap fails.
            Tap(scene, "QuestionView.Answers " + view.Answers.FindIndex(a => (a.ButtonName == correct) == right));
            Shown(scene, "QuestionResultOverlayView");
        }

        [Fact]
        public void J6_J8_AChosenCategoryAsksItsQuestionAndTheFirstRightAnswerShowsAsRight()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var player = game.GameData.CurrentPlayer;
                var view = Question(scene, 1);
                Assert.Equal(game.GameData.Categories[1].Category, game.GameData.CurrentCategory.Category);
                var question = game.GameData.CurrentQuestion;
                // Non-breaking spaces in the shown answers are turned into plain spaces before
                // comparing.
                Assert.Equal(new[] { question.Answer1, question.Answer2, question.Answer3, question.Answer4 }, view.Answers.Select(a => a.Answer.text.Replace('\u00A0', ' ')));

                Answer(scene, view, right: true);
                Assert.Contains("CORRECT_ANSWER", scene.Screen());
                Assert.Equal(1, player.CorrectAnswers);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");
                Assert.Equal(player.UserId, game.GameData.CurrentPlayer.UserId);  // a right answer keeps the turn
            }
            finally { End(scene); }
        }

        [Fact]
        public void J8_AWrongAnswerShowsTheResultAndPassesTheTurn()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var player = game.GameData.CurrentPlayer;
                Answer(scene, Question(scene, 2), right: false);
                Assert.Contains("WRONG_ANSWER", scene.Screen());
                // One question played and none answered right.
                Assert.Equal((1, 0), (player.QuestionsPlayed, player.CorrectAnswers));
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");
                Assert.NotEqual(player.UserId, game.GameData.CurrentPlayer.UserId);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J9_AssistsRemoveTwoWrongAnswersAddTimeAndSkipTheQuestion()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var view = Question(scene, 0);
                // First throws if the current player has no assist of that type.
                int Left(string type) => game.GameData.CurrentPlayer.Assists.First(a => a.Type == type).Amount;

                Tap(scene, "QuestionView.ButtonFiftyFiftyAssistTapped");
                // Exactly two answers are hidden, and the correct one must stay in Default.
                Until(scene, () => view.Answers.Count(a => a.CurrentState == UIAnswerButton.State.Hidden) == 2, "50/50");
                var correct = game.GameData.CurrentQuestion.CorrectAnswer;
                Assert.Equal(UIAnswerButton.State.Default, view.Answers.Single(a => a.ButtonName == correct).CurrentState);
                Assert.Equal(0, Left(Constants.ASSIST_HALFHALF));

                // Read before the tap so the added time can be seen.
                var time = game.TurnTime;
                Tap(scene, "QuestionView.ButtonTimeAssistTapped");
                Until(scene, () => Left(Constants.ASSIST_EXTRA_TIME) == 0, "extra time");
                Assert.True(game.TurnTime > time);

                var asked = game.GameData.CurrentQuestion.QuestionMasterID;
                Tap(scene, "QuestionView.ButtonSkipAssistTapped");
                // The skip counts only once the assist is used up and a different question id is
                // current.
                Until(scene, () => Left(Constants.ASSIST_SKIP) == 0 && game.GameData.CurrentQuestion.QuestionMasterID != asked, "skip");
                Until(scene, () => view.IsVisible && view.Answers.All(a => a.CurrentState != UIAnswerButton.State.Hidden), "the next question");
            }
            finally { End(scene); }
        }

        [Fact]
        public void J12_WhenEveryPlayerHasPlayedTheLeaderboardRanksThemAndTheNextRoundStarts()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var first = game.GameData.CurrentPlayer;
                var rounds = game.GameData.RoundsPlayed;
                // With two players: the first's right answer keeps the turn, the first's wrong
                // answer passes it, and the second's wrong answer ends the round, so three answers
                // make one round.
                Answer(scene, Question(scene, 0), right: true);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");
                Answer(scene, Question(scene, 1), right: false);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");
                Answer(scene, Question(scene, 2), right: false);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");

                Shown(scene, "LeaderboardView");
                Assert.Equal(rounds + 1, game.GameData.RoundsPlayed);
                Assert.Contains(first.Name, scene.Screen());
                Tap(scene, "LeaderboardView.ButtonContinueTapped");
                Shown(scene, "SelectQuestionView");
                // The next round opens with the same first player.
                Assert.Equal(first.UserId, game.GameData.CurrentPlayer.UserId);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J12_WhenTheTurnTimeRunsOutTimesUpPassesTheTurn()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var player = game.GameData.CurrentPlayer.UserId;
                Question(scene, 4);
                Time.timeScale = 30;  // the 60 s turn timer in 2 s
                Shown(scene, "TimesUpView");
                Time.timeScale = 1;
                Tap(scene, "TimesUpView.CloseView");
                Shown(scene, "SelectQuestionView");
                Assert.NotEqual(player, game.GameData.CurrentPlayer.UserId);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J12_WithTheTimerSwitchedOffATurnWaitsForItsAnswer()
        {
            var scene = StartGame(timerOff: true);
            try
            {
                var game = scene.Get<GameModel>();
                // The setup view is read after the game started; its toggle's label must still say
                // off.
                Assert.Equal(TurnTime.Type.NoLimit, game.TurnTimeType);
                var toggle = Field<UISetupToggle>(scene.View("NewGameSetupView"), "turnTimerToggle");
                Assert.Equal(Constants.TERM_OFF, Field<TMPro.TMP_Text>(toggle, "label").text);
                var view = Question(scene, 4);
                Time.timeScale = 30;  // 60 s of the turn (past the fast 30 s) in 2 s
                PlayerLoop.RunFor(2);
                Time.timeScale = 1;
                // 60 seconds of game time passed without the times-up view.
                Assert.False(scene.View("TimesUpView").IsVisible);
                Answer(scene, view, right: true);
            }
            finally { End(scene); }
        }

        [Fact]
        public void J19_QuittingMidGameSavesTheAskedQuestionsAndReturnsHome()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var user = scene.Get<GameRegistrationModel>().UserId;
                // Index 3 matches the category asked just below.
                var category = game.GameData.Categories[3].Id;
                Answer(scene, Question(scene, 3), right: false);
                // Read before Next, which may change the current question.
                var asked = game.GameData.CurrentQuestion.QuestionMasterID;
                var gameId = game.GameData.GameId;
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");

                Tap(scene, "SelectQuestionView.ButtonHomeTapped");
                Devices.Answer(scene, Constants.TERM_OK);
                Until(scene, () => !Photon.Pun.PhotonNetwork.InRoom && scene.VisibleViews.Select(v => v.name).SequenceEqual(new[] { "HomeRegisteredView" }), "home");
                // A game that was quit is not kept as a saved game.
                Assert.False(game.IsGameSaved());
                Assert.Contains(asked, AskedOnServer(gameId, user, category));  // saveGamesDetailsV3 reported it
            }
            finally { End(scene); }
        }

        // The questions the server counts as asked to the user in a category (what the game's saves reported).
        List<int> AskedOnServer(int gameId, int user, int category)
        {
            // Posts the JSON as the form field "data". The reply's askedQuestionslist is
            // comma-separated, e.g. "12,40" gives [12, 40], and an empty string makes int.Parse
            // throw.
            using var http = new System.Net.Http.HttpClient();
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(new { gameId, user_id = user, categoryId = category });
            var form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = data });
            var reply = http.PostAsync(servers.Backend + "/api/questions/getQuestionsV5", form).Result.Content.ReadAsStringAsync().Result;
            return ((string)Newtonsoft.Json.Linq.JObject.Parse(reply)["data"]["askedQuestionslist"]).Split(',').Select(int.Parse).ToList();
        }
    }
}
