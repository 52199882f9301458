/*
 * Shows a first-game info popup with an animated character and three choices: close, watch
 * instructions, or just play. Appearing subscribes to the setup model's just-play event and runs a
 * show animation: the background fades in, the character is loaded through Addressables, and the
 * popup scales up once it arrives. Every exit path runs the same hide animation, which ends by
 * performing the dismiss segue. The single `sequence` field holds the current animation, so a
 * newer show or hide replaces the older one. Disappearing unsubscribes, cleans up the render
 * texture and releases the loaded character.
 */
using System;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UIToolkit.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.SceneFlow;
using Meldaren.Controllers;


namespace Meldaren.UI
{
    public class FirstGameInfoPopupView : UIView
    {
        public AudioController AudioController;
        public GeniusesCatalogue GeniusCatalogue;
        public InstructionsModel InstructionsModel;
        public InstructionsController InstructionsController;
        public GameSetupModel GameSetupModel;
        public GameSetupController GameSetupController;
                
        /// <summary>
        /// Instance created by Addressables in SpawnGenius; null whenever no character is loaded.
        /// </summary>
        private GameObject genius;
        [SerializeField] private RectTransform geniusRect;
        /// <summary>
        /// Uniform scale for the spawned character; a value of 0.5 gives a local scale of (0.5,
        /// 0.5, 0.5).
        /// </summary>
        [SerializeField] private float geniusRootBaseScale;
        [SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;
       
        [SerializeField] private CanvasGroup background;
        [SerializeField] private RectTransform popupRect;
        [SerializeField] private AnimationCurve popupCurve;
        [SerializeField] private AnimationCurve hideCurve;
        [SerializeField] private UISegue dismiss;
        
        /// <summary>
        /// The one running tween sequence. Each animation kills it before replacing it, and
        /// SpawnGenius compares against it to tell whether its show animation is still current.
        /// </summary>
        private Sequence sequence;
        
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Paired with the removal in ViewDisappeared; the handler only hides the popup.
            GameSetupModel.OnJustPlay += OnJustPlaySelected;
            AnimateShow();
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            GameSetupModel.OnJustPlay -= OnJustPlaySelected;
            // The render texture is cleaned up before the character it draws is released.
            uIGeniusRenderTexture.Cleanup();
            DestroyGenius();
        }
        
        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AnimateHide();
        }

        public void ButtonWatchInstructions()
        {
            AudioController.PlaySound("Button Tap");
            // The rules view is requested first, then this popup animates out and dismisses
            // itself.
            InstructionsController.ShowRulesView();
            AnimateHide();
        }

        public void ButtonJustPlayTapped()
        {
            AudioController.PlaySound("Button Tap");
            // No hide here: the popup closes when the model raises OnJustPlay, which
            // OnJustPlaySelected handles.
            GameSetupController.JustPlaySelected();
        }

        private void OnJustPlaySelected(string obj)
        {
            AnimateHide();
        }

        #region GENIUS
        private void SpawnGenius(Action onComplete)
        {
            // Releases any earlier instance so repeated shows keep at most one character.
            DestroyGenius();
            
            // Loads the fixed FlumpFlump character under geniusRect; the lambda runs when the
            // asynchronous instantiation completes.
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(CharacterData.CharacterName.FlumpFlump), geniusRect).Completed += (handle) =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                // Position and scale are set after parenting so they are relative to geniusRect.
                genius.transform.localPosition = Vector3.zero;
                genius.transform.localScale = Vector3.one * geniusRootBaseScale;
                
                UIGenius uIGenius = genius.GetComponent<UIGenius>();
                uIGenius.AnimateHappyLoop();
                
                // The caller's continuation runs before the render texture is initialised.
                onComplete?.Invoke();
                uIGeniusRenderTexture.Init();
            };
        }

        private void DestroyGenius()
        {
            if (genius != null)
            {
                // Instances made with InstantiateAsync are released through Addressables rather
                // than destroyed directly.
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
            }
        }
        #endregion
        
        #region ANIMATION
        private void AnimateShow()
        {
            // The popup starts collapsed and the background transparent, so the sequence animates
            // from a hidden state.
            popupRect.localScale = Vector3.zero;
            background.alpha = 0;
            
            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            sequence.AppendInterval(0.1f); // Break so the background and the broken bar animations are not overlapped
            sequence.AppendCallback(() =>
            {
                // Rebuilds the popup's layout after the pause and before anything becomes visible.
                LayoutRebuilder.ForceRebuildLayoutImmediate(popupRect);
            });
            sequence.Append(background.DOFade(1, 0.2f));
            sequence.AppendCallback(() =>
            {
                // Captures the sequence running at this moment, so the load callback can tell
                // whether it has been replaced since.
                Sequence showSequence = sequence;
                SpawnGenius(() =>
                {
                    // If a hide or another show replaced the sequence while the character was
                    // loading, the pop-in is skipped. For example, tapping close during the load
                    // leaves the hide sequence running untouched.
                    if (sequence != showSequence) return;
                    sequence = DOTween.Sequence();
                    sequence.Append(popupRect.DOScale(Vector3.one, 0.25f).SetEase(popupCurve));
                });
            });
        }
        
        private void AnimateHide()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
            sequence = DOTween.Sequence();
            // The scale-down and the fade-out joined below both last 0.2 s, so the dismiss
            // callback fires after 0.2 s.
            sequence.Append(popupRect.DOScale(Vector3.zero, 0.2f).SetEase(hideCurve));
            sequence.Join(background.DOFade(0, 0.2f));
            sequence.AppendCallback(() =>
            {
                // Runs only if the sequence finishes; a show killing it first prevents the segue.
                dismiss.Perform();
            });
        }
        #endregion
    }
}
