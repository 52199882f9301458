/*
 * Holds the row of assist icons and their separators. Init hides all of them and enables the
 * canvas. Show then reveals them one after another in a timed sequence with a sound for each
 * assist. Incoming assist data is sent to the icon whose Type matches the data's Type. The reveal
 * uses fixed indexes, so the lists need at least three assists and two separators in display
 * order.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIAssists : MonoBehaviour
    {
        [SerializeField]
        private List<UIAssist> assists;

        [SerializeField]
        private List<GameObject> separators;

        [SerializeField]
        private Canvas canvas;

        /// <summary>
        /// Kept so that a new Show call can kill a reveal that is still running.
        /// </summary>
        private Sequence show;

        public void Init(Player data)
        {
            foreach (UIAssist assist in assists)
            {
                // Each icon's Animator is switched on while its GameObject is hidden, so the
                // animation can start when Show activates the icon.
                assist.Init();
                assist.gameObject.SetActive(false);
            }

            foreach (GameObject separator in separators)
            {
                separator.SetActive(false);
            }

            canvas.enabled = true;
        }

        public void DisableAnimators()
        {
            foreach (UIAssist assist in assists)
            {
                assist.DisableAnimator();
            }

            foreach (GameObject separator in separators)
            {
                separator.SetActive(false);
            }
        }

        public void UpdateAssist(Assist data, bool isDisabled)
        {
            // The first icon whose Type equals data.Type receives the amount; the data's Type has
            // to match one of the serialized icons.
            assists.Find(a => a.Type == data.Type)
                .UpdateAssist(data.Amount, isDisabled);
        }

        public void Show(AudioController audioController)
        {
            // Killing the earlier sequence stops leftover callbacks from running a second time.
            if (show != null)
                show.Kill();

            show = DOTween.Sequence();

            show
                .AppendCallback(() =>
                {
                    audioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_IN);
                });

            show
                .AppendCallback(() =>
                {
                    assists[0].gameObject.SetActive(true);
                });
            
            // Timeline: at 0s the first assist appears, at 0.19s the second assist and the first
            // separator appear, and at 0.38s the second separator and the third assist appear. A
            // sound plays with each assist.
            show.AppendInterval(0.19f);

            show
                .AppendCallback(() =>
                {
                    audioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_IN);
                });

            show
                .AppendCallback(() =>
                {
                    assists[1].gameObject.SetActive(true);
                });

            show
                .AppendCallback(() =>
                {
                    separators[0].gameObject.SetActive(true);
                });

            show.AppendInterval(0.19f);

            show
                .AppendCallback(() =>
                {
                    separators[1].gameObject.SetActive(true);
                });

            show
                .AppendCallback(() =>
                {
                    audioController.PlaySound(Constants.SFX_MAIN_QUESTION_ASSIST_IN);
                });

            show
                .AppendCallback(() =>
                {
                    assists[2].gameObject.SetActive(true);
                });
        }

        public void DisableInteraction()
        {
            foreach(UIAssist assist in assists)
            {
                assist.DisableInteraction();
            }
        }

        public UIAssist GetAssist(string type)
        {
            // List.Find returns null when no icon has this type.
            return assists.Find(n=> n.Type == type);
        }
    }
}
