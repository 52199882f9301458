/*
 * Wraps the game's backend HTTP API as a Unity component. Each public endpoint method builds a URL
 * from BaseUrl, the endpoint path and AccessHeader, then starts the shared Post coroutine with a
 * typed request object and a callback that binds the reply to a nested response type. Post sends
 * the request as JSON in a form field, then routes the outcome by call state. Success hands the
 * raw body and its inner data object to the callback, transient network errors are resent after a
 * delay, server errors go to outage listeners together with a retry callback, and other errors go
 * to OnError. Login stores UserId and AccessToken on the component, so every URL built afterwards
 * carries that token, while the remaining helpers turn game state into the comma-joined id strings
 * and lists that the save-game requests take.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Meldaren.Config;
using Meldaren.Data;
using Meldaren.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Meldaren.Models
{
    /// <summary>
    /// Requests run as coroutines started with StartCoroutine on this component, so it must sit on
    /// an active GameObject. Deactivating or destroying that object stops requests in flight along
    /// with their pending retries.
    /// </summary>
    public class ApiModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// Both hosts end in a slash because endpoint paths such as users/register are appended to
        /// them directly.
        /// </summary>
        private readonly string DEV_HOST = "https://dev.trivia-backend.example/api/";
        private readonly string PROD_HOST = "https://prod.trivia-backend.example/api/";

        /// <summary>
        /// Selects the host used by BaseUrl. It has no initializer, so it holds false and requests
        /// go to PROD_HOST.
        /// </summary>
        public static readonly bool UseStagingServer;
        /// <summary>
        /// Evaluated on each access, so every URL takes the host that UseStagingServer selects at
        /// the moment the endpoint method runs.
        /// </summary>
        private string BaseUrl => UseStagingServer ? DEV_HOST : PROD_HOST;

        /// <summary>
        /// Set only by the Login success callback, from the id the caller put in the request.
        /// Endpoints do not read it; they take user ids from their own request objects.
        /// </summary>
        public int UserId;
        /// <summary>
        /// Appended to every endpoint URL through AccessHeader. Login replaces it with the token
        /// from the server's response.
        /// </summary>
        public string AccessToken;
        /// <summary>
        /// Starts with '?', so it must be the only query part of a URL. It is read when the URL
        /// string is built, so a request keeps the token that was current at that moment, and its
        /// resends reuse the same URL and token.
        /// </summary>
        public string AccessHeader => $"?access_token={AccessToken}";
        #region Force Final Round/QuickCharacterCheat

        public bool ForceFinalRound;

        public bool QuickCharacterSelect;

        #endregion

        /// <summary>
        /// Counts resends after transient network errors. It is shared by all requests on this
        /// component rather than kept per request, and only RetryPostEvent changes it; it goes back
        /// to zero only when the retry budget runs out.
        /// </summary>
        private int retryCount;
        /// <summary>
        /// A resend is allowed while retryCount is at most this value. Starting from zero, counts 0
        /// through 4 each permit one, so a request can be resent five times before the error is
        /// reported.
        /// </summary>
        private int totalRetryCount = 4;
        /// <summary>
        /// Delay in seconds before a transient-error resend and before a resend after a server
        /// outage.
        /// </summary>
        private const float waitSecondsBetweenRetries = 5;

        /// <summary>
        /// Raised on a server error with the raw response body and a callback. Invoking the
        /// callback resends the same request after the delay. If no listener invokes it, the
        /// request ends and OnError is never called.
        /// </summary>
        public Action<string, Action> OnServerOutageDetected;
        private bool hasOutageDetected;

        /// <summary>
        /// Raised after every send completes, whatever the outcome. The milliseconds value covers
        /// only the wait on SendWebRequest, not the parsing or callbacks that follow.
        /// </summary>
        public Action<UnityWebRequest, long> OnApiCallFinished;
        /// <summary>
        /// Raised just before each send, including the resends started by both retry paths.
        /// </summary>
        public Action<UnityWebRequest> OnApiCallStarted;

        /// <summary>
        /// Makes no request. It reports synchronously through the given callbacks, and the only
        /// check is that BaseUrl is not empty.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            if (string.IsNullOrEmpty(BaseUrl))
            {
                OnInitFailed?.Invoke(this, "Empty base url");
            }
            else
            {
                OnInitCompleted?.Invoke(this);
            }
        }

        /// <summary>
        /// Reduces a URL to its scheme, authority and path for logging, dropping the query so the
        /// access token never reaches the log. A null URL, or one that Uri cannot parse (a relative
        /// path, for example), yields a fixed marker instead of throwing.
        /// </summary>
        private string GetSimpleUrlForLogs(string url)
        {
            if (url == null)
            {
                return "Invalid_Url:null";
            }
            try
            {
                var uri = new Uri(url);
                return uri.GetLeftPart(UriPartial.Path);
            }
            catch
            {
                return "Invalid_Url";
            }
        }

        /// <summary>
        /// Shared coroutine behind every endpoint. It sends requestData as JSON in a single form
        /// field named data, waits for the reply and dispatches on the call state. Callers start it
        /// with StartCoroutine and do not wait on it, so results arrive only through ResponseData
        /// or OnError, or through a later resend.
        /// </summary>
        public IEnumerator Post(string url, RequestData requestData, Action<string, JObject> ResponseData,
            Action<string> OnError)
        {
            WWWForm dataToSend = new WWWForm();
            // With a null request the form stays empty and no data field is sent;
            // GetGeneralUserData and GetFirebaseToken post this way.
            string requestDataString = "";
            if(requestData != null)
            {
                // The JsonProperty strings on the request classes set the keys the server
                // receives, so they are the wire contract. Renaming a C# field changes nothing on
                // the wire, but changing an attribute string does.
                requestDataString = JsonConvert.SerializeObject(requestData);
                dataToSend.AddField("data", requestDataString);
            }

            // The using declaration disposes the request when this coroutine ends, after the
            // callbacks below have run. The retry paths receive only the url string and the error
            // text, not the request object, so the disposal does not affect them.
            using var www = UnityWebRequest.Post(url, dataToSend);

            Debug.Log("[ApiModel] POST Request started. Url: " + GetSimpleUrlForLogs(url));
            OnApiCallStarted?.Invoke(www);

            // Times only the network round trip. JSON parsing and the endpoint callbacks below are
            // not included in the value passed to OnApiCallFinished.
            var stopWatch = Stopwatch.StartNew();
            yield return www.SendWebRequest();
            stopWatch.Stop();

            // Listeners are told before any classification, so they also see calls that will later
            // be resent or reported as errors.
            OnApiCallFinished?.Invoke(www, stopWatch.ElapsedMilliseconds);

            // The body is read once, before classification, so the same text serves both the
            // success path and the outage listeners.
            var rawText = www.downloadHandler.text;

            Debug.Log($"[ApiModel] POST Request finished. Url: {GetSimpleUrlForLogs(url)}\nResponse: ({www.responseCode})");

            // ApiCallStatusHandler decides the CallState and the message from the finished
            // request; this method only routes on its result.
            var statusHandler = new ApiCallStatusHandler(www);
            statusHandler.ProcessResponse();

            switch (statusHandler.Status.State)
            {
                case CallState.Success:
                    // Takes the data property of the response envelope. A body that is not a JSON
                    // object makes this line throw, which ends the coroutine with no callback
                    // invoked. A data value that is a string or an array gives null after the
                    // cast, and the endpoint callback receives that null.
                    var toReturnJson = (JsonConvert.DeserializeObject<JObject>(rawText).GetValue("data") as JObject);
                    ResponseData?.Invoke(rawText, toReturnJson);
                    break;
                case CallState.NetworkError:
                    // RetryPostEvent decides from the error text whether to resend or to report
                    // the error.
                    StartCoroutine(RetryPostEvent(www.error, url, requestData, ResponseData, OnError));
                    break;
                case CallState.ServerError:
                    hasOutageDetected = false;
                    // The lambda captures the original arguments, so each time a listener invokes
                    // it the identical request is resent. No counter limits how often this path
                    // can repeat.
                    SendEventOutageEvent(rawText, () => StartCoroutine(RetryPostAfterServerOutage(url, requestData,
                        ResponseData,
                        OnError)));
                    break;
                case CallState.RequestError:
                case CallState.OtherError:
                    // Request errors and other errors are final. Nothing is resent, and OnError
                    // receives the handler's message rather than the raw body.
                    OnError?.Invoke(statusHandler.Status.Message);
                    break;
            }
        }

        /// <summary>
        /// Logs the body as an error before notifying listeners, so the outage is recorded even
        /// when no listener is attached.
        /// </summary>
        private void SendEventOutageEvent(string dataAsText, Action retryCallback)
        {
            hasOutageDetected = true;
            Debug.LogError("Server outage. response: " + dataAsText);
            OnServerOutageDetected?.Invoke(dataAsText, retryCallback);
        }

        /// <summary>
        /// Resends only for three transport error texts treated as transient; any other error goes
        /// straight to OnError. With totalRetryCount 4, counts 0 through 4 each allow a resend
        /// after a five-second wait, and at count 5 the error is reported and the count is reset.
        /// Because the count is shared, failures of earlier requests use up resends that later
        /// requests would otherwise get.
        /// </summary>
        public IEnumerator RetryPostEvent(string error, string url, RequestData requestData,
            Action<string, JObject> ResponseData,
            Action<string> OnError)
        {
            // The TLS case matches any message that contains that text, while the other two must
            // match exactly.
            if (error == "Unknown Error" || error.Contains("UnityTls error") || error == "Unable to read data")
            {
                if (retryCount <= totalRetryCount)
                {
                    retryCount++;
                    // StartCoroutine runs this coroutine only up to this first yield. By the time
                    // the wait ends, the Post that detected the error has finished and disposed
                    // its request.
                    yield return new WaitForSeconds(waitSecondsBetweenRetries);
                    // Starts a fresh Post instead of looping here. The resend therefore goes
                    // through the whole classification again and can end in success, another
                    // resend, the outage path or OnError.
                    StartCoroutine(Post(url, requestData, ResponseData, OnError));
                }
                else
                {
                    // Resetting here gives the next failing request the full retry budget again.
                    retryCount = 0;
                    Debug.LogError(error);
                    OnError?.Invoke(error);
                }
            }
            else
            {
                Debug.LogError(error);
                OnError?.Invoke(error);
            }
        }

        /// <summary>
        /// Runs only when an outage listener invokes the callback passed to OnServerOutageDetected.
        /// It waits the fixed delay, then resends through a new Post coroutine.
        /// </summary>
        public IEnumerator RetryPostAfterServerOutage(string url, RequestData requestData,
            Action<string, JObject> ResponseData,
            Action<string> OnError)
        {
            Debug.Log("It will retry post after server outage in 5 seconds");
            yield return new WaitForSeconds(waitSecondsBetweenRetries);
            Debug.Log("Retrying post");
            StartCoroutine(Post(url, requestData, ResponseData, OnError));
        }

        #region General

        public void GetGeneralUserData(Action<GeneralUserDataResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/generalUserDataV3" + AccessHeader;
            StartCoroutine(Post(url, null,
                (rawText,data) =>
                {
                    // data is the inner data object that Post extracted, so the fields of
                    // GeneralUserDataResponse bind against its properties. If data is null,
                    // ToObject throws, and the callback ends without Response being invoked.
                    var response = data.ToObject<GeneralUserDataResponse>();

                    Response?.Invoke(response);
                }, OnError));
        }

        /// <summary>
        /// Forwards to GetGeneralUserData with the same callbacks.
        /// </summary>
        public void GetGeneralData(Action<GeneralUserDataResponse> OnComplete, Action<string> OnError)
        {
            GetGeneralUserData(OnComplete, OnError);
        }

        #endregion

        #region Registration

        /// <summary>
        /// Registration payload. Both marketing flags are ints rather than bools, country_id goes
        /// out as a string, and the Telephone key is capitalized, unlike the other keys, so it must
        /// stay exactly as written.
        /// </summary>
        public class RegisterUserRequest : RequestData
        {
            [JsonProperty("licence")] public string Licence;
            [JsonProperty("firstName")] public string FirstName;
            [JsonProperty("lastName")] public string LastName;
            [JsonProperty("email")] public string Email;
            [JsonProperty("countryCode")] public string CountryCode;
            [JsonProperty("country_id")] public string CountryId;
            [JsonProperty("deviceToken")] public string DeviceToken;
            [JsonProperty("deviceType")] public string DeviceType;
            [JsonProperty("version")] public string Version;
            [JsonProperty("postcode")] public string Postcode;
            [JsonProperty("Telephone")] public string Telephone;
            [JsonProperty("placeOfPurchase")] public string PlaceOfPurchase;
            [JsonProperty("hearFrom")] public string WhereDidYouFindUs;
            [JsonProperty("marketing")] public int Marketing;
            [JsonProperty("marketing_sms")] public int MarketingSms;
            [JsonProperty("firebaseToken")] public string FirebaseToken;
            [JsonProperty("dob")] public string DOB;
        }

        public class RegisterUserResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;
            [JsonProperty("message")] public string Message;

            public class Data
            {
                [JsonProperty("message")] public string Message;
                [JsonProperty("userId")] public int UserId;
                [JsonProperty("token")] public string AccessToken;
                [JsonProperty("emailAuth")] public string EmailAuth;
            }
        }

        /// <summary>
        /// The registration result goes to the caller unchanged. Unlike Login, this method does not
        /// copy the returned user id or token into UserId or AccessToken.
        /// </summary>
        public void RegisterUser(RegisterUserRequest requestData, Action<RegisterUserResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/register" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<RegisterUserResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region GetMessage

        /// <summary>
        /// Region is sent here as an int id, whereas the questions, catalog and final-round
        /// requests send region as a string.
        /// </summary>
        public class GetMessageRequest : RequestData
        {
            [JsonProperty("region")] public int RegionId;
        }

        public class GetMessageResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;

            public class Data
            {
                [JsonProperty("heading")] public string Heading;
                [JsonProperty("message")] public string Message;
                [JsonProperty("file")] public string File;
                [JsonProperty("messageType")] public int MessageType;
                [JsonProperty("id")] public int Id;
            }
        }

        public void GetMessage(GetMessageRequest requestData, Action<GetMessageResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "messages_new/getmessage" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetMessageResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Login

        /// <summary>
        /// Identifies the user by licence and numeric id. The id sent here is also the value that
        /// Login copies into UserId on success.
        /// </summary>
        public class LoginRequest : RequestData
        {
            [JsonProperty("licence")] public string Licence;
            [JsonProperty("id")] public int UserId;
            [JsonProperty("deviceToken")] public string DeviceToken;
            [JsonProperty("version")] public string Version;
        }

        public class LoginResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;
            [JsonProperty("message")] public string Message;

            public class Data
            {
                [JsonProperty("message")] public string Message;
                [JsonProperty("country")] public string Country;
                [JsonProperty("token")] public string AccessToken;
            }
        }

        /// <summary>
        /// Besides returning the response, the success callback stores the caller's user id and the
        /// server's token, so the AccessHeader of every URL built afterwards carries the new token.
        /// Requests whose URLs were built before this callback runs keep the old token, and so do
        /// their resends.
        /// </summary>
        public void Login(LoginRequest requestData, Action<LoginResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/checkLogin" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<LoginResponse>();

                    // Taken from the request, not from the response, so UserId becomes whatever id
                    // the caller sent.
                    UserId = requestData.UserId;
                    // Needs the bound response to have its data object. A null ResponseData makes
                    // this line throw, which stops the callback before either the token or
                    // Response is set.
                    AccessToken = response.ResponseData.AccessToken;

                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region EditProfile

        /// <summary>
        /// Has no user id field; the access token in the URL is the only identity sent with it.
        /// </summary>
        public class EditProfileRequest : RequestData
        {
            [JsonProperty("firstName")] public string FirstName;
            [JsonProperty("lastName")] public string LastName;
            [JsonProperty("email")] public string Email;
            [JsonProperty("dob")] public string DOB;
            [JsonProperty("deviceToken")] public string DeviceToken;
        }

        public class EditProfileResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void EditProfile(EditProfileRequest requestData, Action<EditProfileResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/profileUpdate" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText, data) =>
                {
                    var response = data.ToObject<EditProfileResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region AddPlayer

        /// <summary>
        /// Age goes out twice, as free text under age and as the int age_id, and country likewise
        /// goes out as a name and as the int country_id.
        /// </summary>
        public class AddPlayerRequest : RequestData
        {
            [JsonProperty("userParentId")] public int Id;
            [JsonProperty("firstName")] public string FirstName;
            [JsonProperty("lastName")] public string LastName;
            [JsonProperty("age")] public string Age;
            [JsonProperty("profilePic")] public string ProfilePic;
            [JsonProperty("age_id")] public int AgeId;
            [JsonProperty("country")] public string Country;
            [JsonProperty("country_id")] public int CountryId;
            [JsonProperty("AddExtraTime")] public bool AddExtraTime;
        }

        public class AddPlayerResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void AddPlayer(AddPlayerRequest requestData, Action<AddPlayerResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/addUserV2" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<AddPlayerResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region GetPlayers

        public class GetPlayersRequest : RequestData
        {
            [JsonProperty("userParentId")] public int UserId;
        }

        /// <summary>
        /// GetPlayers fills Data itself from the childList array instead of relying on binding.
        /// </summary>
        public class GetPlayersResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;
            [JsonProperty("message")] public string Message;

            public class Data
            {
                [JsonProperty("childList")] public List<PlayerData> Players;
            }
        }

        /// <summary>
        /// Binds the response, then rebuilds ResponseData by hand: it reads childList from the data
        /// object, converts each element to PlayerData and stores the resulting list. The data
        /// object must hold a childList array. If the key is missing, the cast yields null, the
        /// loop throws, and the coroutine ends without a callback.
        /// </summary>
        public void GetPlayers(GetPlayersRequest requestData, Action<GetPlayersResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/getChildListV2" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText, data) =>
                {
                    var response = data.ToObject<GetPlayersResponse>();

                    var childList = data.GetValue("childList") as JArray;
                    var playersList = new List<PlayerData>();
                    foreach (var child in childList)
                    {
                        playersList.Add(child.ToObject<PlayerData>());
                    }

                    // Replaces whatever binding produced, so Players always reflects the childList
                    // array of the data object.
                    response.ResponseData = new GetPlayersResponse.Data();
                    response.ResponseData.Players = playersList;

                    Response?.Invoke(response);
                }, OnError));
        }

        /// <summary>
        /// Joins the players' PlayerId strings with commas and no spaces, in list order. For
        /// example, ids 7, 12 and 30 give "7,12,30", and an empty list gives the empty string.
        /// </summary>
        public string GetPlayersList(List<PlayerData> Players)
        {
            var ids = string.Empty;
            for (var i = 0; i < Players.Count; i++)
            {
                if (ids == string.Empty)
                {
                    ids = Players[i].PlayerId;
                }
                else
                {
                    ids += "," + Players[i].PlayerId;
                }
            }

            return ids;
        }

        /// <summary>
        /// Same comma-joined format as GetPlayersList, built from each game player's numeric UserId
        /// converted with ToString.
        /// </summary>
        public string GetGamePlayersList(List<Data.Player> Players)
        {
            var ids = string.Empty;
            for (var i = 0; i < Players.Count; i++)
            {
                if (ids == string.Empty)
                {
                    ids = Players[i].UserId.ToString();
                }
                else
                {
                    ids += "," + Players[i].UserId.ToString();
                }
            }

            return ids;
        }

        #endregion

        #region Add Team

        /// <summary>
        /// UserList is a single string, not a list, so ids have to be comma-joined before sending,
        /// in the form GetPlayersList and GetGamePlayersList produce.
        /// </summary>
        public class AddTeamRequest : RequestData
        {
            [JsonProperty("userId")] public int Id;
            [JsonProperty("teamName")] public string TeamName;
            [JsonProperty("logoId")] public string LogoId;
            [JsonProperty("userList")] public string UserList;
        }

        public class AddTeamResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void AddTeam(AddTeamRequest requestData, Action<AddTeamResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "user_games/addTeam" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<AddTeamResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Update Team

        /// <summary>
        /// Same fields as AddTeamRequest, plus the teamId of the team being changed and a separate
        /// teamNameUpdate value.
        /// </summary>
        public class UpdateTeamRequest : RequestData
        {
            [JsonProperty("userId")] public int Id;
            [JsonProperty("teamName")] public string TeamName;
            [JsonProperty("logoId")] public string LogoId;
            [JsonProperty("userList")] public string UserList;
            [JsonProperty("teamId")] public int TeamId;
            [JsonProperty("teamNameUpdate")] public string TeamNameUpdate;
        }

        public class UpdateTeamResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void UpdateTeam(UpdateTeamRequest requestData, Action<UpdateTeamResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_games/updateTeam" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<UpdateTeamResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Delete Team

        public class DeleteTeamRequest : RequestData
        {
            [JsonProperty("userId")] public int Id;
            [JsonProperty("teamId")] public int TeamId;
        }

        public class DeleteTeamResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void DeleteTeam(DeleteTeamRequest requestData, Action<DeleteTeamResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_games/deleteTeam" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<DeleteTeamResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Delete All Device

        /// <summary>
        /// This key is spelled license, while the other requests use licence; each attribute string
        /// has to match the server exactly as written.
        /// </summary>
        public class DeleteAllDeviceRequest : RequestData
        {
            [JsonProperty("license")] public string License;
        }

        public class DeleteAllDeviceResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void DeleteAllDevice(DeleteAllDeviceRequest requestData, Action<DeleteAllDeviceResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/deleteAllDevice" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<DeleteAllDeviceResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region AddGame

        /// <summary>
        /// gameType takes the int code that GetGameType returns, and categoryList takes an int list
        /// of the shape GetCategoryList builds.
        /// </summary>
        public class AddGameRequest : RequestData
        {
            [JsonProperty("userParentId")] public int UserId;
            [JsonProperty("gameType")] public int GameType;
            [JsonProperty("gameMode")] public int GameMode;
            [JsonProperty("userList")] public string UserList;
            [JsonProperty("categoryList")] public List<int> CategoryList;
        }

        public class AddGameResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
            [JsonProperty("gameId")] public int GameId;
            [JsonProperty("lastGameComplete")] public bool LastGameComplete;

            [JsonProperty("isWinnerLastThreeGames")]
            public bool IsWinnerLastThreeGames;

            [JsonProperty("sessionToken")] public string SessionToken;
        }

        public void AddGame(AddGameRequest requestData, Action<AddGameResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "user_games/addGameV4" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<AddGameResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        /// <summary>
        /// Converts the players type to the server's game type code: Individual gives 1 and every
        /// other type gives 2.
        /// </summary>
        public int GetGameType(GameData gameData)
        {
            if (gameData.PlayersType == Players.Type.Individual)
            {
                return 1;
            }

            return 2;
        }

        /// <summary>
        /// Returns the ids of the first six categories in list order and ignores any beyond the
        /// sixth. A list with fewer than six entries makes the indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public List<int> GetCategoryList(List<CategoryData> categories)
        {
            var catCount = 6;
            var cat = new List<int>();
            for (var i = 0; i < catCount; i++)
            {
                cat.Add(categories[i].Id);
            }

            return cat;
        }

        #endregion

        #region Questions

        /// <summary>
        /// Unlike ResetQuestionsRequest, categoryId and region are sent here as strings.
        /// </summary>
        public class GetQuestionsRequest : RequestData
        {
            [JsonProperty("gameId")] public int GameId;
            [JsonProperty("user_id")] public int UserId;
            [JsonProperty("category")] public string Category;
            [JsonProperty("categoryId")] public string CategoryId;
            [JsonProperty("region")] public string Region;
        }

        /// <summary>
        /// Envelope used only when GetQuestions deserializes the whole body. Its data property
        /// holds a GetQuestionsResponse, whose own data property holds the question list, which is
        /// why error paths begin with data.data[.
        /// </summary>
        public class GetQuestionsResponseRoot : ResponseData
        {
            [JsonProperty("data")] public GetQuestionsResponse Data;
        }

        public class GetQuestionsResponse : ResponseData
        {
            [JsonProperty("data")] public List<QuestionData> Questions;
            [JsonProperty("askedQuestionslist")] public string AskedQuestionslist;
            [JsonProperty("message")] public string Message;
        }

        /// <summary>
        /// Unlike most endpoints, it ignores the JObject and deserializes the full raw body with an
        /// error handler, so malformed questions are dropped instead of failing the whole response.
        /// Any exception from parsing, from the removal step or from the Response callback itself
        /// is caught, and its message goes to OnError.
        /// </summary>
        public void GetQuestions(GetQuestionsRequest requestData, Action<GetQuestionsResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "questions/getQuestionsV5" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    Debug.Log(data);
                    try
                    {
                        // Holds the positions of questions whose fields failed to bind. The Error
                        // handler fills it during deserialization, and it is used once
                        // deserialization has finished.
                        List<int> indicesWithError = new List<int>();
                        GetQuestionsResponse response = JsonConvert.DeserializeObject<GetQuestionsResponseRoot>(rawText,
                            new JsonSerializerSettings
                            {
                                Error = (sender, args) =>
                                {
                                    // Trace: for an error at the path data.data[3] followed by a
                                    // property name, the path starts with the prefix, and the
                                    // substring runs from the end of the prefix to the first ']',
                                    // giving "3", so index 3 is recorded.
                                    var path = args.ErrorContext.Path;
                                    var arrayStart = "data.data[";
                                    if (path.StartsWith(arrayStart))
                                    {
                                        if (int.TryParse(path.Substring(arrayStart.Length, path.IndexOf("]") - arrayStart.Length), out var index))
                                        {
                                            indicesWithError.Add(index);
                                        }
                                        args.ErrorContext.Handled = true;
                                    }
                                    // Every binding error is marked handled, inside the question
                                    // array or outside it, so deserialization does not throw on
                                    // one. Only errors inside the array lead to a question being
                                    // removed.
                                    args.ErrorContext.Handled = true;
                                }
                            }).Data;
                        // Runs after deserialization is complete, so the recorded indices refer to
                        // positions in the finished list.
                        RemoveQuestionsWithError(indicesWithError, response);
                        Response?.Invoke(response);
                    }
                    catch (Exception ex)
                    {
                        OnError?.Invoke(ex.Message);
                    }
                }, OnError));
        }

        /// <summary>
        /// Looks up all flagged questions by index first and removes them by reference afterwards,
        /// since removing while indexing would shift the later positions. For indices 1 and 3 in a
        /// five-question list, both objects are captured before either removal, leaving questions
        /// 0, 2 and 4.
        /// </summary>
        private void RemoveQuestionsWithError(List<int> indicesWithError, GetQuestionsResponse response)
        {
            List<QuestionData> toRemove = new List<QuestionData>();
            foreach (var i in indicesWithError)
            {
                toRemove.Add(response.Questions[i]);
            }

            foreach (var question in toRemove)
            {
                response.Questions.Remove(question);
                Debug.Log($"Removed question with error {question.QuestionMasterID}");
            }
            Debug.Log($"Removed {toRemove.Count} questions with error.");
        }

        #endregion

        #region DeletePlayer

        public class DeletePlayerRequest : RequestData
        {
            [JsonProperty("childId")] public int PlayerId;
        }

        public class DeletePlayerResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void DeletePlayer(DeletePlayerRequest requestData, Action<DeletePlayerResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/deleteChildUser" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<DeletePlayerResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region EditPlayer

        /// <summary>
        /// Same shape as AddPlayerRequest, except that childId identifies the player being edited
        /// in place of the parent id.
        /// </summary>
        public class EditPlayerRequest : RequestData
        {
            [JsonProperty("childId")] public int PlayerId;
            [JsonProperty("firstName")] public string FirstName;
            [JsonProperty("lastName")] public string LastName;
            [JsonProperty("age")] public string Age;
            [JsonProperty("profilePic")] public string ProfilePic;
            [JsonProperty("age_id")] public int AgeId;
            [JsonProperty("country")] public string Country;
            [JsonProperty("country_id")] public int CountryId;
            [JsonProperty("AddExtraTime")] public bool AddExtraTime;
        }

        public class EditPlayerResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void EditPlayer(EditPlayerRequest requestData, Action<EditPlayerResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/editChildUserV2" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<EditPlayerResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region ApprovePlayer

        /// <summary>
        /// The key is userID, with a capital ID, unlike the userId key in other requests, and it
        /// must stay as written.
        /// </summary>
        public class ApprovePlayerRequest : RequestData
        {
            [JsonProperty("userID")] public int PlayerId;
        }

        public class ApprovePlayerResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void ApprovePlayer(ApprovePlayerRequest requestData, Action<ApprovePlayerResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/approveAuthUser" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<ApprovePlayerResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion
        
        #region QuestionPackages

        /// <summary>
        /// Serves as this endpoint's request body and also as the element type of the package list
        /// in QuestionPackagesResponse, so its fields describe one package. Values such as cost and
        /// questionCount are strings.
        /// </summary>
        public class QuestionPackagesRequest : RequestData
        {
            [JsonProperty("packageName")] public string PackageName;
            [JsonProperty("packageDescription")] public string PackageDescription;
            [JsonProperty("packageLogo")] public string PackageLogo;
            [JsonProperty("packageSubcategory")] public string PackageSubcategory;
            [JsonProperty("index")] public string Index;
            [JsonProperty("cost")] public string Cost;
            [JsonProperty("status")] public string Status;
            [JsonProperty("id")] public int Id;
            [JsonProperty("purchased")] public int Purchased;
            [JsonProperty("countries")] public string Countries;
            [JsonProperty("categories")] public string Categories;
            [JsonProperty("age")] public string Age;
            [JsonProperty("questionCount")] public string QuestionCount;
            [JsonProperty("costIndex")] public string CostIndex;
            [JsonProperty("corePack")] public int CorePack;
        }

        public class QuestionPackagesResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;
            public class Data
            {
                /// <summary>
                /// Initialized to an empty list, so a response without a packages key still leaves
                /// Packages non-null after binding.
                /// </summary>
                [JsonProperty("packages")] public List<QuestionPackagesRequest> Packages = new List<QuestionPackagesRequest>();
            }
        }

        public void GetQuestionPackagesData(QuestionPackagesRequest requestData, Action<QuestionPackagesResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "question_packages/getPackages2" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<QuestionPackagesResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }
        #endregion
        
        #region PurchasePackage

        public class PurchasePackageRequest : RequestData
        {
            [JsonProperty("packageId")] public int PackageId;
        }

        public class PurchasePackageResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void PurchasePackage(PurchasePackageRequest requestData, Action<PurchasePackageResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "question_packages/purchasePackage" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<PurchasePackageResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Set Purchase

        /// <summary>
        /// Same fields and keys as PurchaseItemsRequest; only the endpoint differs.
        /// </summary>
        public class SetPurchaseRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("itemId")] public int ItemId;
            [JsonProperty("itemType")] public string ItemType;
        }

        public class SetPurchaseResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void SetPurchase(SetPurchaseRequest requestData, Action<SetPurchaseResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_categories/setPurchase" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<SetPurchaseResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Get Team Info

        public class GetTeamInfoRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
        }

        public class GetTeamInfoResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
            [JsonProperty("data")] public List<TeamInfoData> TeamInfo;
        }

        public void GetTeamInfo(GetTeamInfoRequest requestData, Action<GetTeamInfoResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_games/getTeamInfoV3" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetTeamInfoResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Get Player Stats

        public class GetPlayerStatsRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("type")] public string Type;
        }

        public class GetPlayerStatsResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
            [JsonProperty("data")] public List<PlayerStatsData> PlayersStats;
        }

        public void GetPlayerStats(GetPlayerStatsRequest requestData, Action<GetPlayerStatsResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_games/getPlayersStatsV4" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetPlayerStatsResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Update Country

        public class UpdateCountryRequest : RequestData
        {
            [JsonProperty("countryName")] public string CountryName;
            [JsonProperty("countryId")] public int CountryId;
            [JsonProperty("userId")] public int UserId;
        }

        public class UpdateCountryResponse : ResponseData
        {
            [JsonProperty("status")] public string Status;
        }

        public void UpdateCountry(UpdateCountryRequest requestData, Action<UpdateCountryResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "users/updateCountry" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<UpdateCountryResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Set Redeem Code

        public class SetRedeemCodeRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("licence")] public string Licence;
            [JsonProperty("emailId")] public string EmailId;
            [JsonProperty("redeemCode")] public string RedeemCode;
            [JsonProperty("userName")] public string UserName;
        }

        public class SetRedeemCodeResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void SetRedeemCode(SetRedeemCodeRequest requestData, Action<SetRedeemCodeResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "redeem_codes/RedeemCode" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<SetRedeemCodeResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Reset Questions

        /// <summary>
        /// categoryId is an int here, while GetQuestionsRequest sends its categoryId as a string.
        /// </summary>
        public class ResetQuestionsRequest : RequestData
        {
            [JsonProperty("region")] public string Region;
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("gameId")] public int GameId;
            [JsonProperty("categoryId")] public int CategoryId;
        }

        public class ResetQuestionsResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        public void ResetQuestions(ResetQuestionsRequest requestData, Action<ResetQuestionsResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "questions/resetQuestions" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<ResetQuestionsResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region Save Game Details

        /// <summary>
        /// Save payload. Inside this class, CategoryData and PlayerData name the nested types
        /// below, not the game-data types of the same names used elsewhere in ApiModel. Winner is
        /// nullable and serializes as JSON null when unset, and QuizBucks goes out under the key
        /// QuickBuzEarned.
        /// </summary>
        public class SaveGameDetailsRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("gameId")] public int GameId;
            [JsonProperty("winner")] public int? Winner;
            [JsonProperty("category")] public List<CategoryData> Category;
            [JsonProperty("categoryAge")] public List<CategoryAgeData> CategoryAge;
            [JsonProperty("finalRound")] public FinalRoundData FinalRound;
            [JsonProperty("child")] public List<PlayerData> Player;
            [JsonProperty("QuickBuzEarned")] public int QuizBucks;
            [JsonProperty("NewCategoryPurchased")] public List<string> CategoryPurchased;

            public class CategoryData
            {
                [JsonProperty("categoryId")] public int CategoryId;
                /// <summary>
                /// Comma-joined question ids for the category, in the format
                /// GetAnsweredQuestionsList produces.
                /// </summary>
                [JsonProperty("Questions")] public string Questions;
            }

            public class CategoryAgeData
            {
                [JsonProperty("categoryId")] public int CategoryId;
                [JsonProperty("ageId")] public int AgeId;
                [JsonProperty("correctAnswerCount")] public int CorrectAnswerCount;
                [JsonProperty("totalQuestionsServed")] public int TotalQuestionsServed;
            }

            public class FinalRoundData
            {
                /// <summary>
                /// Comma-joined final-round question ids, in the format
                /// GetFinalQuestionsQuestionsList returns.
                /// </summary>
                [JsonProperty("Questions")] public string Questions;
            }

            public class PlayerData
            {
                [JsonProperty("id")] public int PlayerId;
                [JsonProperty("questionplayed")] public int QuestionPlayed;
                [JsonProperty("correct")] public int Correct;
                [JsonProperty("timeConsumed")] public int TimeConsumed;
                [JsonProperty("category_played")] public List<CategoryPlayedData> CategoryPlayed;
                /// <summary>
                /// Comma-joined ring values, as GetEarnedRingsList builds them.
                /// </summary>
                [JsonProperty("rings")] public string Rings;
            }
        }

        public class SaveGameDetailsResponse : ResponseData
        {
            [JsonProperty("data")] public string Message;
        }

        /// <summary>
        /// A zero GameId goes to OnError before any URL is built, so no request is sent without a
        /// game id.
        /// </summary>
        public void SaveGameDetails(SaveGameDetailsRequest requestData, Action<SaveGameDetailsResponse> Response,
            Action<string> OnError)
        {
            if (requestData.GameId == 0)
            {
                OnError?.Invoke("Game id error");
                return;
            }

            var url = BaseUrl + "user_games/saveGamesDetailsV3" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<SaveGameDetailsResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        /// <summary>
        /// Builds one entry per category holding its answered question ids, and leaves out
        /// categories with none. The result can therefore be shorter than Categories, or empty.
        /// </summary>
        public List<SaveGameDetailsRequest.CategoryData> GetCategoryData(GameData gameData)
        {
            var categories = new List<SaveGameDetailsRequest.CategoryData>();
            for (var i = 0; i < gameData.Categories.Count; i++)
            {
                var request = new SaveGameDetailsRequest.CategoryData();
                request.CategoryId = gameData.Categories[i].Id;
                request.Questions = GetAnsweredQuestionsList(gameData, gameData.Categories[i]);

                // Categories whose answered list is missing or empty produce the empty string here
                // and are skipped.
                if (request.Questions != string.Empty)
                {
                    categories.Add(request);
                }
            }

            Debug.Log("GetCategoryDataPerRound Completed");
            
            return categories;
        }

        /// <summary>
        /// One entry per game player, copying the counters and rings. CategoryPlayed is assigned
        /// the player's list reference, so both objects share the same list.
        /// </summary>
        public List<SaveGameDetailsRequest.PlayerData> GetPlayersData(GameData gameData)
        {
            var dataList = new List<SaveGameDetailsRequest.PlayerData>();
            foreach (var t in gameData.Players)
            {
                var data = new SaveGameDetailsRequest.PlayerData();
                data.PlayerId = t.UserId;
                data.QuestionPlayed = t.QuestionsPlayed;
                data.Correct = t.CorrectAnswers;
                data.TimeConsumed = t.TimeConsumed;
                data.CategoryPlayed = t.CategoriesPlayed;
                data.Rings = GetEarnedRingsList(t);
                dataList.Add(data);
            }

            return dataList;
        }

        /// <summary>
        /// Comma-joins the player's ring strings in order; for example, a list of "a" and "b" gives
        /// "a,b". A null or empty Rings list gives the empty string.
        /// </summary>
        public string GetEarnedRingsList(Data.Player player)
        {
            var ids = string.Empty;
            var rings = player.Rings;
            if (rings != null)
            {
                for (var i = 0; i < rings.Count; i++)
                {
                    if (ids == string.Empty)
                    {
                        ids = rings[i];
                    }
                    else
                    {
                        ids += "," + rings[i];
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Copies each category-age record field by field into the request type. A null CategoryAge
        /// gives an empty list rather than null.
        /// </summary>
        public List<SaveGameDetailsRequest.CategoryAgeData> GetCategoryAgeData(GameData gameData)
        {
            var categoryAge = new List<SaveGameDetailsRequest.CategoryAgeData>();

            if (gameData.CategoryAge != null)
            {
                for (var i = 0; i < gameData.CategoryAge.Count; i++)
                {
                    var request = new SaveGameDetailsRequest.CategoryAgeData();
                    request.CategoryId = gameData.CategoryAge[i].CategoryId;
                    request.AgeId = gameData.CategoryAge[i].AgeId;
                    request.CorrectAnswerCount = gameData.CategoryAge[i].CorrectAnswerCount;
                    request.TotalQuestionsServed = gameData.CategoryAge[i].TotalQuestionsServed;
                    categoryAge.Add(request);
                }
            }

            return categoryAge;
        }

        /// <summary>
        /// Finds the answered-question list whose key equals the category's Category value and
        /// joins its QuestionMasterID values with commas in list order; for example, ids 101, 57
        /// and 9 give "101,57,9". When AnsweredQuestions is null, the null-conditional operator
        /// skips the whole lookup, and the result is the empty string.
        /// </summary>
        private string GetAnsweredQuestionsList(GameData gameData, CategoryData categoryData)
        {
            var ids = string.Empty;
            var questions = gameData.AnsweredQuestions
                ?.FirstOrDefault(x => x.Key == categoryData.Category)
                .Value;

            if (questions != null)
            {
                // The duplicate scan compares every pair in both directions, so each duplicated
                // pair logs two errors. It only logs: duplicates still appear in the joined
                // string.
                for (int i = 0; i < questions.Count; i++)
                {
                    int id = questions[i].QuestionMasterID;
                    for (int j = 0; j < questions.Count; j++)
                    {
                        if (i != j)
                        {
                            if (id == questions[j].QuestionMasterID)
                            {
                                Debug.LogError(
                                    "Duplicated answered question found in GetAnsweredQuestionsList, Report to developers");
                            }
                        }
                    }
                }
            }

            if (questions != null)
            {
                for (var i = 0; i < questions.Count; i++)
                {
                    if (ids == string.Empty)
                    {
                        ids = questions[i].QuestionMasterID.ToString();
                    }
                    else
                    {
                        ids += "," + questions[i].QuestionMasterID.ToString();
                    }
                }
            }

            Debug.Log("GetAnsweredQuestionsList: " + ids);
            return ids;
        }

        /// <summary>
        /// Joins the final-round answered question ids in the same comma-joined form; a null list
        /// gives the empty string.
        /// </summary>
        public string GetFinalQuestionsQuestionsList(GameData gameData)
        {
            var ids = string.Empty;
            var finalRoundQuestions = gameData.AnsweredFinalRoundQuestions;
            if (finalRoundQuestions != null)
            {
                for (var i = 0; i < finalRoundQuestions.Count; i++)
                {
                    if (ids == string.Empty)
                    {
                        ids = finalRoundQuestions[i].QuestionMasterID.ToString();
                    }
                    else
                    {
                        ids += "," + finalRoundQuestions[i].QuestionMasterID.ToString();
                    }
                }
            }

            return ids;
        }

        #endregion

        #region Save Game Details Per Round

        /// <summary>
        /// Posts the same SaveGameDetailsRequest shape to the per-round endpoint and binds the
        /// reply to SaveGameDetailsResponse.
        /// </summary>
        public void SaveGameDetailsRound(SaveGameDetailsRequest requestData, Action<SaveGameDetailsResponse> Response,
            Action<string> OnError)
        {
            var url = BaseUrl + "user_games/saveGamesDetailsRound" + AccessHeader;
            // Logs only the path form of the URL, which keeps the token out of the log.
            Debug.Log(GetSimpleUrlForLogs(url));

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<SaveGameDetailsResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region FinalRound

        public class FinalRoundRequest : RequestData
        {
            [JsonProperty("region")] public string Region;
            [JsonProperty("child_id")] public int UserId;
            [JsonProperty("gameId")] public int GameId;
        }

        /// <summary>
        /// askedQuestionslist comes back as one string and binds to SpentQuestionsList.
        /// </summary>
        public class FinalRoundResponse : ResponseData
        {
            [JsonProperty("data")] public List<QuestionData> Questions;
            [JsonProperty("askedQuestionslist")] public string SpentQuestionsList;
        }

        public void FinalRound(FinalRoundRequest requestData, Action<FinalRoundResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "questions/finalRoundV4" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<FinalRoundResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region GetCatlog
        public class GetCatalogRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("region")] public string Region;
        }

        public class GetCatalogResponse : ResponseData
        {
            [JsonProperty("data")] public Catalog catalog;
            [JsonProperty("tags")] public List<CategoryTag> tags;
        }

        public void GetCatalog(GetCatalogRequest requestData, Action<GetCatalogResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "categories/GetCatalog" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetCatalogResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }
        #endregion

        #region GetUserInventory
        public class GetUserInventoryRequest : RequestData
        {
            [JsonProperty("id")] public int UserId;
        }

        public class GetUserInventoryResponse : ResponseData
        {
            [JsonProperty("data")] public UserInventory userInventory;
        }

        public void GetUserInventory(GetUserInventoryRequest requestData, Action<GetUserInventoryResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/GetUserInventory" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetUserInventoryResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }
        #endregion

        #region PurchaseItems
        public class PurchaseItemsRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("itemId")] public int ItemId;
            [JsonProperty("itemType")] public string ItemType;
        }

        public class PurchaseItemsResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void PurchaseItem(PurchaseItemsRequest requestData, Action<PurchaseItemsResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "user_categories/PurchaseItem" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<PurchaseItemsResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }
        #endregion

        #region GetSpinTheWheel

        /// <summary>
        /// ExcludeRewards is a list of strings and is serialized as a JSON array; version is sent
        /// as a string.
        /// </summary>
        public class GetSpinTheWheelRequest : RequestData
        {
            [JsonProperty("user_id")] public int UserId;
            [JsonProperty("ExcludeRewards")] public List<string> ExcludeRewards;
            [JsonProperty("version")] public string Version;
        }

        public class GetSpinTheWheelResponse : ResponseData
        {
            [JsonProperty("data")] public Data ResponseData;
            public class Data
            {
                [JsonProperty("Options")] public List<string> Options;
                [JsonProperty("Result")] public int Result;
            }
        }

        public void GetSpinTheWheel(GetSpinTheWheelRequest requestData, Action<GetSpinTheWheelResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "user_categories/GetSpinTheWheel" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetSpinTheWheelResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region GetSafeReward

        public class GetSafeRewardRequest : RequestData
        {
            [JsonProperty("user_id")] public int UserId;
            [JsonProperty("ExcludeRewards")] public List<string> ExcludeRewards;
            [JsonProperty("version")] public string Version;
        }

        public class GetSafeRewardResponse : ResponseData
        {
            [JsonProperty("data")] public string Result;
        }

        public void GetSafeReward(GetSafeRewardRequest requestData, Action<GetSafeRewardResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "user_categories/GetSafeReward" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetSafeRewardResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region ValidateIAPPurchase

        /// <summary>
        /// The receipt goes out under the key recieptValidate exactly as spelled, and QB goes out
        /// as an int.
        /// </summary>
        public class ValidateIAPPurchaseRequest : RequestData
        {
            [JsonProperty("userId")] public int UserId;
            [JsonProperty("QB")] public int QB;
            [JsonProperty("type")] public string Type;
            [JsonProperty("recieptValidate")] public string Receipt;
        }

        public class ValidateIAPPurchaseResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        /// <summary>
        /// Binding and the Response callback both run inside the try, so a failure in either
        /// reaches OnError with the same fixed message, and the exception's own text is not passed
        /// on.
        /// </summary>
        public void ValidateIAPPurchase(ValidateIAPPurchaseRequest requestData, Action<ValidateIAPPurchaseResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "redeem_codes/ValidateIAPPurchase" + AccessHeader;
            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    try
                    {
                        var response = data.ToObject<ValidateIAPPurchaseResponse>();
                        Response?.Invoke(response);
                    }
                    catch (Exception)
                    {
                        OnError?.Invoke("Unable to parse IAP purchase validation response");
                    }
                }, OnError));
        }

        #endregion

        #region CheckLicence

        public class CheckLicenceRequest : RequestData
        {
            [JsonProperty("licence")] public string Licence;
        }

        public class CheckLicenceResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void CheckLicence(CheckLicenceRequest requestData, Action<CheckLicenceResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/checkLicence" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<CheckLicenceResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region SetSupport

        /// <summary>
        /// phoneNo is a long, so the number cannot keep leading zeros or any non-digit characters;
        /// the e-mail goes out under the key emailNo.
        /// </summary>
        public class SetSupportRequest : RequestData
        {
            [JsonProperty("user_id")] public int UserId;
            [JsonProperty("firstName")] public string FirstName;
            [JsonProperty("lastName")] public string LastName;
            [JsonProperty("phoneNo")] public long PhoneNumber;
            [JsonProperty("emailNo")] public string Email;
            [JsonProperty("category")] public string Category;
            [JsonProperty("orderNo")] public string OrderNo;
            [JsonProperty("purchaseFrom")] public string PurchaseFrom;
            [JsonProperty("description")] public string Description;
        }

        public class SetSupportResponse : ResponseData
        {
            [JsonProperty("message")] public string Message;
        }

        public void SetSupport(SetSupportRequest requestData, Action<SetSupportResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/setSupportData" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<SetSupportResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region GetGlobalConfig

        public class GetConfigRequest : RequestData
        {
            [JsonProperty("regionId")] public int RegionId;
        }

        public class GetConfigResponse : ResponseData
        {
            [JsonProperty("data")] public GlobalConfig GlobalConfig;
        }

        public void GetGlobalConfig(GetConfigRequest requestData, Action<GetConfigResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "users/GetConfig" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = data.ToObject<GetConfigResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion
        
        #region GetFirebaseToken

        /// <summary>
        /// Bound from the whole response body, so token is read at the top level rather than from
        /// inside data.
        /// </summary>
        public class GetFirebaseTokenResponse : ResponseData
        {
            [JsonProperty("token")] public string Token;
        }

        /// <summary>
        /// Sends no request body and deserializes rawText rather than the data object. A null
        /// deserialization result, as a body of JSON null gives, sends a fixed message to onError.
        /// </summary>
        public void GetFirebaseToken(Action<string> onSuccess, Action<string> onError)
        {
            var url = BaseUrl + "users/getFirebaseToken" + AccessHeader;

            StartCoroutine(Post(url, null,
                (rawText,data) =>
                {
                    var response = JsonConvert.DeserializeObject<GetFirebaseTokenResponse>(rawText);
                    if (response != null)
                        onSuccess?.Invoke(response.Token);
                    else 
                        onError?.Invoke("Unable to get firebase token");
                }, onError));
        }

        #endregion

        #region Golden Question

        #region PlayGoldenQuestion

        public class PlayGoldenQuestionRequest : RequestData
        {
            [JsonProperty("sessionToken")]
            public string SessionToken;
            [JsonProperty("region")]
            public string Region;
        }

        /// <summary>
        /// Bound from the whole body in PlayGoldenQuestion, so goldenQuestion comes from the
        /// top-level data property.
        /// </summary>
        public class PlayGoldenQuestionResponse : ResponseData
        {
            [JsonProperty("data")]
            public GoldenQuestion goldenQuestion;
        }

        /// <summary>
        /// Deserializes the raw body rather than using the data object. A null result sends a fixed
        /// prefix followed by the raw body to OnError.
        /// </summary>
        public void PlayGoldenQuestion(PlayGoldenQuestionRequest requestData, Action<PlayGoldenQuestionResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "golden_question/play" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText,data) =>
                {
                    var response = JsonConvert.DeserializeObject<PlayGoldenQuestionResponse>(rawText);
                    if (response is not null)
                        Response?.Invoke(response);
                    else
                        OnError?.Invoke("Error in Play Golden Question API " + rawText);
                }, OnError));
        }

        #endregion

        #region ValidateGoldenQuestion

        public class ValidateGoldenQuestionRequest : RequestData
        {
            [JsonProperty("goldenQuestionToken")]
            public string GoldenQuestionToken;
            [JsonProperty("region")]
            public string Region;
            [JsonProperty("answer")]
            public string Answer;
        }

        public class ValidateGoldenQuestionResponse : ResponseData
        {
            [JsonProperty("isCorrect")]
            public bool IsAnswerCorrect;
            [JsonProperty("correctAnswer")]
            public string CorrectAnswer;
            [JsonProperty("adminApprovalRequired")]
            public bool AdminApprovalRequired;
            [JsonProperty("discountCode")]
            public string PrizeCode;
        }

        public void ValidateGoldenQuestion(
            ValidateGoldenQuestionRequest requestData,
            Action<ValidateGoldenQuestionResponse> Response,
            Action<string> OnError
        )
        {
            var url = BaseUrl + "golden_question/validate" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText, data) =>
                {
                    var response = data.ToObject<ValidateGoldenQuestionResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #region ClaimGoldenQuestion

        /// <summary>
        /// Claim payload with the claimant's personal details and a publicity consent flag, tied to
        /// a golden question by goldenQuestionToken.
        /// </summary>
        public class ClaimGoldenQuestionRequest : RequestData
        {
            [JsonProperty("goldenQuestionToken")]
            public string GoldenQuestionToken;
            [JsonProperty("firstName")]
            public string FirstName;
            [JsonProperty("lastName")]
            public string LastName;
            [JsonProperty("dob")]
            public string DateOfBirth;
            [JsonProperty("address")]
            public string Address;
            [JsonProperty("city")]
            public string City;
            [JsonProperty("postcode")]
            public string PostCode;
            [JsonProperty("email")]
            public string Email;

            [JsonProperty("agreedPublicity")]
            public bool AgreedPublicity;
        }

        /// <summary>
        /// Declares no fields, so on success the caller learns only that the call completed.
        /// </summary>
        public class ClaimGoldenQuestionResponse : ResponseData
        {
        }

        public void ClaimGoldenQuestion(ClaimGoldenQuestionRequest requestData, Action<ClaimGoldenQuestionResponse> Response, Action<string> OnError)
        {
            var url = BaseUrl + "golden_question/claim" + AccessHeader;

            StartCoroutine(Post(url, requestData,
                (rawText, data) =>
                {
                    var response = data.ToObject<ClaimGoldenQuestionResponse>();
                    Response?.Invoke(response);
                }, OnError));
        }

        #endregion

        #endregion
        
        #region Nested type: RequestData

        /// <summary>
        /// Common base of every request type, which lets Post accept any of them. It contributes no
        /// JSON fields; each derived class's JsonProperty attributes alone decide the payload.
        /// </summary>
        public class RequestData
        {
            public RequestData()
            {
            }
        }

        #endregion
    }
}
