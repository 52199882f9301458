/*
 * Category button that loads the category's remote image, shows its name and reports clicks
 * through OnCategorySelected. Clicks pass only while isActive is set (normally by SetState) and
 * interaction is enabled. Becoming active also starts a looping frame pulse. The button owns a
 * resized texture copy and destroys it when it is replaced or when the button is destroyed.
 */
using System;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class UISelectCategoryButton: MonoBehaviour, IPointerClickHandler
	{
		public CategoriesController CategoriesController;

		public Action<CategoryData> OnCategorySelected;
		public RawImage CategoryImage;
		public TMP_Text CategoryName;
		public Image Frame;
		public Button CategoryButton;
		public CanvasGroup ButtonCanvasGroup;
		public bool UpdateCategoryImage;
		public bool UpdateCategoryColor;

		protected CategoryData categoryData;
		private int buttonThumbnailBigSize = 512;
		private Texture loadedTexture;
		protected bool enableInteraction = true;

		private Tween pulse;
		public bool IsVirtualBoardButton;

		public bool isActive;

		/// <summary>
		/// The Id check must read the old categoryData before the line below overwrites it, so
		/// re-initialising with the same category skips the download. The callback destroys any
		/// previous copy, keeps a copy resized to 512 and destroys the downloaded texture.
		/// </summary>
		public virtual void Init(CategoryData data)
		{
			if (UpdateCategoryImage)
			{
				if (this.categoryData == null || this.categoryData.Id != data.Id)
				{
					StartCoroutine(ExtenssionMethods.GetRemoteTexture(data.ButtonImagePath, delegate(Texture2D texture)
					{
						if (texture != null)
						{
							if (this.loadedTexture != null)
							{
								Destroy(this.loadedTexture);
							}
							this.loadedTexture = texture.ResizedCopy(this.buttonThumbnailBigSize);
							CategoryImage.texture = this.loadedTexture;
							CategoryImage.texture.name = "Loaded_From_UISelectCategoryButton_" + data.ButtonImagePath;
							Destroy(texture);
						}
					}));
				}
			}

			if (UpdateCategoryColor)
			{
				CategoryImage.color = data.CategoryColor;
			}


			this.categoryData = data;
			this.CategoryName.text = this.categoryData.Category;

			if (this.Frame != null)
			{
				// A zero-duration fade hides the frame at once.
				this.Frame.DOFade(0f, 0f);
			}
			
		}
		
		
		/// <summary>
		/// Needs Init to have run first.
		/// </summary>
		public virtual bool IsCategoryButton(CategoryData data)
		{
			return this.categoryData.Id == data.Id;
		}
		
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!isActive) return;

			if (this.enableInteraction)
			{
				this.OnCategorySelected?.Invoke(this.categoryData);
			}
		}

		/// <summary>
		/// Virtual board buttons dim to 0.4 alpha when inactive, and the pulse follows the active
		/// state.
		/// </summary>
		public void SetState(bool isActive)
		{
			this.isActive = isActive;
			this.CategoryButton.interactable = isActive;
			if (IsVirtualBoardButton)
			{
				this.ButtonCanvasGroup.alpha = isActive ? 1.0f : 0.4f;
			}
			
			
			if(this.isActive)
			{
				this.EnablePulse();
			}
			else
			{
				this.DisablePulse();
			}
		}

		
		public void EnablePulse()
		{
			if(this.pulse != null)
			{
				this.pulse.Kill();
			}

			// Kills the previous pulse so tweens don't stack. The frame fades to full over 1s and
			// back, looping forever.
			this.pulse = this.Frame.DOFade(1f, 1f).SetLoops(-1, LoopType.Yoyo);
		}
		
		
		public void DisablePulse()
		{
			if(this.pulse != null)
			{
				this.pulse.Kill();
			}

			// Stored as the pulse so the next Kill stops it.
			this.pulse = this.Frame.DOFade(0f, 0f);
		}


		public void EnableInteraction()
		{
			this.enableInteraction = true;
		}


		public void DisableInteraction()
		{
			this.enableInteraction = false;
		}


		/// <summary>
		/// The Button stays interactable, but clicks are still ignored until SetState makes it
		/// active.
		/// </summary>
		public void Reset()
		{
			this.isActive = false;
			this.DisablePulse();
			this.CategoryButton.interactable = true;
		}


		private void OnDestroy()
		{
			if (this.loadedTexture != null)
			{
				Destroy(this.loadedTexture);
			}
		}
	}
}
