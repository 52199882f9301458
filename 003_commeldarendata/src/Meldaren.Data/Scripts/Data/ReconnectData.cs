/*
 * Bundles what is needed to restore a game after reconnecting: a state string plus a SyncData
 * snapshot. The snapshot covers the room, the host, the turn player, the remote players and the
 * current data of each mini-game and question type. A SyncData is created with every new
 * ReconnectData, so it is non-null unless a caller replaces it.
 */
using System;
using System.Collections.Generic;
namespace Meldaren.Data
{
    [Serializable]
    public class ReconnectData
    {
        public string State;
        public SyncData SyncData = new SyncData();
    }

    [Serializable]
    public class SyncData
    {
        public string RoomName;
        public string HostPlayerId;
        public Dictionary<int, string> RemotePlayers;
        public int TurnPlayerUserId;

        public FinalRoundData FinalRoundData;
        public BonusData BonusGameData;
        public BonusSelectorReconnectData BonusSelectorData;
        public CategoryData CurrentCategory;
        public DiceData DiceData;
        public bool IsQuestionActive;
        public int TurnTime;
        public List<int> RankedPlayers;
        public RingMultipleChoiceTextData RingMultipleChoiceTextData;
        public RingSingleChoiceTextData RingSingleChoiceTextData;
        public RingMultipleChoiceImagesData RingMultipleChoiceImagesData;
        public RingSliderRangeData RingSliderRangeData;
        public RingDragAndOrderData RingDragAndOrderData;
        public RingDragAndMatchData RingDragAndMatchData;
        public bool IsPlayedGoldenQuestion;
        public GoldenQuestion GoldenQuestion;
        public GoldenQuestionData GoldenQuestionData;
        public GoldenSpinGameData GoldenSpinGameData;
        /// <summary>
        /// Starts at -1 rather than 0, so a snapshot with no recorded result can be told apart from
        /// one holding 0.
        /// </summary>
        public int QuestionCorrectnessData = -1;
        public int GoldenQuestionTime;
        public string RingStateBeforeExplanation;
    }

}
