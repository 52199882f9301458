using System.Collections.Generic;
using System.Linq;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    /// <summary>
    /// Picks the next question from a FilteredQuestionsBank.
    /// Ages and pools: the player's own age group first, then its alternative age groups (SetAlternativeAgeGroups);
    /// in each group the unanswered pool first, then the spent pool (questions this user was asked in earlier games).
    /// Kind: with a ring type only ring questions of that type, without one only questions that are not ring questions;
    /// the debug filter keeps only image, audio or video questions.
    /// Priority: with highestPriorityPercentage % chance the highest priority (HigherPriority) present, else one of the
    /// lowerPriorityDepth priorities below it. Sorting: Sequential takes the first in bank order, Randomized any one.
    /// </summary>
    public class QuestionSelector
    {
        public const string UnansweredPool = "unanswered";
        public const string SpentPool = "spent";
        public const string NoPool = "none";

        /// <summary>The pool the last question came from: "unanswered", "spent" or "none".</summary>
        public string LastQuestionGotFrom { get; private set; } = NoPool;

        /// <summary>The priorities present where the last question was picked, highest first, comma separated.</summary>
        public string QuestionPriorites { get; private set; } = string.Empty;

        private AgeLevel.Age alternativesFor = AgeLevel.Age.UNKNOWN;
        private readonly List<AgeLevel.Age> alternativeAgeGroups = new List<AgeLevel.Age>();

        /// <summary>
        /// The age groups to fall back on when the player's own has no question left: the other groups, nearest first
        /// and the younger first when two are as near: Junior → Teen, Adult; Teen → Junior, Adult; Adult → Teen, Junior;
        /// Unknown → Adult, Teen, Junior.
        /// </summary>
        public void SetAlternativeAgeGroups(int age)
        {
            alternativesFor = (AgeLevel.Age)age;
            alternativeAgeGroups.Clear();

            switch (alternativesFor)
            {
                case AgeLevel.Age.JUNIOR:
                    alternativeAgeGroups.Add(AgeLevel.Age.TEEN);
                    alternativeAgeGroups.Add(AgeLevel.Age.ADULT);
                    break;
                case AgeLevel.Age.TEEN:
                    alternativeAgeGroups.Add(AgeLevel.Age.JUNIOR);
                    alternativeAgeGroups.Add(AgeLevel.Age.ADULT);
                    break;
                case AgeLevel.Age.ADULT:
                    alternativeAgeGroups.Add(AgeLevel.Age.TEEN);
                    alternativeAgeGroups.Add(AgeLevel.Age.JUNIOR);
                    break;
                default:
                    alternativeAgeGroups.Add(AgeLevel.Age.ADULT);
                    alternativeAgeGroups.Add(AgeLevel.Age.TEEN);
                    alternativeAgeGroups.Add(AgeLevel.Age.JUNIOR);
                    break;
            }
        }

        public QuestionData GetQuestion(FilteredQuestionsBank bank, AgeLevel.Age age, string ringType,
            QuestionSorting.SortingType sorting, QuestionFilter.FilterType filter,
            int highestPriorityPercentage, int lowerPriorityDepth)
        {
            LastQuestionGotFrom = NoPool;
            QuestionPriorites = string.Empty;

            if (bank == null)
                return null;

            // Alternatives set for another age would send this player to the wrong groups.
            if (alternativesFor != age || alternativeAgeGroups.Count == 0)
                SetAlternativeAgeGroups((int)age);

            var ageGroups = new List<AgeLevel.Age> { age };
            ageGroups.AddRange(alternativeAgeGroups.Where(x => x != age));

            foreach (var ageGroup in ageGroups)
            {
                foreach (var (poolName, pool) in new[] { (UnansweredPool, bank.Unanswered), (SpentPool, bank.Spent) })
                {
                    var candidates = pool.FindAll(q =>
                        q.IsAgeSuitable(ageGroup) && IsOfRingType(q, ringType) && PassesFilter(q, filter));
                    if (candidates.Count == 0)
                        continue;

                    var question = Pick(candidates, sorting, highestPriorityPercentage, lowerPriorityDepth);
                    LastQuestionGotFrom = poolName;
                    // The last unanswered question of the player's own age group: the category runs out for them.
                    question.IsLastUnansweredQuestion = poolName == UnansweredPool && ageGroup == age && candidates.Count == 1;
                    return question;
                }
            }

            return null;
        }

        private QuestionData Pick(List<QuestionData> candidates, QuestionSorting.SortingType sorting,
            int highestPriorityPercentage, int lowerPriorityDepth)
        {
            var priorities = candidates.Select(q => q.HigherPriority).Distinct().OrderByDescending(p => p).ToList();
            QuestionPriorites = string.Join(",", priorities);

            var priority = priorities[0];
            var lowerLevels = System.Math.Min(lowerPriorityDepth, priorities.Count - 1);
            if (lowerLevels > 0 && Random.Range(0, 100) >= highestPriorityPercentage)
                priority = priorities[Random.Range(1, lowerLevels + 1)];

            var tier = candidates.FindAll(q => q.HigherPriority == priority);
            return sorting == QuestionSorting.SortingType.SEQUENTIAL ? tier[0] : tier[Random.Range(0, tier.Count)];
        }

        private static bool IsOfRingType(QuestionData question, string ringType)
        {
            if (string.IsNullOrEmpty(ringType))
                return question.RingData == null;

            return question.RingData != null &&
                   string.Equals(question.RingData.RingType, ringType, System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool PassesFilter(QuestionData question, QuestionFilter.FilterType filter)
        {
            switch (filter)
            {
                case QuestionFilter.FilterType.Audio:
                    return question.IsSoundType();
                case QuestionFilter.FilterType.Video:
                    return question.IsVideoType();
                case QuestionFilter.FilterType.Image:
                    return question.IsImageType();
                default:
                    return true;
            }
        }
    }
}

// `using Meldaren.QuestionSelector;` lines name this namespace; the class lives in Meldaren.Models (a class
// Meldaren.QuestionSelector would clash with the namespace of the same name).
namespace Meldaren.QuestionSelector
{
}
