/*
 * Animates the lock-in button through each phase of an answer. Init shows the default sprite with
 * a looping pulse on the label. AnswerSelected switches to the locked-in look. AnswerCorrect or
 * WrongAnswer then shows the result. All label texts come from LocalizationManager keys. The
 * phases share one sequence field, and each tweened phase kills the previous one. AnswerCorrect
 * sets the sprite and text directly and leaves any running sequence alone.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIRingLockInButtonAnimation : MonoBehaviour
    {
        [SerializeField]
        RectTransform rect = default;
        [SerializeField]
        Image background = default;
        [SerializeField]
        Sprite defaultColor = default;
        [SerializeField]
        Sprite selectedColor = default;
        [SerializeField]
        Sprite correctColor = default;
        [SerializeField]
        Sprite wrongColor = default;
        [SerializeField]
        TMP_Text label = default;
        [SerializeField]
        RectTransform labelRect = default;
        [SerializeField]
        CanvasGroup glow = default;

        Sequence sequence;

        public void Init()
        {
            rect.localScale = Vector3.one;
            labelRect.localScale = Vector3.one;
            background.sprite = defaultColor;
            label.text = LocalizationManager.GetTranslation("LOCK IN");
            glow.alpha = 0;

            sequence?.Kill();
            // SetLink ties the pulse to this GameObject, so the pulse is killed along with it.
            sequence = DOTween.Sequence().SetLink(gameObject);
            // SetLoops applies to the whole sequence, since Append returns it. The label scales
            // between 1 and 1.3 forever, 0.7s each way.
            sequence.Append(labelRect.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.7f)).SetLoops(-1, LoopType.Yoyo);
        }

        public Sequence AnswerSelected()
        {
            // Stops the pulse wherever it is. The next tween grows the label to 1.3 from its
            // current scale.
            sequence?.Kill();

            string lockedIn = LocalizationManager.GetTranslation("LOCKED IN");
            sequence = DOTween.Sequence();
            // Grows the label for 0.1s, then hides it for 0.1s. The text, sprite and a 1.05 button
            // pop are swapped in at once, and both then settle back to 1 over 0.3s, for about 0.5s
            // in total.
            sequence.Append(labelRect.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.1f));
            sequence.AppendCallback(() =>
            {
                label.alpha = 0;
            });
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                label.text = lockedIn;
                labelRect.localScale = Vector3.one;
                label.alpha = 1;
                rect.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                background.sprite = selectedColor;
            });
            sequence.Append(rect.DOScale(Vector3.one, 0.3f));
            sequence.Join(labelRect.DOScale(Vector3.one, 0.3f));
            return sequence;
        }



        public void AnswerCorrect()
        {
            background.sprite = correctColor;
            label.text = LocalizationManager.GetTranslation("CORRECT");
        }

        /// <summary>
        /// Sets the wrong text and sprite at the start. The label swells to 1.4 while the glow
        /// fades in over 0.7s, holds 0.2s, then both reverse over 0.7s, for 1.6s in total.
        /// </summary>
        public Sequence WrongAnswer()
        {
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.AppendCallback(() =>
            {
                label.text = LocalizationManager.GetTranslation("WRONG");
                background.sprite = wrongColor;
            });
            sequence.Append(labelRect.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.7f));
            sequence.Join(glow.DOFade(1, 0.7f));
            sequence.AppendInterval(0.2f);
            sequence.Append(labelRect.DOScale(Vector3.one, 0.7f));
            sequence.Join(glow.DOFade(0, 0.7f));
            return sequence;
        }

        private void OnDestroy()
        {
            sequence?.Kill();
        }
    }
}
