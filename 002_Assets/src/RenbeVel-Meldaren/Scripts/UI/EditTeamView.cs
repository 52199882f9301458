/*
 * Screen for creating or editing a team. On appearance it subscribes to the PlayersModel events
 * and loads the team's players, sorted by first name, into a horizontally scrolling list padded
 * with placeholder cards. It also copies the current team name into the input field. Saving checks
 * for a name of at least three characters and at least two picked players, then asks
 * PlayersController to add or edit the team. The model's add, edit and delete events then leave
 * the screen through ExitView. ViewWillDissappear removes the event handlers and clears the list.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
	public class EditTeamView : SettingsView
	{
		public PlayersModel PlayersModel;
		public GameRegistrationModel GameRegistrationModel;
		public GameRegistrationController GameRegistrationController;
		public PlayersController PlayersController;
		public AudioController AudioController;

		public TMP_InputField TeamInputField;
		public GameObject LeftArrow;
		public GameObject RightArrow;
		public UIList PlayersList;
		public List<GameObject> EmptyPlayerCards;
		public UIButton ButtonSave;
		public UIButton ButtonDelete;
		public RectTransform ContentRect;
		public RectTransform SafeAreaRect;
		public RectTransform CellRect;
		public RectTransform ButtonsRect;
		[SerializeField] private ScreenHeightController screenHeightController;
		[SerializeField] private UIWrongShakeAnimation saveButtonWrongShake;
		[SerializeField] private GameObject teamNameHints;
		[SerializeField] private List<SoftMasking.SoftMask> masks;

		public UISegue SegueBack;
		public UISegue SegueToAddNewPlayer;
		public UISegue SegueToHomeView;
		public UISegue SegueToPlayersView;

		/// <summary>
		/// For an existing team, this holds the name captured on appearance. ButtonSaveTapped
		/// compares it with the model's name to tell EditTeam whether the name changed.
		/// </summary>
		private string teamName;
		/// <summary>
		/// Kept across appearances. It is overwritten only when the source is PlayersView or
		/// SelectTeamsView, so returning from sub-screens keeps the original entry point for
		/// ExitView.
		/// </summary>
		private UIView previousView;

		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);

			if (sourceView != null)
			{
				if (sourceView.GetComponent<PlayersView>() != null || sourceView.GetComponent<SelectTeamsView>() != null)
				{
					previousView = sourceView;
				}
			}

			// Each handler here is removed in ViewWillDissappear. Adding and editing both leave
			// through ExitView, while deletion first resets the team.
			PlayersModel.OnError += OnError;
			PlayersModel.OnCurrentTeamDataUpdated += OnTeamDataUpdated;
			PlayersModel.OnTeamAdded += ExitView;
			PlayersModel.OnTeamDeleted += OnTeamDeleted;
			PlayersModel.OnTeamEdited += ExitView;

			foreach (var mask in masks)
			{
				mask.enabled = true;
			}

			PlayersController.GetPlayersDataAndStats(Constants.TEAM, playersData =>
			{
				// Case-insensitive ordinal order, so "anna" sorts before "Bob".
				playersData = playersData.OrderBy(p => p.FirstName, System.StringComparer.OrdinalIgnoreCase).ToList();
				PopulatePlayers(playersData);
			}, error =>
			{
				OnGetDataError(error);
			});

			TeamInputField.onValidateInput += ValidateNameInput;
			TeamInputField.onValueChanged.AddListener(a => SetTeamName());

			// Delete is offered only for a team that already exists.
			ButtonDelete.gameObject.SetActive(!PlayersModel.NewTeam);
			ButtonSave.IsActive = true;
			TeamInputField.onSelect.AddListener(a =>
			{
				teamNameHints.SetActive(false);
			});

			// Assigning the field's text raises onValueChanged when the text changes, which routes
			// the name through SetTeamName to the controller.
			OnTeamDataUpdated(PlayersModel.CurrentTeam);

			if (!PlayersModel.NewTeam)
			{
				teamName = PlayersModel.CurrentTeam.TeamName;
			}

			// Waits one frame so the button row is rebuilt after the Delete button's visibility
			// change takes effect.
			StartCoroutine(FixButtonsLayout());
			ResetErrorsHint();
			screenHeightController.Init();
		}

		public override void ViewWillDissappear()
		{
			base.ViewWillDissappear();

			PlayersModel.OnError -= OnError;
			PlayersModel.OnCurrentTeamDataUpdated -= OnTeamDataUpdated;
			PlayersModel.OnTeamAdded -= ExitView;
			PlayersModel.OnTeamDeleted -= OnTeamDeleted;
			PlayersModel.OnTeamEdited -= ExitView;
			TeamInputField.onValidateInput -= ValidateNameInput;
			screenHeightController.UnSubscribe();

			PlayersList.Clear();

			foreach (var mask in masks)
			{
				mask.enabled = false;
			}
		}

		private System.Collections.IEnumerator FixButtonsLayout()
		{
			yield return new WaitForEndOfFrame();
			LayoutRebuilder.ForceRebuildLayoutImmediate(ButtonsRect);
		}

		private void OnError(AlertData alertData)
		{
			ButtonSave.IsActive = true;
			// The second argument is true only when the message term has a non-blank translation.
			ModalView.Instance.ShowAlert(alertData, !string.IsNullOrWhiteSpace(LocalizationManager.GetTranslation(alertData.MessageTerm)), null);
		}

		private void ShowArrows()
		{
			// Both arrows appear together, and only when the list content is wider than the
			// visible safe area.
			LeftArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
			RightArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
		}

		/// <summary>
		/// Waits one frame so ContentRect's width reflects the newly populated cells before the
		/// arrows are decided.
		/// </summary>
		private System.Collections.IEnumerator WaitToUpdatePopulateData()
		{
			yield return new WaitForEndOfFrame();
			ShowArrows();
		}

		private void UpdateEmptyPlayerCards()
		{
			// There are four slots. One player gives 3 placeholders; five players give -1, which
			// is clamped to 0. Moving each placeholder to last sibling keeps them after the real
			// cells.
			var count = 4 - PlayersList.Cells.Count;
			count = Mathf.Clamp(count, 0, 4);

			for (int i = 0; i < EmptyPlayerCards.Count; i++)
			{
				EmptyPlayerCards[i].SetActive(i < count);
				EmptyPlayerCards[i].GetComponent<Transform>().SetAsLastSibling();
			}
		}

		private void PopulatePlayers(List<PlayerData> players)
		{
			PlayersList.Populate(new System.Collections.ArrayList(players), false);
			UpdateEmptyPlayerCards();
			StartCoroutine(WaitToUpdatePopulateData());
		}

		private void OnTeamDeleted()
		{
			PlayersController.ResetTeam(PlayersModel.CurrentTeam);
			ExitView();
		}

		/// <summary>
		/// Returning '\0' makes the TMP input field drop the typed character, so emoji never enter
		/// the text this way.
		/// </summary>
		private char ValidateNameInput(string text, int charIndex, char addedChar)
		{
			if (addedChar.IsEmoji())
			{
				return '\0';
			}

			return addedChar;
		}

		public void SetTeamName()
		{
			// Sanitizes the whole text. SetTextWithoutNotify writes it back without raising
			// onValueChanged, which would re-enter this method.
			var sanitizedName = TeamInputField.text.RemoveEmojis();
			if (sanitizedName != TeamInputField.text)
			{
				TeamInputField.SetTextWithoutNotify(sanitizedName);
			}

			PlayersController.SetTeamName(sanitizedName);
		}

		/// <summary>
		/// Collects one line per failed rule. For example, the name "ab" with one picked player
		/// produces both messages, separated by a newline.
		/// </summary>
		private void ShowModal()
		{
			var errorMessage = "";
			if (TeamInputField.text.NameCharacterCount() < 3)
				errorMessage = LocalizationManager.GetTranslation(Constants.TERM_TEAM_NAME_MIN_CHARACTERS) + "\n";

			if (PlayersModel.PickedPlayers.Count < 2)
				errorMessage += LocalizationManager.GetTranslation(Constants.TERM_NEED_TWO_PLAYER_IN_TEAM);

			var alert = new AlertData
			{
				TitleTerm = LocalizationManager.GetTranslation(Constants.TERM_ERROR),
				MessageTerm = errorMessage,
				ButtonTerms = new List<string> { Constants.TERM_OK }
			};
			ModalView.Instance.ShowAlert(alert, false);
		}

		public void ButtonHomeTapped()
		{
			AudioController.PlaySound("Button Tap");

			var alert = new AlertData
			{
				TitleTerm = Constants.TERM_WARNING,
				MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_TEAM_SETUP,
				ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL },
			};
			// Only OK discards and goes home; any other button just closes the alert.
			ModalView.Instance.ShowAlert(alert, true, buttonTerm =>
			{
				if (buttonTerm == Constants.TERM_OK)
				{
					SegueToHomeView.Perform();
				}
			});
		}

		public void ButtonBackTapped()
		{
			AudioController.PlaySound("Button Tap");

			ExitView();
		}

		public void ButtonSaveTapped()
		{
			// Uses the same limits as ShowModal and ShowErrorsHint: at least 3 name characters and
			// at least 2 picked players.
			if (PlayersModel.CurrentTeam.TeamName.NameCharacterCount() >= 3 && PlayersModel.PickedPlayers.Count >= 2)
			{
				AudioController.PlaySound("Button Tap");

				if (PlayersModel.NewTeam)
				{
					// Stays disabled until OnError re-enables it or OnTeamAdded leaves the view,
					// so repeated taps cannot add twice.
					ButtonSave.IsActive = false;
					PlayersController.AddTeam(GameRegistrationModel.User);
				}
				else
				{
					var isTeamDataEdited = teamName != PlayersModel.CurrentTeam.TeamName;
					PlayersController.EditTeam(GameRegistrationModel.User, isTeamDataEdited);
				}
			}
			else
			{
				ShowModal();
				saveButtonWrongShake.Play();
				AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
				ShowErrorsHint();
			}
		}

		public void ButtonDeleteTapped()
		{
			AudioController.PlaySound("Button Tap");

			var alert = new AlertData
			{
				TitleTerm = Constants.TERM_DELETE_TEAM_TITLE,
				MessageTerm = Constants.TERM_DELETE_TEAM,
				ButtonTerms = new List<string> { Constants.TERM_CANCEL, Constants.TERM_DELETE }
			};

			ModalView.Instance.ShowAlert(alert, true, buttonTerm =>
				{
					if (buttonTerm == Constants.TERM_DELETE)
					{
						AudioController.PlaySound("Button Tap");
						PlayersController.DeleteTeam(GameRegistrationModel.User);
					}
					else if (buttonTerm == Constants.TERM_CANCEL)
					{
						AudioController.PlaySound("Button Tap");
					}
				}
			);
		}

		public void ButtonAddPlayerTapped()
		{
			AudioController.PlaySound("Button Tap");

			// Picks are cleared before a new player is created for the add-player screen.
			PlayersController.ClearPickedPlayers();
			PlayersController.CreateNewPlayer();
			SegueToAddNewPlayer.Perform();
		}

		public void ButtonLeftArrowTapped()
		{
			AudioController.PlaySound("Button Tap");

			// Shifts the content right by one cell width over 0.2 s, bringing earlier cells into
			// view; the right arrow mirrors this.
			var add = ContentRect.localPosition.x + CellRect.rect.width;
			ContentRect.DOLocalMoveX(add, 0.2f);
		}

		public void ButtonRightArrowTapped()
		{
			AudioController.PlaySound("Button Tap");

			var sub = ContentRect.localPosition.x - CellRect.rect.width;
			ContentRect.DOLocalMoveX(sub, 0.2f);
		}

		private void OnTeamDataUpdated(TeamInfoData teamData)
		{
			TeamInputField.text = teamData.TeamName;
		}

		private void ExitView()
		{
			// Returns to the players list only when editing began there. Every other case uses the
			// generic back segue.
			if (previousView != null && previousView.GetComponent<PlayersView>() != null)
			{
				SegueToPlayersView.Perform();
			}
			else
			{
				SegueBack.Perform();
			}
		}

		private void ResetErrorsHint()
		{
			teamNameHints.SetActive(false);
		}

		private void ShowErrorsHint()
		{
			// Only the name rule drives this hint; a missing player count shows only in the modal.
			teamNameHints.SetActive(PlayersModel.CurrentTeam.TeamName.NameCharacterCount() < 3);
		}

		private void OnGetDataError(AlertData alert)
		{
			ModalView.Instance.ShowAlert(alert, false);
		}
	}
}
