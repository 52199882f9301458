/*
 * Wraps a slider for choosing the game duration, forwarding its value as an int through
 * OnValueChanged and showing a ring count under each step. The listener is added in Start and
 * removed in OnDestroy.
 */
using Meldaren.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIGameDurationSlider : MonoBehaviour
    {
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private List<UIGameDurationSliderValue> values;
        public Action<int> OnValueChanged;

        void Start()
        {
            slider.onValueChanged.AddListener(SetValue);
        }

        private void OnDestroy()
        {
            slider.onValueChanged.RemoveListener(SetValue);
        }

        private void SetValue(float value)
        {
            // The cast truncates, so with whole-number steps the value passes through unchanged.
            OnValueChanged?.Invoke((int)value);
        }

        public void UpdateSlider(int value)
        {
            slider.value = value;
        }

        /// <summary>
        /// Pairs values[i] with RingOptions[i], so RingOptions needs at least as many entries as
        /// values.
        /// </summary>
        public void Init(StandardGameConfig standardConfig)
        {
            for(int index = 0; index < values.Count; index++)
            {
                 values[index].Init(standardConfig.RingOptions[index]);
            }
        }
    }
}
