using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // Question selection as GameModel calls it: a bank of the category, then the selector.
    public class QuestionSelectionTests
    {
        private static QuestionData Question(int id, AgeLevel.Age age, int priority = 0, string ring = null) => new QuestionData
        {
            QuestionMasterID = id, AgeID = ((int)age).ToString(), HigherPriority = priority,
            RingData = ring == null ? null : new QuestionData.RingQuestionData { RingType = ring }
        };

        private static GameData Game(List<QuestionData> unanswered, List<QuestionData> spent = null) => new GameData
        {
            UnansweredQuestions = new() { ["History"] = unanswered },
            SpentQuestions = new() { ["History"] = spent ?? new List<QuestionData>() },
            AnsweredQuestions = new(),
            CurrentCategory = new CategoryData { Category = "History" }
        };

        private static QuestionData Pick(GameData game, AgeLevel.Age age, QuestionSelector selector, string ring = null)
        {
            selector.SetAlternativeAgeGroups((int)age);
            return selector.GetQuestion(FilteredQuestionsBank.CreateForNormalRound(game, "History"), age, ring,
                QuestionSorting.SortingType.SEQUENTIAL, QuestionFilter.FilterType.NoFilter, 100, 1);
        }

        [Fact]
        public void OwnAgeGroupFirstThenTheNearestOther()
        {
            var selector = new QuestionSelector();
            var game = Game(new() { Question(1, AgeLevel.Age.ADULT), Question(2, AgeLevel.Age.TEEN), Question(3, AgeLevel.Age.JUNIOR) });

            Assert.Equal(3, Pick(game, AgeLevel.Age.JUNIOR, selector).QuestionMasterID);
            game.UnansweredQuestions["History"].RemoveAt(2);
            Assert.Equal(2, Pick(game, AgeLevel.Age.JUNIOR, selector).QuestionMasterID);
        }

        [Fact]
        public void UnansweredBeforeSpentAndNothingAskedTwice()
        {
            var selector = new QuestionSelector();
            var operations = new GameModelOperations(selector);
            var game = Game(new() { Question(1, AgeLevel.Age.TEEN) }, new() { Question(9, AgeLevel.Age.TEEN) });

            var first = Pick(game, AgeLevel.Age.TEEN, selector);
            Assert.Equal(1, first.QuestionMasterID);
            Assert.Equal(QuestionSelector.UnansweredPool, selector.LastQuestionGotFrom);
            Assert.True(first.IsLastUnansweredQuestion);

            game.CurrentQuestion = first;
            operations.MoveCurrentQuestionToAnswered(game);
            var second = Pick(game, AgeLevel.Age.TEEN, selector);
            Assert.Equal(9, second.QuestionMasterID);
            Assert.Equal(QuestionSelector.SpentPool, selector.LastQuestionGotFrom);

            operations.MoveQuestionToAnswered(game, second, "History");
            Assert.Null(Pick(game, AgeLevel.Age.TEEN, selector));
            Assert.Equal(new[] { 1, 9 }, game.AnsweredQuestions["History"].Select(q => q.QuestionMasterID));
        }

        [Fact]
        public void RingPicksOnlyItsKindAndHighestPriorityComesFirst()
        {
            var selector = new QuestionSelector();
            var game = Game(new() { Question(1, AgeLevel.Age.ADULT, 1), Question(2, AgeLevel.Age.ADULT, 5),
                Question(3, AgeLevel.Age.ADULT, 9, "sliderRange"), Question(4, AgeLevel.Age.ADULT, 0, "dragAndOrder") });

            Assert.Equal(2, Pick(game, AgeLevel.Age.ADULT, selector).QuestionMasterID);
            Assert.Equal("5,1", selector.QuestionPriorites);
            Assert.Equal(4, Pick(game, AgeLevel.Age.ADULT, selector, "DragAndOrder").QuestionMasterID);
        }

        [Fact]
        public void FinalRoundSkipsWhatAnyPlayerAnswered()
        {
            var selector = new QuestionSelector();
            var operations = new GameModelOperations(selector);
            var ann = new Player { UserId = 1 };
            var bob = new Player { UserId = 2 };
            var game = new GameData
            {
                Players = new() { ann, bob }, CurrentPlayer = ann, IsFinalRound = true,
                UnansweredFinalRoundQuestions = new() { Question(7, AgeLevel.Age.ADULT), Question(8, AgeLevel.Age.ADULT) }
            };

            var asked = selector.GetQuestion(FilteredQuestionsBank.CreateForFinalRound(game), AgeLevel.Age.ADULT, null,
                QuestionSorting.SortingType.SEQUENTIAL, QuestionFilter.FilterType.NoFilter, 100, 1);
            operations.MoveQuestionToAnswered(game, asked, "");
            game.CurrentPlayer = bob;
            game.UnansweredFinalRoundQuestions.Add(asked);

            var next = selector.GetQuestion(FilteredQuestionsBank.CreateForFinalRound(game), AgeLevel.Age.ADULT, null,
                QuestionSorting.SortingType.SEQUENTIAL, QuestionFilter.FilterType.NoFilter, 100, 1);
            Assert.Equal(7, asked.QuestionMasterID);
            Assert.Equal(8, next.QuestionMasterID);
        }
    }

    // The virtual board's movement through BoardModel: a ring road 0-1-2-3-0 with a spur 2-4.
    public class BoardMovementTests
    {
        [Fact]
        public void AMoveTakesExactlyTheDiceStepsAndNeverStepsStraightBack()
        {
            var spaces = Enumerable.Range(0, 5).Select(i => ScriptableObject.CreateInstance<BoardSpace>()).ToList();
            for (int i = 0; i < spaces.Count; i++) spaces[i].Index = i;
            void Join(int a, int b) { spaces[a].Connections.Add(spaces[b]); spaces[b].Connections.Add(spaces[a]); }
            Join(0, 1); Join(1, 2); Join(2, 3); Join(3, 0); Join(2, 4);
            spaces[4].IsRing = true;
            var board = ScriptableObject.CreateInstance<BoardData>();
            board.BoardSpaces = spaces;
            board.DefaultSpace = spaces[0];
            var model = new GameObject("BoardModel").AddComponent<BoardModel>();
            model.BoardData = board;
            model.Init(_ => { }, (_, _) => { });

            Assert.Equal(new[] { 2 }, model.PossibleSpaces(-1, 2).Select(s => s.Index).OrderBy(i => i));
            Assert.Equal(new[] { 3, 4 }, model.PossibleSpaces(1, 2).Select(s => s.Index).OrderBy(i => i));
            Assert.Equal(new[] { 2, 4 }, model.GetMovementPath(1, 4, 2));
            Assert.Equal(new[] { 4 }, model.GetMovementPath(1, 4, 1));
            Assert.Equal(new[] { 4 }, model.GetRingSpaces().Select(s => s.Index));
        }
    }
}

namespace Meldaren.Tests
{
    // The text rules the registration, profile, team and support forms rest on.
    public class TextRulesTests
    {
        [Fact]
        public void EmailsTheFormsAccept()
        {
            Assert.True("ann.lee@example.co.uk".IsValidEmail());
            Assert.True(Meldaren.Utilities.Utilities.IsValidEmail("a+b@mail.io"));
            foreach (var bad in new[] { "", "ann", "ann@", "@example.com", "ann@example", "ann@@example.com", "an n@example.com", "ann..lee@example.com", "ann@example.c" })
                Assert.False(bad.IsValidEmail(), bad);
        }

        [Fact]
        public void NamesLoseEmojisAndCountVisibleCharacters()
        {
            Assert.Equal("Team Red", "Team 🔴Red".RemoveEmojis().Replace("  ", " "));
            Assert.True(global::Utilities.TextUtils.IsEmoji("😀"[0]));
            Assert.False('é'.IsEmoji());
            Assert.Equal(2, " A b ".NameCharacterCount());
            Assert.Equal("Anna", global::Utilities.TextUtils.AlphaOnly("An-na!"));
        }
    }
}
