/*
 * Shows league statistics under two tabs, players and teams, and offers buttons that segue to
 * other screens. On appear it adds tab and language handlers, shows the current language code, and
 * opens the players tab. Each tab clears the list and asks PlayersController for stats using
 * Constants.PLAYER or Constants.TEAM. It then sets the tab states and the localized header, and
 * hides the no-data overlay. The stats callback drops players with no stats data and fills the
 * list. An empty result shows the overlay, and its message is chosen from the header text as it
 * stands when the callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using Meldaren.Utilities.Networking;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class LeagueTableView : UIView
    {
        public SettingsModel SettingsModel;
        public AudioController AudioController;
        public PlayersController PlayersController;

        public TMP_Text PlayersHeader;
        public UITabButton ButtonPlayers;
        public UITabButton ButtonTeams;
        public UIList LeagueList;
        public GameObject NoDataOverlay;
        public TMP_Text NoDataText;
        public TMP_Text LanguangeCode;

        public UIHomeHeader HomeHeader;

        [Header("Segues")]
        public UISegue SegueToShopView;
        public UISegue SegueToRules;
        public UISegue SegueToHomePlayNewGameView;
        public UISegue SegueToSupportView;


        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            ButtonPlayers.OnSelected += OnButtonPlayersTapped;
            ButtonTeams.OnSelected += OnButtonTeamTapped;
            SettingsModel.OnLanguageUpdated += UpdateLanguageCode;

            UpdateLanguageCode(SettingsModel.SelectedLanguage);

            HomeHeader.Init();

            // The players tab is opened on every appear, whichever tab was active before.
            OnButtonPlayersTapped(true);
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            ButtonPlayers.OnSelected -= OnButtonPlayersTapped;
            ButtonTeams.OnSelected -= OnButtonTeamTapped;
            SettingsModel.OnLanguageUpdated -= UpdateLanguageCode;
        }

        private void PopulateStats(List<PlayerStatsData> playerStatsData)
        {
            LeagueList.Populate(new ArrayList(playerStatsData), false);

            // Handle showing No Data Overlay placeholder
            if (LeagueList.Cells.Count == 0)
            {
                // The empty message is picked by comparing the header with the localized team
                // label, so the header must hold that exact translation for the team message to
                // appear.
                if (PlayersHeader.text == LocalizationManager.GetTranslation(Constants.TEAM))
                {
                    NoDataText.text = LocalizationManager.GetTranslation(Constants.NO_TEAM_DATA);
                }
                else
                {
                    NoDataText.text = LocalizationManager.GetTranslation(Constants.NO_PLAYER_DATA);
                }
                NoDataOverlay.SetActive(true);
                NoDataText.enabled = true;
            }
            else
            {
                NoDataOverlay.SetActive(false);
                NoDataText.enabled = false;
                // A non-empty list turns on the leader image in its first cell only, which is the
                // top row.
                LeagueList.Cells[0].GetComponent<UILeagueTableCell>().LeaderImage.enabled = true;
            }
        }

        public void OnButtonPlayersTapped(bool isOn)
        {
            AudioController.PlaySound("Button Tap");

            LeagueList.Clear();
            PlayersController.GetPlayersDataAndStats(Constants.PLAYER, (playersData) =>
            {
                // ConvertAll takes each player's stats and FindAll removes the nulls, so players
                // without stats never reach the list.
                PopulateStats(playersData.ConvertAll(p => p.PlayerStatsData).FindAll(s => s != null));
            },
            ShowErrorGettingPlayersData);

            // The two tab buttons are always set to opposite states.
            ButtonPlayers.SetState(isOn);
            ButtonTeams.SetState(!isOn);

            PlayersHeader.text = LocalizationManager.GetTranslation(Constants.PLAYER);

            // The overlay is hidden while the new request is pending; PopulateStats decides
            // whether to show it again.
            NoDataOverlay.SetActive(false);
            NoDataText.enabled = false;
        }

        private void ShowErrorGettingPlayersData(AlertData alert)
        {
            ModalView.Instance.ShowAlert(alert, false);
        }

        public void OnButtonTeamTapped(bool isOn)
        {
            AudioController.PlaySound("Button Tap");

            LeagueList.Clear();
            PlayersController.GetPlayersDataAndStats(Constants.TEAM, (playersData) =>
            {
                PopulateStats(playersData.ConvertAll(p => p.PlayerStatsData).FindAll(s => s != null));
            },
            ShowErrorGettingPlayersData);

            ButtonTeams.SetState(isOn);
            // Mirrors the player tab's state order, with the roles swapped.
            ButtonPlayers.SetState(!isOn);

            PlayersHeader.text = LocalizationManager.GetTranslation(Constants.TEAM);

            NoDataOverlay.SetActive(false);
            NoDataText.enabled = false;
        }

        public void ButtonShopTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToShopView.Perform();
        }

        public void ButtonQuestionMarkTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToSupportView.Perform();
        }

        public void ButtonBookTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToRules.Perform();
        }

        public void ButtonBackTapped()
        {
            AudioController.PlaySound("Button Tap");
            SegueToHomePlayNewGameView.Perform();
        }

        private void UpdateLanguageCode(string countryCode)
        {
            // Receives the selected language code, both on appear and on each language update.
            LanguangeCode.text = countryCode;
        }
    }
}
