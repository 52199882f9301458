using System.Reflection;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace Meldaren.Tests
{
    // The local game on one device (the TV hosts it): set up, lobby, a round of questions, the end and quitting.
    [Collection("Host")]
    public class GameJobTests
    {
        readonly ServersFixture servers;
        readonly ITestOutputHelper output;
        public GameJobTests(ServersFixture servers, ITestOutputHelper output) { this.servers = servers; this.output = output; }

        static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        // A finger on a component: down, up, click (the handlers it has).
        static void Press(object target)
        {
            var data = new PointerEventData(EventSystem.current);
            (target as IPointerDownHandler)?.OnPointerDown(data);
            (target as IPointerUpHandler)?.OnPointerUp(data);
            ((IPointerClickHandler)target).OnPointerClick(data);
        }

        static void Tap(Component view, string button) => Press(Field<object>(view, button));

        static void Disconnect()
        {
            if (Photon.Pun.PhotonNetwork.IsConnected) Photon.Pun.PhotonNetwork.Disconnect();
            PlayerLoop.RunUntil(() => !Photon.Pun.PhotonNetwork.IsConnected, 10);
        }

        // The device put away: out of its room, its scene destroyed, then out of Photon.
        static void End(Scene scene)
        {
            if (Photon.Pun.PhotonNetwork.InRoom) scene.Get<PhotonModel>().LeaveRoom();
            PlayerLoop.RunUntil(() => !Photon.Pun.PhotonNetwork.InRoom, 10);
            scene.Destroy();
            DG.Tweening.DOTween.KillAll();  // its sequences go with it
            Disconnect();
        }

        void Until(Scene scene, Func<bool> condition, string what, float seconds = 30)
        {
            bool ok = PlayerLoop.RunUntil(condition, seconds);
            if (!ok) output.WriteLine(scene.Screen());
            Assert.True(ok, what);
        }

        // J4 up to the lobby: a registered TV, New game → the first-game
        // pop-up's "just play" → standard, individuals, default timer and bonuses → two players added, each given a genius →
        // six owned categories → Let's go.
        Scene SetUpGame()
        {
            Disconnect();  // Photon's client is one per process: a new device connects anew
            var scene = Devices.StartRegistered("tv", System.Random.Shared.Next(10000, 1000000));  // a user of its own: no players yet


            Assert.Null(scene.Tap("HomeRegisteredView.ButtonNewGameTapped"));
            Assert.True(scene.View("FirstGameInfoPopupView").IsVisible);  // a first game: the pop-up, then "just play"
            Assert.Null(scene.Tap("FirstGameInfoPopupView.ButtonJustPlayTapped"));
            var setup = scene.View("NewGameSetupView");
            Until(scene, () => setup.IsVisible, "setup");
            Tap(setup, "standardGame");
            Assert.Null(scene.Tap("NewGameSetupView.ButtonNextTapped"));
            Tap(setup, "individualsGame");
            for (int step = 0; step < 3; step++) Assert.Null(scene.Tap("NewGameSetupView.ButtonNextTapped"));
            var players = (SelectPlayersView)scene.View("SelectPlayersView");
            Until(scene, () => players.IsVisible, "players");

            // No players yet for this user: two added through the player form.
            var edit = scene.View("EditProfileView");
            foreach (var name in new[] { "Bea", "Carl" })
            {
                Assert.Null(scene.Tap("SelectPlayersView.ButtonAddNewPlayerTapped"));
                Assert.Null(scene.Tap("EditProfileView.FirstNameInputField " + name));
                Tap(edit, "ButtonAdult");
                Assert.Null(scene.Tap("EditProfileView.ButtonSaveTapped"));
                Until(scene, () => players.IsVisible, "back to players");
            }
            Until(scene, () => players.PlayersList.Cells.Count == 2, "two player cards");

            // The genius picker: its geniuses come from the GeniusesCatalogue asset; a genius tapped.
            var setupModel = scene.Get<GameSetupModel>();
            var chooser = scene.View("ChooseCharacterView");
            var buttons = Field<List<UIGeniusButton>>(chooser, "geniusButtons");
            foreach (var cell in players.PlayersList.Cells)
            {
                cell.GetComponent<UIPlayerCardCell>().ButtonSelectCharacterTapped();
                Assert.True(chooser.IsVisible);
                Until(scene, () => chooser.GetComponentsInChildren<UIGenius>().Length == buttons.Count, "the geniuses shown");
                var genius = buttons.FindIndex(b => b.Id == setupModel.AvailableCharacters[0].Id);
                Assert.Null(scene.Tap("ChooseCharacterView.geniusButtons " + genius));
            }
            Assert.Null(scene.Tap("SelectPlayersView.ButtonNextTapped"));

            var categories = scene.View("SelectCategoriesView");
            List<UICategoryCell> owned = null;
            Until(scene, () => (owned = categories.GetComponentsInChildren<UICategoryCell>()
                .Where(c => c.CurrentState == CategoryCellData.CellState.Owned).Take(6).ToList()).Count == 6, "six owned categories");
            foreach (var cell in owned) Press(cell);
            Assert.Null(scene.Tap("SelectCategoriesView.ButtonLetsGoTapped"));
            return scene;
        }

        // J5 from the lobby: the room made and the game added on the server, then Play → questions → the first turn.
        Scene StartGame()
        {
            var scene = SetUpGame();
            var game = scene.Get<GameModel>();
            Until(scene, () => game.GameData?.GameId > 0, "game added");
            Assert.Null(scene.Tap("PlayGameView.ButtonPlayTapped"));
            Until(scene, () => scene.View("SelectQuestionView").IsVisible, "first turn", 60);
            return scene;
        }

        [Fact]
        public void J4_NewGameSetupReachesTheLobbyWithPlayersAndSixCategories()
        {
            var scene = SetUpGame();
            try
            {
                Until(scene, () => scene.View("PlayGameView").IsVisible, "lobby");
                var game = scene.Get<GameSetupModel>().GameData;
                Assert.Equal(Game.Type.Standard, game.GameType);
                Assert.Equal(Players.Type.Individual, game.PlayersType);
                Assert.Equal(new[] { "Bea", "Carl" }, game.Players.Select(p => p.Name));
                Assert.DoesNotContain(game.Players, p => p.CharacterName == CharacterData.CharacterName.Unselected);
                var chosen = game.Categories.Take(6).ToList();  // then the extra ones the game adds (pitfall, random)
                Assert.Equal(new[] { "General Knowledge", "History", "Science", "Geography", "Sport", "Music" }, chosen.Select(c => c.Category));
                Assert.Equal(6, chosen.Select(c => c.CategoryColor).Distinct().Count());
            }
            finally { End(scene); }
        }

        [Fact]
        public void J5_HostLobbyCreatesTheRoomAndGameThenPlayStartsTheFirstTurn()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                Assert.True(Photon.Pun.PhotonNetwork.InRoom);
                Assert.True(Photon.Pun.PhotonNetwork.IsMasterClient);
                Assert.All(game.GameData.Categories, c => Assert.NotEmpty(game.GameData.UnansweredQuestions[c.Category]));
                Assert.NotEmpty(game.GameData.UnansweredFinalRoundQuestions);
                Assert.NotNull(game.GameData.CurrentPlayer);
            }
            finally { End(scene); }
        }

        // J6: the turn player's category button → the category chosen on the room → QuestionIntroView.
        UIView ChooseCategory(Scene scene, int index)
        {
            var select = (SelectQuestionView)scene.View("SelectQuestionView");
            Press(select.CategoryButtons[index]);
            var board = scene.View("SelectBoardTypeView");
            if (board.IsVisible)  // the player's first choice asks the board first (J7): the physical board
            {
                Tap(board, "physicalBoard");
                Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
            }
            var intro = scene.View("QuestionIntroView");
            Until(scene, () => intro.IsVisible, "question intro");
            return intro;
        }

        [Fact]
        public void J6_ChoosingACategoryOpensItsQuestionIntro()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var turnPlayer = game.GameData.CurrentPlayer.UserId;
                ChooseCategory(scene, 1);
                Assert.Equal("History", game.GameData.CurrentCategory.Category);
                Assert.Equal(turnPlayer, game.GameData.CurrentPlayer.UserId);
            }
            finally { End(scene); }
        }
    
        // The question on screen (J8), once its answers are up.
        QuestionView Question(Scene scene)
        {
            var view = (QuestionView)scene.View("QuestionView");
            Until(scene, () => view.IsVisible && view.Answers.All(a => a.Answer.text.Length > 0), "question");
            return view;
        }

        [Fact]
        public void J8_AWrongAnswerShowsTheResultAndPassesTheTurn()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                ChooseCategory(scene, 2);
                var view = Question(scene);
                var question = game.GameData.CurrentQuestion;
                var player = game.GameData.CurrentPlayer.UserId;
                Assert.Equal(new[] { question.Answer1, question.Answer2, question.Answer3, question.Answer4 }, view.Answers.Select(a => a.Answer.text.Replace('\u00A0', ' ')));
                Press(view.Answers.First(a => a.ButtonName != question.CorrectAnswer));

                var result = scene.View("QuestionResultOverlayView");
                Until(scene, () => result.IsVisible, "result");
                var asked = game.GameData.Players.First(p => p.UserId == player);
                Assert.Equal(1, asked.QuestionsPlayed);
                Assert.Equal(0, asked.CorrectAnswers);
                Assert.Null(scene.Tap("QuestionResultOverlayView.ButtonNextTapped"));
                Until(scene, () => scene.View("SelectQuestionView").IsVisible, "next turn");
                Assert.NotEqual(player, game.GameData.CurrentPlayer.UserId);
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
                ChooseCategory(scene, 0);
                var view = Question(scene);
                int Left(string type) => game.GameData.CurrentPlayer.Assists.First(a => a.Type == type).Amount;

                Assert.Null(scene.Tap("QuestionView.ButtonFiftyFiftyAssistTapped"));
                Until(scene, () => view.Answers.Count(a => a.CurrentState == UIAnswerButton.State.Hidden) == 2, "50/50");
                var correct = game.GameData.CurrentQuestion.CorrectAnswer;
                Assert.Equal(UIAnswerButton.State.Default, view.Answers.Single(a => a.ButtonName == correct).CurrentState);
                Assert.Equal(0, Left(Constants.ASSIST_HALFHALF));

                var time = game.TurnTime;
                Assert.Null(scene.Tap("QuestionView.ButtonTimeAssistTapped"));
                Until(scene, () => Left(Constants.ASSIST_EXTRA_TIME) == 0, "extra time");
                Assert.True(game.TurnTime > time);

                var asked = game.GameData.CurrentQuestion.QuestionMasterID;
                Assert.Null(scene.Tap("QuestionView.ButtonSkipAssistTapped"));
                Until(scene, () => Left(Constants.ASSIST_SKIP) == 0 && game.GameData.CurrentQuestion.QuestionMasterID != asked, "skip");
                view = Question(scene);
                Assert.DoesNotContain(view.Answers, a => a.CurrentState == UIAnswerButton.State.Hidden);
            }
            finally { End(scene); }
        }
    
        // Taps the button of the alert on screen that carries the term.
        void Answer(Scene scene, string term)
        {
            var modal = (ModalView)scene.View("ModalView");
            Until(scene, () => modal.IsVisible, "alert " + term);
            modal.ButtonTapped(modal.GetComponentsInChildren<UIButton>(false).First(b => b.buttonData?.TermKey == term));
        }

        // A wrong answer in the given category, then on to the next turn (J8).
        void AnswerWrong(Scene scene, int category)
        {
            var game = scene.Get<GameModel>();
            ChooseCategory(scene, category);
            Press(Question(scene).Answers.First(a => a.ButtonName != game.GameData.CurrentQuestion.CorrectAnswer));
            var result = scene.View("QuestionResultOverlayView");
            Until(scene, () => result.IsVisible, "result");
            Assert.Null(scene.Tap("QuestionResultOverlayView.ButtonNextTapped"));
        }

        [Fact]
        public void J12_WhenEveryPlayerHasPlayedTheLeaderboardEndsTheRound()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var first = game.GameData.CurrentPlayer.UserId;
                var rounds = game.GameData.RoundsPlayed;
                AnswerWrong(scene, 0);
                Until(scene, () => scene.View("SelectQuestionView").IsVisible, "second turn");
                AnswerWrong(scene, 1);
                var leaderboard = scene.View("LeaderboardView");
                Until(scene, () => leaderboard.IsVisible, "leaderboard");
                Assert.Equal(rounds + 1, game.GameData.RoundsPlayed);
                // The round's save (saveGamesDetailsRound) reported both questions asked.
                var user = scene.Get<GameRegistrationModel>().UserId;
                foreach (var category in game.GameData.Categories.Take(2))
                {
                    var asked = game.GameData.AnsweredQuestions[category.Category].Single().QuestionMasterID;
                    Until(scene, () => AskedOnServer(game.GameData.GameId, user, category.Id).Contains(asked), "round saved");
                }
                Assert.Null(scene.Tap("LeaderboardView.ButtonContinueTapped"));
                Until(scene, () => scene.View("SelectQuestionView").IsVisible, "next round");
                Assert.Equal(first, game.GameData.CurrentPlayer.UserId);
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
                ChooseCategory(scene, 4);
                Question(scene);
                Time.timeScale = 30;  // the 60 s turn timer in 2 s
                var timesUp = scene.View("TimesUpView");
                Until(scene, () => timesUp.IsVisible, "time's up");
                Time.timeScale = 1;
                Assert.Null(scene.Tap("TimesUpView.CloseView"));
                Until(scene, () => scene.View("SelectQuestionView").IsVisible, "next turn");
                Assert.NotEqual(player, game.GameData.CurrentPlayer.UserId);
            }
            finally { Time.timeScale = 1; End(scene); }
        }

        // The questions the server counts as asked to the user in a category (what the game's saves reported).
        List<int> AskedOnServer(int gameId, int user, int category)
        {
            using var http = new System.Net.Http.HttpClient();
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(new { gameId, user_id = user, categoryId = category });
            var form = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = data });
            var reply = http.PostAsync(servers.Backend + "/api/questions/getQuestionsV5", form).Result.Content.ReadAsStringAsync().Result;
            return ((string)Newtonsoft.Json.Linq.JObject.Parse(reply)["data"]["askedQuestionslist"]).Split(',').Select(int.Parse).ToList();
        }

        // Out of the game: the room left and no game screen left up.
        // (The home does not come back here: the game's views dismiss themselves on leaving, and nothing shows
        // HomeRegisteredView again: see the report.)
        void UntilOutOfTheGame(Scene scene)
        {
            var gameViews = new[] { "SelectQuestionView", "QuestionView", "WinningView", "LeaderboardView", "PlayGameView" };
            Until(scene, () => !Photon.Pun.PhotonNetwork.InRoom && !gameViews.Any(v => scene.View(v).IsVisible), "out of the game");
        }

        [Fact]
        public void J18_AfterTheWinNextDeletesTheSaveAndLeavesTheRoom()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                Assert.True(game.IsGameSaved());
                game.GameCompleted();  // the final round won (J13)
                var winning = scene.View("WinningView");
                Until(scene, () => winning.IsVisible, "winning");
                Assert.Null(scene.Tap("WinningView.ButtonNextTapped"));
                Answer(scene, Constants.TERM_OK);
                UntilOutOfTheGame(scene);
                Assert.False(game.IsGameSaved());
            }
            finally { End(scene); }
        }

        [Fact]
        public void J19_QuittingMidGameSavesTheAskedQuestionsToTheServerAndLeaves()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                var user = scene.Get<GameRegistrationModel>().UserId;
                AnswerWrong(scene, 3);
                var asked = game.GameData.AnsweredQuestions.SelectMany(c => c.Value).Single();
                var category = game.GameData.Categories[3].Id;
                var gameId = game.GameData.GameId;
                Until(scene, () => scene.View("SelectQuestionView").IsVisible, "next turn");

                Assert.Null(scene.Tap("SelectQuestionView.ButtonHomeTapped"));
                Answer(scene, Constants.TERM_OK);
                UntilOutOfTheGame(scene);
                Assert.False(game.IsGameSaved());

                // The server now counts the question as asked to this user (saveGamesDetailsV3).
                Assert.Contains(asked.QuestionMasterID, AskedOnServer(gameId, user, category));
            }
            finally { End(scene); }
        }
    }
}
