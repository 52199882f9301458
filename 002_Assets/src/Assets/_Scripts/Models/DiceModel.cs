/*
 * Keeps one die's state in step across a Photon room with the host as the authority. Host-only
 * methods change DiceData, serialize it to JSON and send it by RPC; every [PunRPC] handler
 * replaces its local DiceData with the received copy, passes it to ReconnectModel and raises the
 * matching event. Calls on a non-host are ignored, except UpdateRollADice, which asks the master
 * client to send its current state back. SetDiceData replaces the state without any network
 * traffic or event.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using Newtonsoft.Json;

namespace Meldaren.Models
{
    public class DiceModel : MonoBehaviourPun, IModel
    {
        public GameModel gameModel;
        public ReconnectModel ReconnectModel;

        public System.Action OnInitialized { get; set; }
        public System.Action OnRollADiceUpdated { get; set; }
        public System.Action OnRollADiceEnded { get; set; }
        public System.Action OnRollADiceCompleted { get; set; }
        public System.Action OnRollADiceResultReset { get; set; }


        public int Result
        {
            get { return DiceData.DiceResult; }
        }

        public DiceData.DiceState State
        {
            get { return DiceData.State; }
        }

        public bool IsHost { get; set; }

        private DiceData DiceData;

        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Non-hosts keep a default DiceData; the host also resets it and broadcasts the Reset
        /// state, so every client raises OnRollADiceResultReset.
        /// </summary>
        public void InitDice(bool isHost)
        {
            IsHost = isHost;
            DiceData = new DiceData();
            ResetRollADiceResult();
        }

        public void SetDiceData(bool isHost, DiceData diceData)
        {
            IsHost = isHost;
            DiceData = diceData;
        }

        /// <summary>
        /// Only the host broadcasts; RpcTarget.All also runs the handler on the host itself, so it
        /// swaps in the deserialized copy like everyone else.
        /// </summary>
        public void InitRollADice(bool isHost, int playerId)
        {
            IsHost = isHost;
            if (IsHost)
            {
                photonView.RPC("RollADiceInitComplete", RpcTarget.All, JsonConvert.SerializeObject(DiceData));
            }
        }

        [PunRPC]
        public void RollADiceInitComplete(string data)
        {
            DiceData = JsonConvert.DeserializeObject<DiceData>(data);
            ReconnectModel?.SetDiceData(DiceData);
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// Random.Range with integers excludes the upper bound, so the result is 1 to 6. The new
        /// value is not sent here; it reaches other clients with the next serialized DiceData.
        /// </summary>
        public void UpdateDiceResult()
        {
            if (IsHost)
            {
                DiceData.DiceResult = Random.Range(1, 7);
                AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogDiceRolled(DiceData.DiceResult, gameModel.gameData);
            }
        }

        /// <summary>
        /// The host applies the Update state only locally, without an RPC; a non-host instead asks
        /// the master client, whose reply arrives through RollADiceUpdated.
        /// </summary>
        public void UpdateRollADice()
        {
            if (IsHost)
            {
                DiceData.State = DiceData.DiceState.Update;
                RollADiceUpdated(JsonConvert.SerializeObject(DiceData));
            }
            else
            {
                photonView.RPC("UpdatedRollADice", RpcTarget.MasterClient);
            }
        }

        /// <summary>
        /// Runs on the master client and answers only the requesting player, so other clients do
        /// not see this Update.
        /// </summary>
        [PunRPC]
        public void UpdatedRollADice(PhotonMessageInfo info)
        {
            DiceData.State = DiceData.DiceState.Update;
            photonView.RPC("RollADiceUpdated", info.Sender, JsonConvert.SerializeObject(DiceData));
        }

        [PunRPC]
        public void RollADiceUpdated(string data)
        {
            DiceData = JsonConvert.DeserializeObject<DiceData>(data);
            ReconnectModel?.SetDiceData(DiceData);
            OnRollADiceUpdated?.Invoke();
        }

        public void EndRollADice()
        {
            if (IsHost)
            {
                DiceData.State = DiceData.DiceState.End;
                photonView.RPC("RollADiceEnded", RpcTarget.All, JsonConvert.SerializeObject(DiceData));
            }
        }

        [PunRPC]
        public void RollADiceEnded(string data)
        {
            DiceData = JsonConvert.DeserializeObject<DiceData>(data);
            ReconnectModel?.SetDiceData(DiceData);
            OnRollADiceEnded?.Invoke();
        }

        public void CompleteRollADice()
        {
            if (IsHost)
            {
                DiceData.State = DiceData.DiceState.Complete;
                photonView.RPC("RollADiceCompleted", RpcTarget.All, JsonConvert.SerializeObject(DiceData));
            }
        }

        [PunRPC]
        public void RollADiceCompleted(string data)
        {
            DiceData = JsonConvert.DeserializeObject<DiceData>(data);
            ReconnectModel?.SetDiceData(DiceData);
            OnRollADiceCompleted?.Invoke();
        }

        /// <summary>
        /// Result reads 0 on every client until UpdateDiceResult runs again and the state is
        /// resent.
        /// </summary>
        public void ResetRollADiceResult()
        {
            if (IsHost)
            {
                DiceData.State = DiceData.DiceState.Reset;
                DiceData.DiceResult = 0;
                photonView.RPC("RollADiceResultReset", RpcTarget.All, JsonConvert.SerializeObject(DiceData));
            }
        }

        [PunRPC]
        public void RollADiceResultReset(string data)
        {
            DiceData = JsonConvert.DeserializeObject<DiceData>(data);
            Debug.Log("RollADiceResultReset " + DiceData.DiceResult);
            ReconnectModel?.SetDiceData(DiceData);
            OnRollADiceResultReset?.Invoke();
        }

        private void SetPhotonRoomCustomProperties(string key, object value)
        {
            var roomProperties = new Hashtable();
            roomProperties.Add(key, value);
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProperties);
        }

        /// <summary>
        /// Returns a boxed 0 when the room has no such key.
        /// </summary>
        private object GetPhotonRoomCustomProperties(string key)
        {
            return PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(key) ? PhotonNetwork.CurrentRoom.CustomProperties[key] : 0;
        }
    }

}
