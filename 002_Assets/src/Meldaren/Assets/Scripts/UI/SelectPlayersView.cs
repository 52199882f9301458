/*
 * Runs a player-selection screen. When the view appears it turns on the soft masks, subscribes to
 * player and game-setup model events, fetches player data sorted by first name and fills a
 * horizontally scrolling card list, padded with placeholder cards. The Next button and the arrow
 * animation follow the number of selected players and are enabled only for two to six. Tapping
 * Next needs a Photon connection; if there is none, it shows a loading view, waits for the
 * server-connected event and schedules a five-second fallback, and whichever runs first tries
 * again. Leaving the view removes the three handlers it added, stops the populate coroutine and
 * turns off the masks, so appear and disappear calls must stay paired.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using UIToolkit.UI;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Controllers;

namespace Meldaren.UI
{
	/// <summary>
	/// Settings-style view whose serialized references are set in the scene, and whose handlers are
	/// bound by the view lifecycle.
	/// </summary>
	public class SelectPlayersView : SettingsView
	{
		#region Data

		public Models.GameRegistrationModel GameRegistrationModel;
		public Meldaren.Controllers.GameRegistrationController GameRegistrationController;
		public PlayersModel PlayersModel;
        public GameSetupModel GameSetupModel;
		public Controllers.GameSetupController GameSetupController;
		public Controllers.PlayersController PlayersController;
		public Controllers.AudioController AudioController;
		public PhotonModel PhotonModel;
        public Controllers.PhotonController PhotonController;
		public UISegue SegueBack;
        public UISegue SegueToAddNewPlayer;
		public UISegue SegueNext;
        public UISegue SegueToHomeView;
		public GameObject LeftArrow;
		public GameObject RightArrow;
		public UIList PlayersList;
		public RectTransform ContentRect;
		public RectTransform SafeAreaRect;
		public RectTransform CellRect;
		public List<GameObject> EmptyPlayerCards;
		public UIButton ButtonNext;
        public ScrollRect ScrollRect;
		public RectTransform ScrollRoot;
		[SerializeField] private UIPlayerCardCell playerCardCell;
		[SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;
		[SerializeField] private UIArrowsAnimation arrowsAnimation;
		Tween scrollContent;
		public CanvasGroup scrollCanvasGroup;
		/// <summary>
		/// Handle to the running WaitToUpdatePopulateData coroutine, kept so a new populate or
		/// leaving the view can stop it.
		/// </summary>
		Coroutine populateCoroutine;
		[SerializeField] private List<SoftMasking.SoftMask> masks;

		#endregion

		#region Monobehaviour functions

        void Start()
        {
            // Screens wider than an aspect of 1.94 give the card cell a larger factor (1.15) than
            // all other screens (1.05).
            if (camera.aspect > 1.94)
            {
                playerCardCell.AspectRatioFactor = 1.15f;
            }
            else
            {
				playerCardCell.AspectRatioFactor = 1.05f;
			}
        }

		#endregion

		#region View events

		public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

			// Keeps the list invisible until WaitToUpdatePopulateData fades it in, so cards are
			// not seen before layout and scroll reset.
			scrollCanvasGroup.alpha = 0;

			foreach (var mask in masks)
			{
				mask.enabled = true;
			}

            // Each subscription here is removed in ViewWillDissappear; appearing twice without
            // disappearing would call each handler twice.
            PlayersModel.OnPlayerSelected += OnPlayerSelected;
            GameSetupModel.OnGameDataUpdated += OnGameDataUpdated;
			GameSetupModel.OnPlayersSetupCompleted += OnPlayersSetupCompleted;

			PlayersController.GetPlayersDataAndStats(Constants.PLAYER, (playersData) =>
			{
				// Ordinal case-insensitive sort, so "ana" and "Ana" compare equal and both come
				// before "Bruno".
				playersData = playersData.OrderBy(p => p.FirstName, StringComparer.OrdinalIgnoreCase).ToList();

				PopulatePlayers(playersData);

				//Verificar se um nome de personagem é longo demais
				//Esses nomes quebram o layout portanto devemos notificar o usuário que ele deve
				//escolher outros
				if (PlayersModel.ShowLongPlayerName(playersData))
				{
					// The alert's callback ignores the button, so this only informs the user and
					// does not block the list.
					ModalView.Instance.ShowAlert(new AlertData()
					{
						TitleTerm = "SHORT_TEAMNAME_ALERT_TITLE",
						MessageTerm = "SHORT_TEAMNAME_ALERT_BODY",
						ButtonTerms = new List<string>()
						{
							Constants.TERM_OK,
						},
					}, true, (term) =>
					{
							return;
					});
				}

				return;
			}, (error) =>
			{
				// A failed fetch leaves the list as it was and only shows the alert built by the
				// controller.
				OnGetDataError(error);
				return;
			});


			SetCardsHeight();
            // Same check as OnGameDataUpdated: with 1 or 7 players Next is turned off and the
            // arrows stop and are shown still; with 2 to 6 Next is on.
            if (GameSetupModel.GameSetupData.Players.Count >= 2 && GameSetupModel.GameSetupData.Players.Count <=6)
            {
                ButtonNext.IsActive = true;
                // Guard so an animation already running is not restarted from the start.
                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate();
                }

            }

			else
            {
                ButtonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }
        }

        /// <summary>
        /// Ignores its argument and reads the player count from the model, so it always reflects
        /// the current setup.
        /// </summary>
        private void OnGameDataUpdated(GameSetupData gameData)
        {
            if (GameSetupModel.GameSetupData.Players.Count >= 2 && GameSetupModel.GameSetupData.Players.Count <= 6)
            {
                ButtonNext.IsActive = true;
				
                if (!arrowsAnimation.IsAnimating)
                {
                    arrowsAnimation.Init();
                    arrowsAnimation.Animate();
                }

            }

            else
            {
                ButtonNext.IsActive = false;
                arrowsAnimation.KillAnimation();
                arrowsAnimation.Show();
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
			// Stopping the coroutine keeps it from calling Init on the render texture after
			// Cleanup below has run.
			if (populateCoroutine != null)
			{
				StopCoroutine(populateCoroutine);
				populateCoroutine = null;
			}
            PlayersModel.OnPlayerSelected -= OnPlayerSelected;
            GameSetupModel.OnGameDataUpdated -= OnGameDataUpdated;
			GameSetupModel.OnPlayersSetupCompleted -= OnPlayersSetupCompleted;

            uIGeniusRenderTexture.Cleanup();
            arrowsAnimation.KillAnimation();

			foreach (var mask in masks)
			{
				mask.enabled = false;
			}

		}

		#endregion

		#region Private functions

		private void ShowArrows()
		{
			// Both arrows are shown only when the cards are wider than the safe area, that is,
			// when there is something to scroll to.
			LeftArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
			RightArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
		}

		IEnumerator WaitToUpdatePopulateData()
		{
			// Waiting two end-of-frames gives the list time to lay out its new cells before the
			// rect widths are compared.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			ShowArrows();
			uIGeniusRenderTexture.Init();
			// Returns the scroll to its left edge and sets its momentum to zero, so a repopulated
			// list starts at the first card.
			ScrollRect.horizontalNormalizedPosition = 0;
			ScrollRect.velocity = Vector2.zero;
			// Fades the list in over 0.2 s after a 0.1 s delay.
			scrollCanvasGroup.DOFade(1, 0.2f).SetDelay(0.1f);
		}

		#endregion

		#region Action functions

        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");

			//Show alert to prevent losing data
			AlertData alertData = new AlertData()
			{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_GAME_SETUP,
				ButtonTerms = new List<string>()
				{
					Constants.TERM_OK,
					Constants.TERM_CANCEL,
				}
			};

			//Show modal alert
			ModalView.Instance.ShowAlert(alertData, true, (term) =>
			{
				// Only OK leaves and clears the selection; Cancel closes the alert and keeps the
				// setup.
				if (term == Constants.TERM_OK)
				{
                        SegueToHomeView.Perform();
                        PlayersList.Clear();
                        Reset();
				}
			});
        }

        public void ButtonLeftArrowTapped()
        {
            AudioController.PlaySound("Button Tap");           
			// Moves the content right by one cell width to reveal earlier cards; there is no
			// clamping, e.g. x = -300 and a 250 cell go to -50.
			var xpos = ContentRect.localPosition.x + CellRect.rect.width;
			ContentRect.DOLocalMoveX(xpos, 0.2f);
		}

		public void ButtonRightArrowTapped()
		{
			AudioController.PlaySound("Button Tap");
			var xpos = ContentRect.localPosition.x - CellRect.rect.width;
			ContentRect.DOLocalMoveX(xpos, 0.2f);
		}

		public void ButtonBackTapped()
		{
			AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
			SegueBack.Perform();
            PlayersList.Clear();
            Reset();
        }

		public void ButtonAddNewPlayerTapped()
		{
			AudioController.PlaySound("Button Tap");
			// A new player record is created before moving to the add-player screen.
			PlayersController.CreateNewPlayer();
			SegueToAddNewPlayer.Perform();
		}

		public void ButtonNextTapped()
		{
            AudioController.PlaySound(Constants.SFX_NEXT_BUTTON_TAPPED);

            //Verify photon connection		
            if (PhotonController.IsConnected)
            {
                //Verify duplicated characters and proceed with the setup
                GameSetupController.VerifyPlayersCharacters(() =>
                {
                    //No duplicated characters to proceed
                    GameSetupController.CompletePlayersGameSetup();
                    // The list and picked players are cleared only once the character check
                    // passes.
                    PlayersList.Clear();
                    Reset();
                }, (data) => {

                    //There are duplicated characters
                    ModalView.Instance.ShowAlert(data, true, (term) =>
                    {
                        //Remove vibration from cards
                        for (int i = 0; i < PlayersList.Cells.Count; i++)
                        {
                            PlayersList.Cells[i].GetComponent<UIPlayerCardCell>().AnimateCharacterActive();
                        }
                    });


                });
            }
            else
            {
                //Waiting the connection starts

                //Invoke wait method
                Invoke("WaitForPhotonConnection", 5.0f);
                //Wait photon connection to istantiate the player
                LoadingView.Instance.Show();
                // Paired with the Invoke above: OnPhotonConnected and WaitForPhotonConnection each
                // remove this handler, so only one retry path runs.
                PhotonModel.OnServerConnected += OnPhotonConnected;
            }
		}

		private void OnPhotonConnected() {
            // Unsubscribing before retrying matters because ButtonNextTapped subscribes again if
            // the connection drops.
            PhotonModel.OnServerConnected -= OnPhotonConnected;
            LoadingView.Instance.Hide();

            //Cancel the 5 seconds wait
            CancelInvoke("WaitForPhotonConnection");

            //Try to proceed again
            ButtonNextTapped();
        }

        /// <summary>
        /// Runs five seconds after Next if no connection event came, closing the loading view
        /// either way.
        /// </summary>
        private void WaitForPhotonConnection()
        {
			LoadingView.Instance.Hide();
			PhotonModel.OnServerConnected -= OnPhotonConnected;

			if (!PhotonController.IsConnected)
			{
				//present error page to user
				ModalView.Instance.ShowAlert(new AlertData()
				{
					TitleTerm = Constants.TERM_ERROR,
					MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
					ButtonTerms = new List<string>() {
						Constants.TERM_OK,
					}
				}, true, (term) =>
				{
					// Only the OK button starts a new connection attempt; the user then has to tap
					// Next again.
					if (term == Constants.TERM_OK)
					{
						//Connect back to Photon
						PhotonController.Connect();
					}

				});
			} else
			{
				// Connected by now even though the event did not arrive here, so Next is retried
				// at once.
				ButtonNextTapped();
			}
        }

		#endregion

		#region Data Requests

		private void UpdateEmptyPlayerCards()
		{
			// Pads the list to four slots: 1 player gives 3 placeholders, and 6 gives -2, which is
			// clamped to 0.
			var emptyCards = 4 - PlayersList.Cells.Count;
			emptyCards = Mathf.Clamp(emptyCards, 0, 4);		
			for (int i = 0; i < EmptyPlayerCards.Count; i++)
			{
				EmptyPlayerCards[i].SetActive(i < emptyCards);
				// Moved to the end of the hierarchy so placeholders always sit after the real
				// player cards.
				EmptyPlayerCards[i].GetComponent<Transform>().SetAsLastSibling();
			}


		}

		#endregion

		#region UI

		private void PopulatePlayers(List<PlayerData> players)
		{
			// The list is rebuilt only when the count changes; otherwise cells are updated by
			// index, which relies on the sorted order lining up.
			if (PlayersList.Cells.Count != players.Count)
			{
				PlayersList.Clear();
				PlayersList.Populate(new ArrayList(players), false);
			}
			else {
				for (int i = 0; i < PlayersList.Cells.Count; i++)
				{
					PlayersList.Cells[i].GetComponent<UIPlayerCardCell>().UpdatePlayerData(players[i]);
				}
			}


			UpdateEmptyPlayerCards();
			// Any earlier coroutine is stopped so only the latest populate runs its fade and
			// scroll reset.
			if (populateCoroutine != null)
			{
				StopCoroutine(populateCoroutine);
			}
			populateCoroutine = StartCoroutine(WaitToUpdatePopulateData());
		}


		#endregion

		#region Delegates

		/// <summary>
		/// Selecting a player card opens the same add-player screen used for new players.
		/// </summary>
		private void OnPlayerSelected()
		{
			AudioController.PlaySound("Button Tap");
			SegueToAddNewPlayer.Perform();
		}

		/// <summary>
		/// Raised by the model after CompletePlayersGameSetup, moving on to the next screen.
		/// </summary>
		private void OnPlayersSetupCompleted()
		{
			SegueNext.Perform();
		}

		#endregion

		#region Model requests

		/// <summary>
		/// Clears picked players in both controllers and hides the list for the next time the view
		/// appears.
		/// </summary>
		private void Reset() { 
			PlayersController.ClearPickedPlayers();
			GameSetupController.ResetSelectedPlayers();

			scrollCanvasGroup.alpha = 0;
		}

		#endregion

		#region UI

		private void SetCardsHeight()
		{
			float ratio = camera.aspect;
			float newHeight = 0;

			//4.3 ipad - 4:3 - 1.33
			//8 ipads - 1.58
			//ipad xr - 2.16
			//ipad x - 1.94

			if ( ratio > 1.9364f) {

				// Only aspect ratios above 1.9364 change the height; these map from the 1.33–2.16
				// range onto 952–1050, while narrower screens keep the scene's height.
				newHeight = ratio.Remap(1.33f, 2.16f, 952f, 1050f);
				ScrollRoot.sizeDelta = new Vector2(ScrollRoot.sizeDelta.x, newHeight);
			}
		}

		#endregion

		#region Data Requests

		/// <summary>
		/// Display a popup to the player if an error has occurred during data fetch 
		/// </summary>
		private void OnGetDataError(AlertData alert)
		{
			// Unlike the other alerts in this view, this one is shown with false as its second
			// argument.
			ModalView.Instance.ShowAlert(alert, false);
		}

		#endregion
	}
}
