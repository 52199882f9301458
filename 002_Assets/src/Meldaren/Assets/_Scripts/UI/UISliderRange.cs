/*
 * Range slider for a numeric guess. Init builds the scale marks from the part values and gives
 * both the player's slider and an answer slider that range, and the label shows the interval
 * between parts that holds the slider value. AnimateInit reveals the marks and the handle,
 * AnimateSliderAnswer runs the answer slider to the result, and AnimateWrongAnswer flags a miss.
 * All three share one sequence field, so starting one kills any other that is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meldaren.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class UISliderRange: MonoBehaviour
	{
		private AudioController audioController;
		private PhotonController photonController;
		
		public Slider slider;
		public RectTransform rangeRect;
		public HorizontalLayoutGroup Layout;

		[SerializeField]
		private TMP_Text sliderValue;
		[SerializeField]
		private RectTransform sliderValueRect;
		[SerializeField]
		private Slider answerSlider;
		[SerializeField]
		private RectTransform answerHandleRect;
		[SerializeField]
		private TMP_Text answerValue;
		[SerializeField]
		private Image sliderFill;
		[SerializeField]
		private Image handleImage;
		[SerializeField]
		private Sprite handleDefault;
		[SerializeField]
		private Sprite handleWrong;
		[SerializeField]
		private CanvasGroup handleGlow;
		public UIList ScaleMeterList;
		[SerializeField] 
		private float answerAnimationDuration = 1f;
	    public Action<float> OnSliderValueChange;
		public RectTransform HandleRect;
		private List<double> parts;
		private float correctAnswer;
		public bool IsSelected;
		
		/// <summary>
		/// Sets the value without raising onValueChanged, then refreshes the interval label.
		/// </summary>
		public float SliderValue
		{
			set
			{
				this.slider.SetValueWithoutNotify(value);
				this.DisplaySliderValue();
			}
		}

		
		/// <summary>
		/// parts must be non-empty and ascending, because the first and last values set the slider
		/// range. Spacing divides the width evenly: a width of 600 with totalParts 6 gives 100.
		/// </summary>
		public void Init(List<double> parts, int totalParts, float correctAnswer, AudioController audioController = null, PhotonController photonController = null)
		{
			this.parts = parts;
			this.correctAnswer = correctAnswer;

			float w = this.rangeRect.rect.width;
			float spacing = w / totalParts;
			
			this.audioController = audioController;
			this.photonController = photonController;

			this.IsSelected = false;
			this.Layout.spacing = spacing;

			
			List<string> displayParts = new List<string>();
			parts.ForEach(x => displayParts.Add($"{x}"));

			// Debug builds tag the parts just below and just above the correct answer with (C). An
			// answer equal to a part tags that part twice.
			if(Debug.isDebugBuild)
			{
				double pr = parts.LastOrDefault(x => x <= correctAnswer);
				var idx = parts.FindIndex(x => x == pr);
				displayParts[idx] += "\n(C)";
				double n = parts.FirstOrDefault(x => x >= correctAnswer);
				var idh = parts.FindIndex(x => x == n);
				displayParts[idh] += "\n(C)";
			}
			
			this.ScaleMeterList.Populate(new ArrayList(displayParts), false);
			
			
			this.slider.minValue = (float) parts[0];
			this.slider.maxValue = (float) parts[^1];
			this.slider.value = this.slider.minValue;
			// Both handles start hidden at zero scale; AnimateInit and AnimateSliderAnswer bring
			// them back to full size.
			this.HandleRect.localScale = Vector3.zero;
			
			this.answerSlider.minValue = (float) parts[0];
			this.answerSlider.maxValue = (float) parts[^1];
			this.answerSlider.value = this.answerSlider.minValue;
			this.answerHandleRect.localScale = Vector3.zero;
			this.answerValue.text = correctAnswer.ToString();
			
			this.answerSlider.gameObject.SetActive(false);
			this.sliderFill.enabled = true;
			this.handleGlow.alpha = 0f;
			this.handleImage.sprite = this.handleDefault;
			
			this.DisplaySliderValue();

		}
		
		
		/// <summary>
		/// Forwards changes only while IsSelected is false.
		/// </summary>
		public void OnSliderValueChanged()
		{
			if (!this.IsSelected)
			{
				this.OnSliderValueChange?.Invoke(this.slider.value);
			}
		}


		
		private void DisplaySliderValue()
		{
			// With parts 0, 10, 20, a value of 15 shows 10-20 and 10 shows 0-10. At the minimum,
			// the 0.0001 nudge gives 0-10 instead of 0-0. A value past the last part uses itself
			// as the upper bound.
			float sliderVal = this.slider.value == this.slider.minValue ? this.slider.minValue + 0.0001f : this.slider.value;
			
	        double h = this.parts.Where(x => x >= sliderVal).DefaultIfEmpty(sliderVal).First();
	        double l = this.parts.LastOrDefault(x => x < sliderVal);
	       
			this.sliderValue.text = $"{l}-{h}";
			// Without a PhotonController the slider is always interactable.
			this.slider.interactable = this.photonController == null || this.photonController.IsClickAllowed;
		}

		
		private Sequence sequence;
		public void AnimateInit(Action onComplete)
		{
			if(this.sequence != null)
			{
				this.sequence.Kill();
			}
			
			this.sequence = DOTween.Sequence();
			
			// All marks join at the start with a delay of 0.25s per index. With 4 marks, the last
			// starts at 0.75s and ends at 1.15s, and only then does the handle pop in.
			for (var i = 0; i < this.ScaleMeterList.Cells.Count; i++)
			{
				var cell = this.ScaleMeterList.Cells[i];
				var scaleMeter = cell.GetComponent<UIScaleMeter>();
				
				this.sequence.Join(scaleMeter.Animate().SetDelay(0.25f * i));
			}

			this.sequence
				.Append(this.HandleRect.DOScale(Vector3.one, 0.35f)
					.SetEase(Ease.OutBack));
	        
			this.sequence.AppendCallback(() =>
			{
				onComplete?.Invoke();
			});
		}

		
		public Sequence AnimateSliderAnswer(bool isCorrect)
		{
			this.answerSlider.gameObject.SetActive(true);

			if(this.sequence != null)
			{
				this.sequence.Kill();
			}

			// A correct guess animates to the player's value and a wrong one to the correct
			// answer; either way the label ends on the correct answer.
			float endAnswer;
			if(isCorrect)
			{
				endAnswer = this.slider.value;
			}
			else
			{
				endAnswer = this.correctAnswer;
			}

			this.sequence = DOTween.Sequence();
			this.sequence.AppendCallback(() =>
			{
				this.sliderFill.enabled = false;
				this.answerHandleRect.localScale = Vector3.one;
				this.audioController.PlaySound("Progress bar");
			});
			
			this.sequence.Join(this.answerSlider.DOValue(endAnswer, this.answerAnimationDuration)
				.OnUpdate(() =>
				{
					// While the tween runs, the label shows the value cut to a whole number.
					this.answerValue.text = $"{(long) this.answerSlider.value}";
				})
				.OnComplete(() =>
				{
					this.answerValue.text = this.correctAnswer.ToString();
				})
			);

			return this.sequence;
		}

		
		public Sequence AnimateWrongAnswer()
		{
			if(this.sequence != null)
			{
				this.sequence.Kill();
			}

			// Timeline: sprite swap and sound at 0s, grow and glow over 0.7s, a 0.2s pause, then
			// shrink and fade over 0.7s, 1.6s in all.
			this.sequence = DOTween.Sequence();
			this.sequence.AppendCallback(() =>
			{
				this.handleImage.sprite = this.handleWrong;
				this.audioController.PlaySound("Ring Wrong Answer");
			});
			this.sequence.Append(this.sliderValueRect.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.7f));
			this.sequence.Join(this.handleGlow.DOFade(1f, 0.7f));
			this.sequence.AppendInterval(0.2f);
			this.sequence.Append(this.sliderValueRect.DOScale(Vector3.one, 0.7f));
			this.sequence.Join(this.handleGlow.DOFade(0f, 0.7f));

			return this.sequence;
		}
	}
}
