/*
 * Bridges player and team screens to PlayersModel and GameSetupModel. Calls that read or change
 * stored players or teams add GameRegistrationModel.UserId, so they depend on a logged-in user;
 * the rest pass their arguments through unchanged. Deselecting a player or team frees its
 * character in GameSetupModel, and clearing picks also resets the available characters. After each
 * successful login, the user's profile images are preloaded.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Meldaren.Api.Models;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Meldaren.Models.ApiModel;

namespace Meldaren.Controllers
{
    public class PlayersController : MonoBehaviour
    {
        public PlayersModel PlayersModel;
        public GameSetupModel GameSetupModel;
        public GameRegistrationModel GameRegistrationModel;

        private void Start()
        {
            // Each successful login after Start triggers the profile image preload in
            // OnSuccessLogin.
            GameRegistrationModel.OnSuccessLogin += OnSuccessLogin;
        }

        public void TakeAvatar(bool isPictureTakeFromCamera)
        {
            PlayersModel.TakeAvatar(isPictureTakeFromCamera);
        }

        public void AddPlayer(UserData user, Action OnPlayerAdded, Action<AlertData> OnError)
        {
            PlayersModel.AddPlayer(user, OnPlayerAdded, OnError);
        }

        public void CreateNewPlayer()
        {
            PlayersModel.CreateNewPlayer();
        }

        public void SetPlayerFirstName(string firstName)
        {
            PlayersModel.SetPlayerFirstName(firstName);
        }

        public void SetPlayerLastName(string lastName)
        {
            PlayersModel.SetPlayerLastName(lastName);
        }

        public void SetPlayerAge(AgeLevel.Age age)
        {
            PlayersModel.SetPlayerAge(age);
        }

        public void SetPlayerAddExtraTime(bool isAddExtraTime)
        {
            PlayersModel.SetPlayerAddExtraTime(isAddExtraTime);
        }

        /// <summary>
        /// The type string is passed to the model as given, alongside the logged-in user's id.
        /// </summary>
        public void GetPlayersDataAndStats(string type, Action<List<PlayerData>> onPlayersData, Action<AlertData> onError)
        {
            PlayersModel.GetPlayersDataAndStats(GameRegistrationModel.UserId, type, onPlayersData, onError);
        }

        public void GetTeamsDataAndStats(Action<List<TeamInfoData>> onTeamsData, Action<AlertData> onError)
        {
            PlayersModel.GetTeamsDataAndStats(GameRegistrationModel.UserId, onTeamsData, onError);
        }

        public void SelectPlayer(PlayerData player)
        {
            PlayersModel.SelectPlayer(player);
        }

        public void EditPlayer(UserData user)
        {
            PlayersModel.EditPlayer(GameRegistrationModel.UserId, user);
        }

        public void DeletePlayer()
        {
            PlayersModel.DeletePlayer(GameRegistrationModel.UserId);
        }

        public void PickPlayer(PlayerData player)
        {
            PlayersModel.PickPlayer(player);
        }

        public void UnPickPlayer(PlayerData player) {
            PlayersModel.UnPickPlayer(player);
        }

        /// <summary>
        /// The character is released before the deselection is announced; ResetTeam follows the
        /// same order.
        /// </summary>
        public void ResetCharacter(PlayerData player)
        {
            GameSetupModel.UnselectCharacter(player.CharacterName);
            GameSetupModel.OnPlayerDeselected(player);
        }

        public void AddTeam(UserData user)
        {
            PlayersModel.AddTeam(GameRegistrationModel.UserId, user);
        }

        public void EditTeam(UserData user, bool teamNameChanged)
        {
            PlayersModel.EditTeam(GameRegistrationModel.UserId, user, teamNameChanged);
        }

        public void DeleteTeam(UserData user)
        {
            PlayersModel.DeleteTeam(GameRegistrationModel.UserId, user);
        }

        /// <summary>
        /// Unlike the other lookups here, errors arrive as a plain string rather than AlertData.
        /// </summary>
        public void GetTeams(Action<List<TeamInfoData>> onTeamInfoData, Action<string> onError)
        {
            PlayersModel.GetTeamsData(GameRegistrationModel.UserId, onTeamInfoData, onError);
        }

        /// <summary>
        /// Clearing picks also resets the character pool held by GameSetupModel.
        /// </summary>
        public void ClearPickedPlayers()
        {
            PlayersModel.ClearPickedPlayers();
            GameSetupModel.ResetAvailableCharacters();
        }

        public void SetTeamName(string teamName)
        {
            PlayersModel.SetTeamName(teamName);
        }

        public void CreateNewTeam()
        {
            PlayersModel.CreateNewTeam();
        }

        public void SelectTeam(TeamInfoData team)
        {
            PlayersModel.SelectTeam(team);
        }

        public void ResetTeam(TeamInfoData team)
        {
            GameSetupModel.UnselectCharacter(team.CharacterName);
            GameSetupModel.OnTeamDeselected(team);
        }

        private void OnSuccessLogin()
        {
            // Uses the user id current at login time.
            PlayersModel.PreloadProfileImages(GameRegistrationModel.UserId);
        }
    }
}
