/*
 * Shows a short popup announcing awarded assists, with the message worded for an individual player
 * or a team. AnimateView runs the whole view lifecycle itself: fade in, three bobbing loops of the
 * assist icons, fade out, hide, then the caller's callback. Reset is called when the room is left
 * or the server disconnects, and it stops the popup partway through.
 */
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
	public class AssistsAwardedView : UIView
	{
		public static AssistsAwardedView Instance;
		public GameModel GameModel;
		public AudioController AudioController;
		public PhotonModel PhotonModel;
		public RectTransform Assist1Rect, Assist2Rect, Assist3Rect;
		public CanvasGroup CanvasGroup;
		public GameObject ResultText;
		[SerializeField] private TMP_Text message;

		private Sequence viewAnimation;

		/// <summary>
		/// Instance points to the latest view that was awakened. The view then hides itself at once
		/// through the normal disappear steps.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			Instance = this;

			ViewWillDissappear();
			SetVisible(false);
			ViewDisappeared();
		}

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);

			PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected += OnServerDisconnected;

			CanvasGroup.alpha = 0;
			if(GameModel.gameData.PlayersType == Data.Players.Type.Individual)
			{
				message.text = LocalizationManager.GetTranslation(Constants.TERM_WON_ASSISTS_INDIVIDUAL);
			}
			else
			{
				message.text = LocalizationManager.GetTranslation(Constants.TERM_WON_ASSISTS_TEAM);
			}
			ResultText.SetActive(false);
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
			PhotonModel.OnServerDisconnected -= OnServerDisconnected;

			ResultText.SetActive(false);
		}

		/// <summary>
		/// Shows the view, then builds a sequence: sound, 0.5 s fade in, result text, bobbing three
		/// times, 0.5 s fade out, hide, and onComplete. Calling it again kills the previous
		/// sequence without completing it, so the earlier onComplete is never invoked.
		/// </summary>
		public void AnimateView(System.Action onComplete)
		{
			ViewWillAppear();
			SetVisible(true);
			ViewAppeared();

			if(viewAnimation != null)
			{
				viewAnimation.Kill();
			}

			viewAnimation = DOTween.Sequence();
			viewAnimation.AppendCallback(() => 
			{
				AudioController.PlaySound("Bonus popup");
			});
			viewAnimation.Append(CanvasGroup.DOFade(1f, 0.5f));
			viewAnimation.AppendCallback(() => 
			{
				ResultText.SetActive(true);
			});
			viewAnimation.Append(AssistAnimation().SetLoops(3));
			viewAnimation.Append(CanvasGroup.DOFade(0f, 0.5f));
			viewAnimation.AppendCallback(() => 
			{
				ViewWillDissappear();
				SetVisible(false);
				ViewDisappeared();
				onComplete?.Invoke();
			});
		}

		/// <summary>
		/// One cycle moves all three icons up to local Y 247 and then down to 147 with an ease. The
		/// second and third icons start their moves with a 0.1 s delay.
		/// </summary>
		Sequence AssistAnimation()
		{
			Sequence sequence = DOTween.Sequence();
			sequence.Append(Assist1Rect.DOLocalMoveY(247, 0.3f).SetEase(Ease.OutQuad));
			sequence.Join(Assist2Rect.DOLocalMoveY(247, 0.3f).SetDelay(0.1f).SetEase(Ease.OutQuad));
			sequence.Join(Assist3Rect.DOLocalMoveY(247, 0.3f).SetDelay(0.1f).SetEase(Ease.OutQuad));

			sequence.Append(Assist1Rect.DOLocalMoveY(147, 0.3f).SetEase(Ease.InQuad));
			sequence.Join(Assist2Rect.DOLocalMoveY(147, 0.3f).SetDelay(0.1f).SetEase(Ease.InQuad));
			sequence.Join(Assist3Rect.DOLocalMoveY(147, 0.3f).SetDelay(0.1f).SetEase(Ease.InQuad));
			return sequence;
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
		/// Acts only if an animation was ever started. Kill() does not complete the sequence, so
		/// the final callback and onComplete are skipped and the view is hidden here instead.
		/// </summary>
		public void Reset()
		{
			if(viewAnimation != null)
			{
				viewAnimation.Kill();
				ResultText.SetActive(false);
				ViewWillDissappear();
				SetVisible(false);
				ViewDisappeared();
			}
		}
	}
}
