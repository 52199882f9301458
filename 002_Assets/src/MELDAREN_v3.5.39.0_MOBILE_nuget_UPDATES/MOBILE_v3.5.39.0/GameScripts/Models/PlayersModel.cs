/*
 * Holds the player and team currently being created or edited, and turns its fields into add, edit
 * and delete requests sent through ApiModel; results come back through the public Action events or
 * through callbacks passed in. Setters change the current player or team and then raise an update
 * event so listeners can redraw. Profile pictures come from the camera, the gallery, a desktop
 * file panel or an editor resource; every source ends in CropAvatar, and the cropped texture is
 * later JPEG-encoded, gzipped and base64-encoded for upload. List fetches chain a second stats
 * request, rank the stats by wins and attach them before handing the list back. Init must run
 * first, because it creates PickedPlayers and the shared image cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Meldaren.Data;
using UnityEngine;
using Utilities;

namespace Meldaren.Models
{
    public class PlayersModel : MonoBehaviour, IModel
    {
        public ApiModel ApiModel;
        public System.Action<PlayerData> OnCurrentPlayerDataUpdated;
        public System.Action<Sprite> OnProfilePictureUpdated;
        public System.Action OnPlayerSelected;
        public System.Action OnPlayerEdited;
        public System.Action OnPlayerDeleted;
        public System.Action<TeamInfoData> OnCurrentTeamDataUpdated;
        public System.Action OnTeamAdded;
        public System.Action OnTeamSelected;
        public System.Action OnTeamEdited;
        public System.Action OnTeamDeleted;
        public System.Action<AlertData> OnError;

        /// <summary>
        /// Screen orientation saved in Init, put back after the camera or gallery picker returns,
        /// whether or not a path came back.
        /// </summary>
        private ScreenOrientation currentOrientation;
        private PlayerData currentPlayer;
        private TeamInfoData currentTeam;
        /// <summary>
        /// True after CreateNewPlayer and false after SelectPlayer, so callers can choose between
        /// AddPlayer and EditPlayer.
        /// </summary>
        private bool newPlayer;
        private bool newTeam;
        public bool NewPlayer => newPlayer;

        public bool NewTeam => newTeam;
        public PlayerData CurrentPlayer { get => currentPlayer; set => currentPlayer = value; }
        public TeamInfoData CurrentTeam { get => currentTeam; set => currentTeam = value; }

        /// <summary>
        /// Players chosen for the team being built or edited; AddTeam and EditTeam send this list.
        /// It is created in Init and is null before that.
        /// </summary>
        public List<PlayerData> PickedPlayers;

        /// <summary>
        /// Largest size passed to the native camera and to image loading; the cropper output is
        /// what gets uploaded.
        /// </summary>
        public const int AVATAR_SIZE = 1024;
        /// <summary>
        /// Static, so a single cache is shared by every PlayersModel; each Init replaces it with a
        /// new component on this GameObject.
        /// </summary>
        public static PlayersImageCache PlayersImageCache;

        /// <summary>
        /// PlayerPrefs key that persists on the device; both long-name checks read and write it.
        /// </summary>
        private const string PlayerNameAlertShownKey = "PlayerNameAlertShownKey";

        /// <summary>
        /// Finishes synchronously, so OnInitFailed is never raised here.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            currentOrientation = Screen.orientation;

            PickedPlayers = new List<PlayerData>();
            PlayersImageCache = gameObject.AddComponent<PlayersImageCache>();

            OnInitCompleted?.Invoke(this);
        }


        private void OnProfilePictureSelected(string imagePath)
        {
            Screen.orientation = currentOrientation;
            // Passing false leaves the loaded texture readable, so it can be cropped and encoded
            // to JPG later.
            Texture2D texture = NativeCamera.LoadImageAtPath(imagePath, AVATAR_SIZE, false);
            CropAvatar(texture);
        }

        public void SetPlayerAge(AgeLevel.Age age)
        {
            currentPlayer.Age = age;
            OnCurrentPlayerDataUpdated?.Invoke(currentPlayer);
        }

        public void SetPlayerFirstName(string firstName)
        {
            // Only leading whitespace is removed; trailing spaces are kept as typed.
            currentPlayer.FirstName = firstName.TrimStart();
            OnCurrentPlayerDataUpdated?.Invoke(currentPlayer);
        }

        public void SetPlayerLastName(string lastName)
        {
            currentPlayer.LastName = lastName.TrimStart();
            OnCurrentPlayerDataUpdated?.Invoke(currentPlayer);
        }

        public void SetPlayerAddExtraTime(bool isAddExtraTime)
        {
            currentPlayer.AddExtraTime = isAddExtraTime;
            OnCurrentPlayerDataUpdated?.Invoke(currentPlayer);
        }

        /// <summary>
        /// Builds the request from currentPlayer, so CreateNewPlayer or SelectPlayer must have run
        /// first. int.Parse throws FormatException if user.CountryId is not numeric.
        /// </summary>
        public void AddPlayer(UserData user, System.Action OnPlayerAdded, System.Action<AlertData> OnError)
        {
            var addPlayerRequest = new ApiModel.AddPlayerRequest
            {
                Id = user.UserId,
                FirstName = currentPlayer.FirstName,
                LastName = currentPlayer.LastName,
                Age = currentPlayer.Age.ToString(),
                AgeId = (int)currentPlayer.Age,
                Country = user.CountryCode,
                CountryId = int.Parse(user.CountryId),
                AddExtraTime = currentPlayer.AddExtraTime
            };

            if (currentPlayer.ProfilePicture != null)
            {
                addPlayerRequest.ProfilePic = GetCompressedImage(currentPlayer.ProfilePicture);
            }
            else
            {
                // With no picture an empty string is sent, not null.
                addPlayerRequest.ProfilePic = "";
            }

            Debug.Log(Newtonsoft.Json.JsonConvert.SerializeObject(addPlayerRequest));

            ApiModel.AddPlayer(addPlayerRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Player added: " + response.Message);
                OnPlayerAdded?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to add player: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.AddUser));
            });
        }

        /// <summary>
        /// Two requests run one after the other: the player list, then the stats of the given type.
        /// Either failure goes to onError with its own error code, and the list is returned only
        /// after both succeed.
        /// </summary>
        public void GetPlayersDataAndStats(int userId, string type, Action<List<PlayerData>> onPlayersData,
            Action<AlertData> onError)
        {
            var getPlayersRequest = new ApiModel.GetPlayersRequest()
            {
                UserId = userId,
            };

            ApiModel.GetPlayers(getPlayersRequest, (playersResponse) =>
            {
                foreach (var playerData in playersResponse.ResponseData.Players)
                {
                    // The name is worked out against the whole list, so duplicate first names show
                    // up in the display names.
                    playerData.DisplayName = GetPlayerDisplayName(playerData, playersResponse.ResponseData.Players);
                }

                var getPlayersStatsRequest = new ApiModel.GetPlayerStatsRequest()
                {
                    UserId = ApiModel.UserId,
                    Type = type
                };

                ApiModel.GetPlayerStats(getPlayersStatsRequest, (statsResponse) =>
                {
                    List<PlayerStatsData> stats = new List<PlayerStatsData>();
                    foreach (var stat in statsResponse.PlayersStats)
                    {
                        stats.Add(stat);
                    }

                    // OrderByDescending is stable, so tied players keep the server's order.
                    // Example: wins 5, 9, 5 become 9, 5, 5 with positions 1, 2, 3, so tied players
                    // get different positions.
                    stats = stats.OrderByDescending(s => s.Wins).ToList();

                    for (int i = 0; i < stats.Count; i++)
                    {
                        stats[i].Position = i + 1;
                    }

                    foreach (var player in playersResponse.ResponseData.Players)
                    {
                        // Stats are matched by comparing the numeric UserChildId as a string with
                        // the player's PlayerId; a player with no match keeps a null
                        // PlayerStatsData.
                        PlayerStatsData stat = stats.Find(s => s.UserChildId.ToString() == player.PlayerId);
                        player.PlayerStatsData = stat;
                    }

                    playersResponse.ResponseData.Players = playersResponse.ResponseData.Players
                        .OrderByDescending(s => s.PlayerStatsData?.Wins ?? int.MinValue).ToList();

                    onPlayersData?.Invoke(playersResponse.ResponseData.Players);
                }, (error) =>
                {
                    onError?.Invoke(new AlertData(error, ErrorCodes.GetPlayersStats));
                });
            }, (error) =>
            {
                onError?.Invoke(new AlertData(error, ErrorCodes.GetChildList));
            });
        }

        /// <summary>
        /// Same two-step pattern as GetPlayersDataAndStats, but the stats request is for team stats
        /// and uses the userId argument.
        /// </summary>
        public void GetTeamsDataAndStats(int userId, Action<List<TeamInfoData>> onTeamsData, Action<AlertData> onError)
        {
            var getTeamInfoRequest = new ApiModel.GetTeamInfoRequest()
            {
                UserId = userId
            };

            ApiModel.GetTeamInfo(getTeamInfoRequest, (teamsResponse) =>
            {
                foreach (var teamData in teamsResponse.TeamInfo)
                {
                    teamData.DisplayName = GetTeamDisplayName(teamData.TeamName);
                }

                var getPlayersStatsRequest = new ApiModel.GetPlayerStatsRequest()
                {
                    UserId = userId,
                    Type = Constants.TEAM
                };

                ApiModel.GetPlayerStats(getPlayersStatsRequest, (statsResponse) =>
                {
                    List<PlayerStatsData> stats = statsResponse.PlayersStats;

                    Debug.Log($"GetTeamsDataAndStats: Got {stats.Count} team stats");

                    foreach (var stat in stats)
                    {
                        Debug.Log($"Team stat: TeamId={stat.TeamId}, UserName={stat.UserName}, Wins={stat.Wins}");
                    }

                    stats = stats.OrderByDescending(s => s.Wins).ToList();

                    for (int i = 0; i < stats.Count; i++)
                    {
                        stats[i].Position = i + 1;
                    }

                    foreach (var team in teamsResponse.TeamInfo)
                    {
                        Debug.Log($"Looking for stats for team: Id={team.Id}, Name={team.TeamName}");

                        // Looks for a TeamId match first. If there is none, it falls back to a
                        // stat whose UserName equals the exact team name, so a team can still get
                        // stats by name.
                        PlayerStatsData stat = stats.Find(s => s.TeamId == team.Id);

                        if (stat == null)
                        {
                            stat = stats.Find(s => s.UserName == team.TeamName);
                            if (stat != null)
                            {
                                Debug.Log($"Found stats by name match for team {team.TeamName}");
                            }
                        }

                        team.TeamStatsData = stat;

                        Debug.Log($"Team {team.TeamName}: Stats found = {stat != null}");
                    }
                    
                    // Teams without stats sort last; the sorted copy is returned, and
                    // teamsResponse.TeamInfo keeps the server order.
                    var orderedTeams = teamsResponse.TeamInfo.OrderByDescending(t => t.TeamStatsData?.Wins ?? int.MinValue).ToList();
                    onTeamsData?.Invoke(orderedTeams);
                }, (error) =>
                {
                    onError?.Invoke(new AlertData(error, ErrorCodes.GetPlayersStats));
                });
            }, (error) =>
            {
                onError?.Invoke(new AlertData(error, ErrorCodes.GetTeamInfo));
            });
        }

        /// <summary>
        /// OnPlayerSelected fires right away, before the remote picture arrives; the texture is set
        /// on the player object later, and only if the download returned one.
        /// </summary>
        public void SelectPlayer(PlayerData player)
        {
            currentPlayer = player;
            newPlayer = false;

            if (!string.IsNullOrEmpty(currentPlayer.ProfilePicturePath))
            {
                // The coroutine runs on this MonoBehaviour, so it stops if the GameObject is
                // disabled or destroyed.
                StartCoroutine(ExtenssionMethods.GetRemoteTexture(currentPlayer.ProfilePicturePath, delegate(Texture2D texture)
                {
                    if(texture != null)
                        player.ProfilePicture = texture;
                }));
            }
            
            OnPlayerSelected?.Invoke();
        }

        public void EditPlayer(int userId, UserData user)
        {
            // PlayerId is parsed from the string held on the player, so a new player without a
            // server id cannot be edited this way.
            var editPlayerRequest = new ApiModel.EditPlayerRequest
            {
                PlayerId = int.Parse(currentPlayer.PlayerId),
                FirstName = currentPlayer.FirstName,
                LastName = currentPlayer.LastName,
                Age = currentPlayer.Age.ToString(),
                AgeId = (int)currentPlayer.Age,
                Country = user.CountryCode,
                CountryId = int.Parse(user.CountryId),
                AddExtraTime = currentPlayer.AddExtraTime
            };

            if (currentPlayer.ProfilePicture != null)
            {
                editPlayerRequest.ProfilePic = GetCompressedImage(currentPlayer.ProfilePicture);
            }
            else
            {
                editPlayerRequest.ProfilePic = "";
            }

            ApiModel.EditPlayer(editPlayerRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Player edited: " + response.Message);
                OnPlayerEdited?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to edit player: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.EditChildUser));
            });
        }

        /// <summary>
        /// Deletes currentPlayer; userId is not used in the request.
        /// </summary>
        public void DeletePlayer(int userId)
        {
            var deletePlayerRequest = new ApiModel.DeletePlayerRequest
            {
                PlayerId = int.Parse(currentPlayer.PlayerId)
            };

            ApiModel.DeletePlayer(deletePlayerRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Player deleted: " + response.Message);
                OnPlayerDeleted?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to delete player: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.DeleteChildUser));
            });
        }

        /// <summary>
        /// Resets every editable field to empty or UNKNOWN and raises no update event;
        /// ProfilePicture is left null, so an add sends an empty picture unless one is cropped
        /// first.
        /// </summary>
        public void CreateNewPlayer()
        {
            currentPlayer = new PlayerData();
            newPlayer = true;
            currentPlayer.FirstName = string.Empty;
            currentPlayer.LastName = string.Empty;
            currentPlayer.Age = AgeLevel.Age.UNKNOWN;
            currentPlayer.ProfilePicturePath = string.Empty;
        }

        /// <summary>
        /// The order of checks matters: the editor always uses the bundled debug image, even when
        /// the build target is mobile. Builds that are neither editor nor mobile fall back to a
        /// native file panel.
        /// </summary>
        public void TakeAvatar(bool isPictureTakeFromCamera)
        {
            if (Application.isEditor)
            {
                CropAvatar(Resources.Load<Texture2D>("debugAvatar"));
                return;
            }
            if (Application.isMobilePlatform)
            {
                if (isPictureTakeFromCamera)
                    TakePictureFromCamera();
                else
                    TakePictureFromGallery();
                return;
            }
            var extensions = new[]
            {
                new SFB.ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
            };
            var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Title", "", extensions, false);
            // Cancelling the panel returns no paths, and then nothing happens.
            if (paths.Length > 0)
            {
                StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
            }
        }
        
        private void TakePictureFromCamera()
        {
            NativeCamera.TakePicture(delegate(string path)
            {
                if (path != null)
                {
                    OnProfilePictureSelected(path);
                }
                else
                {
                    Screen.orientation = currentOrientation;
                }
            }, AVATAR_SIZE, true, NativeCamera.PreferredCamera.Front);
        }

        private void TakePictureFromGallery()
        {
            NativeGallery.GetImageFromGallery(delegate(string path)
            {
                if (path != null)
                {
                    OnProfilePictureSelected(path);
                }
                else
                {
                    Screen.orientation = currentOrientation;
                }
            }, "", "image/*");
        }

        private IEnumerator OutputRoutine(string url)
        {
            var loader = new WWW(url);
            yield return loader;
            // The coroutine yields until the download ends, then crops whatever texture the loader
            // holds.
            CropAvatar(loader.texture);
        }
        
        /// <summary>
        /// Every picture source ends here. On a confirmed crop the texture is stored on
        /// currentPlayer, then the player update event and a sprite event are raised; if cropping
        /// is cancelled nothing changes.
        /// </summary>
        public void CropAvatar(Texture2D image)
        {
            Debug.Log(string.Format("Cropping Image size of: {0}:{1}", image.width,  image.height));
     
            ImageCropper.Instance.Show(image, delegate(bool result, Texture originalImage, Texture2D croppedImage)
                {
                    Debug.Log("RESULTS = " + result.ToString());
                    if (result)
                    {
                        currentPlayer.ProfilePicture = croppedImage;

                        OnCurrentPlayerDataUpdated?.Invoke(currentPlayer);
                        var sprite = Sprite.Create(croppedImage,
                            new Rect(0, 0, croppedImage.width, croppedImage.height),
                            Vector2.zero);
                        OnProfilePictureUpdated?.Invoke(sprite);
                    }
                },
                new ImageCropper.Settings()
                {
                    ovalSelection = true,
                    autoZoomEnabled = true,
                    imageBackground = Color.clear,
                    selectionMinAspectRatio = 1f,
                    selectionMaxAspectRatio = 1f,
                    markTextureNonReadable = false
                });
        }
        
        private string GetCompressedImage(Texture2D image)
        {
            // JPEG quality 50 on a 0 to 100 scale keeps the upload small before it is gzipped.
            byte[] imageBytes = image.EncodeToJPG(50);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The inner using must close the GZipStream before ToArray; closing it flushes the
                // last compressed block and the gzip footer, without which the data would be cut
                // off.
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    gzipStream.Write(imageBytes, 0, imageBytes.Length);
                }
                // The string is base64 of the gzip bytes, so the receiver must decode the base64,
                // then gunzip, to get the JPEG.
                return System.Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public void PickPlayer(PlayerData playerData)
        {
            // Picks are matched by PlayerId, not by reference, so picking the same player twice
            // does nothing, and the event fires only when the list changes.
            if (PickedPlayers.FindIndex((i) => i.PlayerId == playerData.PlayerId) == -1)
            {
                PickedPlayers.Add(playerData);
                // Raises the team event with currentTeam even though the picks are kept in
                // PickedPlayers.
                OnCurrentTeamDataUpdated?.Invoke(currentTeam);
            }
        }

        public void UnPickPlayer(PlayerData playerData)
        {
            var tempIndex = PickedPlayers.FindIndex((i) => i.PlayerId == playerData.PlayerId);
            if (tempIndex != -1)
            {
                PickedPlayers.RemoveAt(tempIndex);
                OnCurrentTeamDataUpdated?.Invoke(currentTeam);
            }
        }

        public void ClearPickedPlayers()
        {
            PickedPlayers.Clear();
        }

        /// <summary>
        /// Does not clear PickedPlayers, so picks left from earlier stay in the new team unless
        /// ClearPickedPlayers is called.
        /// </summary>
        public void CreateNewTeam()
        {
            newTeam = true;
            currentTeam = new TeamInfoData();
            currentTeam.TeamName = string.Empty;
            currentTeam.TeamPlayers = new List<TeamMembersData>();
        }

        public void SelectTeam(TeamInfoData team)
        {
            // Picks are cleared before switching, so the old team's picks do not carry over; the
            // new team's members are not copied into PickedPlayers here.
            ClearPickedPlayers();
            currentTeam = team;
            newTeam = false;
            OnTeamSelected?.Invoke();
        }

        public void SetTeamName(string teamName)
        {
            currentTeam.TeamName = teamName.TrimStart();
            OnCurrentTeamDataUpdated?.Invoke(currentTeam);
        }

        public void AddTeam(int userId, UserData user)
        {
            var addTeamRequest = new ApiModel.AddTeamRequest
            {
                Id = user.UserId,
                TeamName = CurrentTeam.TeamName,
                LogoId = "0",
                UserList = ApiModel.GetPlayersList(PickedPlayers)
            };

            ApiModel.AddTeam(addTeamRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Team added: " + response.Message);
                OnTeamAdded?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to add team: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.AddTeam));
            });
        }

        public void EditTeam(int userId, UserData user, bool TeamNameChanged)
        {
            var updateTeamRequest = new ApiModel.UpdateTeamRequest
            {
                Id = user.UserId,
                TeamId = CurrentTeam.Id,
                TeamName = currentTeam.TeamName,
                LogoId = "0",
                TeamNameUpdate = "1",
                UserList = ApiModel.GetPlayersList(PickedPlayers)
            };

            if (TeamNameChanged)
            {
                updateTeamRequest.TeamNameUpdate = "1";
            }
            else
            {
                updateTeamRequest.TeamNameUpdate = "0";
            }
            

            ApiModel.UpdateTeam(updateTeamRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Team edited: " + response.Message);
                OnTeamEdited?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to edit team: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.UpdateTeam));
            });
        }

        /// <summary>
        /// Deletes the team by CurrentTeam.Id; the caller must have selected the team first.
        /// </summary>
        public void DeleteTeam(int userId, UserData user)
        {
            var deleteTeamRequest = new ApiModel.DeleteTeamRequest
            {
                Id = user.UserId,
                TeamId = CurrentTeam.Id
            };

            ApiModel.DeleteTeam(deleteTeamRequest, (response) =>
            {
                // Handle the successful response
                Debug.Log("Team deleted: " + response.Message);
                OnTeamDeleted?.Invoke();
            }, (error) =>
            {
                // Handle the error
                Debug.Log("Failed to delete team: " + error);
                OnError?.Invoke(new AlertData(error, ErrorCodes.DeleteTeam));
            });
        }

        /// <summary>
        /// Unlike GetTeamsDataAndStats, this makes no stats request and keeps the server order. The
        /// raw error string is passed straight through.
        /// </summary>
        public void GetTeamsData(int userId, Action<List<TeamInfoData>> onTeamInfoData, Action<string> onError)
        {
            var getTeamInfoRequest = new ApiModel.GetTeamInfoRequest()
            {
                UserId = userId
            };

            ApiModel.GetTeamInfo(getTeamInfoRequest, (response) =>
            {
                foreach (var teamData in response.TeamInfo)
                {
                    teamData.DisplayName = GetTeamDisplayName(teamData.TeamName);
                }

                onTeamInfoData?.Invoke(response.TeamInfo);
            }, onError);
        }

        /// <summary>
        /// Fire-and-forget: every player's picture is requested through the shared cache, and the
        /// result callback is thrown away, so only the cache fills. A failure is just logged.
        /// </summary>
        public void PreloadProfileImages(int userId)
        {
            var getPlayersRequest = new ApiModel.GetPlayersRequest()
            {
                UserId = userId,
            };

            ApiModel.GetPlayers(getPlayersRequest, (playersResponse) =>
            {
                foreach (var playerData in playersResponse.ResponseData.Players)
                {
                    PlayersImageCache.LoadPlayerImage(playerData.ProfilePicturePath, (_) => {});
                }
            }, (error) =>
            {
                Debug.LogError("Failed to init profile pictures cache: " + error);
            });
        }

        private string GetPlayerDisplayName(PlayerData playerData, List<PlayerData> players)
        {
            // The last-name initial is added only when another player has the same first name,
            // ignoring case. Example: "Sam Lee" and "sam Ortiz" become "Sam L" and "sam O", while
            // a lone "Ana Ruiz" stays "Ana".
            var displayName = players.Any(p => p != playerData && string.Equals(p.FirstName, playerData.FirstName, System.StringComparison.OrdinalIgnoreCase)) ? playerData.FirstName + " " + GetInitial(playerData.LastName) : playerData.FirstName;
            // Truncation to 17 characters happens before the trim, so leading spaces count toward
            // the 17 characters.
            displayName = Truncate(displayName, 17).TrimStart();

            return displayName;
        }

        private string GetTeamDisplayName(string teamName)
        {
            // Team names are cut to 18 characters, one more than player names.
            return Truncate(teamName, 18).TrimStart();
        }

        private string GetInitial(string text)
        {
            // An empty or null last name gives an empty initial, leaving a trailing space that the
            // later TrimStart does not remove.
            return !string.IsNullOrEmpty(text) ? text.Substring(0, 1).ToUpper() : "";
        }

        private string Truncate(string text, int length)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            // Example: "Maximilian Alexander" (20 characters) with length 17 becomes "Maximilian
            // Alexan"; shorter text comes back unchanged.
            return text.Length > length ? text.Substring(0, length) : text;
        }
        
        /// <summary>
        /// Returns true at most once per device: the first time any player's first name is over 17
        /// characters or last name over 18, the flag is saved and later calls return false.
        /// LastName may be null here, but FirstName may not.
        /// </summary>
        public bool ShowLongPlayerName(List<PlayerData> playersData)
        {
            var countLongPlayersNames = playersData.Where(p => p.FirstName.Length > 17 || p.LastName?.Length > 18).ToList().Count;
            var valueStr = PlayerPrefs.GetString(PlayerNameAlertShownKey, "false");
            if (countLongPlayersNames > 0 && valueStr != "true")
            {
                PlayerPrefs.SetString(PlayerNameAlertShownKey, "true");
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Uses the same key as ShowLongPlayerName, so once either alert has shown, both return
        /// false from then on.
        /// </summary>
        public bool ShowLongTeamName(List<TeamInfoData> teamsData)
        {
            var countLongTeamNames = teamsData.Where(t => t.TeamName.Length > 18).ToList().Count;
            var valueStr = PlayerPrefs.GetString(PlayerNameAlertShownKey, "false");
            if (countLongTeamNames > 0 && valueStr != "true")
            {
                PlayerPrefs.SetString(PlayerNameAlertShownKey, "true");
                return true;
            }

            return false;
        }
    }
}
