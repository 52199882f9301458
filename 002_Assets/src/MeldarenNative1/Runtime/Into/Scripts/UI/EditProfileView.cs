/*
 * Drives a player-profile edit form made of first and last name fields, an age band choice, an
 * extra-time toggle and a profile picture. On appear it subscribes to PlayersModel events and
 * input callbacks, fills the form from the current player and fixes the layout; on disappear it
 * removes the same handlers. Each edit is sent straight to PlayersController, and model events
 * update the form in return. Saving first checks for a first name of at least two characters and a
 * known age. It then adds a new player or edits the existing one, waits briefly and goes back
 * through SegueBack.
 */
using System.Collections;
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using SoftMasking;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class EditProfileView : SettingsView
    {
        public GameRegistrationModel GameRegistrationModel;
        public GameRegistrationController GameRegistrationController;
        public PlayersModel PlayersModel;
        public PlayersController PlayersController;
        public AudioController AudioController;
        [SerializeField]
        private ScreenHeightController screenHeightController;
        public TMPro.TMP_InputField FirstNameInputField, LastNameInputField;
        public UITabButton ButtonJunior, ButtonTeen, ButtonAdult;
        public Image ProfilePicture;
        public UIButton ButtonSave, ButtonDelete;

        public RectTransform ButtonsRect;

		[SerializeField]
		private Sprite noProfilePicture;
		[SerializeField]
		private RectTransform ageButtonRect, nameInputRect;
		[SerializeField]
		private RectTransform firstNameInputRect, lastNameInputRect;
        [SerializeField]
        private GameObject firstNameHint;
        [SerializeField]
        private List<GameObject> ageHints;
        [SerializeField]
        private UIWrongShakeAnimation saveButtonWrongShake;
        [SerializeField]
        private Toggle extraTimeToggle;
        [SerializeField]
        private CaretMover firstNameCaretMover, lastNameCaretMover;
        [SerializeField]
        private List<SoftMask> masks;

		public UISegue SegueBack, SegueToHomeView;
		public ViewNavigation ViewNavigation;
        /// <summary>
        /// When true, OnPlayerDataUpdated skips loading the picture from the image cache, so a
        /// picture just delivered by OnProfilePictureUpdated is not overwritten; it is cleared on
        /// every appear.
        /// </summary>
        private bool ignoreCachedProfilePicture = false;
        PlayerData cachedData = new PlayerData();
        /// <summary>
        /// The listeners are kept in fields so that ViewDisappeared can remove the same delegate
        /// instances, since a fresh lambda would not match; nameEndEditAction is shared by both
        /// name fields.
        /// </summary>
        private UnityAction<string> firstNameChangedAction, lastNameChangedAction, firstNameSelectAction, nameEndEditAction;
		public override void ViewWillAppear(UIView sourceView = null)
		{
			base.ViewWillAppear(sourceView);
			// Back navigation returns to whichever view opened this one.
			SegueBack.targetView = sourceView;
            ignoreCachedProfilePicture = false;
            screenHeightController.Init();
			PlayersModel.OnCurrentPlayerDataUpdated += OnPlayerDataUpdated;
			PlayersModel.OnProfilePictureUpdated += OnProfilePictureUpdated;
			PlayersModel.OnPlayerEdited += OnPlayerEdited;
			PlayersModel.OnPlayerDeleted += OnPlayerDeleted;
			PlayersModel.OnError += OnError;
			// A new player has nothing to delete yet, so the delete button only shows when editing
			// an existing one.
			ButtonDelete.gameObject.SetActive(!PlayersModel.NewPlayer);
			ButtonJunior.OnSelected += JuniorAgeSet;
			ButtonTeen.OnSelected += TeenAgeSet;
			ButtonAdult.OnSelected += AdultAgeSet;
			FirstNameInputField.onValidateInput += ValidateNameInput;
			LastNameInputField.onValidateInput += ValidateNameInput;
			// Each lambda is stored in its field within the same expression that registers it,
			// which keeps registration and later removal paired.
			FirstNameInputField.onValueChanged.AddListener(firstNameChangedAction = a => { SetPlayerFirstName(); });
			LastNameInputField.onValueChanged.AddListener(lastNameChangedAction = a => { SetPlayerLastName(); });
			FirstNameInputField.onSelect.AddListener(firstNameSelectAction = a => { firstNameHint.SetActive(false); });
            FirstNameInputField.onEndEdit.AddListener(nameEndEditAction = a => { SetNextSelectableObject(); });
            LastNameInputField.onEndEdit.AddListener(nameEndEditAction);
			extraTimeToggle.onValueChanged.AddListener(OnExtraTimeToggleTapped);
			// Fills the form from the current player right away rather than waiting for a model
			// event.
			OnPlayerDataUpdated(PlayersModel.CurrentPlayer);
			StartCoroutine(FixButtonsLayout());
			ResetErrorsHint();
            // Save may have been left disabled by an earlier add of a new player, so it is enabled
            // again here.
            ButtonSave.IsActive = true;
            ViewNavigation.OnFocus();
            foreach (SoftMask mask in masks)
            {
                mask.enabled = true;
            }
		}

		public override void ViewDisappeared()
		{
			base.ViewDisappeared();
			PlayersModel.OnCurrentPlayerDataUpdated -= OnPlayerDataUpdated;
			PlayersModel.OnProfilePictureUpdated -= OnProfilePictureUpdated;
			PlayersModel.OnPlayerEdited -= OnPlayerEdited;
			PlayersModel.OnPlayerDeleted -= OnPlayerDeleted;
			PlayersModel.OnError -= OnError;
			ButtonJunior.OnSelected -= JuniorAgeSet;
			ButtonTeen.OnSelected -= TeenAgeSet;
			ButtonAdult.OnSelected -= AdultAgeSet;
			FirstNameInputField.onValidateInput -= ValidateNameInput;
			LastNameInputField.onValidateInput -= ValidateNameInput;
			extraTimeToggle.onValueChanged.RemoveListener(OnExtraTimeToggleTapped);
			FirstNameInputField.onValueChanged.RemoveListener(firstNameChangedAction);
			LastNameInputField.onValueChanged.RemoveListener(lastNameChangedAction);
			FirstNameInputField.onSelect.RemoveListener(firstNameSelectAction);
            FirstNameInputField.onEndEdit.RemoveListener(nameEndEditAction);
            LastNameInputField.onEndEdit.RemoveListener(nameEndEditAction);
			ViewNavigation.OnLostFocus(false);
            screenHeightController.UnSubscribe();
            foreach (SoftMask mask in masks)
            {
                mask.enabled = false;
            }
        }

		/// <summary>
		/// Shows the new picture and sets the flag so later data updates do not replace it with the
		/// cached image.
		/// </summary>
		void OnProfilePictureUpdated(Sprite sprite)
		{
			ProfilePicture.sprite = sprite;
			ignoreCachedProfilePicture = true;
		}

        /// <summary>
        /// Waits two frames so the layout groups have sized themselves, then rebuilds and sets the
        /// name input widths from the age-button row. For example, a row 1400 wide gives each input
        /// 1400 / 2 - 20 = 680, and anything under 1315 gives the fixed width 637.5. After one more
        /// rebuild, the caret movers are placed against the final input sizes.
        /// </summary>
        IEnumerator FixButtonsLayout()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ButtonsRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(ageButtonRect);
            yield return new WaitForEndOfFrame();
            if (ageButtonRect.sizeDelta.x >= 1315)
            {
                float size = ageButtonRect.sizeDelta.x / 2 - 20;
                firstNameInputRect.sizeDelta = new Vector2(size, firstNameInputRect.sizeDelta.y);
                lastNameInputRect.sizeDelta = new Vector2(size, lastNameInputRect.sizeDelta.y);
            }
            else
            {
                float size = 1275 / 2f;
                firstNameInputRect.sizeDelta = new Vector2(size, firstNameInputRect.sizeDelta.y);
                lastNameInputRect.sizeDelta = new Vector2(size, lastNameInputRect.sizeDelta.y);
            }
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(nameInputRect);
            yield return new WaitForEndOfFrame();
            firstNameCaretMover.SetPosition();
            lastNameCaretMover.SetPosition();
        }

		/// <summary>
		/// The isOn flag is ignored, so the age is set every time OnSelected fires; the three age
		/// handlers differ only in the age they pass.
		/// </summary>
		void JuniorAgeSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			PlayersController.SetPlayerAge(AgeLevel.Age.JUNIOR);
		}

		void TeenAgeSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			PlayersController.SetPlayerAge(AgeLevel.Age.TEEN);
		}

		void AdultAgeSet(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			PlayersController.SetPlayerAge(AgeLevel.Age.ADULT);
		}

		/// <summary>
		/// Assigning text to a TMP input field raises onValueChanged, so filling the names also
		/// calls SetPlayerFirstName and SetPlayerLastName, which pass the emoji-stripped names back
		/// to the controller.
		/// </summary>
		void OnPlayerDataUpdated(PlayerData playerData)
		{
			FirstNameInputField.text = playerData.FirstName;
            LastNameInputField.text = playerData.LastName;
            extraTimeToggle.isOn = playerData.AddExtraTime;
			if (!ignoreCachedProfilePicture)
			{
				// The picture arrives through a callback, and a null sprite shows the
				// noProfilePicture placeholder.
				PlayersModel.PlayersImageCache.LoadPlayerImage(playerData.ProfilePicturePath, delegate (Sprite sprite) {
					if (sprite == null)
					{
						ProfilePicture.enabled = true;
						ProfilePicture.sprite = this.noProfilePicture;
					}
					else
					{
						ProfilePicture.enabled = true;
						ProfilePicture.sprite = sprite;
					}
				});
			}
			ButtonJunior.SetState(playerData.Age == AgeLevel.Age.JUNIOR);
			ButtonTeen.SetState(playerData.Age == AgeLevel.Age.TEEN);
			ButtonAdult.SetState(playerData.Age == AgeLevel.Age.ADULT);
            // Once an age is known, every age hint is hidden, because the loop condition is false
            // inside this branch; with an unknown age the hints stay as they were.
            if (playerData.Age != AgeLevel.Age.UNKNOWN)
            {
                foreach (GameObject hint in ageHints)
                {
                    hint.SetActive(playerData.Age == AgeLevel.Age.UNKNOWN);
                }
            }
		}

		void OnExtraTimeToggleTapped(bool isOn)
		{
			AudioController.PlaySound("Button Tap");
			PlayersController.SetPlayerAddExtraTime(isOn);
		}

		void ExitView()
		{
            SegueBack.Perform();
		}

        void OnError(AlertData alertData)
        {
            ButtonSave.IsActive = true;
            ModalView.Instance.ShowAlert(alertData, false);
        }

        /// <summary>
        /// For onValidateInput, returning '\0' drops the typed character, so emoji keystrokes never
        /// reach the field.
        /// </summary>
        char ValidateNameInput(string text, int charIndex, char addedChar)
        {
            if (TextUtils.IsEmoji(addedChar))
                return '\0';
            return addedChar;
        }

        public void SetPlayerFirstName()
        {
            // Text can still arrive with emojis through paste or assignment, so they are stripped
            // here. SetTextWithoutNotify writes the cleaned text back without starting this
            // handler again.
            string text = TextUtils.RemoveEmojis(FirstNameInputField.text);
            if (text != FirstNameInputField.text)
            {
                FirstNameInputField.SetTextWithoutNotify(text);
            }
            PlayersController.SetPlayerFirstName(text);
        }

        public void SetPlayerLastName()
        {
            string text = TextUtils.RemoveEmojis(LastNameInputField.text);
            if (text != LastNameInputField.text)
            {
                LastNameInputField.SetTextWithoutNotify(text);
            }
            PlayersController.SetPlayerLastName(text);
        }

		// -- Buttons

		public void ButtonHomeTapped()
		{
			AudioController.PlaySound("Button Tap");
			// Leaving for home needs confirmation; only OK navigates, and Cancel just closes the
			// alert.
			AlertData confirmAlert = new AlertData { TitleTerm = Constants.TERM_WARNING, MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_PLAYER_SETUP, ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL } };
			ModalView.Instance.ShowAlert(confirmAlert, true, delegate (string buttonTerm) {
				if (buttonTerm == Constants.TERM_OK)
				{
					SegueToHomeView.Perform();
				}
			});
		}

		public void ButtonSaveTapped()
		{
            ResetErrorsHint();
            // Both rules must hold: NameCharacterCount of the first name must be at least 2, and
            // an age band must be chosen; the last name is not checked.
            bool validInputs = PlayersModel.CurrentPlayer.FirstName.NameCharacterCount() >= 2 &&
                              PlayersModel.CurrentPlayer.Age != AgeLevel.Age.UNKNOWN;
			if (validInputs)
			{
				AudioController.PlaySound("Button Tap");
				LoadingView.Instance.Show();
				// For a new player, save is disabled to block repeat taps until AddPlayer reports
				// back. On success, WaitToSaveProfile closes the view; on failure, OnError enables
				// save again and the loading view is hidden.
				if (PlayersModel.NewPlayer)
				{
                    ButtonSave.IsActive = false;
					PlayersController.AddPlayer(GameRegistrationModel.User, delegate {
						StartCoroutine(WaitToSaveProfile());
					}, delegate(AlertData data) {
                        OnError(data);
                        LoadingView.Instance.Hide();
                    });
				}
				else
                {
					// An edit reports back through the OnPlayerEdited or OnError model events
					// rather than through a callback.
					PlayersController.EditPlayer(GameRegistrationModel.User);
				}
			}
            else
            {
                // Invalid input shakes the save button, plays the back sound and shows the hints
                // for whichever rule failed.
                saveButtonWrongShake.Play();
				AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
                ShowErrorsHint();
			}
		}

		public void ButtonDeleteTapped()
		{
			AudioController.PlaySound("Button Tap");
			AlertData confirmAlert = new AlertData { TitleTerm = Constants.TERM_DELETE_PLAYER_TITLE, MessageTerm = Constants.TERM_DELETE_PLAYER, ButtonTerms = new List<string> { Constants.TERM_CANCEL, Constants.TERM_DELETE } };
			// Deletion runs only after the Delete button is confirmed, and its result comes back
			// through OnPlayerDeleted.
			ModalView.Instance.ShowAlert(confirmAlert, true, delegate (string buttonTerm) {
				if (buttonTerm == Constants.TERM_DELETE)
				{
					AudioController.PlaySound("Button Tap");
					PlayersController.DeletePlayer();
				}
				else if (buttonTerm == Constants.TERM_CANCEL)
                {
                    AudioController.PlaySound("Button Tap");
				}
			});
		}

		public void ButtonAddImageTapped()
		{
			AudioController.PlaySound("Button Tap");
			// The chosen image comes back through the OnProfilePictureUpdated event.
			PlayersController.TakeAvatar(false);
		}

		public void ButtonBackTapped()
		{
			AudioController.PlaySound("Button Tap");
			SegueBack.Perform();
		}

		/// <summary>
		/// Used by both add and edit: after a fixed 2.5 second wait it hides the loading view and
		/// goes back.
		/// </summary>
		IEnumerator WaitToSaveProfile()
		{
			yield return new WaitForSeconds(2.5f);
			LoadingView.Instance.Hide();
			ExitView();
		}

        void OnPlayerEdited()
		{
			StartCoroutine(WaitToSaveProfile());
		}

		void OnPlayerDeleted()
		{
			// The current player's character is reset before leaving the view.
			PlayersController.ResetCharacter(PlayersModel.CurrentPlayer);
			ExitView();
		}

		public void ButtonAgeTooltipTapped()
		{
			AudioController.PlaySound("Button Tap");
			PopupOverlayView.Instance.ShowTooltip(TooltipConstants.CHOOSE_AGE, TooltipConstants.AGE_TIP);
		}

		public void ButtonExtraQuestionTimeTooltipTapped()
		{
			AudioController.PlaySound("Button Tap");
			PopupOverlayView.Instance.ShowTooltip(TooltipConstants.EXTRA_QUESTION_TIME, TooltipConstants.EXTRA_QUESTION_TIME_TIP);
		}

        void ResetErrorsHint()
        {
            firstNameHint.SetActive(false);
            foreach (GameObject hint in ageHints)
            {
                hint.SetActive(false);
            }
        }

        void ShowErrorsHint()
        {
            // Only the name rule raises an alert; the age hints are shown whenever the age is
            // still UNKNOWN.
            if (PlayersModel.CurrentPlayer.FirstName.NameCharacterCount() < 2)
            {
                firstNameHint.SetActive(true);
                AlertData confirmAlert = new AlertData { TitleTerm = Constants.TERM_ERROR, MessageTerm = Constants.TERM_FIRST_NAME_MIN_CHARACTERS, ButtonTerms = new List<string> { Constants.TERM_OK } };
                ModalView.Instance.ShowAlert(confirmAlert, true);
            }
            foreach (GameObject hint in ageHints)
            {
                hint.SetActive(PlayersModel.CurrentPlayer.Age == AgeLevel.Age.UNKNOWN);
            }
        }
        void OnGetDataError(string error)
        {
			AlertData confirmAlert = new AlertData { TitleTerm = Constants.TERM_ERROR, MessageTerm = error, ButtonTerms = new List<string> { Constants.TERM_OK } };
			ModalView.Instance.ShowAlert(confirmAlert, false);
        }

        /// <summary>
        /// Called when editing ends in either name field, to move focus to the next control through
        /// ViewNavigation.
        /// </summary>
        public void SetNextSelectableObject()
        {
            ViewNavigation.SetNextSelectableObject();
        }

        public void SetLastSelectableObject(GameObject lastSelectable)
        {
            ViewNavigation.SetLastSelectableObject(lastSelectable);
        }
    }
}
