/*
 * Slides a question element in from a start position while fading it in, and returns the sequence
 * for the caller to sequence.
 */
using DG.Tweening;
using UnityEngine;
namespace Meldaren.UI
{
    public class UIQuestionAnimation : MonoBehaviour
    {
        public string Name;
        [SerializeField] private RectTransform rootRect;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float duration;
        [SerializeField] private RectTransform startPos;
        private RectTransform initRect;
        
        private Sequence animation;

        /// <summary>
        /// Places the element at startPos's x, keeps its y, and makes it invisible, ready for
        /// Animate.
        /// </summary>
        public void Init()
        {
            rootRect.localPosition = new Vector2(startPos.localPosition.x, rootRect.localPosition.y);
            canvasGroup.alpha = 0;
        }
        
        /// <summary>
        /// Moves the anchored position to zero and fades alpha to 1 over the same duration; the
        /// fade uses InCubic so it stays faint early in the slide.
        /// </summary>
        public Sequence Animate()
        {
            if (animation != null)
            {
                animation.Kill();
            }
            
            animation = DOTween.Sequence();

            animation.Append(rootRect.DOAnchorPos(Vector2.zero, duration));
            animation.Join(canvasGroup.DOFade(1, duration).SetEase(Ease.InCubic));
           
            return animation;
        }

        /// <summary>
        /// Snaps to the end position of Animate without tweening.
        /// </summary>
        public void SetDefaultPos()
        {
            rootRect.anchoredPosition = Vector2.zero;
        }
    }
}
