using System.Text;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The special parts of a game (board, rings, bonuses, final round, golden question), each on one device hosting a
    // local game that is set up through the game's own setup model and lobby, as NewGameSetupView … PlayGameView do.
    [Collection("Host")]
    public class SpecialJobTests
    {
        readonly ServersFixture servers;
        public SpecialJobTests(ServersFixture servers) { this.servers = servers; }

        // A registered device hosting a started game of two local players and six categories: the setup steps'
        // model calls, the lobby (PlayGameView: Photon room, addGameV4), its play button, up to SelectQuestionView.
        static Scene StartGame(int userId = 4711, bool bonuses = false, Game.Type type = Game.Type.Standard)
        {
            var scene = Devices.StartRegistered("special", userId);
            var setup = scene.Get<GameSetupController>();
            setup.BeginGameSetup();
            setup.SetGameType(type);
            setup.SetPlayersType(Players.Type.Individual);
            setup.SetBonuses(bonuses);
            setup.SelectPlayer(new PlayerData { PlayerId = "101", DisplayName = "Ann", Age = AgeLevel.Age.ADULT, CharacterName = CharacterData.CharacterName.Einstein });
            setup.SelectPlayer(new PlayerData { PlayerId = "102", DisplayName = "Bob", Age = AgeLevel.Age.ADULT, CharacterName = CharacterData.CharacterName.Carver });
            bool players = false;
            setup.VerifyPlayersCharacters(() => players = true, alert => Assert.Fail(alert.MessageTerm));
            Assert.True(players);
            setup.CompletePlayersGameSetup();
            var categories = scene.Get<CategoriesModel>().Categories.Values.SelectMany(list => list)
                .GroupBy(c => c.Category).Select(g => g.First()).Take(6).ToList();
            setup.CompleteCategoriesGameSetup(categories);

            // SelectCategoriesView's end: connected to Photon, its segue to the lobby, then the room.
            var photon = scene.Get<PhotonController>();
            photon.Connect();
            Assert.True(PlayerLoop.RunUntil(() => photon.IsConnected, 30));
            var play = (PlayGameView)scene.View("PlayGameView");
            scene.Show(play, scene.View("HomeRegisteredView"));
            photon.CreateRoom("");
            Assert.True(PlayerLoop.RunUntil(() => play.ButtonPlay.activeSelf && scene.Get<GameModel>().GameData?.GameId > 0, 30), "lobby:\n" + scene.Screen());
            Assert.Null(scene.Tap("PlayGameView.ButtonPlayTapped"));
            Assert.True(PlayerLoop.RunUntil(() => scene.View("SelectQuestionView").IsVisible, 60), "shown:\n" + scene.Screen());
            return scene;
        }

        static void Until(Scene scene, Func<bool> condition, string what, float seconds = 30) =>
            Assert.True(PlayerLoop.RunUntil(condition, seconds), what + "; shown:\n" + scene.Screen());

        // J7: the first roll asks the board type (SelectBoardTypeView, virtual as it opens) → the virtual board
        // (SelectRemoteQuestionView) → its dice (RollADiceView, DiceController/DiceModel) rolled → a space the roll
        // reaches (BoardController.PossibleSpaces, the BoardData asset) tapped: the player's piece goes there.
        [Fact]
        public void J7_BoardTypeThenDiceOnTheVirtualBoard()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                Assert.Null(scene.Tap("SelectQuestionView.ButtonRollDiceTapped"));
                Assert.True(scene.View("SelectBoardTypeView").IsVisible, scene.Screen());
                Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
                var board = scene.View("SelectRemoteQuestionView");
                Until(scene, () => board.IsVisible, "virtual board");
                Assert.Equal(Board.Type.Virtual, game.GameData.CurrentPlayer.BoardType);

                var dice = scene.Get<DiceController>();
                Assert.Null(scene.Tap("SelectRemoteQuestionView.ButtonRollDiceTapped"));
                Until(scene, () => scene.View("RollADiceView").IsVisible, "dice");
                Until(scene, () => board.IsVisible && !scene.View("RollADiceView").IsVisible, "back on the board");
                Assert.InRange(dice.Result, 1, 6);

                var offered = scene.Get<BoardController>().PossibleSpaces(game.GameData.CurrentPlayer.BoardIndex, dice.Result);
                Assert.NotEmpty(offered);
                ((SelectRemoteQuestionView)board).VirtualBoardCategoryButtons[offered[0].Index].OnPointerClick(null);
                Until(scene, () => game.GameData.CurrentPlayer.BoardIndex == offered[0].Index, "the piece on the space");
            }
            finally { scene.Destroy(); }
        }

        // The current player's ring question, as J10 plays it: the ring button (the physical board) → a ring category
        // (green) → its intro → RingsModel.ChooseRings (the config's probabilities: single choice only) →
        // RingSingleChoiceTextView → the right option locked in → RingAwardView.
        static Player WinARing(Scene scene)
        {
            GlobalConfigModel.GlobalConfig.RingsConfig.Probabilities.RemoveAll(p => p.Id != "singleChoiceText");
            var game = scene.Get<GameModel>();
            var player = game.GameData.CurrentPlayer;
            Assert.Null(scene.Tap("SelectQuestionView.ButtonRingQuestionTapped"));
            Assert.Null(scene.Tap("SelectBoardTypeView.physicalBoard"));
            Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
            var rings = (SelectRingQuestionView)scene.View("SelectRingQuestionView");
            Until(scene, () => rings.IsVisible && rings.ButtonBack.enabled, "ring categories");
            rings.CategoryButtons[0].OnPointerClick(null);

            var question = scene.View("RingSingleChoiceTextView");
            Until(scene, () => question.IsVisible, "single choice ring question");
            Assert.Equal(Constants.RING_GREEN, game.GameData.SelectedRing.Color);
            Assert.Null(scene.Tap("RingSingleChoiceTextView.AnswerTapped Right"));
            Assert.Null(scene.Tap("RingSingleChoiceTextView.ButtonSubmitTapped"));
            Until(scene, () => scene.View("RingAwardView").IsVisible, "ring award");
            return player;
        }

        // J10: a ring question answered right: the ring collected by the player, RingAwardView shown.
        [Fact]
        public void J10_ARingQuestionAnsweredRightCollectsTheRing()
        {
            var scene = StartGame();
            try
            {
                var player = WinARing(scene);
                Assert.Contains(player.CollectedRings, r => r.Color == Constants.RING_GREEN);
            }
            finally { scene.Destroy(); }
        }

        // J13 (up to the final round's first question): the player, one ring short of the target (3), wins a third →
        // IsFinalRoundActivated → the final round started → after the result overlay, QuestionIntroView as the final
        // round, FinalRoundModel initialised with the player's first final-round question.
        [Fact]
        public void J13_ReachingTheTargetRingsStartsTheFinalRound()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                Assert.Equal(3, game.GameData.TargetedRings);
                var player = game.GameData.CurrentPlayer;
                player.CollectedRings.AddRange(new[] { new Ring { Color = Constants.RING_ORANGE }, new Ring { Color = Constants.RING_BLUE } });
                Assert.False(game.IsFinalRoundActivated());
                WinARing(scene);
                Assert.True(game.IsFinalRoundActivated());
                Until(scene, () => scene.View("QuestionResultOverlayView").IsVisible, "result overlay");
                Assert.True(game.GameData.IsFinalRound);
                Assert.Null(scene.Tap("QuestionResultOverlayView.ButtonNextTapped"));
                var finalRound = scene.Get<FinalRoundModel>();
                Until(scene, () => scene.View("QuestionIntroView").IsVisible && finalRound.FinalRoundData?.PlayerId == player.UserId, "final round intro");
                Assert.NotNull(finalRound.FinalRoundData.SelectQuestionData);
            }
            finally { scene.Destroy(); }
        }

        // The quiz bomb, reached as J11 reaches its bonus (the config: the quiz bomb only, won always or never, its
        // reward one more of each assist): the bomb tapped → the countdown → the win or loss timeline, whose end
        // completes the bonus → back to the question, with the reward or without any assist.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QuizBombWonOrLostGoesOnToTheQuestion(bool won)
        {
            var scene = StartGame(bonuses: true);
            try
            {
                var config = GlobalConfigModel.GlobalConfig;
                config.BonusesConfig.BonusFreeRounds = 0;
                config.BonusesConfig.Probabilities.RemoveAll(p => p.Id != "quizbomb");
                config.QuizBombConfig.WinProbability = won ? 100 : -1;
                config.QuizBombConfig.Rewards = new List<string> { Rewards.REWARD_ASSISTS + 3 };
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                var before = player.Assists.Select(a => a.Amount).ToList();

                var select = (SelectQuestionView)scene.View("SelectQuestionView");
                select.CategoryButtons[1].isActive = true;  // as the scene saves the view's six buttons
                select.CategoryButtons[1].OnPointerClick(null);
                Assert.Null(scene.Tap("SelectBoardTypeView.physicalBoard"));
                Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
                var bomb = scene.View("BonusQuizBombView");
                Until(scene, () => bomb.IsVisible, "quiz bomb");
                Assert.Null(scene.Tap("BonusQuizBombView.ButtonBombTapped"));
                Until(scene, () => !bomb.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question");
                Assert.Equal(won, scene.Get<QuizBombModel>().GameData.IsWinner);
                Assert.Equal(won ? before.Select(a => a + 1) : before.Select(a => 0), player.Assists.Select(a => a.Amount));
            }
            finally { scene.Destroy(); }
        }

        // J17: the game over (the host completes it) → WinningView saves the game and plays the golden question with
        // the game's session token → its button → GoldenQuestionIntroView → GoldenSpinView (spun) → GoldenQuestionView →
        // the right answer validated → GoldenQuestionWinView → the prize needs approval: ClaimPrizeFormOverlay, filled
        // and sent → the claim recorded on the server.
        [Fact]
        public void J17_GoldenQuestionWonAndThePrizeClaimed()
        {
            int userId = System.Random.Shared.Next(100000, 1000000);  // a user of its own: its first golden question
            var scene = StartGame(userId);
            try
            {
                var game = scene.Get<GameModel>();
                Assert.False(string.IsNullOrEmpty(game.GameData.SessionToken));
                scene.Get<GameController>().GameOver();
                var winning = scene.View("WinningView");
                UIGoldenQuestionButton golden = null;
                Until(scene, () => winning.IsVisible && (golden = winning.GetComponentInChildren<UIGoldenQuestionButton>()) != null, "golden button");
                golden.OnTapped();  // what its tap raises (its prefab's text, which its Awake reads, is art the repo lacks)
                Until(scene, () => scene.View("GoldenSpinView").IsVisible, "golden spin");
                Assert.Null(scene.Tap("GoldenSpinView.ButtonTapToSpinTapped"));

                var question = scene.View("GoldenQuestionView");
                Until(scene, () => question.IsVisible && question.GetComponentsInChildren<UIGoldenQuestionAnswerButton>().Any(), "golden question");
                var answers = question.GetComponentsInChildren<UIGoldenQuestionAnswerButton>();
                Assert.EndsWith("1B", answers[1].Answer.text);
                answers[1].OnPointerClick(null);  // the right one
                Until(scene, () => scene.View("GoldenQuestionWinView").IsVisible, "golden win");
                var claim = scene.View("ClaimPrizeFormOverlay");
                Until(scene, () => claim.IsVisible, "claim form");

                foreach (var (field, text) in new[] { ("firstNameInput", "Ann"), ("lastNameInput", "Example"), ("dayInput", "12"),
                             ("monthInput", "5"), ("yearInput", "1980"), ("emailInput", "ann@example.com"), ("confirmEmailInput", "ann@example.com"),
                             ("addressInput", "1 High Street"), ("cityInput", "Wellington"), ("postcodeInput", "6011") })
                    Assert.Null(scene.Tap($"ClaimPrizeFormOverlay.{field} {text}"));
                Assert.Null(scene.Tap("ClaimPrizeFormOverlay.ButtonClaimPrizeTapped"));
                JObject record = null;
                Until(scene, () => (record = ((JArray)Post("/test/records")["claims"]).OfType<JObject>()
                    .FirstOrDefault(c => (int)c["userId"] == userId)) != null, "claim on the server");
                Assert.Equal("ann@example.com", (string)record["email"]);
                Assert.Equal(game.GameData.GameId, (int)record["gameId"]);
            }
            finally { scene.Destroy(); }
        }

        JObject Post(string path)
        {
            using var http = new HttpClient();
            var reply = http.PostAsync(servers.Backend + path, new StringContent("{}", Encoding.UTF8, "application/json")).Result;
            return (JObject)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["data"];
        }

        // J11: a category chosen → QuestionIntroView → BoostsController.CheckForBoosts → the BonusSelector (the config:
        // bonuses from the first round, spin the wheel only) → SpinWheelModel.InitBonus → BonusSpinWheelView → the lever
        // pulled → the wheel's result (the config's options: all "assists_3") applied: one more of each assist.
        [Fact]
        public void J11_SpinTheWheelBonusAddsItsReward()
        {
            var scene = StartGame(bonuses: true);
            try
            {
                var config = GlobalConfigModel.GlobalConfig;
                config.BonusesConfig.BonusFreeRounds = 0;
                config.BonusesConfig.Probabilities.RemoveAll(p => p.Id != "spinToWin");
                config.SpinWheelConfig.Options = Enumerable.Repeat(Rewards.REWARD_ASSISTS + 3, 8).ToList();
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                var before = player.Assists.Select(a => a.Amount).ToList();

                var select = (SelectQuestionView)scene.View("SelectQuestionView");
                select.CategoryButtons[1].OnPointerClick(null);
                Assert.Null(scene.Tap("SelectBoardTypeView.physicalBoard"));
                Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
                var wheel = (BonusSpinWheelView)scene.View("BonusSpinWheelView");
                Until(scene, () => wheel.IsVisible, "spin the wheel");
                Assert.False(scene.Get<SpinWheelModel>().GameData.IsLeverPulled);
                wheel.UIHandle.OnSwipe();  // the lever pulled down
                Until(scene, () => !wheel.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question");
                Assert.Equal(before.Select(a => a + 1), player.Assists.Select(a => a.Amount));
            }
            finally { scene.Destroy(); }
        }

        // J11, the jackpot (a points game): a category chosen → QuestionIntroView → the BonusSelector (the config: bonuses
        // from the first round, the jackpot only, always won) → BonusJackpotModel.InitBonus → BonusJackpotView, its three
        // reels → its spin button → the reels stop on the result symbol → its reward added to the player's points → back
        // to the question.
        [Fact]
        public void J11_JackpotBonusSpinsToItsReward()
        {
            var scene = StartGame(bonuses: true, type: Game.Type.Points);
            try
            {
                var config = GlobalConfigModel.GlobalConfig;
                config.BonusesConfig.BonusFreeRounds = 0;
                config.BonusesConfig.Probabilities.RemoveAll(p => p.Id != "jackpot");
                config.JackpotConfig.WinProbability = 100;
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                int before = player.CollectedPoints;

                var select = (SelectQuestionView)scene.View("SelectQuestionView");
                select.CategoryButtons[1].isActive = true;  // as the scene saves the view's six buttons
                select.CategoryButtons[1].OnPointerClick(null);
                Assert.Null(scene.Tap("SelectBoardTypeView.physicalBoard"));
                Assert.Null(scene.Tap("SelectBoardTypeView.ButtonConfirmTapped"));
                var jackpot = scene.View("BonusJackpotView");
                Until(scene, () => jackpot.IsVisible, "jackpot");
                var reels = jackpot.GetComponentsInChildren<Meldaren.Bonuses.Jackpot.UIReel>();
                Assert.Equal(3, reels.Length);

                var model = scene.Get<Meldaren.Bonuses.Jackpot.BonusJackpotModel>();
                Assert.Null(scene.Tap("BonusJackpotView.ButtonSpinTapped"));
                Until(scene, () => model.GameData.IsResultRevealed, "the reels stopped");
                var result = model.GameData.Result;
                Assert.NotNull(result);
                foreach (var reel in reels)  // each reel's last symbol, where it stops, is the result
                    Assert.Equal(result.Reward.ToString(), reel.SymbolsList.Cells.Last().GetComponent<Meldaren.Bonuses.Jackpot.UIReelSymbol>().Reward.text);
                Until(scene, () => !jackpot.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question");
                Assert.Equal(before + result.Reward, player.CollectedPoints);
            }
            finally { scene.Destroy(); }
        }
    }
}
