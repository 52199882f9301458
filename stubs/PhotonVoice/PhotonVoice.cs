// Stand-in for Photon Voice 2 (Photon.Voice.PUN, Photon.Voice.Unity, its UtilityScripts, POpusCodec): flags only.
// No audio is recorded or sent: the recorder keeps its settings, its level meter reads silence, the voice client
// counts as connected between ConnectAndJoinRoom and Disconnect, and the microphone permission is granted when
// asked for (a desktop needs none).
using System;
using UnityEngine;

namespace POpusCodec.Enums
{
    public enum SamplingRate
    {
        Sampling48000 = 48000,
    }
}

namespace Photon.Voice
{
    public static class AudioUtil
    {
        public interface ILevelMeter
        {
            float CurrentPeakAmp { get; }
        }
    }

    // The voice client's connection to the voice server.
    public class LoadBalancingTransport
    {
        public bool IsConnected { get; internal set; }
    }
}

namespace Photon.Voice.Unity
{
    using POpusCodec.Enums;

    public class Recorder : MonoBehaviour
    {
        public enum InputSourceType { Microphone }
        public enum MicType { Unity, Photon }

        sealed class Silence : Photon.Voice.AudioUtil.ILevelMeter
        {
            public float CurrentPeakAmp { get { return 0f; } }
        }

        readonly Silence silence = new Silence();

        public bool RecordingEnabled { get; set; }
        public bool RecordWhenJoined { get; set; }
        public bool TransmitEnabled { get; set; }
        public InputSourceType SourceType { get; set; }
        public SamplingRate SamplingRate { get; set; } = SamplingRate.Sampling48000;
        public MicType MicrophoneType { get; set; }
        public bool IsCurrentlyTransmitting { get { return RecordingEnabled && TransmitEnabled; } }
        public Photon.Voice.AudioUtil.ILevelMeter LevelMeter { get { return silence; } }
    }

    // The WebRTC audio processing (echo cancelling and so on); switched on or off, it processes nothing here.
    public class WebRtcAudioDsp : MonoBehaviour
    {
    }
}

namespace Photon.Voice.Unity.UtilityScripts
{
    public class MicrophonePermission : MonoBehaviour
    {
        public static event Action<bool> MicrophonePermissionCallback;

        public bool HasPermission { get; private set; }

        public void InitVoice()
        {
            HasPermission = true;
            MicrophonePermissionCallback?.Invoke(true);
        }
    }
}

namespace Photon.Voice.PUN
{
    public class PunVoiceClient : MonoBehaviour
    {
        static PunVoiceClient instance;

        public static PunVoiceClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<PunVoiceClient>();
                    if (instance == null) instance = new GameObject("PunVoiceClient").AddComponent<PunVoiceClient>();
                }
                return instance;
            }
        }

        public bool AutoConnectAndJoin { get; set; } = true;
        public Photon.Voice.LoadBalancingTransport Client { get; } = new Photon.Voice.LoadBalancingTransport();

        public bool ConnectAndJoinRoom()
        {
            Client.IsConnected = true;
            return true;
        }

        public void Disconnect()
        {
            Client.IsConnected = false;
        }
    }
}
