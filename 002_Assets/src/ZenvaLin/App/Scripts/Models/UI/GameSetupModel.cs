/*
 * Holds the state of a game-setup flow: a GameSetupData edited step by step, a pool of characters
 * still free to choose, and the resulting GameData. BeginGameSetup must run first, because it
 * creates the GameSetupData that the setters and selection methods change. It also reads ring
 * options from the static GlobalConfigModel.GlobalConfig, so that config must already be loaded.
 * Each change raises OnGameDataUpdated with the same object so listeners can refresh. Verification
 * turns player or team entries into SelectedPlayers, CompletePlayersGameSetup copies them into a
 * new GameData, and CompleteCategoriesGameSetup then adds categories. A setup can be saved to and
 * restored from PlayerPrefs as JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using VoxelBusters.CoreLibrary;

namespace Meldaren.Models
{
    public class GameSetupModel : MonoBehaviour, IModel
    {
        public AudioModel AudioModel;

        public GeniusesCatalogue GeniusesCatalogue;

        public Action OnGameSetupBegin;
        public Action<GameSetupData> OnGameDataUpdated;
        public Action<GameSetup.State> OnGameSetupStateUpdated;
        public Action OnStoredSetupSet;
        public Action OnPlayersSetupCompleted;
        public Action OnCategoriesSetupCompleted;
        public Action<string> OnJustPlay;
        
        /// <summary>
        /// Stays null until BeginGameSetup, RepopulateFromGameData or SetStoredSetup assigns it,
        /// and most methods below use it without a null check.
        /// </summary>
        public GameSetupData GameSetupData = null;
        /// <summary>
        /// Only CompletePlayersGameSetup creates this, and CompleteCategoriesGameSetup needs it to
        /// exist.
        /// </summary>
        public GameData GameData = null;

        /// <summary>
        /// Characters not yet claimed by a player or team. SelectCharacter removes entries, and
        /// UnselectCharacter puts catalogue entries back.
        /// </summary>
        public List<GeniusData> AvailableCharacters;
        
        private GameSetup.State gameSetupState = GameSetup.State.GameType;

        /// <summary>
        /// Reads the static config on every access, so GetGlobalConfig must have succeeded before
        /// BeginGameSetup or SetGameDuration run.
        /// </summary>
        private StandardGameConfig StandardGameConfig => GlobalConfigModel.GlobalConfig.StandardGameConfig;

        public GameSetup.State GameSetupState { get => gameSetupState; }

        /// <summary>
        /// Moves one enum value forward by integer arithmetic and notifies listeners. There is no
        /// clamping here; IsLastStep reports when one more increment would reach the Count
        /// sentinel.
        /// </summary>
        public void SetNextStep()
        {
            int newState = (int) gameSetupState;
            newState++;
            gameSetupState = (GameSetup.State)newState;
            OnGameSetupStateUpdated?.Invoke(gameSetupState);
        }

        /// <summary>
        /// Mirrors SetNextStep one value backward. IsFirstStep reports when the state is already at
        /// GameType, the start of the range.
        /// </summary>
        public void SetPreviousStep()
        {
            int newState = (int)gameSetupState;
            newState--;
            gameSetupState = (GameSetup.State)newState;
            OnGameSetupStateUpdated?.Invoke(gameSetupState);
        }

        /// <summary>
        /// Count is the enum's sentinel, so the last real step is the value just before it.
        /// </summary>
        public bool IsLastStep => gameSetupState == GameSetup.State.Count - 1;
        
        public bool IsFirstStep => gameSetupState == GameSetup.State.GameType;

        /// <summary>
        /// Only the GameType and PlayersType steps are gated, each requiring its choice to be
        /// something other than Unknown. Every other step lets the user advance.
        /// </summary>
        public bool AllowNextStep
        {
            get
            {
                bool allowed = true;
                if (gameSetupState == GameSetup.State.GameType)
                {
                    allowed = GameSetupData.GameType != Game.Type.Unknown;
                }
                else if (gameSetupState == GameSetup.State.PlayersType)
                {
                    allowed = GameSetupData.PlayersType != Players.Type.Unknown;
                }

                return allowed;
            }
        }

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            // Rebuilds the character pool from the catalogue, then reports completion
            // synchronously; this method never calls the failure callback.
            ResetAvailableCharacters();

            OnInitCompleted?.Invoke(this);
        }

        public void BeginGameSetup()
        {
            // The defaults are pushed through the setters so their notifications run. Because the
            // defaults are Unknown, the PlayersType and GameType passed in equal the stored
            // values, so no tap sound plays.
            GameSetupData = DefaultGameData();
            
            SetPlayersType(GameSetupData.PlayersType);
            SetGameType(GameSetupData.GameType);
            SetBonuses(GameSetupData.IsBonusesActive);

            // Resetting the step after the setters means a restarted setup always opens on the
            // first step.
            gameSetupState = GameSetup.State.GameType;

            //for updating ui with data
            OnGameDataUpdated?.Invoke(GameSetupData);

            OnGameSetupBegin?.Invoke();
        }

        /// <summary>
        /// Choosing a mode allocates a fresh empty list for it and nulls the other list, so
        /// previous selections are discarded, even when the same mode is chosen again. Unknown
        /// leaves both lists as they are. The tap sound plays only when the type actually changes.
        /// </summary>
        public void SetPlayersType(Players.Type playersType)
        {
            if (playersType == Players.Type.Individual)
            {
                GameSetupData.Teams = null;
                GameSetupData.Players = new List<PlayerData>();
            }
            else if (playersType == Players.Type.Team)
            {
                GameSetupData.Teams = new List<TeamInfoData>();
                GameSetupData.Players = null;
            }

            if (GameSetupData.PlayersType != playersType)
            {
                AudioModel.PlaySound("Button Tap");
            }
            
            GameSetupData.PlayersType = playersType;
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        public void SetTurnTimeType(TurnTime.Type turnTimeType)
        {
            GameSetupData.TurnTimeType = turnTimeType;
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        public void SetGameType(Game.Type gameType)
        {
            if (GameSetupData.GameType != gameType)
            {
                AudioModel.PlaySound("Button Tap");
            }
            
            GameSetupData.GameType = gameType;
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        
        public void SetGameDuration(int value)
        {
            // value is an index into RingOptions: 0 selects the first option, the same one
            // DefaultGameData uses, and an index past the end throws.
            SetRings(StandardGameConfig.RingOptions[value]);
        }

        public void SetTurnTimerDuration(TurnTime.Type type)
        {
            SetTurnTimeType(type);
        }

        public void EnableTurnTimer(bool isOn)
        {
            // On maps to Normal and off maps to NoLimit.
            SetTurnTimerDuration(isOn ? TurnTime.Type.Normal : TurnTime.Type.NoLimit);
        }

        public void SetRings(int rings)
        {
            GameSetupData.TargetedRings = rings;
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        public void SetBonuses(bool isBonusesActive)
        {
            GameSetupData.IsBonusesActive = isBonusesActive;
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        private GameSetupData DefaultGameData()
        {
            // Bonuses are on and the turn timer is Normal by default. Game and players type stay
            // Unknown, so AllowNextStep blocks the first two steps until the user chooses.
            return new GameSetupData
            {
                PlayersType = Players.Type.Unknown,
                TurnTimeType = TurnTime.Type.Normal,
                GameType = Game.Type.Unknown,
                TargetedRings = StandardGameConfig.RingOptions[0],
                IsBonusesActive = true,
            };
        }

        /// <summary>
        /// Adds a player only if no entry has the same PlayerId, so a duplicate is ignored and no
        /// update fires. Players must be non-null, which holds after choosing Individual mode.
        /// </summary>
        public void OnPlayerSelected(PlayerData playerData)
        {
            if (!GameSetupData.Players.Exists(x => x.PlayerId == playerData.PlayerId))
            {
                GameSetupData.Players.Add(playerData);
                Debug.Log("Players selected = " + GameSetupData.Players);
                OnGameDataUpdated?.Invoke(GameSetupData);
            }
        }

        /// <summary>
        /// With no setup, no player list or an unknown id, nothing happens and no event fires.
        /// </summary>
        public void OnPlayerDeselected(PlayerData playerData)
        {
            if (GameSetupData?.Players != null)
            {
                var index = GameSetupData.Players.FindIndex(i => i.PlayerId == playerData.PlayerId);

                if (index != -1)
                {
                    GameSetupData.Players.RemoveAt(index);
                    Debug.Log("Players selected = " + GameSetupData.Players);
                    OnGameDataUpdated?.Invoke(GameSetupData);
                }
            }
        }

        /// <summary>
        /// Replaces the entry with the matching PlayerId in place, keeping its position. Unknown
        /// ids are ignored.
        /// </summary>
        public void OnPlayerUpdated(PlayerData playerData)
        {
            var index = GameSetupData.Players.FindIndex(i => i.PlayerId == playerData.PlayerId);

            if (index != -1)
            {
                GameSetupData.Players[index] = playerData;
                OnGameDataUpdated?.Invoke(GameSetupData);
            }
        }

        /// <summary>
        /// Empties the existing list object in place; it needs Individual mode, where Players
        /// exists.
        /// </summary>
        public void ResetSelectedPlayers()
        {
            GameSetupData.Players.Clear();
            OnGameDataUpdated?.Invoke(GameSetupData);
        }

        /// <summary>
        /// Stops at the first player still Unselected, reports a warning alert and returns without
        /// building the list. Only when every player has a character does it call
        /// CreatePlayersList, so an empty Players list passes.
        /// </summary>
        public void VerifyPlayersCharacters(Action OnComplete, Action<AlertData> OnFailed)
        {
            foreach (var t in GameSetupData.Players)
            {
                if (t.CharacterName == CharacterData.CharacterName.Unselected)
                {
                    var alertData = new AlertData
                    {
                        TitleTerm = Constants.TERM_WARNING, 
                        MessageTerm = Constants.TERM_SELECT_CHARACTERS_TO_PLAYERS, 
                        ButtonTerms = new List<string> {Constants.TERM_OK}
                    };

                    OnFailed?.Invoke(alertData);

                    return;
                }
            }

            CreatePlayersList(OnComplete);
        }

        /// <summary>
        /// Team counterpart of OnPlayerSelected, deduplicated by Id; Teams is non-null only in Team
        /// mode.
        /// </summary>
        public void OnTeamSelected(TeamInfoData teamData)
        {
            if (!GameSetupData.Teams.Exists(x => x.Id == teamData.Id))
            {
                GameSetupData.Teams.Add(teamData);
                OnGameDataUpdated?.Invoke(GameSetupData);
            }
        }

        public void OnTeamDeselected(TeamInfoData teamData)
        {
            if (GameSetupData?.Teams != null)
            {
                var index = GameSetupData.Teams.FindIndex(i => i.Id == teamData.Id);

                if (index != -1)
                {
                    GameSetupData.Teams.RemoveAt(index);
                    OnGameDataUpdated?.Invoke(GameSetupData);
                }
            }
        }
        
        public void OnTeamUpdated(TeamInfoData teamData)
        {
            var index = GameSetupData.Teams.FindIndex(i => i.Id == teamData.Id);

            if (index != -1)
            {
                GameSetupData.Teams[index] = teamData;
                OnGameDataUpdated?.Invoke(GameSetupData);
            }
        }

        public void ResetSelectedTeam()
        {
            GameSetupData.Teams.Clear();
            OnGameDataUpdated?.Invoke(GameSetupData);
        }
        
        /// <summary>
        /// Same check as VerifyPlayersCharacters, applied per team with the team-specific message
        /// term.
        /// </summary>
        public void VerifyTeamsCharacters(Action OnComplete, Action<AlertData> OnFailed)
        {
            foreach (var t in GameSetupData.Teams)
            {
                if (t.CharacterName == CharacterData.CharacterName.Unselected)
                {
                    var alertData = new AlertData
                    {
                        TitleTerm = Constants.TERM_WARNING, 
                        MessageTerm = Constants.TERM_SELECT_CHARACTERS_TO_TEAMS, 
                        ButtonTerms = new List<string> {Constants.TERM_OK}
                    };

                    OnFailed?.Invoke(alertData);

                    return;
                }
            }

            CreatePlayersList(OnComplete);
        }

        /// <summary>
        /// Converts the edited entries into Player objects. In Individual mode each entry becomes
        /// one Player whose id is parsed from the PlayerId string, so a non-numeric id throws
        /// FormatException. Any other mode takes the team branch, where each team becomes one
        /// Player: its Ages and ProfilePictures hold one item per team member in member order, and
        /// IsAddExtraTime is not set.
        /// </summary>
        public void CreatePlayersList(Action OnComplete)
        {
            // A new list is created on every call, so calling again after edits rebuilds from
            // scratch instead of appending.
            GameSetupData.SelectedPlayers = new List<Player>();

            if (GameSetupData.PlayersType == Players.Type.Individual)
            {
                foreach (var t in GameSetupData.Players)
                {
                    var player = new Player()
                    {
                        UserId = int.Parse(t.PlayerId),
                        Name = t.DisplayName,
                        Ages =  new List<AgeLevel.Age> {t.Age},
                        CharacterName = t.CharacterName,
                        IsAddExtraTime = t.AddExtraTime,
                        ProfilePictures = new List<string>(),
                    };
                    player.ProfilePictures.Add(t.ProfilePicturePath);
                    
                    CreateAssistList(player, t.AssistAmount);
                    
                    GameSetupData.SelectedPlayers.Add(player);

                }
            }
            else
            {
                foreach (var t in GameSetupData.Teams)
                {
                    List<AgeLevel.Age> ages = new List<AgeLevel.Age>();
                    foreach (var t1 in t.TeamPlayers)
                    {
                        ages.Add(t1.PlayerData.Age);
                    }

                    var player = new Player()
                    {
                        UserId = t.Id,
                        Name = t.DisplayName,
                        Ages = ages,
                        CharacterName = t.CharacterName,
                        ProfilePictures = new List<string>()
                    };
                    foreach (var t1 in t.TeamPlayers)
                    {
                        player.ProfilePictures.Add(t1.PlayerData.ProfilePicturePath);
                    }
                    CreateAssistList(player, t.AssistAmount);
                    
                    GameSetupData.SelectedPlayers.Add(player);
                }
            }

            OnComplete?.Invoke();
        }

        public void RepopulateFromGameData(GameData gameData, string roomName)
        {
            // SelectedPlayers and Categories share their list objects with gameData rather than
            // copying them. Players and Teams are not assigned here.
            GameSetupData = new GameSetupData
            {
                PlayersType = gameData.PlayersType,
                GameType = gameData.GameType,
                TurnTimeType = gameData.TurnTimeType,
                TargetedRings = gameData.TargetedRings,
                IsBonusesActive = gameData.IsBonusesActive,
                SelectedPlayers = gameData.Players,
                Categories = gameData.Categories,
                GameId = gameData.GameId,
                RoomName = roomName,
            };
        }

        public void CompletePlayersGameSetup()
        {
            // Takes a snapshot of the setup choices. Players is the same list object as
            // SelectedPlayers, and Categories stays unset until CompleteCategoriesGameSetup runs.
            GameData = new GameData()
            {
                GameType = GameSetupData.GameType, 
                TurnTimeType = GameSetupData.TurnTimeType,
                PlayersType = GameSetupData.PlayersType,
                Players = GameSetupData.SelectedPlayers,
                TargetedRings = GameSetupData.TargetedRings,
                IsBonusesActive = GameSetupData.IsBonusesActive,
            };

            OnPlayersSetupCompleted?.Invoke();
        }

        public void CompleteCategoriesGameSetup(List<CategoryData> categories)
        {
            // Must follow CompletePlayersGameSetup because it writes into GameData. Colours are
            // assigned by position, so the list needs at least six entries or indexing throws.
            // Entries past the sixth keep their existing colour, and the CategoryData objects
            // passed in are changed directly.
            GameData.Categories = categories;
            GameData.Categories[0].CategoryColor = Constants.COLOR_GREEN;
            GameData.Categories[1].CategoryColor = Constants.COLOR_ORANGE;
            GameData.Categories[2].CategoryColor = Constants.COLOR_BLUE;
            GameData.Categories[3].CategoryColor = Constants.COLOR_PURPLE;
            GameData.Categories[4].CategoryColor = Constants.COLOR_RED;
            GameData.Categories[5].CategoryColor = Constants.COLOR_YELLOW;

            OnCategoriesSetupCompleted?.Invoke();
        }

        /// <summary>
        /// Every player or team gets the same three assist kinds with the same count each:
        /// AssistAmount 2 gives two extra-time, two skip and two half-half assists.
        /// </summary>
        private void CreateAssistList(Player player, int amount)
        {
            player.Assists = new List<Assist>();
            player.Assists.Add(new Assist {Type = Constants.ASSIST_EXTRA_TIME, Amount = amount});
            player.Assists.Add(new Assist {Type = Constants.ASSIST_SKIP, Amount = amount});
            player.Assists.Add(new Assist {Type = Constants.ASSIST_HALFHALF, Amount = amount});
        }

        /// <summary>
        /// Claims a character by removing it from the pool so no one else can pick it. OnSelected
        /// runs before the removal. When the name is not in the pool, because it is already taken
        /// or unknown, nothing happens and the callback is not called.
        /// </summary>
        public void SelectCharacter(CharacterData.CharacterName name, Action OnSelected)
        {
            var genuisData = AvailableCharacters.FindIndex(i => i.Id == name);
            if (genuisData != -1)
            {
                OnSelected?.Invoke();
                
                AvailableCharacters.RemoveAt(genuisData);
            }
        }

        /// <summary>
        /// Returns a character to the pool using the catalogue's entry, only if it is not already
        /// there, so repeated calls add no duplicates. It is appended at the end rather than at its
        /// catalogue position, and names missing from the catalogue are ignored.
        /// </summary>
        public void UnselectCharacter(CharacterData.CharacterName name)
        {
            var theGeniusData = AvailableCharacters.Find(i => i.Id == name);

            if (theGeniusData == null)
            {
                var geniusInPackage = GeniusesCatalogue.Geniuses.Find(i => i.Id == name);
                if (geniusInPackage != null)
                {
                    AvailableCharacters.Add(geniusInPackage);
                }
            }
        }

        /// <summary>
        /// Returns the stored entry matching the given player's id, or null if that player is not
        /// selected.
        /// </summary>
        public PlayerData GetSelectedPlayerData(PlayerData player)
        {
            return GameSetupData.Players.Find(x => x.PlayerId == player.PlayerId);
        }

        public TeamInfoData GetSelectedTeamData(TeamInfoData team)
        {
            return GameSetupData.Teams.Find(x => x.Id == team.Id);
        }

        public void ResetAvailableCharacters()
        {
            // Clear empties the old list object itself, so any other holder of that reference also
            // sees it empty. A new list is then filled with the catalogue's entries in catalogue
            // order.
            AvailableCharacters.Clear();
            AvailableCharacters = new List<GeniusData>();

            foreach (var genius in GeniusesCatalogue.Geniuses)
            {
                AvailableCharacters.Add(genius);
            }
        }

        public bool IsFirstGame()
        {
            // GetInt yields 0 for a missing key, so this returns true until
            // StoreFirstGameAnnouncement writes 1.
            return PlayerPrefs.GetInt("FirstGame") != 1;
        }
        
        public void StoreFirstGameAnnouncement()
        {
            PlayerPrefs.SetInt("FirstGame", 1);
        }

        public void SetStoredSetup()
        {
            // Reads the JSON that StoreGameSetup wrote under the same key and replaces
            // GameSetupData wholesale. HasStoredSetup tells whether that key exists.
            GameSetupData = JsonConvert.DeserializeObject<GameSetupData>(PlayerPrefs.GetString(Constants.GAME_SETUP));
            OnStoredSetupSet?.Invoke();
        }
        
        public void StoreGameSetup()
        {
            var json = JsonConvert.SerializeObject(GameSetupData);
            PlayerPrefs.SetString(Constants.GAME_SETUP, json);
        }

        public bool HasStoredSetup => PlayerPrefs.HasKey(Constants.GAME_SETUP);
        
        /// <summary>
        /// Remembers the most recent choice from NewGameSelected or JoinGameSelected, which
        /// JustPlaySelected passes to OnJustPlay; before either is called, it passes this initial
        /// value.
        /// </summary>
        private string justPlayNavigation = "";

        public void NewGameSelected()
        {
            justPlayNavigation = "NewGame";
        }

        public void JoinGameSelected()
        {
            justPlayNavigation = "JoinGame";
        }

        public void JustPlaySelected()
        {
            OnJustPlay?.Invoke(justPlayNavigation);
        }
    }
}
