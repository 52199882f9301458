/*
 * Relays every game-setup choice from the UI (steps, game type, players, teams, characters, stored
 * setups) to GameSetupModel, which holds the state. The one step with its own logic is
 * CompletePlayersGameSetup. It lets the model finish the players step first. It then builds a list
 * of the distinct ages of the selected players and hands that list to CategoriesModel. Both models
 * and the list are assigned from outside, and GameSetupModel must be set before any call, because
 * every method and both counters read it.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class GameSetupController : MonoBehaviour
    {
        /// <summary>
        /// Ages found across the selected players, each listed once, in the order they were first
        /// seen. FilterDistinctPlayersAges clears and refills this same list object rather than
        /// replacing it.
        /// </summary>
        public List<int> DistinctPlayers = new();
        public GameSetupModel GameSetupModel;
        public CategoriesModel CategoriesModel;

        /// <summary>
        /// Counts GameSetupData.Players, not the SelectedPlayers list that the age filter walks.
        /// </summary>
        public int SelectedPlayersCounter => GameSetupModel.GameSetupData.Players.Count;

        public int SelectedTeamsCounter => GameSetupModel.GameSetupData.Teams.Count;

        private int selectedPlayersCounter;
        private int selectedTeamsCounter;

        public void SetNextStep()
        {
            GameSetupModel.SetNextStep();
        }

        public void SetPreviousStep()
        {
            GameSetupModel.SetPreviousStep();
        }

        public void SetPlayersType(Players.Type playersType)
        {
            GameSetupModel.SetPlayersType(playersType);
        }

        public void SetGameType(Game.Type gameType)
        {
            GameSetupModel.SetGameType(gameType);
        }

        public void SetGameDuration(int value)
        {
            GameSetupModel.SetGameDuration(value);
        }

        public void SetTurnTimerDuration(TurnTime.Type type)
        {
            GameSetupModel.SetTurnTimerDuration(type);
        }

        public void SetRings(int rings)
        {
            GameSetupModel.SetRings(rings);
        }

        public void SetBonuses(bool isBonusesActive)
        {
            GameSetupModel.SetBonuses(isBonusesActive);
        }

        public void EnableTurnTimer(bool isOn)
        {
            GameSetupModel.EnableTurnTimer(isOn);
        }

        public void BeginGameSetup()
        {
            GameSetupModel.BeginGameSetup();
        }

        public void SelectPlayer(PlayerData playerData)
        {
            GameSetupModel.OnPlayerSelected(playerData);
        }

        public void DeselectPlayer(PlayerData playerData)
        {
            GameSetupModel.OnPlayerDeselected(playerData);
        }

        public void ResetSelectedPlayers()
        {
            GameSetupModel.ResetSelectedPlayers();
        }

        public void UpdatePlayer(PlayerData playerData)
        {
            GameSetupModel.OnPlayerUpdated(playerData);
        }

        /// <summary>
        /// The outcome arrives through the callbacks and not through a return value: OnComplete on
        /// success, OnFailed with the alert to show on failure.
        /// </summary>
        public void VerifyPlayersCharacters(Action OnComplete, Action<AlertData> OnFailed)
        {
            GameSetupModel.VerifyPlayersCharacters(OnComplete, OnFailed);
        }

        public void SelectTeam(TeamInfoData teamData)
        {
            GameSetupModel.OnTeamSelected(teamData);
        }

        public void DeselectTeam(TeamInfoData teamData)
        {
            GameSetupModel.OnTeamDeselected(teamData);
        }

        public void ResetSelectedTeam()
        {
            GameSetupModel.ResetSelectedTeam();
        }

        public void UpdateTeam(TeamInfoData teamData)
        {
            GameSetupModel.OnTeamUpdated(teamData);
        }

        public void VerifyTeamsCharacters(Action OnComplete, Action<AlertData> OnFailed)
        {
            GameSetupModel.VerifyTeamsCharacters(OnComplete, OnFailed);
        }

        /// <summary>
        /// The order matters: the model finishes the players step before the ages are read from its
        /// SelectedPlayers, and CategoriesModel only receives the list once it has been refilled.
        /// </summary>
        public void CompletePlayersGameSetup()
        {
            GameSetupModel.CompletePlayersGameSetup();

            FilterDistinctPlayersAges();

            CategoriesModel.DistinctPlayers = DistinctPlayers;
        }

        public void CompleteCategoriesGameSetup(List<CategoryData> categories)
        {
            GameSetupModel.CompleteCategoriesGameSetup(categories);
        }

        public void SelectCharacter(CharacterData.CharacterName name, Action OnSelected)
        {
            GameSetupModel.SelectCharacter(name, OnSelected);
        }

        public void UnselectCharacter(CharacterData.CharacterName name)
        {
            GameSetupModel.UnselectCharacter(name);
        }

        public PlayerData GetSelectedPlayerData(PlayerData player)
        {
            return GameSetupModel.GetSelectedPlayerData(player);
        }

        public TeamInfoData GetSelectedTeamData(TeamInfoData team)
        {
            return GameSetupModel.GetSelectedTeamData(team);
        }

        /// <summary>
        /// Nested walk over each selected player's Ages, cast to int. Contains keeps out duplicates
        /// and keeps first-seen order. For example, players with ages [2, 3] and [3, 5] give [2, 3,
        /// 5]. With no selected players the list ends up empty.
        /// </summary>
        private void FilterDistinctPlayersAges()
        {
            DistinctPlayers.Clear();
            for (var i = 0; i < GameSetupModel.GameSetupData.SelectedPlayers.Count; i++)
                for (var j = 0; j < GameSetupModel.GameSetupData.SelectedPlayers[i].Ages.Count; j++)
                {
                    var age = (int) GameSetupModel.GameSetupData.SelectedPlayers[i].Ages[j];
                    if (!DistinctPlayers.Contains(age))
                        DistinctPlayers.Add(age);
                }
        }

        public void StoreFirstGameAnnouncement()
        {
            GameSetupModel.StoreFirstGameAnnouncement();
        }

        public void SetStoredSetup()
        {
            GameSetupModel.SetStoredSetup();
        }

        public void StoreGameSetup()
        {
            GameSetupModel.StoreGameSetup();
        }

        public void NewGameSelected()
        {
            GameSetupModel.NewGameSelected();
        }

        public void JoinGameSelected()
        {
            GameSetupModel.JoinGameSelected();
        }

        public void JustPlaySelected()
        {
            GameSetupModel.JustPlaySelected();
        }
    }
}
