using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // Question selection through GameModel, as the game calls it on a device with its models initialised: the host's
    // GameData given to GameModel, a player's turn in a category (SelectCategory, ChooseQuestion, AnswerQuestion), a
    // ring question (ChooseRingQuestion) and the final round (ChooseFinalRoundQuestion, AnswerFinalRoundQuestion).
    [Collection("Host")]
    public class QuestionSelectionTests : IDisposable
    {
        readonly Scene scene = Scene.Build(Devices.NewName("rules"));
        readonly GameModel model;
        /// <summary>
        /// Category "History" must match the dictionary keys NewGame uses. HighestPriorityChance 1
        /// lets the priority test expect one fixed pick.
        /// </summary>
        readonly CategoryData history = new CategoryData { Id = 3, Category = "History", HighestPriorityChance = 1f, LowerPriorityDepth = 1 };

        public QuestionSelectionTests()
        {
            // GameModel is used only after every model reports initialised. The wait is bounded at
            // 30, so a stuck init fails the assert instead of hanging.
            var initializer = scene.Get<ModelsInitializer>();  // every model initialised, as SplashView does it
            initializer.InitializeModels();
            Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
            model = scene.Get<GameModel>();
        }

        public void Dispose() => scene.Destroy();

        /// <summary>
        /// AgeID is the enum's number as text. Every question's right answer is "right", so
        /// AnswerQuestion("right") counts and "wrong" does not. A null ring makes an ordinary
        /// question; otherwise it is a ring question of that type.
        /// </summary>
        static QuestionData Question(int id, AgeLevel.Age age, int priority = 0, string ring = null) => new QuestionData
        {
            QuestionMasterID = id, AgeID = ((int)age).ToString(), HigherPriority = priority, CorrectAnswer = "right",
            RingData = ring == null ? null : new QuestionData.RingQuestionData { RingType = ring, Options = new() { "a", "b" } }
        };

        static Player Player(int id, AgeLevel.Age age) => new Data.Player { UserId = id, Ages = new() { age } };

        // A new game on the host with the category's questions loaded, the first round begun (player one's turn).
        void NewGame(AgeLevel.Age age, List<QuestionData> unanswered, List<QuestionData> spent = null)
        {
            // Both pools need an entry for the category, even when the spent list is empty.
            model.CreateNewGame(new GameData
            {
                GameType = Game.Type.Standard, TargetedRings = 6, Players = new() { Player(1, age) }, Categories = new() { history },
                UnansweredQuestions = new() { ["History"] = unanswered },
                SpentQuestions = new() { ["History"] = spent ?? new List<QuestionData>() },
                AnsweredQuestions = new()
            }, null);
            // The round is started before a category is selected. ChooseQuestion then draws from
            // History for player one.
            model.StartNewRound();
            model.SelectCategory(history);
        }

        int Choose()
        {
            model.ChooseQuestion();
            return model.GameData.CurrentQuestion.QuestionMasterID;
        }

        [Fact]
        public void OwnAgeGroupFirstThenTheNearestOther()
        {
            // The adult question is listed first, so the asserts below do not rest on list order.
            // Junior comes first, then teen as the nearer age, before adult.
            NewGame(AgeLevel.Age.JUNIOR, new() { Question(1, AgeLevel.Age.ADULT), Question(2, AgeLevel.Age.TEEN), Question(3, AgeLevel.Age.JUNIOR) });

            Assert.Equal(3, Choose());
            model.AnswerQuestion("wrong");
            Assert.Equal(2, Choose());
        }

        [Fact]
        public void UnansweredBeforeSpentAndNothingAskedTwice()
        {
            NewGame(AgeLevel.Age.TEEN, new() { Question(1, AgeLevel.Age.TEEN) }, new() { Question(9, AgeLevel.Age.TEEN) });
            bool failed = false;
            model.OnQuestionChooseFailed += () => failed = true;

            Assert.Equal(1, Choose());
            // The only unanswered question is flagged as the last one. Once it is answered,
            // questions come from the spent pool.
            Assert.Equal(QuestionSelector.UnansweredPool, model.QuestionPool);
            Assert.True(model.GameData.CurrentQuestion.IsLastUnansweredQuestion);
            model.AnswerQuestion("wrong");

            Assert.Equal(9, Choose());
            Assert.Equal(QuestionSelector.SpentPool, model.QuestionPool);
            model.AnswerQuestion("right");

            // Both pools are now empty: no question is chosen and the failure event is raised. The
            // answered list keeps both ids in the order asked, whether answered right or wrong.
            model.ChooseQuestion();
            Assert.True(failed);
            Assert.Equal(new[] { 1, 9 }, model.GameData.AnsweredQuestions["History"].Select(q => q.QuestionMasterID));
        }

        [Fact]
        public void RingPicksOnlyItsKindAndHighestPriorityComesFirst()
        {
            // The plain questions have priorities 1 and 5. The ring questions' higher 9 and 3 must
            // not count for an ordinary choice.
            NewGame(AgeLevel.Age.ADULT, new() { Question(1, AgeLevel.Age.ADULT, 1), Question(2, AgeLevel.Age.ADULT, 5),
                Question(3, AgeLevel.Age.ADULT, 9, "SliderRange"), Question(4, AgeLevel.Age.ADULT, 0, "DragAndOrder"),
                Question(5, AgeLevel.Age.ADULT, 3, "DragAndOrder") });

            Assert.Equal(2, Choose());
            // Only the plain questions' priorities are listed, highest first: "5,1".
            Assert.Equal("5,1", model.QuestionPriorites);

            model.SelectRingCategory(history, "Red");
            bool chosen = false;
            // Of the two DragAndOrder questions, 5 (priority 3) beats 4 (priority 0). Question 3
            // is skipped as a SliderRange one even with priority 9.
            model.ChooseRingQuestion("DragAndOrder", () => chosen = true, null);
            Assert.True(chosen);
            Assert.Equal(5, model.GameData.CurrentQuestion.QuestionMasterID);
        }

        [Fact]
        public void FinalRoundSkipsWhatAnyPlayerAnswered()
        {
            // Both adults; 7 is an adult question, 8 a teen one (asked to an adult only when no adult one is left).
            var ann = Player(1, AgeLevel.Age.ADULT);
            var bob = Player(2, AgeLevel.Age.ADULT);
            var asked = Question(7, AgeLevel.Age.ADULT);
            // No per-category pools are given, only the final-round bank plus the last turn's
            // category and question, as a saved game holds them.
            model.CreateNewGame(new GameData
            {
                GameType = Game.Type.Standard, TargetedRings = 6, Players = new() { ann, bob }, Categories = new() { history },
                CurrentCategory = history, CurrentQuestion = Question(1, AgeLevel.Age.ADULT),  // the last turn's
                UnansweredFinalRoundQuestions = new() { asked, Question(8, AgeLevel.Age.TEEN) }
            }, null);
            model.SetCurrentPlayer(ann);
            model.StartFinalRound();

            Assert.Equal(7, model.ChooseFinalRoundQuestion().QuestionMasterID);
            model.AnswerFinalRoundQuestion(asked, false);

            // Bob's go on a restored game: the final-round bank saved at the start comes back with 7 in it.
            model.GameData.UnansweredFinalRoundQuestions.Add(asked);
            // Question 7 is back in the bank, yet a player has answered it, so the teen question 8
            // is the one left.
            model.SetCurrentPlayer(bob);
            model.StartFinalRound();
            Assert.Equal(8, model.ChooseFinalRoundQuestion().QuestionMasterID);

            // Both answered: nothing is left to ask, so no question (the error alert) and the go not counted.
            model.AnswerFinalRoundQuestion(model.GameData.UnansweredFinalRoundQuestions.Single(q => q.QuestionMasterID == 8), false);
            // Read before the empty pick so the count can be checked as unchanged afterwards.
            int played = model.GameData.CurrentPlayer.QuestionsPlayed;
            Assert.Null(model.ChooseFinalRoundQuestion());
            Assert.Equal(played, model.GameData.CurrentPlayer.QuestionsPlayed);
        }
    }

    // The virtual board's movement through BoardModel: a ring road 0-1-2-3-0 with a spur 2-4.
    public class BoardMovementTests
    {
        [Fact]
        public void AMoveTakesExactlyTheDiceStepsAndNeverStepsStraightBack()
        {
            // BoardSpace is a ScriptableObject, so it is made with CreateInstance. Each Index
            // equals its list position, which the asserts compare.
            var spaces = Enumerable.Range(0, 5).Select(i => ScriptableObject.CreateInstance<BoardSpace>()).ToList();
            for (int i = 0; i < spaces.Count; i++) spaces[i].Index = i;
            // Spaces are joined both ways, so a move can go either direction round the ring road.
            void Join(int a, int b) { spaces[a].Connections.Add(spaces[b]); spaces[b].Connections.Add(spaces[a]); }
            Join(0, 1); Join(1, 2); Join(2, 3); Join(3, 0); Join(2, 4);
            spaces[4].IsRing = true;
            var board = ScriptableObject.CreateInstance<BoardData>();
            board.BoardSpaces = spaces;
            board.DefaultSpace = spaces[0];
            var model = new GameObject("BoardModel").AddComponent<BoardModel>();
            model.BoardData = board;
            model.Init(_ => { }, (_, _) => { });

            // -1 starts from DefaultSpace 0. Two steps reach 2 by either 0-1-2 or 0-3-2.
            Assert.Equal(new[] { 2 }, model.PossibleSpaces(-1, 2).Select(s => s.Index).OrderBy(i => i));
            // From 1 with two steps: 1-2-3, 1-2-4 and 1-0-3. The moves 1-2-1 and 1-0-1 would step
            // straight back and are not offered.
            Assert.Equal(new[] { 3, 4 }, model.PossibleSpaces(1, 2).Select(s => s.Index).OrderBy(i => i));
            // The path lists the spaces stepped on, leaving out the starting space.
            Assert.Equal(new[] { 2, 4 }, model.GetMovementPath(1, 4, 2));
            Assert.Equal(new[] { 4 }, model.GetMovementPath(1, 4, 1));
            Assert.Equal(new[] { 4 }, model.GetRingSpaces().Select(s => s.Index));
        }
    }
}
