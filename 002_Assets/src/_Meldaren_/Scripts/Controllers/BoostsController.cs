/*
 * Keeps the boost selector in step with the game: it initializes the selector on a fresh start and
 * again from reconnect data after a reconnect. After each boost check it saves the selector's
 * state into ReconnectModel so a later reconnect can restore it.
 */
using static Meldaren.Models.ApiModel;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class BoostsController : MonoBehaviour
    {
        [SerializeField] private GameModel gameModel;
        [SerializeField] private ReconnectModel reconnectModel;
        public BoostsModel BoostsModel;

        private void Start()
        {
            gameModel.OnGameStarted += OnGameStarted;
            reconnectModel.OnReconnected += OnReconnected;
        }

        private void OnDestroy()
        {
            gameModel.OnGameStarted -= OnGameStarted;
            reconnectModel.OnReconnected -= OnReconnected;
        }

        public void CheckForBoosts(GameData gameData, int questionsAsked)
        {
            BoostsModel.CheckForBoosts(gameData, questionsAsked);
            // The reconnect snapshot is taken after the check, so it reflects the boosts just
            // decided; reading it before would save stale state.
            reconnectModel.SetBonusSelectorData(BoostsModel.GetBonusSelectorReconnectData());
        }

        public void SetBoostData(BonusData bonusData, bool isHost)
        {
            BoostsModel.SetBoostData(bonusData, isHost);
        }

        /// <summary>
        /// A fresh game has nothing to restore, so the selector is initialized with null reconnect
        /// data.
        /// </summary>
        private void OnGameStarted()
        {
            BoostsModel.InitSelector(gameModel.GameData, null);
        }
        
        /// <summary>
        /// After a reconnect the selector is rebuilt from the received data, which CheckForBoosts
        /// saved earlier through ReconnectModel.
        /// </summary>
        private void OnReconnected(ReconnectData reconnectData)
        {
            BoostsModel.InitSelector(gameModel.GameData, reconnectData);
        }
    }
}
