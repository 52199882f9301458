/*
 * Reacts to Photon room and connection events and to microphone permission results for voice chat,
 * and forwards volume, transmit and permission calls to VoiceModel. Handlers are attached in Start
 * and detached in OnDestroy. Leaving a room or losing the server disconnects voice, and leaving a
 * room also clears MicModalShown. A denied microphone permission shows at most one warning alert
 * for each lifetime of this component.
 */
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class VoiceController : MonoBehaviour
    {
        public VoiceModel VoiceModel;
        public PhotonModel PhotonModel;
        /// <summary>
        /// Set when the denial alert is shown and never cleared here, so later denials raise no
        /// further alert while this component lives.
        /// </summary>
        bool isNoMicAlertShown;

        int minimumPlayer = 2;

        private void Start()
        {
            // Every handler added here has a matching removal in OnDestroy; adding one without the
            // other would leave PhotonModel or VoiceModel holding this object after it is
            // destroyed.
            PhotonModel.OnJoinedRoomSuccessEvent += OnJoinedRoomSuccessEvent;
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected += OnServerDisconnected;
            PhotonModel.OnPlayerEnterRoom += OnPlayerEnterRoom;
            PhotonModel.OnPlayerRemoveRoom += OnPlayerLeftRoom;
            VoiceModel.OnMicrophonePermissionEvent += OnMicrophonePermissionEvent;
        }

        void OnJoinedRoomSuccessEvent(string roomName)
        {

        }

        void OnPlayerEnterRoom(int playerId)
        {

        }

        /// <summary>
        /// Availability depends only on the game not being local; microphone permission and
        /// connection state are not checked.
        /// </summary>
        public bool IsVoiceChatAvailable() => !PhotonModel.IsLocalGame;

        public bool IsTransmittingAudio() => VoiceModel.IsTransmittingAudio;

        void OnLeftRoomSuccessEvent()
        {
            VoiceModel.VoiceServerDisconnect();
            // Cleared only when leaving a room; a server disconnect leaves MicModalShown as it
            // was.
            VoiceModel.MicModalShown = false;
        }

        void OnServerDisconnected(Photon.Realtime.DisconnectCause cause)
        { 
            VoiceModel.VoiceServerDisconnect();
        }

        void OnPlayerLeftRoom(int playerId)
        {

        }

        void OnMicrophonePermissionEvent(bool isAllowed)
        {
            // A granted permission does nothing here, and only the first denial builds the alert.
            if (!isAllowed && !isNoMicAlertShown)
            {
                isNoMicAlertShown = true;
                // The title, message and single OK button are given as term constants from
                // Constants rather than literal text.
                var alertMessage = new AlertData()
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_MICROPHONE_PERMISSION,
                    ButtonTerms = new(){ Constants.TERM_OK }
                };
                ModalView.Instance.ShowAlert(alertMessage);
            }
        }

        public void SetMicrophonePermission() => VoiceModel.SetMicrophonePermission();

        public void UpdateSpeakerVolume(float value) => VoiceModel.UpdateSpeakerVolume(value);

        public void UpdateMicrophoneVolume(float value) => VoiceModel.UpdateMicrophoneVolume(value);

        public void ManageTrasmitVoice(bool status) => VoiceModel.ManageTrasmitVoice(status);

        int PlayerCounter() => PhotonModel.PlayerCounter;

        void OnDestroy()
        {
            PhotonModel.OnJoinedRoomSuccessEvent -= OnJoinedRoomSuccessEvent;
            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected -= OnServerDisconnected;
            PhotonModel.OnPlayerEnterRoom -= OnPlayerEnterRoom;
            PhotonModel.OnPlayerRemoveRoom -= OnPlayerLeftRoom;
            VoiceModel.OnMicrophonePermissionEvent -= OnMicrophonePermissionEvent;
        }

        /// <summary>
        /// Delegates to the model's IsMicPermisionGranted, so the answer is whatever the model
        /// currently holds.
        /// </summary>
        public bool IsMicPermissionGranted() => VoiceModel.IsMicPermisionGranted();
    }
}
