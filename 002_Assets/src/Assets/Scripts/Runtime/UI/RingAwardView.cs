/*
 * Plays the ring award video in an overlay after a ring win, then fades the overlay out and hands
 * control back through a continuation the caller supplies. AnimateView chooses a path from the
 * ring video's load state. If the video is loaded it plays at once; if it is still loading it
 * waits behind the loading view; if the state is unknown or an error it goes straight to the
 * fade-out. PlayRingVideo shows the view and fades it in, and the video model's completion event
 * then drives OnCompletedRingVideo, which fades out, runs the continuation and hides the view.
 * Leaving the room, a server disconnect, Reset or HideIfActive tear the overlay down early.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
	public class RingAwardView : UIView
	{
		/// <summary>
		/// Set in Awake so other views can reach the overlay; the last instance to awake is the one
		/// stored.
		/// </summary>
		public static RingAwardView Instance;

		public GameModel GameModel;
		public VideoModel VideoModel;
		public VideoController VideoController;
		public PhotonModel PhotonModel;

		// Local
		[SerializeField]
		private CanvasGroup canvasGroup;
		[SerializeField]
		private RawImage videoRawImage;
		[SerializeField]
		private TMP_Text message;

		private Sequence animation;
		private System.Action onComplete;

		public override void Awake()
		{
			base.Awake();

			Instance = this;

			// Runs the disappear lifecycle at startup so the overlay starts hidden; this also
			// releases the ring video player before anything has played.
			this.ViewWillDissappear();
			SetVisible(false);
			this.ViewDisappeared();

			// Unlike the per-appearance subscriptions, this one lasts until OnDestroy, so a video
			// that finishes loading while the overlay is hidden still gets its texture assigned.
			this.VideoModel.OnLoadRingVideoSuccessfull += OnLoadRingVideoSuccessfull;
		}

		void OnDestroy()
		{
			this.VideoModel.OnLoadRingVideoSuccessfull -= OnLoadRingVideoSuccessfull;
		}

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);

			this.VideoModel.OnCompletedRingVideo += OnCompletedRingVideo;
			PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected += OnServerDisconnected;

			// Only Individual games get the individual message; every other player type falls back
			// to the team text.
			switch (GameModel.GameData.PlayersType)
			{
				case Data.Players.Type.Individual:
					message.text = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_WON_RING_INDIVIDUAL);
					break;
				default:
					message.text = I2.Loc.LocalizationManager.GetTranslation(Constants.TERM_WON_RING_TEAM);
					break;
			}
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			this.VideoModel.OnCompletedRingVideo -= OnCompletedRingVideo;
			PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected -= OnServerDisconnected;

			this.VideoModel.RingVideoPlayer.Release();
		}

		private void OnCompletedRingVideo()
		{
			if (animation != null)
			{
				animation.Kill();
			}
			// Any running fade is killed first so two sequences never drive canvasGroup alpha at
			// once.
			animation = DOTween.Sequence();

			animation.Append(canvasGroup.DOFade(0, 1f));

			animation.AppendCallback(() =>
			{
				try
				{
					onComplete?.Invoke();
				}
				catch (System.Exception ex)
				{
					// Never let a throw from the callback skip the dismissal below:
					// it has to run whether or not the callback did.
					UnityEngine.Debug.LogError($"[RingAwardView] onComplete threw while finishing the win animation; dismissing anyway. {ex}");
				}
				finally
				{
					ViewWillDissappear();
					SetVisible(false);
					ViewDisappeared();
				}
			});
		}

		/// <summary>
		/// Idempotent tear-down for the ring award overlay.
		/// No-op if the overlay is not on screen.
		/// </summary>
		public void HideIfActive()
		{
			// Killing without completing means a pending fade-out callback never runs, which is
			// why the continuation is cleared below.
			if (!IsVisible)
				return;
			if (animation != null)
			{
				animation.Kill();
			}
			// Also drop the pending end-of-win callback: hiding the overlay externally
			// means that callback (if it was parked on the win fade) will never run, and
			// leaving it set would hand a stale continuation to the next win animation.
			onComplete = null;
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}

		private void OnLoadRingVideoSuccessfull(Texture texture)
		{
			videoRawImage.texture = texture;
		}

		public void AnimateView(System.Action onComplete)
		{
			// Stored before branching, so every path, including the immediate Unknown/Error path,
			// ends by invoking this continuation.
			this.onComplete = onComplete;
			switch (VideoModel.RingVideoState)
			{
				case VideoModel.VideoState.Loaded:
					PlayRingVideo();
					break;
				case VideoModel.VideoState.Loading:
					// Tints the raw image black while waiting; PlayRingVideo restores white.
					videoRawImage.color = new Color(0, 0, 0, 1);
					LoadingView.Instance.Show();
					StartCoroutine(WaitForRingAwardVideo(() =>
					{
						LoadingView.Instance.Hide();
						PlayRingVideo();
					},
					(string error) =>
					{
						LoadingView.Instance.Hide();
						// A failed load still goes through the fade-out path, so the continuation
						// runs and the win flow carries on.
						OnCompletedRingVideo();
						Debug.LogError(error);
					}));
					break;
				case VideoModel.VideoState.Unknown:
				case VideoModel.VideoState.Error:
					OnCompletedRingVideo();
					break;
			}
		}

		private void PlayRingVideo()
		{
			// Alpha starts at 0 so the 0.5 s fade-in is visible; ViewWillAppear subscribes to the
			// completion event before the video starts playing.
			canvasGroup.alpha = 0f;
			videoRawImage.color = new Color(1, 1, 1, 1);
			ViewWillAppear();
			SetVisible(true);
			ViewAppeared();
			if (animation != null)
			{
				animation.Kill();
			}
			animation = DOTween.Sequence();
			animation.Append(canvasGroup.DOFade(1f, 0.5f));
			VideoController.PlayRingVideo();
		}

		private System.Collections.IEnumerator WaitForRingAwardVideo(System.Action onLoaded, System.Action<string> onError)
		{
			// Checks every frame until the state leaves Loading; any result other than Loaded then
			// counts as an error.
			yield return new WaitWhile(() => { return VideoModel.RingVideoState == VideoModel.VideoState.Loading; });

			if (VideoModel.RingVideoState == VideoModel.VideoState.Loaded)
			{
				onLoaded?.Invoke();
			}
			else
			{
				onError?.Invoke("Error loading ring award video, video is not loaded");
			}
		}

		private void OnLeftRoomSuccessEvent()
		{
			Reset();
		}

		private void OnServerDisconnected(Photon.Realtime.DisconnectCause cause)
		{
			Reset();
		}

		/// <summary>
		/// Unlike HideIfActive this runs even when the overlay is hidden, and it leaves onComplete
		/// as it is.
		/// </summary>
		public void Reset()
		{
			if (animation != null)
			{
				animation.Kill();
			}

			LoadingView.Instance.Hide();
			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}
	}
}
