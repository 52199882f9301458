/*
 * Runs voice chat through Photon Voice. Init leaves the Recorder silent, uses the Photon
 * microphone at 48 kHz with the WebRTC DSP component disabled, and turns off auto-connect, so the
 * voice server is joined only when the mic is switched on. ManageTrasmitVoice is the main entry
 * point: with permission granted, switching on connects if needed and a coroutine waits for the
 * connection before recording and transmitting start; switching off stops both. Update polls the
 * Recorder each frame and raises OnReceivingAudio only when its state changes. The volume methods
 * just relay values to listeners.
 */
using System;
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using Photon.Voice.Unity.UtilityScripts;
using POpusCodec.Enums;

namespace Meldaren.Models
{
    public class VoiceModel : MonoBehaviour, IModel
    {
        PunVoiceClient punVoiceClient;
        public Recorder Recorder;
        public MicrophonePermission MicrophonePermission;
        bool Reconnect = false;
        public bool MicModalShown = false;
        public bool IsTransmittingAudio => Recorder.TransmitEnabled;
        bool IsReceivingAudio = false;
        bool IsMicRequested = false;
        /// <summary>
        /// A peak amplitude above 0.1 counts as active audio; 0.05, for example, does not.
        /// </summary>
        const float VoiceAmplitudeThreshold = 0.1f;

        public Action<bool> OnMicrophonePermissionEvent;
        public Action<bool> OnTransmitVoice;

        public Action<float> OnSpeakerVolumeUpdatedEvent;
        public Action<float> OnMicrophoneVolumeUpdatedEvent;
        public Action<bool> OnReceivingAudio;

        public void Init(
            Action<IModel> OnInitCompleted,
            Action<IModel, string> OnInitFailed
        )
        {
            // Removed again in OnDestroy.
            MicrophonePermission.MicrophonePermissionCallback += MicrophonePermissionCallback;
            Recorder.RecordingEnabled = false;
            Recorder.RecordWhenJoined = false;
            Recorder.TransmitEnabled = false;
            Recorder.SourceType = Recorder.InputSourceType.Microphone;
            Recorder.SamplingRate = SamplingRate.Sampling48000;

            // Needs a WebRtcAudioDsp component on the same GameObject; without one this line
            // throws.
            gameObject.GetComponent<WebRtcAudioDsp>().enabled = false;
            Recorder.MicrophoneType = Recorder.MicType.Photon;
            Debug.Log("[VoiceModel] Using Photon mic with Hardware DSP");

            punVoiceClient = PunVoiceClient.Instance;
            // With auto-connect off, the connection is made only through VoiceServerConnect.
            punVoiceClient.AutoConnectAndJoin = false;

            OnInitCompleted?.Invoke(this);
        }

        void MicrophonePermissionCallback(bool Status)
        {
            OnMicrophonePermissionEvent?.Invoke(Status);
        }

        void VoiceServerConnect()
        {
            if (!punVoiceClient.Client.IsConnected)
            {
                Debug.Log("Connecting to voice server");
                punVoiceClient.ConnectAndJoinRoom();
            }
            else
            {
                Debug.Log("Already connected to voice server");
            }
        }

        /// <summary>
        /// Transmission is turned off and OnTransmitVoice(false) raised before disconnecting, so
        /// listeners see the mic as off; RecordingEnabled is left as it was.
        /// </summary>
        public void VoiceServerDisconnect()
        {
            if (punVoiceClient.Client.IsConnected)
            {
                Debug.Log("Disconnecting from voice server");
                Recorder.TransmitEnabled = false;
                OnTransmitVoice?.Invoke(false);
                punVoiceClient.Disconnect();
            }
            else
            {
                Debug.Log("Already disconnected from voice server");
            }
        }

        /// <summary>
        /// InitVoice runs only when permission is not yet held, and OnSuccess fires right after
        /// that call rather than after a grant; when permission is already held, OnSuccess is not
        /// called.
        /// </summary>
        public void SetMicrophonePermission(Action OnSuccess = null)
        {
            if (!MicrophonePermission.HasPermission)
            {
                MicrophonePermission.InitVoice();
                OnSuccess?.Invoke();
            }
        }

        public void UpdateSpeakerVolume(float value)
        {
            OnSpeakerVolumeUpdatedEvent?.Invoke(value);
        }

        public void UpdateMicrophoneVolume(float value)
        {
            OnMicrophoneVolumeUpdatedEvent?.Invoke(value);
        }

        public void ManageTrasmitVoice(bool isMicOn)
        {
            // Stored first so that WaitForVoiceConnection reads the latest request; if the mic is
            // switched off while a connection is pending, the coroutine ends without enabling
            // anything.
            IsMicRequested = isMicOn;
            if (MicrophonePermission.HasPermission)
            {
                if (isMicOn && !punVoiceClient.Client.IsConnected)
                {
                    VoiceServerConnect();
                    StartCoroutine(WaitForVoiceConnection());
                }
                else if (isMicOn && punVoiceClient.Client.IsConnected)
                {
                    Recorder.RecordingEnabled = true;
                    Recorder.TransmitEnabled = true;
                    OnTransmitVoice?.Invoke(true);
                }
                else if (!isMicOn && punVoiceClient.Client.IsConnected)
                {
                    Recorder.RecordingEnabled = false;
                    Recorder.TransmitEnabled = false;
                    OnTransmitVoice?.Invoke(false);
                }
                else
                {
                    // Reached when the mic is switched off while the client is not connected.
                    Debug.Log("Unexpected voice state.");
                }
            }
            else
            {
                Debug.Log("No microphone permission");
            }
        }

        IEnumerator WaitForVoiceConnection()
        {
            // WaitUntil has no timeout, so the coroutine waits for as long as the client stays
            // disconnected.
            yield return new WaitUntil(() => punVoiceClient.Client.IsConnected);

            if (!IsMicRequested)
            {
                yield break;
            }

            Recorder.RecordingEnabled = true;
            Recorder.TransmitEnabled = true;
            OnTransmitVoice?.Invoke(true);
        }

        void OnDestroy()
        {
            MicrophonePermission.MicrophonePermissionCallback -= MicrophonePermissionCallback;
        }

        void Update()
        {
            // Reflects local microphone output: true only while recording and transmitting are
            // both enabled, the Recorder is sending, and the peak level is above the threshold.
            bool currentlyReceiving = Recorder.RecordingEnabled &&
                                      Recorder.TransmitEnabled &&
                                      Recorder.IsCurrentlyTransmitting &&
                                      Recorder.LevelMeter.CurrentPeakAmp > VoiceAmplitudeThreshold;

            // Fires only on transitions, so listeners get one event per change rather than one per
            // frame.
            if (IsReceivingAudio != currentlyReceiving)
            {
                IsReceivingAudio = currentlyReceiving;
                OnReceivingAudio?.Invoke(currentlyReceiving);
            }
        }

        public bool IsMicPermisionGranted()
        {
            return MicrophonePermission.HasPermission;
        }
    }
}
