/*
 * Drives one answer option of the ring question. It shows the answer text, reports taps, and sets
 * colours and raycast blocking for each State. Init readies the button for a new question: it
 * stores the answer, sets Default, and hides the text and the glow. InitAnimation then reveals
 * them through the animator. Callers show the result with SetState or the Animate methods. These
 * methods return DOTween sequences the caller can chain. They share one animation field, so
 * starting one kills whichever is running.
 */
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class UIRingAnswerButton : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Set by Init. AnimateWrongAnswer plays its sound through it.
        /// </summary>
        private AudioController audioController;
        [HideInInspector]
        public string answer;
        public System.Action<string> OnTapped;
        public string ButtonName;
        public TMP_Text Index;
        public TMP_Text Answer;
        public CanvasGroup CanvasGroup;
        public Image AnswerBackground;
        public Image IndexBackground;
        /// <summary>
        /// While true, OnPointerClick ignores taps. Init clears it.
        /// </summary>
        public bool IsSelected;
        public enum State
        {
            Default,
            Selected,
            Correct,
            Incorrect,
            Hidden,
            NotIntractable
        };

        [SerializeField]
        RectTransform rect = default;
        [SerializeField]
        Animator questionRevealAnimation = default;
        [SerializeField]
        CanvasGroup glow = default;

        [SerializeField]
        Color selectedTextColour = default;
        [SerializeField]
        Color defaultTextColour = default;

        [SerializeField]
        TMP_FontAsset defaultFont = default;
        [SerializeField]
        TMP_FontAsset goviaFont = default;

        /// <summary>
        /// Shared by every animation method below. Each one kills the previous sequence before
        /// building its own.
        /// </summary>
        Sequence animation;

        [Header("Button colours")]
        public Color IndexDefault;
        public Color IndexCorrect;
        public Color IndexWrong;
        public Color IndexSelected;
        public Color AnswerDefault;
        public Color AnswerCorrect;
        public Color AnswerWrong;
        public Color AnswerSelected;

        public State CurrentState;

        public void Init(string answer, bool isCorrectAnswer, bool containsSuperscriptOrSubscript, AudioController audioController = null)
        {
            this.audioController = audioController;
            IsSelected = false;
            SetState(State.Default);
            // Turns the animator back on, because DisableRevealAnimator may have turned it off for
            // the last question.
            questionRevealAnimation.enabled = true;
            if (Index != null)
            {
                // Text stays invisible until the second callback in InitAnimation sets its alpha
                // to 1.
                Index.alpha = 0;
            }
            Answer.alpha = 0;
            glow.alpha = 0;
            this.answer = answer;
            SetFont(containsSuperscriptOrSubscript);
            // Only the displayed text goes through PreventOrphans. The stored answer keeps the
            // original string.
            Answer.text = answer.PreventOrphans(Answer);
            // Debug builds tag the correct option with " (C)". Taps still send the untagged
            // answer.
            if (Debug.isDebugBuild && isCorrectAnswer)
            {
                Answer.text += " (C)";
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.IsSelected)
            {
                OnTapped?.Invoke(answer);
            }
        }

        /// <summary>
        /// Default and Selected keep raycasts on. Correct, Incorrect, Hidden and NotIntractable
        /// turn them off, so the button stops taking clicks. Hidden changes only alpha and
        /// raycasts, and leaves the colours as they were. Incorrect and NotIntractable keep the
        /// current text colour. IndexBackground is optional in every branch.
        /// </summary>
        public void SetState(State state)
        {
            if (state == State.Default)
            {
                CurrentState = State.Default;
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = true;
                if(IndexBackground != null)
                {
                    IndexBackground.color = IndexDefault;
                }

                AnswerBackground.color = AnswerDefault;
                Answer.color = defaultTextColour;
            }
            else if (state == State.Selected)
            {
                CurrentState = State.Selected;
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = true;
                if (IndexBackground != null)
                {
                    IndexBackground.color = IndexSelected;
                }

                AnswerBackground.color = AnswerSelected;
                Answer.color = selectedTextColour;
            }
            else if (state == State.Correct)
            {
                CurrentState = State.Correct;
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = false;
                if (IndexBackground != null)
                {
                    IndexBackground.color = IndexCorrect;
                }

                AnswerBackground.color = AnswerCorrect;
                Answer.color = selectedTextColour;
            }
            else if (state == State.Incorrect)
            {
                CurrentState = State.Incorrect;
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = false;
                if (IndexBackground != null)
                {
                    IndexBackground.color = IndexWrong;
                }

                AnswerBackground.color = AnswerWrong;
            }
            else if (state == State.Hidden)
            {
                CurrentState = State.Hidden;
                CanvasGroup.alpha = 0;
                CanvasGroup.blocksRaycasts = false;
            }
            else if (state == State.NotIntractable)
            {
                CurrentState = State.NotIntractable;
                CanvasGroup.alpha = 1;
                CanvasGroup.blocksRaycasts = false;
                if (IndexBackground != null)
                {
                    IndexBackground.color = IndexDefault;
                }

                AnswerBackground.color = AnswerDefault;
            }
        }

        /// <summary>
        /// The sequence is built but not returned. It starts the AnswerReveal clip and shows the
        /// text 0.2s later.
        /// </summary>
        public void InitAnimation()
        {
            animation?.Kill();
            animation = DOTween.Sequence();
            animation.AppendCallback(() =>
            {
                questionRevealAnimation.enabled = true;
                questionRevealAnimation.Play("AnswerReveal");
            });
            animation.AppendInterval(0.2f);
            animation.AppendCallback(() =>
            {
                if (Index != null)
                {
                    Index.alpha = 1;
                }
                Answer.alpha = 1;
            });
        }

        /// <summary>
        /// Flips the button edge-on in 0.25s and swaps to correct colours while it is unseen. It
        /// then flips back in 0.25s, for 0.5s in total.
        /// </summary>
        public Sequence AnimateCorrectAnswer()
        {
            animation?.Kill();
            animation = DOTween.Sequence();
            animation.Append(rect.DOLocalRotate(new Vector3(90f, 0, 0), 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(() =>
            {
                this.SetState(UIRingAnswerButton.State.Correct);
            });
            animation.Append(rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear));
            return animation;
        }

        /// <summary>
        /// Runs the same 0.5s flip into the incorrect colours, then plays the sound. The glow then
        /// fades in for 0.7s, holds for 0.2s and fades out for 0.7s, for about 2.1s in total.
        /// </summary>
        public Sequence AnimateWrongAnswer()
        {
            animation?.Kill();
            animation = DOTween.Sequence();
            animation.Append(rect.DOLocalRotate(new Vector3(90f, 0, 0), 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(() =>
            {
                this.SetState(UIRingAnswerButton.State.Incorrect);
            });
            animation.Append(rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(() =>
            {
                this.audioController.PlaySound("Ring Wrong Answer");
            });
            animation.Append(glow.DOFade(1, 0.7f));
            animation.AppendInterval(0.2f);
            animation.Append(glow.DOFade(0, 0.7f));
            return animation;
        }

        /// <summary>
        /// Flashes between default and correct colours. There are four quick cycles of 0.05s plus
        /// 0.05s (0.4s), then steps of 0.1, 0.2, 0.19 and 0.12s, which comes to about 1.01s. It
        /// ends on the correct colours. Each Join keeps the index background and text in step with
        /// the answer background.
        /// </summary>
        public Sequence AnimateDisplayCorrectAnswer()
        {
            animation?.Kill();
            animation = DOTween.Sequence();

            for (int i = 0; i < 4; i++)
            {
                animation.Append(AnswerBackground.DOColor(AnswerDefault, 0.05f));
                if (IndexBackground != null)
                {
                    animation.Join(IndexBackground.DOColor(IndexDefault, 0.05f));
                }
                animation.Join(Answer.DOColor(defaultTextColour, 0.05f));

                animation.Append(AnswerBackground.DOColor(AnswerCorrect, 0.05f));
                if (IndexBackground != null)
                {
                    animation.Join(IndexBackground.DOColor(IndexCorrect, 0.05f));
                }
                animation.Join(Answer.DOColor(selectedTextColour, 0.05f));
            }

            animation.Append(AnswerBackground.DOColor(AnswerDefault, 0.1f));
            if (IndexBackground != null)
            {
                animation.Join(IndexBackground.DOColor(IndexDefault, 0.1f));
            }
            animation.Join(Answer.DOColor(defaultTextColour, 0.1f));

            animation.Append(AnswerBackground.DOColor(AnswerCorrect, 0.2f));
            if (IndexBackground != null)
            {
                animation.Join(IndexBackground.DOColor(IndexCorrect, 0.2f));
            }
            animation.Join(Answer.DOColor(selectedTextColour, 0.2f));

            animation.Append(AnswerBackground.DOColor(AnswerDefault, 0.19f));
            if (IndexBackground != null)
            {
                animation.Join(IndexBackground.DOColor(IndexDefault, 0.19f));
            }
            animation.Join(Answer.DOColor(defaultTextColour, 0.19f));

            animation.Append(AnswerBackground.DOColor(AnswerCorrect, 0.12f));
            if (IndexBackground != null)
            {
                animation.Join(IndexBackground.DOColor(IndexCorrect, 0.12f));
            }
            animation.Join(Answer.DOColor(selectedTextColour, 0.12f));

            return animation;
        }

        /// <summary>
        /// Init and InitAnimation both turn the animator back on.
        /// </summary>
        public void DisableRevealAnimator()
        {
            questionRevealAnimation.enabled = false;
        }

        /// <summary>
        /// Uses the alternate font when the answer contains superscript or subscript.
        /// </summary>
        private void SetFont(bool containsSuperscriptOrSubscript)
        {
            Answer.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
        }

        private void OnDestroy()
        {
            animation?.Kill();
        }
    }

}
