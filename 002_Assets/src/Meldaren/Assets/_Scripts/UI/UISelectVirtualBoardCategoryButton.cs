/*
 * Board tile that carries an index, a category and a type, pulses while active and reports taps.
 * An active tap deactivates the tile and reports the index, category Id, type name and ring colour
 * through OnCategorySelected. Taps on an inactive tile raise OnTapped instead. Ring-type tiles
 * also pulse a separate ring button.
 */
using System;
using DG.Tweening;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class UISelectVirtualBoardCategoryButton: MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Returns -1 when Init gave no category.
		/// </summary>
		public int CategoryId
		{
			get
			{
				if(this.categoryData == null)
				{
					return -1;
				}
				
				return this.categoryData.Id;
			}
		}

		[HideInInspector]
		public int indexId;
		public VirtualBoardData.BoardType Type;
		public Color32 color;
		public string ringColor;

		protected CategoryData categoryData;

		public RectTransform Rect;

		[SerializeField]
		private RectTransform tapArea;

		[SerializeField]
		private Image frame;
		[SerializeField]
		private Image ringButton;
		public RectTransform geniusRoot;
		
		private Tween tween;
		
		private Tween ringButtonTween;
		public Action<int, int, string, string> OnCategorySelected;
		public Action OnTapped;


		private bool isActive;
		private bool isRing;

		/// <summary>
		/// Type must be set before this call, because isRing is computed from it here.
		/// </summary>
		public virtual void Init(int index, CategoryData data)
		{
			this.indexId = index;
			this.categoryData = data;
			isRing = IsRing();
			
			var c = this.frame.color;
			c.a = 0f;
			this.frame.color = c;
		}
		
		
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!this.isActive)
			{
				this.OnTapped?.Invoke();
				return;
			}
			
			int id = this.categoryData != null ? this.categoryData.Id : -1;
			
			// Cleared before reporting, so a second tap raises OnTapped instead of selecting
			// again.
			this.isActive = false;
			
			this.OnCategorySelected?.Invoke(this.indexId, id, this.Type.ToString(), this.ringColor);
		}
		
		
		/// <summary>
		/// With isAnimate false, the tile gets no pulse and its frame and ring button are cleared,
		/// whatever isActive is.
		/// </summary>
		public void SetState(bool isActive, bool isAnimate, bool isRingActive = false)
		{
			this.isActive = isActive;
			
			if(isAnimate)
			{
				this.AnimateActive(isRingActive);
			}
			else
			{
				KillAnimation();
			}
		}


		private void AnimateActive(bool isRingActive)
		{
			if(this.tween != null)
			{
				this.tween.Kill();
			}

			if (this.isRing)
			{
				if (this.ringButton != null)
				{
					this.ringButton.gameObject.SetActive(true);
					var cc = this.ringButton.color;
					cc.a = 0f;
					this.ringButton.color = cc;
					// Alpha is reset to 0 first, so the 0.35s yoyo starts from invisible.
					this.ringButtonTween = this.ringButton.DOFade(1f, 0.35f).SetLoops(-1, LoopType.Yoyo);
					
				}
				
				this.tween = this.frame.DOFade(1f, 0.35f).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				// In this branch isRing is false, so the frame pulses up to 0.65 when isRingActive
				// is set and up to 1 otherwise.
				var f = isRingActive && !isRing ? 0.65f : 1f;
				this.tween = this.frame.DOFade(f, 0.7f).SetLoops(-1, LoopType.Yoyo);
			}
			
		}


		public void KillAnimation()
		{
			if(this.tween != null)
			{
				this.tween.Kill();
			}

			if (this.ringButtonTween != null)
			{
				this.ringButtonTween.Kill();
			}
			
			var c = this.frame.color;
			c.a = 0f;
			this.frame.color = c;

			if (this.ringButton != null)
			{
				this.ringButton.gameObject.SetActive(false);
				var cc = this.ringButton.color;
				cc.a = 0f;
				this.ringButton.color = cc;
			}
		}
		
		
		/// <summary>
		/// Restores the default state: inactive, unanimated, unscaled, with the enlarged tap area
		/// hidden.
		/// </summary>
		public void Reset()
		{
			this.SetState(false, false);
			this.Rect.localScale = Vector3.one;
			this.tapArea.localScale = Vector3.one;
			this.tapArea.gameObject.SetActive(false);
		}

		
		/// <summary>
		/// A scaleFactor of 2 doubles the tap area on both axes.
		/// </summary>
		public void EnableLargerTapArea(int scaleFactor)
		{
			this.tapArea.localScale = new Vector2(scaleFactor, scaleFactor);
			this.tapArea.gameObject.SetActive(true);
		}


		/// <summary>
		/// Six board types count as rings, and every other type returns false.
		/// </summary>
		private bool IsRing()
		{
			if(this.Type != VirtualBoardData.BoardType.pink 
			   && this.Type != VirtualBoardData.BoardType.red_white 
			   && this.Type != VirtualBoardData.BoardType.rainbow
			   && this.Type != VirtualBoardData.BoardType.orange_black
			   && this.Type != VirtualBoardData.BoardType.yellow_purple_green 
			   && this.Type != VirtualBoardData.BoardType.blue_red_black)
			{
				return false;
			}
			return true;
		}
	}
}
