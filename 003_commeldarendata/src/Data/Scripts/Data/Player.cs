/*
 * Holds one participant's in-game state: identity, ages, region, character, assists, points,
 * collected rings, answered questions and per-game stats, plus board position and ring-question
 * flags. Most collections start empty, so callers can add to them without null checks. Ages,
 * ProfilePictures and Assists start null. Profile sprites are left out of JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
namespace Meldaren.Data
{
        public class Player
        {
            public int UserId;
            public string Name;
            public List<AgeLevel.Age> Ages;
            
            public Region Region;
            public CharacterData.CharacterName CharacterName;
            
            [JsonIgnore]
            public Sprite[] ProfileSprites = new Sprite[4];
            public List<string> ProfilePictures;
            
            public int AnsweredCounter;
            public List<Assist> Assists;
            
            public int CollectedPoints;
            
            public List<Ring> CollectedRings = new List<Ring>();
            
            public List<QuestionData> AnsweredFinalRoundQuestions = new List<QuestionData>();

            public List<CategoryPlayedData> CategoriesPlayed = new List<CategoryPlayedData>();
            
            public int QuestionsPlayed;
            public int CorrectAnswers;
            public float AnsweredPercentage;
            public int TimeConsumed;
            public int FinalRoundAttempts;
            
            public List<string> Rings = new List<string>();
            
            public bool IsMomentActiveOnBoard;
            public int SelectedRingCategoryId;
                
            public Ring SelectedRing;
            
            /// <summary>
            /// -1 lies outside any valid index, so together with Board.Type.None it marks a player
            /// with no board position yet.
            /// </summary>
            public int BoardIndex = -1;
            public Board.Type BoardType = Board.Type.None;
            
            public bool IsSelectedRingQuestion;
            public bool IsControllerViewSelected;
            
            public bool IsFinalRoundWinner;
            public bool IsAddExtraTime;
            
            /// <summary>
            /// Each read picks an entry from Ages at random with equal chance, because Unity's
            /// integer Random.Range excludes the upper bound. Ages must be non-null and non-empty.
            /// </summary>
            public AgeLevel.Age WeightedAge { get { return this.Ages[Random.Range(0, this.Ages.Count)]; } }
            
            public bool AreAllRingsCollected()
            {
                // Compares the count only, so the result is true at exactly six entries, whatever
                // their colours.
                return this.CollectedRings.Count == 6;
            }
        }
    }
