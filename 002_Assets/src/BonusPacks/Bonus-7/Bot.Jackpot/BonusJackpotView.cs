/*
 * Drives the jackpot bonus screen from the model's events, subscribing on appear and unsubscribing
 * on disappear. It sets up one UIReel per reel entry and hands spins to the controller. It moves
 * the reels as the model reports positions and shows the win or the lose overlay. After a fixed
 * delay it asks the model to complete, and the model's OnCompleted closes the view.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using TMPro;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.Bonuses.Jackpot
{
    public class BonusJackpotView : UIView
    {
        public BonusJackpotModel BonusJackpotModel;
        public BonusJackpotController BonusJackpotController;
        public AudioController AudioController;

        [SerializeField] private List<UIReel> reels;
        [SerializeField] private UIList rewardSymbols;
        [SerializeField] private GameObject spinButton;
        [SerializeField] private TMP_Text resultLabel;
        [SerializeField] private GameObject loseOverlay;

        public UISegue SegueClose;

        private const float END_DELAY = 3;
        private Sequence endBonusAnimation;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            // Hides the view this one was entered from, so a source view must be passed.
            sourceView.SetVisible(false);

            BonusJackpotModel.OnReelsPositionUpdated += UpdateReelPositions;
            BonusJackpotModel.OnBonusGameStarted += OnBonusGameStarted;
            BonusJackpotModel.OnBonusGameEnded += OnBonusGameEnded;
            BonusJackpotModel.OnCompleted += OnCompleted;

            // reels and GameData.Reels are paired by index, so the model needs at least as many
            // reel entries as there are UIReels.
            for (int i = 0; i < reels.Count; i++)
            {
                reels[i].Init(BonusJackpotModel.GameData.Reels[i]);
            }

            rewardSymbols.Populate(new ArrayList(BonusJackpotModel.GetRewards), false);
            spinButton.SetActive(true);
            resultLabel.text = string.Empty;
            loseOverlay.SetActive(false);
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            BonusJackpotModel.OnReelsPositionUpdated -= UpdateReelPositions;
            BonusJackpotModel.OnBonusGameStarted -= OnBonusGameStarted;
            BonusJackpotModel.OnBonusGameEnded -= OnBonusGameEnded;
            BonusJackpotModel.OnCompleted -= OnCompleted;

            // Killing the pending end sequence keeps CompleteBonus from firing after the view has
            // gone.
            endBonusAnimation?.Kill();
        }

        public void ButtonSpinTapped()
        {
            AudioController.PlaySound(Constants.SFX_JACKPOT_SPIN_BUTTON_TAPPED);
            BonusJackpotController.StartSpin();
        }

        private void OnBonusGameStarted()
        {
            AudioController.PlaySound(Constants.SFX_JACKPOT_SPIN);
            spinButton.SetActive(false);
        }

        private void UpdateReelPositions()
        {
            for (int i = 0; i < reels.Count; i++)
            {
                // Each update reads every reel's normalised position afresh from the model.
                reels[i].UpdateReelPosition(BonusJackpotModel.GameData.Reels[i].NormalisedPosition);
            }
        }

        private void OnBonusGameEnded()
        {
            var result = BonusJackpotModel.GameData.Result;

            // A null result means the spin won nothing.
            if (result != null)
            {
                AudioController.PlaySound(result.IsJackpot ? Constants.SFX_JACKPOT_JACKPOT : Constants.SFX_JACKPOT_WIN);
                resultLabel.text = result.Reward + " " + LocalizationManager.GetTranslation(Constants.TERM_POINTS);
            }
            else
            {
                loseOverlay.SetActive(true);
            }

            // The result stays on screen for END_DELAY (3 s) before CompleteBonus. The view then
            // waits for OnCompleted to stop all sounds and close.
            endBonusAnimation = DOTween.Sequence();
            endBonusAnimation.AppendInterval(END_DELAY);
            endBonusAnimation.AppendCallback(() =>
            {
                BonusJackpotModel.CompleteBonus();
            });
        }

        private void OnCompleted()
        {
            AudioController.StopAllSounds();
            SegueClose.Perform();
        }
    }
}
