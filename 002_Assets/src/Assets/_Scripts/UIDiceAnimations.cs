/*
 * Animates a dice panel with DOTween. Init and Reset snap the root, dice and banner to fixed
 * poses. Show slides the root and then the banner into view. The dice itself can wobble in a loop,
 * zoom to a target under a tint, shrink back, or pulse. Three Sequence fields hold the running
 * tweens, and each method kills the old sequence in its field before building a new one, so a new
 * call replaces the old animation instead of stacking on it. OnDisable and OnDestroy kill rotAnim
 * and diceAnim so those tweens stop with the component.
 */
using DG.Tweening;
using Meldaren.Controllers;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIDiceAnimations : MonoBehaviour
    {
        /// <summary>
        /// With these defaults, Init parks the root at X 500 while Reset puts it at X -347, which
        /// equals rootShowPosX. Only after Init does Show's slide visibly move the root.
        /// </summary>
        [SerializeField] Vector2 rootInitAnchoredPos = new Vector2(500, -400);
        [SerializeField] Vector2 rootResetAnchoredPos = new Vector2(-347, -400);
        [SerializeField] Vector2 bannerAnchoredPos = new Vector2(774, 0);
        [SerializeField] float rootShowPosX = -347;

        private AudioController audioController;

        [SerializeField] RectTransform root;
        [SerializeField] RectTransform dice;
        [SerializeField] RectTransform banner;
        [SerializeField] RectTransform diceRect;
        [SerializeField] Image tint;
        [SerializeField] Canvas diceCanvas;
        [SerializeField] RectTransform diceTarget;

        /// <summary>
        /// rotAnim drives the show slide and scaleAnim the pulse. diceAnim is shared by the wobble,
        /// roll zoom and hide, so starting any one of them cancels whichever is running.
        /// </summary>
        private Sequence rotAnim, diceAnim, scaleAnim;

        public void Init(AudioController audioController)
        {
            this.audioController = audioController;
            root.anchoredPosition = rootInitAnchoredPos;
            dice.eulerAngles = Vector3.zero;
            banner.anchoredPosition = bannerAnchoredPos;
        }

        /// <summary>
        /// Unlike Init, this leaves the banner at X 0, which is its shown position. It also undoes
        /// everything ShowRollDice changes (tint, sorting override, 1000x1000 size, moved position)
        /// before killing the running sequences.
        /// </summary>
        public void Reset()
        {
            root.anchoredPosition = rootResetAnchoredPos;
            dice.eulerAngles = Vector3.zero;
            banner.anchoredPosition = Vector2.zero;
            tint.enabled = false;
            diceCanvas.overrideSorting = false;
            diceRect.sizeDelta = new Vector2(400, 400);
            diceRect.localPosition = Vector3.zero;

            if (rotAnim != null)
                rotAnim.Kill();
            if (diceAnim != null)
                diceAnim.Kill();
        }

        /// <summary>
        /// Passing false kills any dice effect and leaves the dice wherever its last tween stopped.
        /// The two Appends run one after the other: the root moves to rootShowPosX in 0.3s, then
        /// the banner to X 0 in another 0.3s, 0.6s in total.
        /// </summary>
        public void Show(bool animateDice = true)
        {
            Debug.Log("DICE = " + animateDice);
            if (rotAnim != null)
                rotAnim.Kill();
            rotAnim = DOTween.Sequence();

            if (animateDice)
                AnimateDice();
            else
            {
                if (diceAnim != null)
                {
                    diceAnim.Kill();
                }
            }

            rotAnim.Append(root.DOAnchorPosX(rootShowPosX, 0.3f));
            rotAnim.Append(banner.DOAnchorPosX(0, 0.3f));
        }


        /// <summary>
        /// The dice tilts to 8°, -8°, 8° and back to 0 in 0.05+0.1+0.1+0.05 = 0.3s, then waits
        /// 0.5s. SetLoops(-1) applies to the whole sequence, so this 0.8s cycle repeats until
        /// diceAnim is killed.
        /// </summary>
        public void AnimateDice()
        {
            if (diceAnim != null)
                diceAnim.Kill();
            diceAnim = DOTween.Sequence();

            diceAnim.Append(dice.DORotate(new Vector3(0, 0, 8), 0.05f));
            diceAnim.Append(dice.DORotate(new Vector3(0, 0, -8), 0.1f));
            diceAnim.Append(dice.DORotate(new Vector3(0, 0, 8), 0.1f));
            diceAnim.Append(dice.DORotate(new Vector3(0, 0, 0), 0.05f));
            diceAnim.AppendInterval(0.5f).SetLoops(-1);
        }

        /// <summary>
        /// The callback at the start shows the tint and turns on sorting override so the dice
        /// canvas draws above it. After 0.2s the dice moves to diceTarget's world position and
        /// grows to 1000x1000 at the same time over 0.5s. onComplete fires when the size tween
        /// ends, about 0.7s after the call. If diceAnim is killed first (another dice call, Reset,
        /// or disabling), onComplete is never invoked.
        /// </summary>
        public void ShowRollDice(Action onComplete)
        {
            if (diceAnim != null)
                diceAnim.Kill();
            diceAnim = DOTween.Sequence();

            diceAnim.AppendCallback(() => { tint.enabled = true; diceCanvas.overrideSorting = true; });
            diceAnim.AppendInterval(0.2f);
            diceAnim.Append(diceRect.DOMove(diceTarget.position, 0.5f));
            diceAnim.Join(diceRect.DOSizeDelta(new Vector2(1000, 1000), 0.5f).OnComplete(() => { onComplete?.Invoke();}));
        }

        /// <summary>
        /// The move back to local zero and the shrink to 400x400 run together in 0.2s. The tint and
        /// sorting override are dropped only afterwards, so the dice stays on top while it shrinks.
        /// </summary>
        public void HideRollDice()
        {
            if (diceAnim != null)
                diceAnim.Kill();
            diceAnim = DOTween.Sequence();

            diceAnim.Append(diceRect.DOLocalMove(Vector3.zero, 0.2f));
            diceAnim.Join(diceRect.DOSizeDelta(new Vector2(400, 400), 0.2f));
            diceAnim.AppendCallback(() => { tint.enabled = false; diceCanvas.overrideSorting = false; });
        }

        /// <summary>
        /// Scale is reset to 1 first, so a pulse that interrupts another pulse does not start from
        /// an enlarged size. Two Yoyo loops grow the dice to 1.4 in 0.2s and bring it back in 0.2s,
        /// 0.4s in total.
        /// </summary>
        public void AnimateScale()
        {
            if (scaleAnim != null)
                scaleAnim.Kill();

            diceRect.localScale = Vector3.one;
            scaleAnim = DOTween.Sequence();

            scaleAnim.Append(diceRect.DOScale(1.4f, 0.2f).SetLoops(2, LoopType.Yoyo));
        }


        private void OnDestroy()
        {
            if (rotAnim != null)
                rotAnim.Kill();
            if (diceAnim != null)
                diceAnim.Kill();
        }

        /// <summary>
        /// This runs the same kills as OnDestroy; scaleAnim is not touched here.
        /// </summary>
        private void OnDisable()
        {
            if (rotAnim != null)
                rotAnim.Kill();
            if (diceAnim != null)
                diceAnim.Kill();
        }
    }
}
