/*
 * Drives a golden-question button whose label is typed out by a Febucci typewriter and can be
 * blurred by animating the outline softness of the TextMeshPro material. Awake caches two
 * localized strings and the material. The show methods reset softness to 0 and retype one of those
 * strings, and BlurText raises softness to 1. The button reports only its first tap, through
 * OnTapped.
 */
using System;
using DG.Tweening;
using Febucci.TextAnimatorForUnity;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIGoldenQuestionButton : MonoBehaviour
    {
        public Action OnTapped;
        
        [SerializeField]
        private TypewriterComponent label;
        
        [SerializeField]
        private TextMeshProUGUI text;

        private Material tmpMaterial;
        
        private Tween blurTween;

        private string title;
        
        private string reward;

        private bool isActive;
        
        private void Awake()
        {
            title = I2.Loc.LocalizationManager.GetTranslation(Constants.GET_READY_FOR_THE_GOLDEN_QUESTION);
            reward = I2.Loc.LocalizationManager.GetTranslation(Constants.GOLDEN_QUESTION_PRICES);
            // Cached so that the show and blur methods all change the same material.
            tmpMaterial = text.fontMaterial;
            isActive = true;

        }
        
        private void OnDestroy()
        {
            blurTween?.Kill();
        }

        public void ShowTitleText()
        {
            tmpMaterial.SetFloat("_OutlineSoftness", 0);
            // Skipping first ends any text still being typed before the new string starts.
            label.SkipTypewriter();
            label.ShowText(title);
            label.StartShowingText(true);
        }

        public void ShowRewardText()
        {
            tmpMaterial.SetFloat("_OutlineSoftness", 0);
            label.SkipTypewriter();
            label.ShowText(reward);
            label.StartShowingText(true);
        }

        public void BlurText()
        {
            // The local copy lets the tween's getter and setter share one running value. It starts
            // from the current softness, for example 0 after a show call, and rises linearly to 1
            // over 0.5 s.
            var currentValue = tmpMaterial.GetFloat("_OutlineSoftness");
            blurTween = DOTween.To(() => currentValue, x =>
            {
                currentValue = x;
                tmpMaterial.SetFloat("_OutlineSoftness",currentValue);
            }, 1f, 0.5f).SetEase(Ease.Linear);

        }

        public void ButtonTapped()
        {
            if (isActive)
            {
                // Cleared before invoking, so a tap that arrives during the callback is ignored.
                // Nothing in this class sets it back, so later taps do nothing.
                isActive = false;
                OnTapped?.Invoke();
                Debug.Log("ButtonTapped");
            }
        }
    }
}
