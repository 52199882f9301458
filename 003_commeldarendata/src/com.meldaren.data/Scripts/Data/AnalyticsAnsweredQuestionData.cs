/*
 * Carries one answered question's values as a plain object with no behaviour: game, question,
 * category and player ids, the player age level as text, the client Version, correctness, timings,
 * which assists were used, a ring flag and a content type string.
 */
using System;

namespace Meldaren.Data
{
    public class AnalyticsAnsweredQuestionData
    {
        public int GameId;
        public int QuestionMasterID;
        public int CategoryID;
        
        public string PlayerAgeLevel;
        public Version ClientVersion;
        public bool WasCorrect;
        
        public int TimeAllowed;
        public int TimeRemaining;
        public int TimeSpend;
        public int PlayerId;
        
        public bool AssistHalfHalf;
        public bool AssistExtraTime;
        public bool AssistSkip;
        public bool IsRingQuestion;
        public string ContentType;
    }
}
