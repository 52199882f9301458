/*
 * A Unity screen that lists the user's saved teams in a horizontally scrolling row during game
 * setup, and enables the Next button only while the setup data holds two to six teams. When the
 * view appears, it subscribes to model events and fetches teams through PlayersController. It then
 * fills or refreshes the list, and two frames later it starts the render texture, rechecks the
 * scroll arrows and fades the list in. When the view disappears, it removes the same handlers and
 * disables the masks. Next needs a Photon connection; without one, it waits for the
 * server-connected event, with a five-second timer as a fallback.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using SoftMasking;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI {
public class SelectTeamsView : SettingsView {
    public GameSetupModel GameSetupModel;
    public PlayersModel PlayersModel;
    public GameRegistrationModel GameRegistrationModel;
    public GameRegistrationController GameRegistrationController;
    public PlayersController PlayersController;
    public GameSetupController GameSetupController;

    public AudioController AudioController;
    public PhotonModel PhotonModel;
    public PhotonController PhotonController;

    public UIList TeamsList;

    public List<GameObject> EmptyTeamCards;

    public UIButton ButtonNext;

    public RectTransform ContentRect;
    public RectTransform SafeAreaRect;
    public RectTransform CellRect;

    public UISegue SegueBack;
    public UISegue SegueToAddNewTeam, SegueNext, SegueToHomeView;

    public ScrollRect ScrollRect;
    public RectTransform ScrollRoot;

    [SerializeField] private CanvasGroup scrollCanvasGroup;
    [SerializeField] private List<SoftMask> masks;
    [SerializeField] private UITeamCardCell teamCardCell;
    [SerializeField] private UIGeniusRenderTexture geniusRenderTexture;
    [SerializeField] private UIArrowsAnimation arrowsAnimation;

    /// <summary>
    /// Screens wider than an aspect of 1.94 (for example 19.5:9, about 2.17) get a card factor of
    /// 1.15, while 16:9 (about 1.78) gets 1.05.
    /// </summary>
    private void Start() {
        if (camera.aspect > 1.94) {
            teamCardCell.AspectRatioFactor = 1.15f;
        }
        else {
            teamCardCell.AspectRatioFactor = 1.05f;
        }
    }

    public override void ViewWillAppear(UIView sourceView = null) {
        base.ViewWillAppear(sourceView);

        // The list stays invisible until WaitToUpdatePopulateData fades it in after population.
        scrollCanvasGroup.alpha = 0;
        foreach (var mask in masks) {
            mask.enabled = true;
        }

        // Each appearance adds these handlers again, so the matching removals in ViewDisappeared
        // keep them from firing more than once per event.
        PlayersModel.OnTeamSelected += OnTeamSelected;
        PlayersModel.OnError += OnError;
        GameSetupModel.OnGameDataUpdated += OnGameDataUpdated;
        GameSetupModel.OnPlayersSetupCompleted += OnPlayersSetupCompleted;

		// When the teams arrive, the list is filled and, if ShowLongTeamName is true for that
		// data, an OK-only alert with an empty callback is shown. A failed fetch shows an error
		// alert instead.
		PlayersController.GetTeams(teamsData => {
			PopulateTeams(teamsData);
			if (PlayersModel.ShowLongTeamName(teamsData)) {
				ModalView.Instance.ShowAlert(
					new AlertData {
						ButtonTerms = new List<string> { Constants.TERM_OK },
						TitleTerm = "SHORT_TEAMNAME_ALERT_TITLE",
						MessageTerm = "SHORT_TEAMNAME_ALERT_BODY"
					}, true,
					(string term) => { });
			}
		}, error => {
			OnGetDataError(error);
		});
        // This runs against the cells already present; PopulateTeams runs it again once the fetch
        // returns.
        UpdateEmptyPlayerCards();

        ShowArrows();

        SetCardsHeight();
        
        // This is the same check as OnGameDataUpdated: from 2 to 6 teams inclusive, Next is
        // enabled and the arrow animation starts unless it is already running. With 1 or 7 teams,
        // the animation is killed and the arrows are shown static.
        if(GameSetupModel.GameSetupData.Teams.Count >= 2 && GameSetupModel.GameSetupData.Teams.Count <= 6) {
            ButtonNext.IsActive = true;
            if(!arrowsAnimation.IsAnimating) {
                arrowsAnimation.Init();
                arrowsAnimation.Animate();
            }
        }
        else {
            ButtonNext.IsActive = false;
            arrowsAnimation.KillAnimation();
            arrowsAnimation.Show();
        }
    }

    public override void ViewDisappeared() {
        base.ViewDisappeared();

        PlayersModel.OnTeamSelected -= OnTeamSelected;
        PlayersModel.OnError -= OnError;
        GameSetupModel.OnGameDataUpdated -= OnGameDataUpdated;
        GameSetupModel.OnPlayersSetupCompleted -= OnPlayersSetupCompleted;

        geniusRenderTexture.Cleanup();
        arrowsAnimation.KillAnimation();
        foreach (var mask in masks) {
            mask.enabled = false;
        }
    }

    private void OnGameDataUpdated(GameSetupData gameData) {
        if (GameSetupModel.GameSetupData.Teams.Count >= 2 && GameSetupModel.GameSetupData.Teams.Count <= 6) {
            ButtonNext.IsActive = true;
            if(!arrowsAnimation.IsAnimating) {
                arrowsAnimation.Init();
                arrowsAnimation.Animate();
            }
        }
        else {
            ButtonNext.IsActive = false;
            arrowsAnimation.KillAnimation();
            arrowsAnimation.Show();
        }
    }

    private void OnError(AlertData alertData) {
        ModalView.Instance.ShowAlert(alertData, false, null);
    }

    private void ShowArrows() {
        // The arrows appear only when the content is wider than the safe area. Because this reads
        // rect sizes, it is repeated after layout in the coroutine.
        LeftArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
        RightArrow.SetActive(ContentRect.rect.width > SafeAreaRect.rect.width);
    }

    public GameObject LeftArrow, RightArrow;

    private IEnumerator WaitToUpdatePopulateData() {
        // Two end-of-frame waits give layout time to size the newly populated cells before the
        // render texture starts and the widths are measured.
        yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		geniusRenderTexture.Init();

        ShowArrows();

        // The scroll jumps to the left edge and its inertia stops before a 0.2 s fade-in that
        // begins after 0.1 s.
        ScrollRect.horizontalNormalizedPosition = 0;
        ScrollRect.velocity = Vector2.zero;
        scrollCanvasGroup.DOFade(1, .2f).SetDelay(.1f);
    }

    public void ButtonHomeTapped() {
        AudioController.PlaySound("Button Tap");

        var alertData = new AlertData {
            TitleTerm = Constants.TERM_WARNING,
            MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_DISCARD_GAME_SETUP,
            ButtonTerms = new List<string> {
                Constants.TERM_OK, Constants.TERM_CANCEL
            }
        };
        ModalView.Instance.ShowAlert(alertData, true, (string buttonTerm) => {
            // Only OK discards; any other button leaves the setup untouched.
            if (buttonTerm == Constants.TERM_OK) {
                SegueToHomeView.Perform();
                TeamsList.Clear();
                Reset();
            }
        });
    }

    public void ButtonLeftArrowTapped() {
        AudioController.PlaySound("Button Tap");
        // Content moves right by one cell width, bringing earlier cells into view. Nothing limits
        // how far it can move.
        var x = ContentRect.localPosition.x + CellRect.rect.width;
        ContentRect.DOLocalMoveX(x, .2f);
    }

    public void ButtonRightArrowTapped() {
        AudioController.PlaySound("Button Tap");
        var x = ContentRect.localPosition.x - CellRect.rect.width;
        ContentRect.DOLocalMoveX(x, .2f);
    }

    public void ButtonBackTapped() {
        AudioController.PlaySound(Constants.SFX_BACK_BUTTON_TAPPED);
        SegueBack.Perform();
        TeamsList.Clear();
        Reset();
    }

    public void ButtonAddNewTeamTapped() {
        AudioController.PlaySound("Button Tap");        
        // A new team is created and picked players are cleared before the segue.
        PlayersController.CreateNewTeam();
        PlayersController.ClearPickedPlayers();
        SegueToAddNewTeam.Perform();
    }

    public void ButtonNextTapped() {
        AudioController.PlaySound(Constants.SFX_NEXT_BUTTON_TAPPED);

        if(PhotonController.IsConnected) {
            // On success, completing setup raises OnPlayersSetupCompleted, which performs
            // SegueNext. On failure, every cell replays its character animation after any alert
            // button is pressed.
            GameSetupController.VerifyTeamsCharacters(() => {
                GameSetupController.CompletePlayersGameSetup();
            
                TeamsList.Clear();
                Reset();
            }, (alertData) => {
                ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) => {
                    for(int i = 0; i < TeamsList.Cells.Count; i++) {
                        TeamsList.Cells[i].GetComponent<UITeamCardCell>().AnimateCharacterActive();
                    }
                });  
            });
        }
        else {
            // Invoke finds the method by this string, so the name must match
            // WaitForPhotonConnection.
            Invoke("WaitForPhotonConnection", 5);
            LoadingView.Instance.Show();
            PhotonModel.OnServerConnected += OnPhotonConnected;
        }
    }

    private void OnPhotonConnected() {
        // The handler unsubscribes first so a later connect cannot retry twice. It then cancels
        // the fallback timer and calls ButtonNextTapped again.
        PhotonModel.OnServerConnected -= OnPhotonConnected;

        LoadingView.Instance.Hide();
        CancelInvoke("WaitForPhotonConnection");
        ButtonNextTapped();
    }
    
    /// <summary>
    /// This runs five seconds after a tap made while offline. If still disconnected, pressing OK
    /// only calls Connect, so Next must be tapped again; if connected by then, it retries directly.
    /// </summary>
    private void WaitForPhotonConnection() {
        LoadingView.Instance.Hide();
        PhotonModel.OnServerConnected -= OnPhotonConnected;

        if(!PhotonController.IsConnected) {
            var alertData = new AlertData {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
                ButtonTerms = new List<string> {
                    Constants.TERM_OK
                }
            };
            ModalView.Instance.ShowAlert(alertData, true, (buttonTerm) => {
                if(buttonTerm == Constants.TERM_OK) {
                    PhotonController.Connect();
                }
            });
        }
        else {
            ButtonNextTapped();
        }
    }

    private void UpdateEmptyPlayerCards() {
        // Four placeholders fill out the row: 1 team activates 3, and 5 teams give -1, clamped to
        // 0. Only the first four placeholders can ever be active.
        var amountToActivate = 4 - TeamsList.Cells.Count;
        amountToActivate = Mathf.Clamp(amountToActivate, 0, 4);

        for (int i = 0; i < EmptyTeamCards.Count; i++) {
            EmptyTeamCards[i].SetActive(i < amountToActivate);
            // Moving each placeholder to the end keeps it behind the team cells while preserving
            // the placeholders' own order.
            EmptyTeamCards[i].GetComponent<Transform>().SetAsLastSibling();
        }
    }

    private void PopulateTeams(List<TeamInfoData> teamsData) {
        // A change in count rebuilds every cell. With an equal count, cells are updated in place
        // by index, so teamsData must keep the same order as the existing cells.
        if (TeamsList.Cells.Count != teamsData.Count) {
            TeamsList.Clear();
            TeamsList.Populate(new ArrayList(teamsData));
        }
        else {
            for (int i = 0; i < TeamsList.Cells.Count; i++) {
                TeamsList.Cells[i].GetComponent<UITeamCardCell>().UpdateTeamData(teamsData[i]);
            }
        }
        StartCoroutine(WaitToUpdatePopulateData());

        UpdateEmptyPlayerCards();
    }

    private void OnTeamSelected() {
        SegueToAddNewTeam.Perform();
    }

    private void OnPlayersSetupCompleted() {
        SegueNext.Perform();
    }

    private void Reset() {
        PlayersController.ClearPickedPlayers();
        GameSetupController.ResetSelectedTeam();
        // Alpha is zeroed so the list is hidden until the next population fades it in.
        scrollCanvasGroup.alpha = 0;
    }

    private void SetCardsHeight() {
        var currentAspectRatio = camera.aspect;
        // Only aspects above 1.9364 change the height, which is remapped from the range 1.33–2.16
        // onto 948–1050. Narrower screens keep the height set in the layout.
        if (currentAspectRatio > 1.9364f) {
            var height = ExtenssionMethods.Remap(currentAspectRatio, 1.33f, 2.16f, 948, 1050);
            ScrollRoot.sizeDelta = new Vector2(ScrollRoot.sizeDelta.x, height);
        }
    }

	private void OnGetDataError(string error) {
		// The alert carries the GetTeamInfo error code together with the message from the failed
		// fetch.
		ModalView.Instance.ShowAlert(new AlertData(error, ErrorCodes.GetTeamInfo), false);
	}
}
}
