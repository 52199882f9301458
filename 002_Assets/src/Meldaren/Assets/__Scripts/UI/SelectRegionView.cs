/*
 * Shows a pop-up of region flags built from SettingsModel.Regions, waits for the cells'
 * asynchronous load handles, then fades in and scales the flags up. Language-change events are
 * subscribed only while the view is showing. A language update or the close button fades the
 * canvas out, clears the list and hides the view. One shared sequence field is killed before each
 * new animation, so the in and out tweens never run at once.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;


namespace Meldaren.UI
{
    public class SelectRegionView : UIView
    {
        public static SelectRegionView Instance;
        [SerializeField] private UIList flags;
        
        public SettingsModel SettingsModel;
        public AudioController AudioController;

        [SerializeField] private AnimationCurve animateCurve;
        [SerializeField] private CanvasGroup canvasGroup;
        
        private List<UIFlagCell> flagsCells;
        private DG.Tweening.Sequence sequence;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            
            // Runs the disappear hooks at startup so the view begins hidden and is not listening
            // for language updates.
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public void Show()
        {
            AudioController.PlaySound("Button Tap");
            flags.Populate(new ArrayList(SettingsModel.Regions), false);
            
            // Rebuilt on every Show, because Populate replaces the cells.
            flagsCells = new List<UIFlagCell>();
            foreach (var cell in flags.Cells)
            { flagsCells.Add(cell.GetComponent<UIFlagCell>()); }
            
            StartCoroutine(WaitForAddresabbles());
        }

        private IEnumerator WaitForAddresabbles()
        {
            // Keeps waiting while any cell has a valid handle that is not done. Invalid handles do
            // not block, and with no cells the wait ends at once.
            yield return new WaitWhile(() =>
            {
                foreach (var cell in flagsCells)
                {
                    if (cell.Handle.IsValid() && !cell.Handle.IsDone)
                    {
                        return true;
                    }
                }
                return false;
            });
            
            // AnimateOut leaves alpha at 0, so it is reset here.
            canvasGroup.alpha = 1;
            AnimateIn();
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();      
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
        }
        
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            // Removing a handler that was never added does nothing, so the call in Awake is
            // harmless.
            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
        }

        private void OnLanguageUpdated(string region)
        {
            AnimateOut();
        }

        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            AnimateOut();
        }

        private void AnimateIn()
        {
            foreach (var cell in flagsCells)
            { cell.Rect.localScale = Vector3.zero; }

            sequence?.Kill();
            sequence = DG.Tweening.DOTween.Sequence();

            // All scale tweens are joined, so they play together: 0.03s delay plus 0.3s, then a
            // 0.1s pause before the callback.
            foreach (var cell in flagsCells)
            {
                sequence.Join(cell.Rect.DOScale(Vector3.one, 0.3f)
                    .SetEase(animateCurve).SetDelay(0.03f));
            }

            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                foreach (var cell in flagsCells)
                {
                    cell.SetButtonState(SettingsModel.SelectedLanguage);
                }
            });
        }
        
        private void AnimateOut()
        {
            sequence?.Kill();
            sequence = DG.Tweening.DOTween.Sequence();
            
            // OnComplete sits on the sequence, so the list is cleared and the view hidden only
            // after the 0.3s fade finishes.
            sequence.Append(canvasGroup.DOFade(0, 0.3f)).OnComplete(() =>
            {
                flags.Clear();
                
                ViewWillDissappear();
                SetVisible(false);
                ViewDisappeared();
            });
        }
        
    }
}
