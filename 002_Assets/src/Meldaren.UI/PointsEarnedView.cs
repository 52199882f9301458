/*
 * Plays a full-screen "points earned" overlay: it fades in, counts a total up in steps of 5, fades
 * out and then calls back. A static field keeps the single instance, and only one sequence runs at
 * a time, because each Animate or Reset kills the previous one.
 */
using DG.Tweening;

using TMPro;
using UnityEngine;

using UIToolkit.UI;

using System;

using Meldaren.Controllers;

namespace Meldaren.UI
{
    public class PointsEarnedView : UIView
    {
        public static PointsEarnedView Instance;

        public AudioController AudioController;

        public CanvasGroup Tint;
        public CanvasGroup CanvasGroup;
        public TMP_Text Amount;
        public TMP_Text Title;

        private Sequence animation;

        /// <summary>
        /// Starts hidden by running the disappear steps at once. The amount text is scaled to zero
        /// so its pop-in has something to grow from.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            Instance = this;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();

            Amount.DOScale(0, 0);
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            Tint.alpha = 0;
            Title.alpha = 0;
            Amount.DOScale(0, 0);
            CanvasGroup.alpha = 1;
        }

        /// <summary>
        /// The timeline is: a 1 s wait, the tint and title fade in, the sound plays and the amount
        /// pops in, then one step per 5 points spread over 1.5 s, a 1 s hold, a 1 s fade-out, and
        /// finally hide and onComplete. For 50 points that is 10 steps of 0.15 s each.
        /// </summary>
        public void Animate(int amount, Action onComplete)
        {
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();

            int iterations = amount / 5;
            float iterationTime = 1.5f / iterations;
            int points = 0;

            if (animation != null)
            {
                animation.Kill();
            }

            animation = DOTween.Sequence();
                animation.AppendInterval(1f);
                animation.Append(Tint.DOFade(1f, 0.35f));
                animation.Join(Title.DOFade(1f, 0.35f).SetDelay(0.2f));
                animation.AppendCallback(
                    () =>
                    {
                        AudioController.PlaySound("Score Gain");
                        Amount.DOScale(1f, 2.5f).SetEase(Ease.OutBack);
                    }
                );

                for (int i = 0; i < iterations; i++)
                {
                    animation.AppendCallback(
                        () =>
                        {
                            // points is a captured local shared by all the step callbacks, so each
                            // step adds to the same running total.
                            points += 5;
                            Amount.text = "+" + points.ToString();
                        }
                    );
                    
                    animation.AppendInterval(iterationTime);
                }

                animation.AppendInterval(1f);
                animation.Append(CanvasGroup.DOFade(0f, 1f));

                animation.AppendCallback(
                    () =>
                    {
                        Amount.DOScale(0, 0);
                        ViewWillDissappear();
                        SetVisible(false);
                        ViewDisappeared();

                        onComplete?.Invoke();
                    }
                );
        }

        /// <summary>
        /// Does nothing if no animation was ever started. Killing the sequence skips its final
        /// callback, so onComplete is not called.
        /// </summary>
        public void Reset()
        {
            if (animation != null)
            {
                animation.Kill();
                ViewWillDissappear();
                SetVisible(false);
                ViewDisappeared();
                Amount.DOScale(0, 0);
            }
        }
    }
}
