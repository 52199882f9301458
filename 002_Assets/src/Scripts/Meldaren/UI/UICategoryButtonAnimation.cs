/*
 * Resets a category button, normalises its tag, and plays a fly-out: the button moves to a target
 * while growing, then swells and fades before a callback runs. Init should run before each
 * Animate, because Animate leaves the button moved, scaled and transparent.
 */
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Core.Easing;
using System;

namespace Meldaren.UI
{
    public class UICategoryButtonAnimation : MonoBehaviour
    {
        [HideInInspector]
        public string Tag;

        [SerializeField]
        private RectTransform button;

        [SerializeField]
        private RectTransform target;

        [SerializeField]
        private CanvasGroup canvasGroup;

        private Sequence sequence;

        public void Init(string tag)
        {
            button.anchoredPosition = Vector2.zero;
            button.localScale = Vector3.one;
            // This sets the world rotation, not the local one.
            button.eulerAngles = Vector3.zero;
            canvasGroup.ignoreParentGroups = false;
            canvasGroup.alpha = 1f;

            Tag = tag;

            // making sure the string Tag matches how it appears in quesiton_category localisation file
            Tag = Tag.Replace(",", "");
            // Example: "Science, Nature" becomes "ScienceNature".
            Tag = Tag.Replace(" ", "");
        }

        public void Animate(Action onComplete)
        {
            // Ignoring parent groups lets the button show and fade on its own alpha, whatever the
            // parent CanvasGroups are set to.
            canvasGroup.ignoreParentGroups = true;

            if (sequence != null)
                sequence.Kill();

            sequence = DOTween.Sequence();
            // First 0.3s: move to the target's world position and scale to 1.6. Next 0.4s: scale
            // to 6 and fade to zero with InQuint. onComplete runs at 0.7s.
            sequence.Append(button.DOMove(target.position, 0.3f));
            sequence.Join(button.DOScale(1.6f, 0.3f));
            sequence.Append(button.DOScale(6f, 0.4f));
            sequence.Join(canvasGroup.DOFade(0, 0.4f).SetEase(Ease.InQuint));
            sequence.AppendCallback(() => onComplete?.Invoke());
        }

        private void OnDestroy()
        {
            // Killing the sequence stops tweens and the callback from running after the object is
            // destroyed.
            if (sequence != null)
                sequence.Kill();
        }
    }
}
