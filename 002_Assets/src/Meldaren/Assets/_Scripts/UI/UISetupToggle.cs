/*
 * Toggle that shows an on or off sprite with a localised label and reports clicks through
 * OnToggleSet. A click only flips IsOn and reports the new value. The visuals change only when
 * SetState is called, and SetState also rebuilds the layout at the end of the frame.
 */
using System;
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class UISetupToggle: MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private RectTransform root;
		[SerializeField]
		private TMP_Text label;
		[SerializeField]
		private Image toggleImage;
		[SerializeField]
		private Sprite onState;
		[SerializeField]
		private Sprite offState;
		
		public Action<bool> OnToggleSet;
		
		public bool IsOn;

		
		public void SetState(bool isOn)
		{
			if(isOn)
			{
				this.toggleImage.sprite = this.onState;
				this.label.text = LocalizationManager.GetTranslation(Constants.TERM_ON);
			}
			else
			{
				this.toggleImage.sprite = this.offState;
				this.label.text = LocalizationManager.GetTranslation(Constants.TERM_OFF);
			}

			this.IsOn = isOn;
			
			// Coroutines cannot start on an inactive object, so OnEnable rebuilds the layout once
			// the object becomes active.
			if (gameObject.activeInHierarchy)
			{
				this.StartCoroutine(this.FixLayout());
			}
		}

		
		public void OnPointerClick(PointerEventData eventData)
		{
			this.IsOn = !this.IsOn;
			
			this.OnToggleSet?.Invoke(this.IsOn);
		}
		
		
		private IEnumerator FixLayout()
		{
			// Waits until the end of the frame so the changed label is measured before root is
			// rebuilt.
			yield return new WaitForEndOfFrame();
	        
			LayoutRebuilder.ForceRebuildLayoutImmediate(root);
		}


		private void OnEnable()
		{
			this.StartCoroutine(this.FixLayout());
		}
	}
}
