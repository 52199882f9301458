/*
 * Plays a scripted demonstration of the matching answer. Show copies the answer texts, resets four
 * cards onto their root anchors, fills the labels (with correct slot numbers added in debug
 * builds), picks a font and hides the roots. Animate then reveals the roots and performs two card
 * swaps with grab and drop sounds. At the end it fires the callback, hides the canvas group and
 * deactivates its own GameObject. The single sequence field is killed on a replay and on destroy.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Utilities;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDragAndMatchAnswersAnimation : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> roots;
        [SerializeField] private List<RectTransform> items;
        [SerializeField] private float movingDuration = 0.7f;

        [SerializeField] private List<TMP_Text> labels;
        [SerializeField] private Canvas movingItemCanvas;

        [SerializeField] private TMP_FontAsset defaultFont;
        [SerializeField] private TMP_FontAsset goviaFont;

        [SerializeField] private CanvasGroup uiDragAndMatchAnswersCanvasGroup;

        private AudioController audioController;
        private DG.Tweening.Sequence sequence;

        public void Show(List<string> names, List<string> dropOption, List<string> correctOptions, AudioController audioController, bool containsSuperscriptOrSubscript, Action onComplete)
        {
            this.audioController = audioController;
            // Working on a copy keeps the debug suffixes below out of the caller's list.
            List<string> answers = new List<string>();
            foreach (var name in names)
            {
                answers.Add(name);
            }

            // Items and roots are paired by index, so a replay always starts from the same layout
            // at normal scale.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].localScale = Vector3.one;
                items[i].position = roots[i].position;
            }

            // The slot lookup is the same one UIDragAndMatch.Init uses, shown 1-based: c=2 adds "
            // (3)". This loop needs at least four answers.
            if (Debug.isDebugBuild)
            {
                for (int i = 0; i < 4; i++)
                {
                    int v = correctOptions.FindIndex(x => x == answers[i]);
                    int c = dropOption.FindIndex(x => x == correctOptions[v + 4]);
                    answers[i] += " (" + (c + 1).ToString() + ")";
                }
            }

            // Labels are filled with answers in a fixed shuffle: label 0 gets answer 3, label 1
            // answer 1, label 2 answer 0 and label 3 answer 2.
            labels[0].text = TextUtils.PreventOrphans(answers[3], labels[0]);
            labels[2].text = TextUtils.PreventOrphans(answers[0], labels[2]);
            labels[3].text = TextUtils.PreventOrphans(answers[2], labels[3]);
            labels[1].text = TextUtils.PreventOrphans(answers[1], labels[1]);

            SetFont(containsSuperscriptOrSubscript);

            movingItemCanvas.enabled = true;

            // The roots stay hidden until Animate shows them 0.2s into its timeline.
            foreach (RectTransform part in roots)
            {
                part.gameObject.SetActive(false);
            }

            SetUIDragAndMatchAnswersCanvasAlpha(1);

            // animate
            Animate(onComplete);
        }

        /// <summary>
        /// Timeline with the default movingDuration: wait 0.2s, show the roots, wait 1s. First
        /// swap: items 0 and 2 grow together in 0.1s, trade places in 0.7s, then shrink one after
        /// the other, 0.1s each. Second swap: after 0.1s, item 0 (now at root 2) swaps with item 3
        /// the same way. The whole sequence takes about 3.3s and leaves item 0 at root 3, item 2 at
        /// root 0, item 3 at root 2 and item 1 unmoved.
        /// </summary>
        public void Animate(Action onComplete)
        {
            if (sequence != null)
                sequence.Kill();
            sequence = DG.Tweening.DOTween.Sequence();

            sequence.AppendInterval(0.2f);
            sequence.AppendCallback(() => 
            {
                foreach (RectTransform part in roots)
                {
                    part.gameObject.SetActive(true);
                }
            });
            sequence.AppendInterval(1f);

            // first
            sequence.AppendCallback(() => { audioController.PlaySound("Grab item"); });
            sequence.Append(items[0].DOScale(1.15f, 0.1f));
            sequence.Join(items[2].DOScale(1.15f, 0.1f));
            sequence.Append(items[0].DOMove(roots[2].position, movingDuration));
            sequence.Join(items[2].DOMove(roots[0].position, movingDuration));
            sequence.AppendCallback(() => { audioController.PlaySound("Drop item"); });
            sequence.Append(items[0].DOScale(1f, 0.1f));
            sequence.Append(items[2].DOScale(1f, 0.1f));

            // second
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() => { audioController.PlaySound("Grab item"); });
            sequence.Append(items[0].DOScale(1.15f, 0.1f));
            sequence.Join(items[3].DOScale(1.15f, 0.1f));
            sequence.Append(items[0].DOMove(roots[3].position, movingDuration));
            sequence.Join(items[3].DOMove(roots[2].position, movingDuration));
            sequence.AppendCallback(() => { audioController.PlaySound("Drop item"); });
            sequence.Append(items[0].DOScale(1f, 0.1f));
            sequence.Append(items[3].DOScale(1f, 0.1f));

            // onComplete runs before the canvas is hidden and the GameObject deactivated, so the
            // callback still sees this object active.
            sequence.AppendCallback(() => 
            {
                onComplete?.Invoke();
                SetUIDragAndMatchAnswersCanvasAlpha(0);
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Every label switches to the alternate font when the text has superscript or subscript,
        /// and back to the default otherwise.
        /// </summary>
        private void SetFont(bool containsSuperscriptOrSubscript)
        {
            foreach (TMP_Text label in labels)
            {
                label.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
            }
        }

        public void SetUIDragAndMatchAnswersCanvasAlpha(float value)
        {
            uiDragAndMatchAnswersCanvasGroup.alpha = value;
        }

        private void OnDestroy()
        {
            if (sequence != null)
                sequence.Kill();
        }
    }
}
