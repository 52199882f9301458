/*
 * Hides every ring indicator in the list, or plays one of them chosen by its position.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;
using I2.Loc;


namespace Meldaren.UI
{
	public class UIRingsWonAnimation: MonoBehaviour
	{
		[SerializeField]
		private List<UIRingWonAnimation> rings;

		public void Hide() 
		{
			foreach(var ring in this.rings)
			{
				ring.Hide();
			}
		}

		
		/// <summary>
		/// index is one-based, so Play(1) plays the first ring in the list.
		/// </summary>
		public void Play(int index)
		{
			this.rings[index - 1].Play();
		}
    }
}
