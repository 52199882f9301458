using System.Text;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // The special parts of a game (board, rings, bonuses, final round, golden question), each on one device hosting a
    // local game set up by taps (Devices.StartGame).
    [Collection("Host")]
    public class SpecialJobTests
    {
        readonly ServersFixture servers;
        public SpecialJobTests(ServersFixture servers) { this.servers = servers; }

        // The config the servers would give for a bonus test: bonuses from the first round, only that bonus.
        static void OnlyBonus(string id)
        {
            // Edits the shared static config in place. Each test calls this after StartGame and
            // before the category tap that draws the bonus.
            var config = GlobalConfigModel.GlobalConfig.BonusesConfig;
            // Zero free rounds lets a bonus come in the first round.
            config.BonusFreeRounds = 0;
            config.Probabilities.RemoveAll(p => p.Id != id);
        }

        // The turn player's category tapped (its first choice asks the board: the physical one) → the intro → the bonus.
        static UIToolkit.UI.UIView Bonus(Scene scene, string view)
        {
            Tap(scene, "SelectQuestionView.CategoryButtons 1");
            // The physical board is chosen, so no dice or board spaces come between the category
            // and the bonus.
            Tap(scene, "SelectBoardTypeView.physicalBoard");
            Tap(scene, "SelectBoardTypeView.ButtonConfirmTapped");
            return Shown(scene, view, 60);
        }

        // J7: the first roll asks the board type (SelectBoardTypeView, virtual as it opens) → the virtual board
        // (SelectRemoteQuestionView) → its dice (RollADiceView, DiceController/DiceModel) rolled → a space the roll
        // reaches (BoardController.PossibleSpaces, the BoardData asset) tapped: the player's piece goes there, its
        // question asked. Both players answer wrong → the round's end → Continue: the board again, whose Back shows
        // the category choice (not the leaderboard, whose Continue would save the round twice).
        [Fact]
        public void J7_BoardTypeThenDiceOnTheVirtualBoard()
        {
            var scene = StartGame();
            try
            {
                var game = scene.Get<GameModel>();
                Tap(scene, "SelectQuestionView.ButtonRollDiceTapped");
                Shown(scene, "SelectBoardTypeView");
                // Confirmed without a choice: the view opens on virtual, as the assert below
                // checks.
                Tap(scene, "SelectBoardTypeView.ButtonConfirmTapped");
                var board = Shown(scene, "SelectRemoteQuestionView");
                Assert.Equal(Board.Type.Virtual, game.GameData.CurrentPlayer.BoardType);

                var dice = scene.Get<DiceController>();
                Tap(scene, "SelectRemoteQuestionView.ButtonRollDiceTapped");
                Shown(scene, "RollADiceView");
                // dice.Result is read only once the dice view has closed and the board is back.
                Until(scene, () => board.IsVisible && !scene.View("RollADiceView").IsVisible, "back on the board");
                Assert.InRange(dice.Result, 1, 6);

                // These are the spaces reachable from the piece's current index with the rolled
                // number.
                var offered = scene.Get<BoardController>().PossibleSpaces(game.GameData.CurrentPlayer.BoardIndex, dice.Result);
                var buttons = ((SelectRemoteQuestionView)board).VirtualBoardCategoryButtons;
                // Only a space leading to a plain question is picked. Ring spaces (types starting
                // with RING) and the reset-position bonus are passed over.
                var space = offered.First(s => !buttons[s.Index].Type.ToString().StartsWith("RING") && buttons[s.Index].Type != VirtualBoardData.BoardType.RESETPOSITIONBONUS);
                Tap(scene, "SelectRemoteQuestionView.VirtualBoardCategoryButtons " + space.Index);
                Until(scene, () => game.GameData.CurrentPlayer.BoardIndex == space.Index, "the piece on the space");

                var question = (QuestionView)scene.View("QuestionView");
                // The view shows before its answers are filled, so the wait also needs every
                // answer's text.
                Until(scene, () => question.IsVisible && question.Answers.All(a => a.Answer.text.Length > 0), "its question", 60);
                GameJobTests.Answer(scene, question, right: false);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                Shown(scene, "SelectQuestionView");
                GameJobTests.Answer(scene, GameJobTests.Question(scene, 2), right: false);
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
                // Continue from the leaderboard lands on the board. Its Back must then show the
                // category choice with the leaderboard gone.
                Tap(scene, "LeaderboardView.ButtonContinueTapped");
                Shown(scene, "SelectRemoteQuestionView");
                Tap(scene, "SelectRemoteQuestionView.ButtonBackTapped");
                Until(scene, () => scene.View("SelectQuestionView").IsVisible && !board.IsVisible && !scene.View("LeaderboardView").IsVisible, "the category choice");
            }
            finally { End(scene); }
        }

        // The current player's ring question of one kind (the config the servers would send: only that kind), reached by
        // the ring button, the physical board (asked at the player's first choice) and a ring category → its intro →
        // RingsModel.ChooseRings → the ring game's view.
        public static Player Ring(Scene scene, string kind, string view, int category = 0)
        {
            // Edits the shared static config in place so only this ring kind can be drawn.
            GlobalConfigModel.GlobalConfig.RingsConfig.Probabilities.RemoveAll(p => p.Id != kind);
            // Taken before the taps, so the player who began the ring is returned even if the turn
            // moves on.
            var player = scene.Get<GameModel>().GameData.CurrentPlayer;
            Tap(scene, "SelectQuestionView.ButtonRingQuestionTapped");
            // The board type is asked only at the player's first choice. Later rings go straight
            // to the ring categories.
            if (scene.View("SelectBoardTypeView").IsVisible)
            {
                Tap(scene, "SelectBoardTypeView.physicalBoard");
                Tap(scene, "SelectBoardTypeView.ButtonConfirmTapped");
            }
            var rings = (SelectRingQuestionView)Shown(scene, "SelectRingQuestionView");
            // The back button becomes enabled once the ring categories are in, so the category tap
            // waits for it.
            Until(scene, () => rings.ButtonBack.enabled, "ring categories");
            Tap(scene, "SelectRingQuestionView.CategoryButtons " + category);
            Shown(scene, view, 60);
            return player;
        }

        // The current player's ring question, as J10 plays it: single choice (a category holds one such question) →
        // RingSingleChoiceTextView → the right option locked in → RingAwardView.
        static Player WinARing(Scene scene, int category = 0)
        {
            var player = Ring(scene, "singleChoiceText", "RingSingleChoiceTextView", category);
            // The button index is the right option's index, Answer[0].
            Tap(scene, "RingSingleChoiceTextView.answerButtons " + scene.Get<RingSingleChoiceTextModel>().RingData.RingData.Answer[0]);
            Tap(scene, "RingSingleChoiceTextView.ButtonSubmitTapped");
            Shown(scene, "RingAwardView");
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
                Assert.Equal(Constants.RING_GREEN, scene.Get<GameModel>().GameData.SelectedRing.Color);
                Assert.Contains(player.CollectedRings, r => r.Color == Constants.RING_GREEN);
            }
            finally { End(scene); }
        }

        // J13 by taps: the turn player wins a ring in each of the first categories up to the target (the setup's fewest,
        // 3), each result's "next" going on with the same player → IsFinalRoundActivated → QuestionIntroView as the final
        // round → FinalRoundQuestionView, each question's right answer (the seed's A or B) tapped as it shows, until the
        // round is won → the game completed → WinningView. Returns the winner's id.
        static int WinTheGame(Scene scene)
        {
            var game = scene.Get<GameModel>();
            // The setup's target is 3, matching the loop count below.
            Assert.Equal(3, game.GameData.TargetedRings);
            int winner = game.GameData.CurrentPlayer.UserId;
            for (int ring = 0; ring < 3; ring++)
            {
                // The first ring starts from the view StartGame left. Later ones wait for that
                // view to return after "next".
                if (ring > 0) Shown(scene, "SelectQuestionView");
                // The ring number is used as the category index, so each ring comes from a
                // different category.
                WinARing(scene, ring);
                Shown(scene, "QuestionResultOverlayView");
                Tap(scene, "QuestionResultOverlayView.ButtonNextTapped");
            }
            Assert.Equal(3, game.GameData.CurrentPlayer.CollectedRings.Count);
            var final = Shown(scene, "FinalRoundQuestionView", 60);
            // The buttons are a field of the view, so they are read through reflection.
            var buttons = Field<List<UIFinalRoundAnswerButton>>(final, "answerButtons");
            var model = scene.Get<FinalRoundModel>();
            while (model.FinalRoundData.TotalCorrectAnswer < model.FinalRoundData.TotalQuestions)
            {
                int right = model.FinalRoundData.TotalCorrectAnswer;
                // Waits until the previous answer's selection is cleared, so the tap goes to the
                // new question.
                Until(scene, () => !model.FinalRoundData.IsAnswerSelected && buttons.All(b => !b.IsSelected), "a final round question");
                // "A" maps to button 0 and "B" to button 1.
                Tap(scene, "FinalRoundQuestionView.answerButtons " + "AB".IndexOf(model.FinalRoundData.SelectQuestionData.CorrectAnswer));
                // Waits for the count to rise so the same question is not tapped twice.
                Until(scene, () => model.FinalRoundData.TotalCorrectAnswer > right, "the answer counted");
            }
            Shown(scene, "WinningView");
            Assert.True(model.FinalRoundData.IsWinner);
            // The final round did not move the turn to the other player.
            Assert.Equal(winner, game.GameData.CurrentPlayer.UserId);
            return winner;
        }

        // The quiz bomb, reached as J11 reaches its bonus (the config: the quiz bomb only, won always or never, its
        // reward one more of each assist): the bomb tapped → the countdown, second by second → the win or loss timeline, whose end
        // completes the bonus → back to the question, with the reward or without any assist.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QuizBombWonOrLostGoesOnToTheQuestion(bool won)
        {
            var scene = StartGame(bonuses: true);
            try
            {
                OnlyBonus("quizbomb");
                var config = GlobalConfigModel.GlobalConfig;
                // 100 for a win and -1 for a loss, per the config this test sets out.
                config.QuizBombConfig.WinProbability = won ? 100 : -1;
                // This is string concatenation, since the list holds reward ids.
                config.QuizBombConfig.Rewards = new List<string> { Rewards.REWARD_ASSISTS + 3 };
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                // Amounts are copied now because player.Assists is read again after the bonus.
                var before = player.Assists.Select(a => a.Amount).ToList();

                var bomb = Bonus(scene, "BonusQuizBombView");
                var countdown = Field<TMPro.TMP_Text>(bomb, "countdown");
                var shown = new List<string>();
                Tap(scene, "BonusQuizBombView.ButtonBombTapped");
                Until(scene, () =>
                {
                    // A text is added only when it changes, so each number appears once however
                    // many passes it lasts.
                    if (shown.LastOrDefault() != countdown.text) shown.Add(countdown.text);
                    return !bomb.IsVisible && scene.View("QuestionIntroView").IsVisible;
                }, "back to the question");
                // Only the first four texts are checked; whatever the timeline shows after 0 is
                // ignored.
                Assert.Equal(new[] { "3", "2", "1", "0" }, shown.Take(4));
                Assert.Equal(won, scene.Get<QuizBombModel>().GameData.IsWinner);
                // A win leaves each assist one higher. A loss sets each assist to 0 rather than
                // leaving it as it was.
                Assert.Equal(won ? before.Select(a => a + 1) : before.Select(a => 0), player.Assists.Select(a => a.Amount));
            }
            finally { End(scene); }
        }

        // J13, J17: the game won through the final round → WinningView ranks the players (the winner first, the other
        // second), saves the game and plays the golden question with the game's
        // session token → its button → GoldenQuestionIntroView → GoldenSpinView (spun) → GoldenQuestionView → the right
        // answer (the seed's first golden question: B) validated → GoldenQuestionWinView → the prize needs approval:
        // ClaimPrizeFormOverlay, filled and sent → the claim with its fields on the server → its alert's OK → the win
        // view's home, confirmed → out of the room, back on HomeRegisteredView.
        [Fact]
        public void J13_J17_TheGameWonThroughTheFinalRoundThenTheGoldenQuestionAndThePrizeClaimed()
        {
            var scene = StartGame();
            try
            {
                // Both ids are taken before the win. The claim is found by user id and then
                // checked for this game's id.
                int userId = scene.Get<GameRegistrationModel>().UserId;
                int gameId = scene.Get<GameModel>().GameData.GameId;
                int winner = WinTheGame(scene);
                var players = scene.Get<GameModel>().GameData.Players;
                var winning = (WinningView)scene.View("WinningView");
                // The podiums are filled after the view shows.
                Until(scene, () => winning.Podiums[0].IsPlayerInitialized && winning.Podiums[1].IsPlayerInitialized, "the podiums");
                Assert.Equal(players.Single(p => p.UserId == winner).Name, winning.Podiums[0].PlayerName.text);
                Assert.Equal(players.Single(p => p.UserId != winner).Name, winning.Podiums[1].PlayerName.text);
                Until(scene, () => Field<GameObject>(winning, "goldenQuestionButton") != null, "golden button");
                Tap(scene, "WinningView.goldenQuestionButton ButtonTapped");
                Shown(scene, "GoldenSpinView", 60);
                Tap(scene, "GoldenSpinView.ButtonTapToSpinTapped");

                var question = Shown(scene, "GoldenQuestionView", 60);
                var answers = Field<List<UIGoldenQuestionAnswerButton>>(question, "answers");
                // The second answer button must show the question's text and be unselected before
                // it is tapped.
                Until(scene, () => answers[1].Answer.text.EndsWith("1B") && !answers[1].IsSelected, "golden question");
                Tap(scene, "GoldenQuestionView.answers 1");
                Shown(scene, "GoldenQuestionWinView");
                Shown(scene, "ClaimPrizeFormOverlay");

                // Each pair is a field name and the text typed into it.
                foreach (var (field, text) in new[] { ("firstNameInput", "Ann"), ("lastNameInput", "Example"), ("dayInput", "12"),
                             ("monthInput", "5"), ("yearInput", "1980"), ("emailInput", "ann@example.com"), ("confirmEmailInput", "ann@example.com"),
                             ("addressInput", "1 High Street"), ("cityInput", "Wellington"), ("postcodeInput", "6011") })
                    Tap(scene, $"ClaimPrizeFormOverlay.{field} {text}");
                Tap(scene, "ClaimPrizeFormOverlay.ButtonClaimPrizeTapped");
                JObject record = null;
                // Polls the server's records on each pass. record is set inside the condition so
                // it can be read afterwards.
                Until(scene, () => (record = ((JArray)Post("/test/records")["claims"]).OfType<JObject>()
                    .FirstOrDefault(c => (int)c["userId"] == userId)) != null, "claim on the server");
                Assert.Equal(gameId, (int)record["gameId"]);
                // dob is built from day 12, month 5 and year 1980 as "1980-05-12", zero-padded
                // year-month-day.
                Assert.Equal(("Ann", "Example", "1980-05-12", "ann@example.com", "1 High Street", "Wellington", "6011"),
                    ((string)record["firstName"], (string)record["lastName"], (string)record["dob"], (string)record["email"],
                     (string)record["address"], (string)record["city"], (string)record["postcode"]));

                // This OK closes the claim's alert. The one after the home tap confirms leaving.
                Answer(scene, Constants.TERM_OK);
                Until(scene, () => !scene.View("ModalView").IsVisible, "the alert closed");
                Tap(scene, "GoldenQuestionWinView.ButtonHomeTapped");
                Answer(scene, Constants.TERM_OK);
                // Exactly one view is visible, HomeRegisteredView, with nothing left over.
                Until(scene, () => scene.VisibleViews.Select(v => v.name).SequenceEqual(new[] { "HomeRegisteredView" }), "back home");
            }
            finally { End(scene); }
        }

        // J13: the game won, the golden question offered → WinningView's home: its alert; Cancel keeps the view, the
        // save and the room; OK deletes the save, leaves the room → HomeRegisteredView alone.
        [Fact]
        public void J13_TheWinningViewsHomeAsksThenLeavesTheGame()
        {
            var scene = StartGame();
            try
            {
                WinTheGame(scene);
                var winning = scene.View("WinningView");
                Until(scene, () => Field<GameObject>(winning, "goldenQuestionButton") != null, "golden button");
                Tap(scene, "WinningView.HomeButton");
                Answer(scene, Constants.TERM_CANCEL);
                Until(scene, () => !scene.View("ModalView").IsVisible, "the alert closed");
                // Cancel keeps the view, the saved game and the room.
                Assert.True(winning.IsVisible && PlayerPrefs.HasKey("SavedGame") && Photon.Pun.PhotonNetwork.InRoom);
                Tap(scene, "WinningView.HomeButton");
                Answer(scene, Constants.TERM_OK);
                Until(scene, () => scene.VisibleViews.Select(v => v.name).SequenceEqual(new[] { "HomeRegisteredView" }), "back home");
                // OK has removed both the save and the room.
                Assert.False(PlayerPrefs.HasKey("SavedGame") || Photon.Pun.PhotonNetwork.InRoom);
            }
            finally { End(scene); }
        }

        JObject Post(string path)
        {
            using var http = new HttpClient();
            // Sends an empty JSON body and returns the reply's "data" member.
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
                OnlyBonus("spinToWin");
                // Every option is the same, so the outcome does not depend on where the wheel
                // stops.
                GlobalConfigModel.GlobalConfig.SpinWheelConfig.Options = Enumerable.Repeat(Rewards.REWARD_ASSISTS + 3, 8).ToList();
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                var before = player.Assists.Select(a => a.Amount).ToList();

                var wheel = Bonus(scene, "BonusSpinWheelView");
                Assert.False(scene.Get<SpinWheelModel>().GameData.IsLeverPulled);
                Tap(scene, "BonusSpinWheelView.UIHandle");  // the lever pulled down
                Until(scene, () => !wheel.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question");
                Assert.Equal(before.Select(a => a + 1), player.Assists.Select(a => a.Amount));
            }
            finally { End(scene); }
        }

        // J11, the jackpot (a points game): the BonusSelector (the jackpot only, always won) → BonusJackpotView, its
        // three reels → its spin button → the reels stop on the result symbol → its reward added to the player's points
        // → back to the question.
        [Fact]
        public void J11_JackpotBonusSpinsToItsReward()
        {
            var scene = StartGame(points: true, bonuses: true);
            try
            {
                OnlyBonus("jackpot");
                // The jackpot is always won, so there is a result to check.
                GlobalConfigModel.GlobalConfig.JackpotConfig.WinProbability = 100;
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                int before = player.CollectedPoints;

                var jackpot = Bonus(scene, "BonusJackpotView");
                var reels = jackpot.GetComponentsInChildren<Meldaren.Bonuses.Jackpot.UIReel>();
                Assert.Equal(3, reels.Length);
                var model = scene.Get<Meldaren.Bonuses.Jackpot.BonusJackpotModel>();
                Tap(scene, "BonusJackpotView.ButtonSpinTapped");
                // The reels are compared only once the result is revealed.
                Until(scene, () => model.GameData.IsResultRevealed, "the reels stopped");
                var result = model.GameData.Result;
                Assert.NotNull(result);
                foreach (var reel in reels)  // each reel's last symbol, where it stops, is the result
                    Assert.Equal(result.Reward.ToString(), reel.SymbolsList.Cells.Last().GetComponent<Meldaren.Bonuses.Jackpot.UIReelSymbol>().Reward.text);
                Until(scene, () => !jackpot.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question");
                // The points gained must equal the revealed reward.
                Assert.Equal(before + result.Reward, player.CollectedPoints);
            }
            finally { End(scene); }
        }

        // J11, the pitfall: its question's two answers shown; the right one tapped wins → the win timeline's end completes
        // the bonus → the game goes on (a won pitfall leads to the ring questions).
        [Fact]
        public void J11_PitfallWonWithTheRightAnswer()
        {
            var scene = StartGame(bonuses: true);
            try
            {
                OnlyBonus("pitfall");
                var pitfall = Bonus(scene, "BonusPitfallView");
                var model = scene.Get<PitfallModel>();
                // Waits for the question data and for its second answer to be on screen.
                Until(scene, () => model.GameData.QuestionData != null && scene.Screen().Contains(model.GameData.QuestionData.Answer2), "the two answers");
                // The right answer is tapped by its text.
                Tap(scene, "BonusPitfallView.ButtonAnswerTapped " + model.GameData.QuestionData.CorrectAnswer);
                Until(scene, () => !pitfall.IsVisible, "the pitfall ended", 60);
                Assert.True(model.GameData.IsWinner);
            }
            finally { End(scene); }
        }

        // J11, points grab (a points game): its coins tapped as they show, until its timer ends → the collected points
        // added to the player's → back to the question.
        [Fact]
        public void J11_PointsGrabCollectsTheTappedCoins()
        {
            var scene = StartGame(points: true, bonuses: true);
            try
            {
                OnlyBonus("pointsgrab");
                var player = scene.Get<GameModel>().GameData.CurrentPlayer;
                int before = player.CollectedPoints;
                var grab = (BonusPointsGrabView)Bonus(scene, "BonusPointsGrabView");
                var model = scene.Get<PointsGrabModel>();
                // Waits until the coin slots exist before tapping them.
                Until(scene, () => grab.UISlots.Count > 0, "the coin slots");
                // Taken before the taps; a lower value later shows the timer running.
                var timer = model.GameData.GameTime;
                for (int i = 0; i < 2; i++) Tap(scene, "BonusPointsGrabView.UISlots " + i);
                Until(scene, () => model.GameData.GameTime < timer, "the timer counting down");
                Until(scene, () => !grab.IsVisible && scene.View("QuestionIntroView").IsVisible, "back to the question", 60);
                // Only a gain is checked, not an amount.
                Assert.True(player.CollectedPoints > before);
            }
            finally { End(scene); }
        }
    }
}
