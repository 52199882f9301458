/*
 * Thin front for RingsModel: choosing rings, reporting whether normal ring questions are
 * overridden, and applying or checking synced ring data for a given host state.
 */
using Meldaren.Data;
using Meldaren.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.Controllers
{
    public class RingsController : MonoBehaviour
    {
        public RingsModel RingsModel;
        public GameModel GameModel;
        public PhotonController PhotonController;

        public bool OverrideNormalRingQuestions => RingsModel.OverrideNormalRingQuestions;

        public void ChooseRings() => RingsModel.ChooseRings();

        /// <summary>
        /// Adds this client's host flag from PhotonController before handing over the sync data;
        /// OnSuccess is passed on for the model to call.
        /// </summary>
        public void SetRingData(SyncData syncData, string hostState, Action OnSuccess) => RingsModel.SetRingData(syncData, PhotonController.IsHost, hostState, OnSuccess);

        public bool GetRingAnswerState(SyncData syncData, string hostState) => RingsModel.GetRingAnswerState(syncData, hostState);
    }
}
