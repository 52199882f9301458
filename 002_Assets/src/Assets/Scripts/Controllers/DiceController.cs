/*
 * Acts as a thin front for DiceModel. It initialises the dice when the Photon game starts, passing
 * whether this client is host, and forwards each stage of a dice roll to the model. Result and
 * State read straight from the model.
 */
using UnityEngine;

namespace Meldaren.Controllers
{
	public class DiceController : MonoBehaviour
	{
		public Meldaren.Models.DiceModel DiceModel;
		public Meldaren.Models.PhotonModel PhotonModel;
		public PhotonController PhotonController;
		public Meldaren.Models.GameModel GameModel;
		public int Result
		{
			get => DiceModel.Result;
		}
		public Meldaren.Data.DiceData.DiceState State
		{
			get => DiceModel.State;
		}

		//----------------------------------------------------------------------------------------------
		// UnityEngine Methods
		//----------------------------------------------------------------------------------------------

		private void Start()
		{
			// This subscription is removed in OnDestroy, so the Photon model does not call a
			// destroyed controller.
			PhotonModel.StartGameEvent += StartGameEvent;
		}

		//----------------------------------------------------------------------------------------------
		// Actions
		//----------------------------------------------------------------------------------------------

		private void StartGameEvent()
		{
			DiceModel.InitDice(PhotonModel.IsHost);
		}

		//----------------------------------------------------------------------------------------------
		// Public Methods
		//----------------------------------------------------------------------------------------------

		public void InitRollADice()
		{
			// Reads the current player's UserId, so GameData and its CurrentPlayer must be set
			// before a roll starts.
			DiceModel.InitRollADice(PhotonModel.IsHost, GameModel.GameData.CurrentPlayer.UserId);
		}

		public void UpdateDiceResult()
		{
			DiceModel.UpdateDiceResult();
		}

		public void UpdateRollADice()
		{
			DiceModel.UpdateRollADice();
		}

		public void EndRollADice()
		{
			DiceModel.EndRollADice();
		}

		public void CompleteRollADice()
		{
			DiceModel.CompleteRollADice();
		}

		/// <summary>
		/// Reset the dice result
		/// </summary>
		public void ResetDiceResult()
		{
			// GameController calls this at turn end, on continued turns and at new rounds, so the
			// last result does not carry into the next turn.
			DiceModel.ResetRollADiceResult();
		}

		//----------------------------------------------------------------------------------------------
		// MonoBehaviour Methods
		//----------------------------------------------------------------------------------------------

		private void OnDestroy()
		{
			PhotonModel.StartGameEvent -= StartGameEvent;
		}

	}
}
