/*
 * Spins and grows the new-game icon from the small, unrotated pose that Init sets.
 */
using DG.Tweening;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIButtonPlayNewGame : MonoBehaviour
    {
        public RectTransform Icon;

        private Sequence animation;

        public void Init()
        {
            Icon.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            Icon.localEulerAngles = Vector3.zero;
        }

        public void Animate()
        {
            if (animation != null)
                animation.Kill();

            animation = DOTween.Sequence();

            // Because the rotation is relative, each call adds -1080 degrees, three full turns
            // over two seconds, to the current angle. FastBeyond360 keeps all three turns instead
            // of reducing the angle to the shortest path.
            animation.Append(Icon.DORotate(new Vector3(0, 0, -1080), 2, RotateMode.FastBeyond360).SetRelative(true).SetEase(Ease.OutQuart));

            animation.Join(Icon.DOScale(Vector3.one, 2).SetEase(Ease.OutBack));
        }
    }
}
