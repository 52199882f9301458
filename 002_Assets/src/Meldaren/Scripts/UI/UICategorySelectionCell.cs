/*
 * Shows one slot in the row of picked categories in one of four looks: unpicked, picked, last
 * picked, or just picked with a short pop. Every setter first kills any running pop and resets the
 * scale to one, so a change of look never leaves the slot enlarged.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UICategorySelectionCell : MonoBehaviour
    {
        [SerializeField] private RectTransform rect;
        [SerializeField] private int index;
        [SerializeField] private Image icon;
        [SerializeField] private Sprite unpickedSprite;
        [SerializeField] private Sprite pickedSprite;
        [SerializeField] private Sprite justPickedSprite;
        [SerializeField] private TMP_Text Label;
        [SerializeField] private Color unpickedColor;
        [SerializeField] private Color pickedColor;

        private Tween tween;

        /// <summary>
        /// Slot position, set in the inspector.
        /// </summary>
        public int Index => index;

        public void SetAsPicked()
        {
            icon.sprite = pickedSprite;
            Label.color = pickedColor;

            if(tween != null)
            {
                tween.Kill();
                rect.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Same look as SetAsJustPicked, but without the pop.
        /// </summary>
        public void SetAsLastPicked()
        {
            icon.sprite = justPickedSprite;
            Label.color = pickedColor;

            if (tween != null)
            {
                tween.Kill();
                rect.localScale = Vector3.one;
            }
        }

        public void SetAsUnpicked()
        {
            icon.sprite = unpickedSprite;
            Label.color = unpickedColor;

            if (tween != null)
            {
                tween.Kill();
                rect.localScale = Vector3.one;
            }
        }

        public void SetAsJustPicked()
        {
            icon.sprite = justPickedSprite;
            Label.color = pickedColor;

            if (tween != null)
            {
                tween.Kill();
                rect.localScale = Vector3.one;
            }

            // Scales to 1.3 over 0.1 s and back again; the two yoyo loops end at the starting
            // scale of one.
            tween = rect.DOScale(1.3f, 0.1f).SetLoops(2, LoopType.Yoyo);
        }
    }
}
