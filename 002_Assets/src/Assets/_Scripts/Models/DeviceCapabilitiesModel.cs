/*
 * Classifies the device as strong or weak once, during Init, from the platform and the graphics
 * memory Unity reports in megabytes, and exposes the result through IsStrongDevice.
 */
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public class DeviceCapabilitiesModel : MonoBehaviour, IModel
    {
        [Header("VRAM thresholds (MB)")]
        [SerializeField] private int minIosVRAM = 1536;
        [SerializeField] private int minWindowsVRAM = 2048;

        [Header("Editor Testing")]
        [SerializeField] private bool forceWeakDeviceInEditor = false;

        private bool isStrongDevice;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            EvaluateDeviceCapabilities();
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Checks run in order: the editor always counts as strong, Android always as weak, Windows
        /// and iOS compare VRAM with their serialized thresholds (an iPhone reporting 1024 MB is
        /// below 1536 and is weak), and any other platform is weak.
        /// </summary>
        private void EvaluateDeviceCapabilities()
        {
            int vram = SystemInfo.graphicsMemorySize;
            RuntimePlatform platform = Application.platform;

            Debug.Log("Device VRAM = " + vram);

            if (Application.isEditor)
            {
                isStrongDevice = true;
                return;
            }

            if (platform == RuntimePlatform.Android)
            {
                isStrongDevice = false;
                return;
            }

            if (platform == RuntimePlatform.WindowsPlayer)
            {
                isStrongDevice = vram >= minWindowsVRAM;
                return;
            }

            if (platform == RuntimePlatform.IPhonePlayer)
            {
                isStrongDevice = vram >= minIosVRAM;
                return;
            }

            isStrongDevice = false;
        }

        /// <summary>
        /// forceWeakDeviceInEditor is read on each access, so it can override the stored editor
        /// result at runtime; before Init the value is false.
        /// </summary>
        public bool IsStrongDevice
        {
            get
            {
                if (Application.isEditor && forceWeakDeviceInEditor)
                    return false;

                return isStrongDevice;
            }
        }
    }
}
