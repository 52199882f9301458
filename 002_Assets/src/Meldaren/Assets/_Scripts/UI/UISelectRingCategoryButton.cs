/*
 * Ring variant of the category button. Clicks skip the base active check and report the category
 * together with this button's Color. Each Init greys the button out and stops its raycasts if the
 * current player has already collected a ring of that colour.
 */
using System;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class UISelectRingCategoryButton: UISelectCategoryButton
	{
		public GameModel GameModel;
		public Action<CategoryData, string> OnRingCategorySelected;
		public string Color;
		public CanvasGroup CanvasGroup;

		public override void Init(CategoryData data)
		{
			base.Init(data);

			SetInteractivity();
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (this.enableInteraction)
			{
				this.OnRingCategorySelected?.Invoke(this.categoryData, this.Color);
			}
		}

		
		private void SetInteractivity()
		{
			if(this.GameModel.GameData.CurrentPlayer.CollectedRings.FindIndex(i => i.Color == Color) != -1)
			{
				// With raycasts blocked off, clicks never reach OnPointerClick.
				this.CanvasGroup.alpha = 0.35f;
				this.CanvasGroup.blocksRaycasts = false;
			}
			else
			{
				this.CanvasGroup.alpha = 1f;
				this.CanvasGroup.blocksRaycasts = true;
			}
		}
	}
}
