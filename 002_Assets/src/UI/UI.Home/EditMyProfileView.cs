/*
 * Lets the user edit first name, last name, email and date of birth, pushing every keystroke into
 * GameRegistrationController while a snapshot taken on appearance records the values the view
 * opened with. ViewWillAppear fills the inputs, subscribes to model events and attaches input
 * listeners; ViewDisappeared unsubscribes and removes them again. When the model raises
 * OnUserDataUpdated, the view compares the inputs with the snapshot to decide whether the save
 * button and the confirm-email field are shown. Saving validates the date and the form, then calls
 * EditProfile and shows a result alert. All the navigation handlers shown route through
 * LeaveEditingProfile, which asks before discarding unsaved differences.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Utilities;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UIToolkit.UI;
using System;
using System.Collections.Generic;

namespace Meldaren.UI
{
public class EditMyProfileView : HomeBaseView
{

    /// <summary>
    /// Receives each field edit, the date validation and the final save; as a public field it must
    /// be assigned before the view appears.
    /// </summary>
    public GameRegistrationController GameRegistrationController;

    [SerializeField] private TMP_InputField firstName;
    [SerializeField] private TMP_InputField lastName;
    [SerializeField] private TMP_Text licenseKey;
    [SerializeField] private TMP_InputField email;
    [SerializeField] private TMP_InputField confirmEmail;
    [SerializeField] private TMP_InputField day;
    [SerializeField] private TMP_InputField month;
    [SerializeField] private TMP_InputField year;
    [SerializeField] private GameObject confirmEmailField;
    [SerializeField] private GameObject firstNameHint;
    [SerializeField] private GameObject lastNameHint;
    [SerializeField] private GameObject emailHint;
    [SerializeField] private GameObject confirmEmailHint;
    [SerializeField] private GameObject dayHint;
    [SerializeField] private GameObject monthHint;
    [SerializeField] private GameObject yearHint;
    [SerializeField] private UIWrongShakeAnimation buttonShake;
    [SerializeField] private RectTransform buttonSaveRect;
    [SerializeField] private UIButton buttonSave;
    [SerializeField] private ScreenHeightController screenHeightController;
    [SerializeField] private ViewNavigation viewNavigation;

    /// <summary>
    /// Snapshot of the user as the view opened, compared against the live inputs by isDataUpdated,
    /// OnUserDataUpdated, ValidateForm and ShowErrorsHint.
    /// </summary>
    private UserData cachedUser;

    public override void ViewWillAppear(UIView sourceView = null)
    {
        base.ViewWillAppear(sourceView);

        GameRegistrationModel.OnUserDataUpdated += OnUserDataUpdated;
        SettingsModel.OnLanguageUpdated += OnLanguageUpdated;

        // Reassigned on every appearance so Back returns to whichever view HomeModel recorded as
        // the previous one.
        segueBack.targetView = HomeModel.BackView;

        // Date parts start empty, so a user with no stored date has cached parts that parse to 0
        // in isDataUpdated.
        cachedUser = new UserData()
        {
            FirstName = GameRegistrationModel.User.FirstName,
            LastName = GameRegistrationModel.User.LastName,
            Email = GameRegistrationModel.User.Email,
            DOB = string.Empty,
            DobDay = string.Empty,
            DobMonth = string.Empty,
            DobYear = string.Empty
        };
        // Inputs get zero-padded text while the snapshot gets unpadded text, e.g. 5 March 1990
        // gives "05", "03", "1990" in the fields but "5", "3", "1990" in the cache; isDataUpdated
        // compares parsed ints, so the padding never counts as a change.
        if (!string.IsNullOrEmpty(GameRegistrationModel.User.DOB))
        {
            day.text = GameRegistrationModel.User.DateOfBirth.Day.ToString("00");
            month.text = GameRegistrationModel.User.DateOfBirth.Month.ToString("00");
            year.text = GameRegistrationModel.User.DateOfBirth.Year.ToString("0000");

            cachedUser.DobDay = GameRegistrationModel.User.DateOfBirth.Day.ToString();
            cachedUser.DobMonth = GameRegistrationModel.User.DateOfBirth.Month.ToString();
            cachedUser.DobYear = GameRegistrationModel.User.DateOfBirth.Year.ToString();
        }
        else
        {
            day.text = string.Empty;
            month.text = string.Empty;
            year.text = string.Empty;
        }

        screenHeightController.Init();

        // Runs before the onValueChanged listeners below are attached, so the prefilled date parts
        // reach the controller exactly once here and the text assignments above trigger no setter.
        SetDay();
        SetMonth();
        SetYear();

        firstName.text = GameRegistrationModel.User.FirstName;
        lastName.text = GameRegistrationModel.User.LastName;
        licenseKey.text = GameRegistrationModel.LicenseKey;
        email.text = GameRegistrationModel.User.Email;
        // The confirm field is cleared and hidden until the model email differs from the snapshot,
        // which OnUserDataUpdated checks.
        confirmEmail.text = string.Empty;

        ResetErrorsHint();

        confirmEmailField.SetActive(false);

        // Stays hidden until an edit makes isDataUpdated true.
        buttonSave.gameObject.SetActive(false);

        // Each change is pushed straight to the controller; the view itself only reacts when the
        // model raises OnUserDataUpdated.
        firstName.onValueChanged.AddListener((a) => SetUserFirstName());
        lastName.onValueChanged.AddListener((a) => SetUserLastName());
        email.onValueChanged.AddListener((a) => SetUserEmail());

        day.onValueChanged.AddListener((a) => SetDay());
        month.onValueChanged.AddListener((a) => SetMonth());
        year.onValueChanged.AddListener((a) => SetYear());

        firstName.onSelect.AddListener((a) => firstNameHint.SetActive(false));
        lastName.onSelect.AddListener((a) => lastNameHint.SetActive(false));

        email.onSelect.AddListener((a) => emailHint.SetActive(false));
        // Both hints are cleared together because ShowErrorsHint always sets them to the same
        // state.
        confirmEmail.onSelect.AddListener((a) => { confirmEmailHint.SetActive(false); emailHint.SetActive(false); });

        day.onSelect.AddListener((a) => dayHint.SetActive(false));
        month.onSelect.AddListener((a) => monthHint.SetActive(false));
        year.onSelect.AddListener((a) => yearHint.SetActive(false));

        // Focus only moves to the next selectable when the input component is still enabled.
        firstName.onEndEdit.AddListener((a) => { if (firstName.enabled) SetNextSelectableObject(); });
        lastName.onEndEdit.AddListener((a) => { if (lastName.enabled) SetNextSelectableObject(); });
        email.onEndEdit.AddListener((a) => { if (email.enabled) SetNextSelectableObject(); });
        confirmEmail.onEndEdit.AddListener((a) => { if (confirmEmail.enabled) SetNextSelectableObject(); });
        day.onEndEdit.AddListener((a) => { if (day.enabled) SetNextSelectableObject(); });
        month.onEndEdit.AddListener((a) => { if (month.enabled) SetNextSelectableObject(); });
        year.onEndEdit.AddListener((a) => { if (year.enabled) SetNextSelectableObject(); });

        viewNavigation.OnFocus();
    }

    /// <summary>
    /// RemoveAllListeners clears only listeners added from code, so the next ViewWillAppear starts
    /// without the ones it added; listeners set up in the Inspector stay attached.
    /// </summary>
    public override void ViewDisappeared()
    {
        base.ViewDisappeared();

        SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
        GameRegistrationModel.OnUserDataUpdated -= OnUserDataUpdated;

        firstName.onValueChanged.RemoveAllListeners();
        lastName.onValueChanged.RemoveAllListeners();
        email.onValueChanged.RemoveAllListeners();

        day.onValueChanged.RemoveAllListeners();
        month.onValueChanged.RemoveAllListeners();
        year.onValueChanged.RemoveAllListeners();

        firstName.onSelect.RemoveAllListeners();
        firstName.onDeselect.RemoveAllListeners();
        firstName.onEndEdit.RemoveAllListeners();

        lastName.onSelect.RemoveAllListeners();
        lastName.onDeselect.RemoveAllListeners();
        lastName.onEndEdit.RemoveAllListeners();

        email.onSelect.RemoveAllListeners();
        email.onDeselect.RemoveAllListeners();
        email.onEndEdit.RemoveAllListeners();

        confirmEmail.onSelect.RemoveAllListeners();
        confirmEmail.onDeselect.RemoveAllListeners();
        confirmEmail.onEndEdit.RemoveAllListeners();

        day.onSelect.RemoveAllListeners();
        day.onDeselect.RemoveAllListeners();
        day.onEndEdit.RemoveAllListeners();

        month.onSelect.RemoveAllListeners();
        month.onDeselect.RemoveAllListeners();
        month.onEndEdit.RemoveAllListeners();

        year.onSelect.RemoveAllListeners();
        year.onDeselect.RemoveAllListeners();
        year.onEndEdit.RemoveAllListeners();

        viewNavigation.OnLostFocus();
        screenHeightController.UnSubscribe();
    }

    /// <summary>
    /// True when any name or email text differs from the snapshot or any date part differs
    /// numerically. A failed parse yields 0, so an empty field matches an empty cached part, while
    /// clearing a day that was 5 gives 0 against 5 and counts as a change. The isValid names here
    /// mean "differs".
    /// </summary>
    private bool isDataUpdated
    {
        get
        {
            int.TryParse(day.text, out int newDay);
            int.TryParse(month.text, out int newMonth);
            int.TryParse(year.text, out int newYear);

            int.TryParse(cachedUser.DobDay, out int cachedDay);
            int.TryParse(cachedUser.DobMonth, out int cachedMonth);
            int.TryParse(cachedUser.DobYear, out int cachedYear);

            bool isValidFirstName = cachedUser.FirstName != firstName.text;
            bool isValidLastName = cachedUser.LastName != lastName.text;
            bool isValidEmail = cachedUser.Email != email.text;
            bool isValidDay = cachedDay != newDay;
            bool isValidMonth = cachedMonth != newMonth;
            bool isValidYear = cachedYear != newYear;

            return isValidFirstName || isValidLastName || isValidEmail || isValidDay || isValidMonth || isValidYear;
        }
    }

    private void OnLanguageUpdated(string obj)
    {
        // Localized text can change size after a language switch, so the save button layout is
        // rebuilt afterwards.
        StartCoroutine(FixLayout());
    }

    /// <summary>
    /// Waits for two end-of-frame points so the new text has been laid out before the save button's
    /// layout is forced to rebuild.
    /// </summary>
    private IEnumerator FixLayout()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(buttonSaveRect);
    }

    private void OnUserDataUpdated(UserData userData)
    {
        // Shows the save button only while the inputs differ from the snapshot, so typing a name
        // back to its original value hides it again.
        buttonSave.gameObject.SetActive(isDataUpdated);

        // If the confirm field is hidden at this point, its text and hint are cleared so it starts
        // blank the next time it appears.
        if (!confirmEmailField.activeSelf)
        {
            confirmEmail.text = string.Empty;
            confirmEmailHint.SetActive(false);
        }
        // Compares the model's email, not the input text, with the snapshot; restoring the
        // original email hides the confirm field again.
        confirmEmailField.SetActive(cachedUser.Email != userData.Email);

        // Date hints can only stay on here, never turn on; once the form matches the snapshot
        // again, all three are cleared.
        dayHint.SetActive(isDataUpdated && dayHint.activeSelf);
        monthHint.SetActive(isDataUpdated && monthHint.activeSelf);
        yearHint.SetActive(isDataUpdated && yearHint.activeSelf);
    }

    private void SetUserFirstName()
    {
        GameRegistrationController.SetUserFirstName(firstName.text);
    }

    private void SetUserLastName()
    {
        GameRegistrationController.SetUserLastName(lastName.text);
    }

    private void SetUserEmail()
    {
        GameRegistrationController.SetUserEmail(email.text);
    }

    private void SetDay()
    {
        GameRegistrationController.SetDateOfBirthDay(day.text);
    }

    private void SetMonth()
    {
        GameRegistrationController.SetDateOfBirthMonth(month.text);
    }

    private void SetYear()
    {
        GameRegistrationController.SetDateOfBirthYear(year.text);
    }

    /// <summary>
    /// Runs every check without returning early, logging each failure. Email confirmation is only
    /// required when the email differs from the snapshot. Reads IsDateOfBirthValid, so
    /// SetAndValidateDateOfBirth must run first, as ButtonSaveChangesTapped does.
    /// </summary>
    private bool ValidateForm()
    {
        bool isValid = true;

        // Check if all required fields are filled
        if (string.IsNullOrEmpty(firstName.text) || string.IsNullOrEmpty(lastName.text))
        {
            Debug.Log("First or Last name is empty.");
            isValid = false;
        }

        if (!Meldaren.Utilities.Utilities.IsValidEmail(email.text))
        {
            Debug.Log("Invalid email format.");
            isValid = false;
        }

        if (cachedUser.Email != email.text && email.text != confirmEmail.text)
        {
            Debug.Log("Emails do not match.");
            isValid = false;
        }

        // Any partly filled date must be fully valid; leaving all three parts empty passes this
        // check.
        if ((!string.IsNullOrEmpty(day.text) || !string.IsNullOrEmpty(month.text) || !string.IsNullOrEmpty(year.text)) && !GameRegistrationModel.IsDateOfBirthValid)
        {
            Debug.Log("User entered an invalid or incomplete date of birth.");
            isValid = false;
        }

        // An empty date still fails if the model holds a stored date string that is not valid.
        if (!GameRegistrationModel.IsDateOfBirthValid && !string.IsNullOrEmpty(GameRegistrationModel.User.DOB))
        {
            isValid = false;
        }

        return isValid;
    }

    public void ButtonSaveChangesTapped()
    {
        AudioController.PlaySound("Button Tap");
        ResetErrorsHint();
        // Must come before ValidateForm and ShowErrorsHint, which read the date validity flags
        // this call sets on the model.
        GameRegistrationController.SetAndValidateDateOfBirth();
        if (ValidateForm())
        {
            LoadingView.Instance.Show();
            // On success the loading overlay is hidden and an alert is shown whose OK opens My
            // Profile; on error the overlay is hidden and the error is only logged, leaving the
            // form and hints as they are.
            GameRegistrationController.EditProfile(() =>
            {
                LoadingView.Instance.Hide();
                AlertData alertData = new AlertData
                {
                    TitleTerm = Constants.TERM_PROFILE_UPDATED_TITLE,
                    MessageTerm = Constants.TERM_PROFILE_UPDATED_DESCRIPTION,
                    ButtonTerms = new List<string>() { Constants.TERM_OK }
                };
                ModalView.Instance.ShowAlert(alertData, true, (term) =>
                {
                    if (term == Constants.TERM_OK)
                    {
                        GameRegistrationController.ShowMyProfile();
                    }
                });

            }, (error) =>
            {
                LoadingView.Instance.Hide();
                Debug.LogError(error);
            });
        }
        else
        {
            ShowErrorsHint();
        }
    }

    private void ShowErrorsHint()
    {
        firstNameHint.SetActive(firstName.text == string.Empty);
        lastNameHint.SetActive(lastName.text == string.Empty);

        // Email hints are only evaluated when the model email has changed; otherwise they stay off
        // from the earlier ResetErrorsHint.
        if (GameRegistrationModel.User.Email != cachedUser.Email)
        {
            bool isEmailValid = (Meldaren.Utilities.Utilities.IsValidEmail(email.text) && email.text == confirmEmail.text);
            emailHint.SetActive(!isEmailValid);
            confirmEmailHint.SetActive(!isEmailValid);
        }

        // Each date hint mirrors the per-part validity flags set by the model's date validation.
        dayHint.SetActive(!GameRegistrationModel.IsValidDay);
        monthHint.SetActive(!GameRegistrationModel.IsValidMonth);
        yearHint.SetActive(!GameRegistrationModel.IsValidYear);

        buttonShake.Play();
    }

    private void ResetErrorsHint()
    {
        firstNameHint.SetActive(false);
        lastNameHint.SetActive(false);
        emailHint.SetActive(false);
        confirmEmailHint.SetActive(false);
        dayHint.SetActive(false);
        monthHint.SetActive(false);
        yearHint.SetActive(false);
    }

    public void ExitEditingMyProfile()
    {
        AudioController.PlaySound("Button Tap");
        LeaveEditingProfile(
            () =>
            {
                // Reloads stored user data even when nothing changed; after a confirmed discard,
                // LeaveEditingProfile has already reloaded it once before this runs.
                GameRegistrationModel.GetStoredUserData();
                segueToMyProfileView.Perform();
            }
        );
    }

    public void ButtonHomeTapped()
    {
        AudioController.PlaySound("Button Tap");
        LeaveEditingProfile(() =>
        {
            segueToHomeView.Perform();
        });
    }

    /// <summary>
    /// Its target is set in ViewWillAppear, and ButtonBackTapped reads its name.
    /// </summary>
    [SerializeField] private UISegue segueBack;

    public override void ButtonTapMenuTapped(TabMenu.Tab tab)
    {
        LeaveEditingProfile(() =>
        {
            base.ButtonTapMenuTapped(tab);
        });
    }

    protected override void OnShowSoundSettings()
    {
        LeaveEditingProfile(() =>
        {
            base.OnShowSoundSettings();
        });
    }

    /// <summary>
    /// Cancelling the discard alert runs OnInboxSelected instead of simply staying on this view.
    /// </summary>
    protected override void OnSelected(string link)
    {
        LeaveEditingProfile(() =>
        {
            base.OnSelected(link);
        }, OnInboxSelected);
    }

    public void ButtonBackTapped()
    {
        AudioController.PlaySound("Button Tap");
        LeaveEditingProfile(() =>
        {
            // if back view is sound settings change to home view
            if (segueBack.targetView.name == "SoundSettingsView")
            {
                segueToHomeView.Perform();
                return;
            }

            segueBack.Perform();
        });
    }

    /// <summary>
    /// With no differences from the snapshot, confirm runs at once. Otherwise an OK/Cancel alert
    /// decides: OK reloads stored user data, dropping the edits already pushed to the model, then
    /// runs confirm; Cancel runs onCancel if one was given and the view stays open.
    /// </summary>
    private void LeaveEditingProfile(Action confirm, Action onCancel = null)
    {
        if (isDataUpdated)
        {
            AlertData alertData = new AlertData
            {
                TitleTerm = Constants.TERM_DISCARD_MY_PROFILE_TITLE,
                MessageTerm = Constants.TERM_DISCARD_MY_PROFILE_DESCRIPTION,
                ButtonTerms = new List<string>() { Constants.TERM_OK, Constants.TERM_CANCEL }
            };

            ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                if (term == Constants.TERM_OK)
                {
                    GameRegistrationModel.GetStoredUserData();
                    confirm?.Invoke();
                    return;
                }

                if (term == Constants.TERM_CANCEL)
                {
                    onCancel?.Invoke();
                }
            });
            // Stops confirm from running before the user has answered the alert.
            return;
        }

        confirm?.Invoke();
    }

    /// <summary>
    /// Called from each input's onEndEdit to move focus through the form in the order
    /// viewNavigation defines.
    /// </summary>
    private void SetNextSelectableObject()
    {
        viewNavigation.SetNextSelectableObject();
    }
}
}
