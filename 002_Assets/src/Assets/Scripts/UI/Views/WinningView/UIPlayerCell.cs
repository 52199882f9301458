/*
 * Shows one player's stats in editable fields and writes edited values back. Init fills the name,
 * points, ring count, correct answers and questions played from the Player it is given. The set
 * button parses the fields back into that stored player data and passes it to OnSelected.
 */
using Meldaren.Data;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
	public class UIPlayerCell : MonoBehaviour, IListCell
	{
		public TMP_Text PlayerName;
		public TMP_InputField PointsInput;
		public TMP_InputField RingsInput;
		public TMP_InputField CorrectAnswerInput;
		public TMP_InputField TotalQuestionsPlayedInput;

		private Player playerData;

		public Action<Player> OnSelected;

		public void Init(object data)
		{
			playerData = (Player)data;
			PlayerName.text = playerData.Name;
			PointsInput.text = playerData.CollectedPoints.ToString();
			RingsInput.text = playerData.CollectedRings.Count.ToString();
			CorrectAnswerInput.text = playerData.CorrectAnswers.ToString();
			TotalQuestionsPlayedInput.text = playerData.QuestionsPlayed.ToString();
		}

		public Type GetDataType()
		{
			return typeof(Player);
		}

		public void ButtonSetPlayerDataTapped()
		{
			playerData.CollectedPoints = int.Parse(PointsInput.text);
			playerData.CollectedRings = SetRings();
			playerData.CorrectAnswers = int.Parse(CorrectAnswerInput.text);
			playerData.QuestionsPlayed = int.Parse(TotalQuestionsPlayedInput.text);
			OnSelected?.Invoke(playerData);
		}

		/// <summary>
		/// Rebuilds the ring list to match the typed count. When the count grows, up to six,
		/// existing rings are kept and new ones take the first unused colours from the fixed list:
		/// holding Green and Blue with a count of 4 gives Green, Blue, Orange, Purple. A count at
		/// or below the current size keeps the first that many rings. A count above six that is
		/// also above the current size returns an empty list.
		/// </summary>
		private List<Ring> SetRings()
		{
			var ringCount = int.Parse(RingsInput.text);
			List<string> allColor = new List<string> { "Green", "Orange", "Blue", "Purple", "Red", "Yellow" };
			List<Ring> newRings = new List<Ring>();
			if (ringCount > playerData.CollectedRings.Count && ringCount <= 6)
			{
				for (int i = 0; i < playerData.CollectedRings.Count; i++)
				{
					newRings.Add(playerData.CollectedRings[i]);
					allColor.Remove(playerData.CollectedRings[i].Color);
				}
				for (int i = 0; i < ringCount - playerData.CollectedRings.Count; i++)
				{
					newRings.Add(new Ring() { Color = allColor[0] });
					allColor.RemoveAt(0);
				}
			}
			else if (ringCount <= playerData.CollectedRings.Count)
			{
				for (int i = 0; i < ringCount; i++)
				{
					newRings.Add(playerData.CollectedRings[i]);
				}
			}
			return newRings;
		}
	}
}
