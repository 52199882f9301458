/*
 * Forwards a slider-range question's UI actions to RingSliderRangeModel: the extra-time and skip
 * assists, slider moves and submission. Each action is blocked with NotYourTurnView when an
 * assigned PhotonController disallows clicks. It reaches the model only when there is no
 * PhotonController or this client's host is active. The player id comes from GameModel's current
 * player, or is fixed when GameModel is unset.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class RingSliderRangeController : MonoBehaviour
    {
        public GameModel GameModel;
        public RingSliderRangeModel RingSliderRangeModel;
        public PhotonController PhotonController;

        /// <summary>
        /// Question filling and Reset call the model directly, with no turn or host check.
        /// </summary>
        public void PopulatedQuestion()
        {
            RingSliderRangeModel.PopulatedQuestion();
        }

        public void SelectExtraTimeAssist()
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }
            // A client allowed to click but not hosting stops here.
            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingSliderRangeModel.SelectExtraTimeAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    // With no GameModel the id is 1000 in the Unity editor and 1 in a build.
                    RingSliderRangeModel.SelectExtraTimeAssist(Application.isEditor ? 1000 : 1);
                }
            }
        }

        public void SelectSkipAssist()
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }

            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingSliderRangeModel.SelectSkipAssist(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSliderRangeModel.SelectSkipAssist(Application.isEditor ? 1000 : 1);
                }
            }
        }

        /// <summary>
        /// Every slider change is gated, so while clicks are disallowed each change shows
        /// NotYourTurnView again and no value reaches the model.
        /// </summary>
        public void UpdateSliderValue(float value)
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }


            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingSliderRangeModel.UpdateSliderValue(GameModel.GameData.CurrentPlayer.UserId, value);
                }
                else
                {
                    RingSliderRangeModel.UpdateSliderValue(Application.isEditor ? 1000 : 1, value);
                }
            }
        }

        /// <summary>
        /// Submission uses the same gates as the other actions.
        /// </summary>
        public void SubmitAnswer()
        {
            if (PhotonController != null)
            {
                if (!PhotonController.IsClickAllowed)
                {
                    NotYourTurnView.Instance.Show();
                    return;
                }
            }

            if (PhotonController == null || PhotonController.IsHostActive)
            {
                if (GameModel != null)
                {
                    RingSliderRangeModel.SubmitAnswer(GameModel.GameData.CurrentPlayer.UserId);
                }
                else
                {
                    RingSliderRangeModel.SubmitAnswer(Application.isEditor ? 1000 : 1);
                }
            }
        }

        public void Reset()
        {
            RingSliderRangeModel.Reset();
        }
    }
}
