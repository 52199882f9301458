/*
 * Drives a coloured ring with a shine overlay, whose animations are DOTween sequences held in one
 * field. SetInactive and SetActive switch the colour and the shine's visibility. Animate and Show
 * each kill any running sequence before building a new one, which the caller receives and can
 * extend or await.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIRing : MonoBehaviour
    {
        public Image Ring;
        public Color InactiveColor;
        public RectTransform Shine;

        public float ShineDuration;

        public bool IsActive
        {
            get
            {
                // Active is inferred from colour alone, so SetActive with a colour equal to
                // InactiveColor still reads as inactive.
                return Ring.color != InactiveColor;
            }
        }
        
        private Sequence animation;

        public void SetInactive()
        {
            Ring.color = InactiveColor;
            // Returns the shine to its starting angle and position, so the next Animate turns it
            // from 60 to -48 degrees.
            Shine.eulerAngles = new Vector3(0, 0, 60);
            Shine.localPosition = new Vector3(0, -100, 0);
            Shine.gameObject.SetActive(false);
        }

        public void SetActive(Color color)
        {
            Ring.color = color;
            Shine.gameObject.SetActive(true);
        }

        public Sequence Animate()
        {
            if (animation != null)
            {
                animation.Kill();
            }
            animation = DOTween.Sequence();
            animation.Append(Shine.DOLocalRotate(new Vector3(0, 0, -48), ShineDuration, RotateMode.Fast));
            return animation;
        }
        
        public Sequence Show(float delay)
        {
            if (animation != null)
            {
                animation.Kill();
            }
            animation = DOTween.Sequence();
            animation.AppendInterval(delay);
            // Scales to 1 after the delay, so the ring only pops in visibly if it was scaled down
            // beforehand.
            animation.Append(gameObject.GetComponent<RectTransform>().DOScale(1, 0.2f));
            return animation;
        }

        private void OnDestroy()
        {
            if (animation != null)
            {
                animation.Kill();
            }
        }
    }
}
