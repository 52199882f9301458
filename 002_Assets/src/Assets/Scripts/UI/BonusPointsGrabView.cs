/*
 * Runs a bonus round in which coins sit in slots on two rotating rings, mirroring PointsGrabModel
 * events into the UI and passing coin taps to PointsGrabController. ViewWillAppear subscribes to
 * model, voice and Photon events and builds the slots, and ViewWillDissappear undoes those
 * subscriptions, kills the tweens and hides the extras. When the model reports the end of the
 * game, a DOTween sequence shows the final score and stars, waits, then calls CompleteBonus; the
 * model's OnCompleted event then performs SegueClose. The home button saves to the server and
 * leaves the Photon room, and the left-room event resets the controller and runs the disappear
 * steps directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Meldaren.Models;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using UnityEngine.UI;
using UIToolkit.UI;
using DG.Tweening;
using TMPro;
namespace Meldaren.UI
{
	public class BonusPointsGrabView : SettingsView
	{
		//////////////
		// Networking
		//////////////

		public PhotonModel PhotonModel;


		///////////////
		// Game Logic
		///////////////

		public PointsGrabModel PointsGrabModel;
		public GameRegistrationController GameRegistrationController;
		public GameModel GameModel;
		public GameController GameController;
		public PointsGrabController PointsGrabController;
		public PhotonController PhotonController;
		public AudioController AudioController;
		/////////////
		// Chat
		/////////////
		public VoiceModel VoiceModel;
		public VoiceController VoiceController;

		public UIMicrophoneButton MicButton;

		////////
		// UI
		////////
		public GameObject UISlot;
		public List<UISlot> UISlots;
		public UIHeaderButtons HeaderButtons;
		[SerializeField]
		TMP_Text score;
		[SerializeField]
		RectTransform scoreOverlay;
		[SerializeField]
		UIDigitalTimer timer;
		[SerializeField] RectTransform slotsCircleOuter;
		[SerializeField] RectTransform slotsCircleInner;
		[SerializeField] Transform slotsRoot;
		[SerializeField] RectTransform completeOverlay;
		[SerializeField] TMP_Text finalScore;
		[SerializeField] PlayableDirector starsTimeline;
		[SerializeField] UIBonusIntroTransition bonusIntroTransition;
		[SerializeField] GameObject animatedBackground;
		[SerializeField] List<GameObject> stars;
		[SerializeField] GameObject header;

		public UISegue SegueClose;

		Tween slotsTween;
		Tween outerSlotsTween;
		Tween innerSlotsTween;
		Sequence completeAnimation;

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			sourceView.SetVisible(false);


			// Each subscription here is paired with a removal in ViewWillDissappear; a handler
			// added without its removal would be added again on the next appearance and fire
			// twice.
			PointsGrabModel.OnBonusGameStarted += BonusGameStarted;
			PointsGrabModel.OnBonusGameUpdated += OnBonusGameUpdated;

			PointsGrabModel.OnCoinDestroyed += OnCoinDestroyed;
			PointsGrabModel.OnCoinRespawned += OnCoinRespawned;

			PointsGrabModel.OnBonusGameEnded += BonusGameEnded;
			PointsGrabModel.OnCompleted += OnCompleted;

			PointsGrabModel.OnSyncTimer += OnSyncTimer;

			if (PhotonModel != null)
			{
				PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			}
			VoiceModel.OnReceivingAudio += OnReceivingAudio;

			MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());
			MicButton.OnToggleSet += OnMicToggleSet;

			// Undoes the end-of-game sequence, which shrinks the score overlay and grows the
			// complete overlay.
			completeOverlay.localScale = Vector3.zero;
			scoreOverlay.localScale = Vector3.one;

			bonusIntroTransition.Init(AudioController);

			// Old slots must be cleared first so that UISlots lines up index for index with
			// GameData.Slots when coins are spawned.
			ClearSlots();
			PopulateCoinSlots();
			animatedBackground.SetActive(true);
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			GameController.SaveGame();

			// The header stays hidden until the intro transition invokes this callback.
			bonusIntroTransition.Animate(() =>
			{
				header.SetActive(true);
			});

		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();
			PointsGrabModel.OnBonusGameStarted -= BonusGameStarted;
			PointsGrabModel.OnBonusGameUpdated -= OnBonusGameUpdated;

			PointsGrabModel.OnCoinDestroyed -= OnCoinDestroyed;
			PointsGrabModel.OnCoinRespawned -= OnCoinRespawned;

			PointsGrabModel.OnBonusGameEnded -= BonusGameEnded;
			PointsGrabModel.OnCompleted -= OnCompleted;

			PointsGrabModel.OnSyncTimer -= OnSyncTimer;

			VoiceModel.OnReceivingAudio -= OnReceivingAudio;
			MicButton.OnToggleSet -= OnMicToggleSet;

			if (PhotonModel != null)
			{
				PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			}

			// The ring tweens loop forever (SetLoops(-1)), so they must be killed here or they
			// keep running on a hidden view.
			if (slotsTween != null)
			{
				slotsTween.Kill();
			}
			if (outerSlotsTween != null)
			{
				outerSlotsTween.Kill();
			}
			if (innerSlotsTween != null)
			{
				innerSlotsTween.Kill();
			}
			if (completeAnimation != null)
			{
				completeAnimation.Kill();
			}

			starsTimeline.Stop();
			animatedBackground.SetActive(false);
			bonusIntroTransition.Reset();
			timer.DisableFlashAnimation();
			foreach (var star in stars)
			{
				star.SetActive(false);
			}

			header.SetActive(false);
		}

		/// <summary>
		/// Unity's Destroy is deferred to the end of the frame, but the list is emptied at once so
		/// no stale slot is looked up by id.
		/// </summary>
		void ClearSlots()
		{
			//Clean Up UI Slots
			for (int i = 0; i < UISlots.Count; i++)
			{
				Destroy(UISlots[i].gameObject);
			}
			UISlots.Clear();
		}

		void OnPointsAdded(int amount)
		{
			//Audio
			AudioController.PlaySound("GrabPointsWin");
		}

		void PopulateCoinSlots()
		{
			//Populate coins
			score.text = PointsGrabModel.GameData.TotalCollectedPoints.ToString();

			slotsCircleOuter.eulerAngles = Vector3.zero;
			slotsCircleInner.eulerAngles = Vector3.zero;

			timer.UpdateTimer((int)PointsGrabModel.GameData.GameTime);

			int inner = 0;
			int outer = 0;

			// Inner ring gets 45% of the slots, truncated, and the outer ring gets the rest: 10
			// slots gives (int)4.5 = 4 inner and 6 outer; 0 slots creates none.
			inner = (int)(PointsGrabModel.GameData.Slots.Count * .45f);
			outer = PointsGrabModel.GameData.Slots.Count - inner;

			// Inner slots are created first, so the first `inner` entries of GameData.Slots are
			// bound to the inner ring by the index loop below.
			for (int i = 0; i < inner; i++)
			{
				PopulateSlot(slotsCircleInner);
			}
			for (int i = 0; i < outer; i++)
			{
				PopulateSlot(slotsCircleOuter);
			}

			// The root pulses to 0.85 and back every SpinSpeed seconds. Each ring turns -180 per
			// loop and, being incremental, keeps turning. The inner ring uses 0.8 of the duration,
			// so with SpinSpeed 5 it takes 4 s per half turn against the outer ring's 5 s.
			slotsTween = slotsRoot.DOScale(.85f, PointsGrabModel.GameData.SpinSpeed).SetLoops(-1, LoopType.Yoyo);
			outerSlotsTween = slotsCircleOuter.DOLocalRotate(new Vector3(0, 0, -180), PointsGrabModel.GameData.SpinSpeed, RotateMode.Fast).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
			innerSlotsTween = slotsCircleInner.DOLocalRotate(new Vector3(0, 0, -180), PointsGrabModel.GameData.SpinSpeed * 0.8f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);

			// UISlots.Count equals Slots.Count here because inner + outer is the full slot count.
			for (int i = 0; i < UISlots.Count; i++)
			{
				UISlots[i].SpawnCoin(PointsGrabModel.GameData, PointsGrabModel.GameData.Slots[i]);
			}
			PointsGrabController.PopulateCoinSlots();
		}

		void PopulateSlot(Transform parent)
		{
			// Random scale in 0.5 to 1.2, rounded to one decimal: 0.87 becomes 8.7, rounds to 9,
			// gives 0.9. The integer angle range excludes 180, so angles run 0 to 179.
			float slotScale = UnityEngine.Random.Range(.5f, 1.2f);
			slotScale = Mathf.Round(slotScale * 10.0f) * 0.1f;

			int slotAngle = UnityEngine.Random.Range(0, 180);

			UISlot uiSlot = Instantiate(UISlot, parent).GetComponent<UISlot>();
			uiSlot.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, slotAngle);
			uiSlot.GetComponent<RectTransform>().localScale = new Vector3(slotScale, slotScale, slotScale);
			// Slots are destroyed in ClearSlots rather than unsubscribed; the handler goes with
			// the object.
			uiSlot.OnCoinTapped += OnCoinTapped;
			UISlots.Add(uiSlot);
		}


		/// <summary>
		/// The parameter shadows the field, hence this.timer; seconds are truncated, so 12.9 shows
		/// as 12.
		/// </summary>
		void OnSyncTimer(float timer)
		{
			this.timer.UpdateTimer((int)timer);
		}


		void BonusGameStarted()
		{
			AudioController.PlayMusic("GrabPointsMusic");
		}

		/// <summary>
		/// Both lookups go by slot id, not list index. The model slot picks the rare or normal
		/// sound, and the view slot removes the coin; a miss on either is only logged.
		/// </summary>
		void OnCoinDestroyed(int coinSlotId)
		{
			var coinSlot = PointsGrabModel.GameData.Slots.Find(x => x.Id == coinSlotId);
			if (coinSlot != null && coinSlot.Coin != null)
			{
				if (coinSlot.Coin.CoinType == Data.Bonuses.CoinType.Rare)
				{
					AudioController?.PlaySound("GrabBucks rare coin");
				}
				else
				{
					AudioController?.PlaySound("GrabBucks coin");
				}

				var slot = UISlots.Find(x => x.GetSlotId() == coinSlotId);
				if (slot != null)
				{
					slot.DestroyCoin();
				}
				else
				{
					Debug.Log($"Coin Slot {coinSlotId} not found");
				}
			}
			else
			{
				Debug.Log($"Coin Slot {coinSlotId} not found");
			}
		}

		/// <summary>
		/// Does nothing if either the view slot or the model slot is missing.
		/// </summary>
		void OnCoinRespawned(int coinSlotId)
		{
			var slot = UISlots.Find(x => x.GetSlotId() == coinSlotId);
			if (slot != null)
			{
				var coinSlot = PointsGrabModel.GameData.Slots.Find(x => x.Id == coinSlotId);
				if (coinSlot != null)
				{
					slot.SpawnCoin(PointsGrabModel.GameData, coinSlot);
				}


			}
		}

		/// <summary>
		/// Runs about 8.5 s in total: score shrinks 0.75 s, optional win sound, complete overlay
		/// grows 0.75 s, stars and timeline start, a 7 s wait, then CompleteBonus. Any earlier
		/// sequence is killed first so two never run together.
		/// </summary>
		void BonusGameEnded()
		{
			AudioController.StopAllMusic();
			ClearSlots();
			timer.DisableFlashAnimation();
			finalScore.text = PointsGrabModel.GameData.TotalCollectedPoints.ToString();

			if (completeAnimation != null)
			{
				completeAnimation.Kill();
			}
			completeAnimation = DOTween.Sequence();
			completeAnimation.Append(scoreOverlay.DOScale(0, .75f).SetEase(Ease.InElastic));

			// The win sound plays only when at least one point was collected.
			if (PointsGrabModel.GameData.TotalCollectedPoints > 0)
			{
				completeAnimation.AppendCallback(() =>
				{
					OnPointsAdded(GameController.CollectedPoints);
				});
			}
			completeAnimation.Append(completeOverlay.DOScale(1, .75f).SetEase(Ease.OutElastic));
			completeAnimation.AppendCallback(() =>
			{
				foreach (var star in stars)
				{
					star.SetActive(true);
				}

				starsTimeline.Play();
			});
			completeAnimation.AppendInterval(7.0f);
			completeAnimation.AppendCallback(() =>
			{
				PointsGrabModel.CompleteBonus();
			});

		}

		void OnBonusGameUpdated()
		{
			score.text = PointsGrabModel.GameData.TotalCollectedPoints.ToString();
		}

		void OnCompleted()
		{
			SegueClose.Perform();
		}



		/// <summary>
		/// Leaving the room runs the usual teardown by calling the lifecycle methods in order,
		/// after resetting the controller.
		/// </summary>
		void OnLeftRoomSuccessEvent()
		{
			PointsGrabController.Reset();
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}

		void OnCoinTapped(CoinSlot slot)
		{
			PointsGrabController.CollectCoin(slot.Id);
		}


		/// <summary>
		/// On OK the local save is deleted before heading home; Cancel leaves everything as it was.
		/// </summary>
		public void ButtonHomeTapped()
		{
			AlertData alertData = new AlertData
			{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
				ButtonTerms = new List<string>
					{
						Constants.TERM_OK,
						Constants.TERM_CANCEL
					}
			};
			ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) =>
			{
				if (buttonTerm == Constants.TERM_OK)
				{
					GameController.DeleteGameSave();
					GoToHomeView();
				}
			});
		}

		/// <summary>
		/// The loading overlay covers the server save. Success hides it and leaves the Photon room.
		/// Failure hides it and shows the returned alert data, with an empty button callback, so
		/// the player stays in the view.
		/// </summary>
		public void GoToHomeView()
		{
			LoadingView.Instance.Show();

			GameController.SaveGameToServer(() =>
			{
				LoadingView.Instance.Hide();

				PhotonController.LeaveRoom();
			},

			(data) =>
			{
				LoadingView.Instance.Hide();

				ModalView.Instance.ShowAlert(data, false, (buttonTerm) =>
				{

				});
			});
		}


		/// <summary>
		/// The mic button starts with both flags false; ViewWillAppear sets the real voice state.
		/// </summary>
		void Start()
		{
			MicButton.Init(false, false);
		}

		void OnReceivingAudio(bool receiving)
		{
			if (receiving)
			{
				MicButton.AnimateMicrophone(true);
			}
			else
			{
				MicButton.AnimateMicrophone(false);
			}
		}
		/// <summary>
		/// Each toggle plays the tap sound and passes the new state to VoiceController.
		/// </summary>
		void OnMicToggleSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			VoiceController.ManageTrasmitVoice(isOn);
		}

		/// <summary>
		/// Kills the looping ring tweens in case the object is destroyed without ViewWillDissappear
		/// having run.
		/// </summary>
		void OnDestroy()
		{
			if (slotsTween != null)
			{
				slotsTween.Kill();
			}
			if (outerSlotsTween != null)
			{
				outerSlotsTween.Kill();
			}
			if (innerSlotsTween != null)
			{
				innerSlotsTween.Kill();
			}
		}
	}
}
