/*
 * Shows the user's players or teams as a horizontally scrolling row of cards, and a toggle
 * switches between the two. When the view appears, it subscribes to language, selection and toggle
 * events and asks the controller for data. The success callback then rebuilds the list, wires each
 * card's edit tap, pads the row with placeholder cards and, one frame later, settles the layout
 * and decides whether scrolling arrows are needed. Edit and add taps go through the controller,
 * and navigation to the player or team editor follows. Every subscription made in ViewWillAppear
 * is removed in ViewWillDissappear, so the two must stay paired or handlers would be added twice
 * on the next appearance.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;


using DG.Tweening;
using TMPro;
using SoftMasking;

using UIToolkit.UI;

using Meldaren.Data;
using I2.Loc;
using Meldaren.Models;

namespace Meldaren.UI
{
    public class PlayersView : HomeBaseView
    {
        public Meldaren.Models.PlayersModel PlayersModel;
        public Meldaren.Controllers.PlayersController PlayersController;

        [SerializeField] private UIHomeHeader homeHeader;

        [SerializeField] private UIList list;

        [SerializeField] private GameObject leftArrow;
        [SerializeField] private GameObject rightArrow;

        [SerializeField] private RectTransform contentRect;
        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private RectTransform cellRect;

        [SerializeField] private List<GameObject> emptyPlayerCards;
        [SerializeField] private List<GameObject> emptyTeamCards;

        [SerializeField] private List<SoftMask> masks;
        [SerializeField] private Toggle teamsToggle;

        [SerializeField] private TMP_Text addButtonLabel;

        [SerializeField] private RectTransform addButtonRect;
        [SerializeField] private RectTransform teamsToggleRect;

        [SerializeField] private UISegue segueToHomeRegistered;
        [SerializeField] private UISegue segueToAddNewPlayer;
        [SerializeField] private UISegue segueToEditTeamView;


        /// <summary>
        /// Number of card slots that fit without scrolling. Placeholders fill the row up to this
        /// count, and arrows appear only when the items exceed it. AdjustViewLayout sets it to 4 or
        /// 5 from the screen shape.
        /// </summary>
        private int maxEmptyCards = 4;
        private PlayerStatsData selectedPlayer = null;
        private float buttonPosY = 0f;

        #region UIView
        private void Start()
        {
            AdjustViewLayout();
        }
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            // Arrows start hidden and the masks are enabled here; both are turned off again on
            // disappearance. FinalizeLayout decides the arrow visibility once data arrives.
            ShowArrows(false);
            foreach (var mask in masks)
                mask.enabled = true;

            SettingsModel.OnLanguageUpdated += OnLanguageUpdated;
            PlayersModel.OnPlayerSelected += OnPlayerSelected;
            PlayersModel.OnTeamSelected += OnTeamSelected;

            PlayersModel.PreloadProfileImages(GameRegistrationModel.UserId);

            // The listener is removed again in ViewWillDissappear. The label is set before loading
            // so it matches the toggle's current state even if the user never touches the toggle.
            teamsToggle.onValueChanged.AddListener(OnTeamsToggleChanged);
            UpdateAddButtonLabel(teamsToggle.isOn);

            if(teamsToggle.isOn)
            {
                LoadTeamsData();
            }
            else
            {
                LoadPlayersData();
            }

            homeHeader.Init();
        }
        /// <summary>
        /// The success callback rebuilds the list before the long-name check, so the alert appears
        /// over the refreshed cards. Failures go to OnGetDataError.
        /// </summary>
        private void LoadPlayersData()
        {
            PlayersController.GetPlayersDataAndStats(Constants.PLAYER, (playersData) =>
            {
                PopulateStats(playersData);
                // Show alert if some players have Fullname
                if (PlayersModel.ShowLongPlayerName(playersData))
                {
                    var alert = new AlertData
                    {
                        ButtonTerms = new List<string>() { Constants.TERM_OK },
                        TitleTerm = "SHORT_TEAMNAME_ALERT_TITLE",
                        MessageTerm = "SHORT_TEAMNAME_ALERT_BODY"
                    };
                    // The alert only informs: its callback ignores the pressed term.
                    ModalView.Instance.ShowAlert(alert, true, (term) => { });
                }
            }, (error) =>
            {
                OnGetDataError(error);
            });
        }
        private void LoadTeamsData()
        {
            PlayersController.GetTeamsDataAndStats((teamsData) =>
            {
                PopulateTeamStats(teamsData);
            }, (error) =>
            {
                OnGetDataError(error);
            });
        }
        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;
            PlayersModel.OnPlayerSelected -= OnPlayerSelected;
            PlayersModel.OnTeamSelected -= OnTeamSelected;

            teamsToggle.onValueChanged.RemoveListener(OnTeamsToggleChanged);

            // Cell handlers are detached before clearing so the cards stop calling this view once
            // the list is emptied.
            UnsubscribeFromCells();
            list.Clear();

            foreach (var card in emptyPlayerCards)
                card.SetActive(false);
            foreach (var card in emptyTeamCards)
                card.SetActive(false);
            foreach (var mask in masks)
                mask.enabled = false;
        }
        #endregion

        /// <summary>
        /// A cell holds a player card or a team card depending on the mode it was populated in, so
        /// both are checked and only the one present is detached. Removing a handler that was never
        /// added does nothing.
        /// </summary>
        private void UnsubscribeFromCells()
        {
            var cells = list.Cells;
            foreach (var cell in cells)
            {
                var card = cell.GetComponent<UIPlayerCard>();
                if (card != null)
                {
                    card.OnEditTapped -= OnEditTapped;
                }

                var teamCard = cell.GetComponent<UITeamCard>();
                if (teamCard != null)
                {
                    teamCard.OnEditTapped -= OnTeamEditTapped;
                }
            }
        }
        /// <summary>
        /// Reloads the current mode's data so the cards are rebuilt with text in the new language.
        /// </summary>
        private void OnLanguageUpdated(string language)
        {
            if(teamsToggle.isOn)
            {
                LoadTeamsData();
            }
            else
            {
                LoadPlayersData();
            }
        }
        private void OnTeamsToggleChanged(bool isOn)
        {
            UpdateAddButtonLabel(isOn);

            if(isOn)
            {
                LoadTeamsData();
            }
            else
            {
                LoadPlayersData();
            }
        }
        private void UpdateAddButtonLabel(bool isTeamsMode)
        {
            if(addButtonLabel != null)
            {
                addButtonLabel.text = isTeamsMode ?
                    LocalizationManager.GetTranslation(Constants.ADD_NEW_TEAM) :
                    LocalizationManager.GetTranslation(Constants.ADD_NEW_PLAYER);
            }
        }
        /// <summary>
        /// Old handlers are removed and placeholders hidden first so nothing from the previous mode
        /// survives. Every cell must carry a UIPlayerCard, because the GetComponent result is used
        /// without a check. For example, with 6 players and 4 slots, no placeholder shows and the
        /// arrows are enabled.
        /// </summary>
        private void PopulateStats(List<PlayerData> playerStats)
        {
            UnsubscribeFromCells();
            list.Clear();
            HideAllEmptyCards();

            list.Populate(new ArrayList(playerStats), false);
            var cells = list.Cells;

            foreach (var cell in cells)
            {
                var card = cell.GetComponent<UIPlayerCard>();
                card.OnEditTapped += OnEditTapped;
            }

            UpdateEmptyCards(emptyPlayerCards, playerStats.Count);
            // Layout is finished in a coroutine because cell sizes are only final after the frame
            // that created the cells.
            StartCoroutine(FinalizeLayout(playerStats.Count > maxEmptyCards));
        }
        /// <summary>
        /// Same flow as PopulateStats, but for teams; every cell must carry a UITeamCard.
        /// </summary>
        private void PopulateTeamStats(List<TeamInfoData> teams)
        {
            UnsubscribeFromCells();
            list.Clear();
            HideAllEmptyCards();

            list.Populate(new ArrayList(teams), false);
            var cells = list.Cells;

            foreach (var cell in cells)
            {
                var card = cell.GetComponent<UITeamCard>();
                card.OnEditTapped += OnTeamEditTapped;
            }

            UpdateEmptyCards(emptyTeamCards, teams.Count);
            StartCoroutine(FinalizeLayout(teams.Count > maxEmptyCards));
        }
        /// <summary>
        /// Only hands the player to the controller; the segue to the editor happens in
        /// OnPlayerSelected, when the model raises its selection event.
        /// </summary>
        private void OnEditTapped(PlayerData playerData)
        {
            AudioController.PlaySound("Button Tap");
            PlayersController.SelectPlayer(playerData);
        }
        private void OnTeamEditTapped(TeamInfoData teamData)
        {
            AudioController.PlaySound("Button Tap");
            PlayersController.SelectTeam(teamData);
        }
        /// <summary>
        /// Arrows and horizontal scrolling are switched together, so the row cannot be dragged when
        /// there are few items.
        /// </summary>
        private void ShowArrows(bool isVisible)
        {
            leftArrow.SetActive(isVisible);
            rightArrow.SetActive(isVisible);
            scrollRect.horizontal = isVisible;
        }

        /// <summary>
        /// Waits until the end of the frame so the list has laid out its new cells, then rebuilds
        /// the add button and the toggle, whose sizes can change with the label text. Velocity and
        /// x position are reset so the row starts at its left edge rather than drifting on from the
        /// previous content.
        /// </summary>
        private IEnumerator FinalizeLayout(bool showArrows)
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(addButtonRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(teamsToggleRect);
            ShowArrows(showArrows);

            scrollRect.velocity = Vector2.zero;
            contentRect.anchoredPosition = new Vector2(0, contentRect.anchoredPosition.y);

            if (showArrows)
            {
                scrollRect.horizontalNormalizedPosition = 0;
            }
        }
        private void HideAllEmptyCards()
        {
            foreach (var card in emptyPlayerCards)
                card.SetActive(false);
            foreach (var card in emptyTeamCards)
                card.SetActive(false);
        }
        /// <summary>
        /// Shows enough placeholders to fill the row. With maxEmptyCards 4 and 1 item, 4 - 1 = 3
        /// are active; with 6 items, -2 clamps to 0. Each placeholder is moved to the end of its
        /// parent in list order, which keeps them after the parent's other children.
        /// </summary>
        private void UpdateEmptyCards(List<GameObject> emptyCards, int itemCount)
        {
            int emptyCardCount = maxEmptyCards - itemCount;
            emptyCardCount = Mathf.Clamp(emptyCardCount, 0, maxEmptyCards);

            for (int i = 0; i < emptyCards.Count; i++)
            {
                emptyCards[i].SetActive(i < emptyCardCount);
                emptyCards[i].transform.SetAsLastSibling();
            }
        }
        private void OnPlayerSelected()
        {
            segueToAddNewPlayer.Perform();
        }
        private void OnTeamSelected()
        {
            segueToEditTeamView.Perform();
        }

        #region Button Callbacks
        /// <summary>
        /// Steps back one card by shifting the content right by a cell width plus 70 units of
        /// spacing over 0.2 s. With a 400-wide cell, the content moves 470 units.
        /// </summary>
        public void ButtonLeftArrowTapped()
        {
            AudioController.PlaySound("Button Tap");

            float newX = contentRect.localPosition.x + cellRect.rect.width + 70f;
            contentRect.DOLocalMoveX(newX, 0.2f);
        }
        /// <summary>
        /// Mirrors the left arrow: moves the content left by the same step to reveal the next card.
        /// </summary>
        public void ButtonRightArrowTapped()
        {
            AudioController.PlaySound("Button Tap");

            float newX = contentRect.localPosition.x - cellRect.rect.width - 70f;
            contentRect.DOLocalMoveX(newX, 0.2f);
        }

        public void ButtonSettingsTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToSoundSettingsView.Perform();
        }
        public void ButtonHomeTapped()
        {
            AudioController.PlaySound("Button Tap");
            segueToHomeRegistered.Perform();
        }
        /// <summary>
        /// In teams mode, a new team is created and the picked players are cleared before the team
        /// editor opens, so the editor starts empty. Otherwise a new player is created and the
        /// player editor opens.
        /// </summary>
        public void ButtonAddNewTapped()
        {
            AudioController.PlaySound("Button Tap");

            if(teamsToggle.isOn)
            {
                PlayersController.CreateNewTeam();
                PlayersController.ClearPickedPlayers();
                segueToEditTeamView.Perform();
            }
            else
            {
                PlayersController.CreateNewPlayer();
                segueToAddNewPlayer.Perform();
            }
        }
        #endregion

        private void OnGetDataError(AlertData alert)
        {
            ModalView.Instance.ShowAlert(alert, false, null);
        }

        /// <summary>
        /// Treats any horizontal safe-area inset as a notch. A camera aspect above 1.94 without a
        /// notch fits a fifth slot. For example, a 2400x1080 screen (aspect about 2.22) with a full
        /// safe area gets 5 slots, and the same screen with a left inset gets 4.
        /// </summary>
        private void AdjustViewLayout()
        {
            var safeArea = Screen.safeArea;
            bool isNotch = safeArea.x > 0 || (safeArea.x + safeArea.width) < Screen.width;
            maxEmptyCards = (camera.aspect > 1.94f && !isNotch) ? 5 : 4;
        }
    }
}
