/*
 * Shows one labelled mark on a scale. Init stores the text, flattens the line vertically and
 * shrinks the label to nothing. Animate grows both back to full size and plays a sound, then
 * returns the sequence so the caller can nest or delay it.
 */
using System;
using DG.Tweening;
using Meldaren.Controllers;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
	public class UIScaleMeter: MonoBehaviour,IListCell
	{
		[SerializeField]
		private AudioController audioController;
		
		private string amount;
		[SerializeField]
		private TMP_Text scaleAmount;
		[SerializeField]
		private RectTransform amountRect;
		[SerializeField]
		private RectTransform line;
		
		
		public void Init(object data)
		{
			this.amount = (string) data;
			this.scaleAmount.text = this.amount;
			this.line.localScale = new Vector3(1f, 0f);
			this.amountRect.localScale = Vector3.zero;
		}
		
		
		public Type GetDataType()
		{
			return typeof(string);
		}

		
		private Sequence sequnce;
		/// <summary>
		/// Kills any running sequence so repeated calls don't stack. The label starts 0.15s after
		/// the line, so both finish by 0.4s.
		/// </summary>
		public Sequence Animate()
		{
			if (this.sequnce != null)
			{
				this.sequnce.Kill();
			}
			
			this.sequnce = DOTween.Sequence();
			
			this.sequnce.
				Append(this.line.DOScale(Vector3.one, 0.25f).OnComplete(() =>
				{
					this.audioController.PlaySound("Slider value popup");
				}));
			
			this.sequnce.
				Join(this.amountRect.DOScale(Vector3.one, 0.25f).SetDelay(0.15f).SetEase(Ease.OutBack));

			return this.sequnce;
		}
	}
}
