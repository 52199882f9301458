/*
 * Animates a player picture in two stages: Show pops it in with a sound and fills its frame, and
 * Move later flies and resizes it onto targetRect. Every duration is multiplied by the time scale
 * given to Init, and only one sequence is kept at a time: it is killed when replaced, disabled or
 * destroyed. Init should run before Show because it collapses the picture to scale zero and
 * empties the frame, which are Show's start values.
 */
using DG.Tweening;
using Meldaren.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIPlayerPicture : MonoBehaviour
    {
        public Image PlayerImage;
        public Image Frame;

        [SerializeField] private RectTransform rootRect;
        [SerializeField] private AnimationCurve bounce;
        [SerializeField] private Sprite emptyPlayerImage;
        [SerializeField] private RectTransform targetRect;
        [SerializeField] private Vector2 rootDeltaSize = new Vector2(334, 334);
        private Sequence animation;
        private float animationTimeScale = 1f;

        /// <summary>
        /// For example, a timeScale of 0.5 halves every animation, so the Show pop takes 0.15s and
        /// the frame fill 0.25s.
        /// </summary>
        public void Init(float timeScale)
        {
            this.PlayerImage.sprite = emptyPlayerImage;
            this.rootRect.localPosition = Vector3.zero;
            this.rootRect.localScale = Vector3.zero;
            rootRect.sizeDelta = rootDeltaSize;
            this.Frame.fillAmount = 0;
            this.Frame.color = new Color(1, 1, 1, 1);

            animationTimeScale = timeScale;
        }

        /// <summary>
        /// The sound plays at the start, then the scale pop (0.3 × scale, OutBack) and the frame
        /// fill (0.5 × scale) run together. The sequence is returned so callers can chain or wait
        /// on it.
        /// </summary>
        public Sequence Show(AudioController audioController)
        {
            if (animation != null)
            {
                animation.Kill();
            }

            animation = DOTween.Sequence();

            animation.AppendCallback(() =>
            {
                audioController.PlaySound(Constants.SFX_QUESTION_SELECT_PLAYER_ICON_IN);
            });
            
            animation.Append(rootRect.DOScale(1, 0.3f * animationTimeScale)
                .SetEase(Ease.OutBack));

            animation.Join(Frame.DOFillAmount(1, 0.5f * animationTimeScale));

            return animation;
        }

        /// <summary>
        /// After the delay, the picture moves to targetRect's world position and takes on its size,
        /// both over 0.3 × scale; this replaces any Show still running.
        /// </summary>
        public Sequence Move(float delay)
        {
            if (animation != null)
            {
                animation.Kill();
            }

            animation = DOTween.Sequence();
            
            animation.AppendInterval(delay);
            
            animation.Append(rootRect.DOMove(targetRect.position, 0.3f * animationTimeScale,
                false));
            
            animation.Join(rootRect.DOSizeDelta(targetRect.sizeDelta, 0.3f * animationTimeScale, false));

            return animation;
        }

        private void OnDestroy()
        {
            if (animation != null)
            {
                animation.Kill();
            }
        }

        private void OnDisable()
        {
            if (animation != null)
            {
                animation.Kill();
            }
        }
    }
}
