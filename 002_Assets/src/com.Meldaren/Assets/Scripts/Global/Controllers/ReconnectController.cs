/*
 * Exposes reconnect state through a static Instance and forwards every call to ReconnectModel,
 * which holds the data itself. Most methods record pieces of the running game in the model: room
 * and host, players, turn, state, explanation, dice, category, timers, ring and final-round data,
 * and rankings. LoadReconnectData, RestoreGame and SyncReconnectData report back only through
 * callbacks. The serialized photonController supplies the IsHost flag for the dice and reconnect
 * calls.
 */
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Models;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class ReconnectController : MonoBehaviour
    {
        [SerializeField]
        private PhotonController photonController;
        [SerializeField]
        private GameController gameController;
        [SerializeField]
        private RingsController ringsController;
        /// <summary>
        /// Assigned in Start, not Awake, so it is null until this component's Start has run, for
        /// example when read from another object's Awake; if several instances exist, the last one
        /// to start wins.
        /// </summary>
        public static ReconnectController Instance;
        public ReconnectModel ReconnectModel;
        /// <summary>
        /// Reads and writes go straight to ReconnectModel.IsQuestionActive; no copy is kept here,
        /// so the model is the only place the flag lives.
        /// </summary>
        public bool IsQuestionActive
        {
            get
            {
                return ReconnectModel.IsQuestionActive;
            }
            set
            {
                ReconnectModel.IsQuestionActive = value;
            }
        }
        /// <summary>
        /// These three are evaluated on every access by asking the model; nothing is cached.
        /// </summary>
        public bool IsRingDataAvailable => ReconnectModel.IsRingDataAvailable();
        public bool IsExitingRemotePlayer => ReconnectModel.IsExitingRemotePlayer();
        public bool HasReconnectData => ReconnectModel.HasReconnectData;

        public void Start()
        {
            Instance = this;
        }

        public void InitReconnectData(string hostState, string roomName, string hostPlayerId)
            => ReconnectModel.InitReconnectData(hostState, roomName, hostPlayerId);

        public void SetReconnectPlayers(Dictionary<int, string> remotePlayers)
            => ReconnectModel.SetReconnectPlayers(remotePlayers);

        public void SetReconnectTurnPlayer(int turnPlayerId)
            => ReconnectModel.SetReconnectTurnPlayer(turnPlayerId);

        public void SetReconnectState(string state) => ReconnectModel.SetReconnectState(state);

        public void SetExplanationState(string explanationState) => ReconnectModel.SetExplanationState(explanationState);

        public void ClearExplanationState() => ReconnectModel.ClearExplanationState();

        /// <summary>
        /// The model receives whether this client hosts the room, read from photonController when
        /// the call is made.
        /// </summary>
        public void SetDiceData() => ReconnectModel.SetDiceData(photonController.IsHost);

        public void SetFinalRoundData(FinalRoundData finalRoundData) => ReconnectModel.SetFinalRoundData(finalRoundData);

        public void SetFinalRoundTimer(int timer) => ReconnectModel.SetFinalRoundTimer(timer);

        public void SetRingQuestionData(RingGameDataBase ringGameDataBase) => ReconnectModel.SetRingQuestionData(ringGameDataBase);

        /// <summary>
        /// Nothing is returned; results arrive only through OnSuccess, with two strings, or
        /// onError, with one.
        /// </summary>
        public void LoadReconnectData(Action<string, string> OnSuccess, Action<string> onError)
            => ReconnectModel.LoadReconnectData(OnSuccess, onError);

        public void ResetGameData() => ReconnectModel.ResetGameData();

        public void RestoreGame(Action<ReconnectData, string> OnGameRestore, Action OnGameRestoreFailed)
            => ReconnectModel.RestoreGame(OnGameRestore, OnGameRestoreFailed);

        /// <summary>
        /// Like SetDiceData, the host flag is read at call time and passed to the model.
        /// </summary>
        public void ReconnectGame() => ReconnectModel.ReconnectGame(photonController.IsHost);
        public BonusData GetBonusData() => ReconnectModel.GetBonusData();
        public void SetReconnectCategory(CategoryData category)
            => ReconnectModel.SetReconnectCategory(category);

        public void SetTurnTimer(int timer) => ReconnectModel.SetTurnTimer(timer);

        public void SetRankedPlayers(List<int> rankedPlayers) => ReconnectModel.SetRankedPlayers(rankedPlayers);

        public List<int> GetRankedPlayers() => ReconnectModel.GetRankedPlayers();

        public void SyncReconnectData(Action OnSuccess) => ReconnectModel.SyncReconnectData(OnSuccess);

        public void SaveReconnectDataFromRoom() => ReconnectModel.SaveReconnectDataFromRoom();
    }
}
