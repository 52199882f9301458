/*
 * Plays a dice roll on screen and closes itself when the roll is finished. Before the view shows,
 * it subscribes to dice and Photon events, shows the sprite for the current result and asks the
 * controller to update it; once the view has appeared, it asks the controller to start the roll.
 * The model's roll-updated event builds a DOTween sequence that plays a sound, triggers the
 * animator and, two seconds later, ends the roll. The ended event resets the animator and
 * completes the roll, and the completed event performs the Close segue. Leaving the room, a
 * disconnect or a host change kills the sequence and closes at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Febucci.UI;
using Meldaren.Models;
using Meldaren.Controllers;
using System.Collections.Generic;
using UIToolkit.UI;

namespace Meldaren.UI
{
    public class RollADiceView : UIView
    {
        public DiceModel DiceModel;
        public DiceController DiceController;
        public PhotonModel PhotonModel;
        public AudioController AudioController;

        public Animator DiceAnim;
        public UISegue Close;

        /// <summary>
        /// The running roll sequence, kept so that a new roll or an exit event can kill it first.
        /// </summary>
        Sequence sequence;

        /// <summary>
        /// Indexed directly by DiceController.Result, so it needs an entry for every result value
        /// the controller can produce.
        /// </summary>
        [SerializeField]
        List<Sprite> diceResults;
        [SerializeField]
        Image dice;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            DiceModel.OnRollADiceUpdated += RollADiceUpdated;
            DiceModel.OnRollADiceEnded += RollADiceEnded;
            DiceModel.OnRollADiceCompleted += RollADiceCompleted;

            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected += OnServerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent += OnHostPlayerUpdatedEvent;
            // The sprite is set before UpdateDiceResult runs, so it shows the result held at that
            // moment.
            dice.sprite = diceResults[DiceController.Result];
            DiceController.UpdateDiceResult();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            DiceController.UpdateRollADice();
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            DiceModel.OnRollADiceUpdated -= RollADiceUpdated;
            DiceModel.OnRollADiceEnded -= RollADiceEnded;
            DiceModel.OnRollADiceCompleted -= RollADiceCompleted;

            PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected -= OnServerDisconnected;
            PhotonModel.OnHostPlayerUpdatedEvent -= OnHostPlayerUpdatedEvent;

            // The animator stays off until RollADice enables it again.
            DiceAnim.enabled = false;
        }

        private void RollADiceUpdated()
        {
            RollADice(DiceController.Result);
        }

        public void RollADice(int number)
        {
            // Kill(false) stops the previous roll without completing it, so its pending
            // EndRollADice callback does not fire.
            if (sequence != null) sequence.Kill(false);

            sequence = DOTween.Sequence();

            sequence.AppendCallback(() =>
            {
                AudioController.PlaySound("Dice");
            });
            sequence.AppendCallback(() =>
            {
                // The trigger name is built from the number, so a 3 fires "Dice3"; the animator
                // needs one trigger per possible result.
                DiceAnim.SetTrigger("Dice" + number);
                DiceAnim.enabled = true;
            });
            // Gives the dice animation two seconds to play before the roll is ended.
            sequence.AppendInterval(2);
            sequence.AppendCallback(() =>
            {
                DiceController.EndRollADice();
            });
        }

        private void RollADiceEnded()
        {
            // Rebind plus Update(0) puts the animator back into its default pose before it is
            // disabled, so the next roll starts from a clean state.
            DiceAnim.Rebind();
            DiceAnim.Update(0);
            DiceAnim.enabled = false;
            DiceController.CompleteRollADice();
        }

        private void RollADiceCompleted()
        {
            Close.Perform();
        }

        private void OnLeftRoomSuccessEvent()
        {
            // Exit events stop the roll without completing it and close the view directly.
            if (sequence != null) sequence.Kill(false);
            RollADiceCompleted();
        }

        private void OnServerDisconnected(Photon.Realtime.DisconnectCause cause)
        {
            if (sequence != null) sequence.Kill(false);
            RollADiceCompleted();
        }

        void OnHostPlayerUpdatedEvent(bool status, bool isGameStart)
        {
            Debug.Log("OnHostPlayerUpdatedEvent");
            if (sequence != null) sequence.Kill(false);
            RollADiceCompleted();
        }
    }
}
