/*
 * Runs one networked "golden question" round: a three-reel prize spin, then a timed question whose
 * answer is checked by the API. The host instance (IsHost) calls the API, builds the reels, runs
 * the countdown and decides each phase change. It broadcasts every change with RpcTarget.All, so
 * the host applies its own change through the same [PunRPC] handler that clients use. The usual
 * order is PlayGoldenQuestion, InitGoldenSpin, StartGoldenSpin, spin end, CompleteGoldenSpin,
 * InitGoldenQuestion, StartGoldenQuestion, SubmitAnswer, ValidateGoldenQuestion, then End/Finish
 * and CompleteGoldenQuestion. State lives in GoldenQuestion, GoldenQuestionData, SpinData and
 * Config, and each handler copies it into ReconnectModel so SetGoldenQuestion and
 * SetGoldenSpinData can rebuild a session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using Meldaren.Utility;
using Photon.Pun;
using Photon.Realtime;
using Unity.Services.Core;
using UnityEngine;
using RpcTarget = Photon.Pun.RpcTarget;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Meldaren.Models
{
    public class GoldenQuestionModel : MonoBehaviourPun, IModel
    {
        [Header("Models")] public ApiModel ApiModel;
        public GameRegistrationModel GameRegistrationModel;
        public ReconnectModel ReconnectModel;

        /// <summary>
        /// Symbol counts for reels 0, 1 and 2, indexed by InitGoldenSpin's three-iteration loop, so
        /// the list needs at least three entries; the last symbol of each reel is the result
        /// symbol.
        /// </summary>
        private List<int> SymbolsCount = new() { 32, 45, 60 };

        [Header("Data")] public GoldenQuestionConfig Config;
        public GoldenQuestion GoldenQuestion;
        public GoldenQuestionData GoldenQuestionData;
        public GoldenSpinGameData SpinData;

        public Action OnPricesPulled;
        public Action<bool> OnSendGoldenQuestionResultEvent;
        public Action OnGoldenSpinInitialized;
        public Action OnGoldenSpinStarted;
        public Action OnGoldenSpinEnded;
        public Action OnGoldenSpinCompleted;
        public Action OnReelsPositionUpdated;

        public Action OnGoldenQuestionInitialized;
        public Action OnGoldenQuestionStarted;
        public Action OnGoldenQuestionEnded;
        public Action OnGoldenQuestionCompleted;
        public Action OnGoldenQuestionFinished;

        public Action OnSelectedAnswer;
        public Action<int> OnSyncTimer;
        public Action<int> OnTimeout;

        public Action OnShowReward;

        /// <summary>
        /// Base tween length in seconds; reels 1 and 2 add 0.6 s and 1.2 s, so the reels stop at
        /// 1.2 s, 1.8 s and 2.4 s and the sequence completes at 2.4 s.
        /// </summary>
        private const float REEL_SPIN_TIME = 1.2f;

        private Texture2D logo;

        /// <summary>
        /// Reads through GoldenQuestion with no null check, so it is only valid after a question
        /// has been set and before Reset.
        /// </summary>
        public string GoldenQuestionToken
        {
            get => GoldenQuestion.GoldenQuestionToken;
        }

        /// <summary>
        /// True only once a question exists and its IsGoldenQuestionLoaded flag is set; the host
        /// sets that flag before serialising the question, so clients see it already set.
        /// </summary>
        public bool IsGoldenQuestionSync
        {
            get
            {
                if (GoldenQuestion == null || !GoldenQuestion.IsGoldenQuestionLoaded)
                    return false;
                return true;
            }
        }

        public Texture2D Logo
        {
            get => logo;
        }

        /// <summary>
        /// Reward is filled in by GoldenSpinEnded on a winning spin; the three properties below
        /// read GoldenQuestionData, which Reset sets to null.
        /// </summary>
        public string Reward
        {
            get => GoldenQuestion.Reward;
        }

        public string GetPrizeCode
        {
            get => GoldenQuestionData.PrizeCode;
        }

        public bool PrizeApprovalNeeded
        {
            get => GoldenQuestionData.AdminApprovalRequired;
        }

        public bool IsPrizeClaimed
        {
            get => GoldenQuestionData.IsPrizeClaimed;
        }

        /// <summary>
        /// Three-reel DOTween sequence from GoldenSpinStarted; GoldenSpinEnded completes and kills
        /// it, and Reset kills it without completing.
        /// </summary>
        private Sequence spinSequence;

        /// <summary>
        /// Chooses which instance calls the API, generates reels and runs the countdown; set by
        /// PlayGoldenQuestion or SetGoldenQuestion and cleared by Reset.
        /// </summary>
        private bool IsHost;

        /// <summary>
        /// Handle to the countdown coroutine; StartGoldenQuestion starts it only on the host, so on
        /// other clients it stays null and the stop calls do nothing.
        /// </summary>
        private Coroutine questionTimerCoroutine;

        public bool IsPlayedGoldenQuestion;

        #region Models

        /// <summary>
        /// Has no async setup, so it reports completion at once and never calls OnInitFailed.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Host entry point. It records in ReconnectModel that the round was played before the
        /// request is sent, so a reconnect knows even if the call fails. On success it broadcasts
        /// the config, then the question, then a success flag, in that order; on failure only the
        /// false result is broadcast. Each broadcast step is skipped when isHost is false.
        /// </summary>
        public void PlayGoldenQuestion(bool isHost, string sessionToken, Action OnSuccess, Action<string> OnFailed)
        {
            GoldenQuestionData = new GoldenQuestionData();

            IsHost = isHost;
            IsPlayedGoldenQuestion = true;
            ReconnectModel.SetPlayedGoldenQuestion(IsPlayedGoldenQuestion);

            var request = new ApiModel.PlayGoldenQuestionRequest()
            {
                SessionToken = sessionToken,
                Region = GameRegistrationModel.User.CountryCode
            };

            ApiModel.PlayGoldenQuestion(request, response =>
            {
                GoldenQuestion = response.goldenQuestion;
                SetGoldenQuestionConfig();
                SetGoldenQuestionData();
                SendGoldenQuestionResult(true);
                OnSuccess?.Invoke();
            }, error =>
            {
                SendGoldenQuestionResult(false);
                OnFailed?.Invoke(error);
            });
        }

        /// <summary>
        /// Rebuild path used to restore a saved session. OnSuccess is stored as OnPricesPulled, so
        /// it fires only after every symbol image has loaded. When goldenQuestion is null nothing
        /// else happens and OnSuccess is never called.
        /// </summary>
        public void SetGoldenQuestion(GoldenQuestion goldenQuestion, string config, bool isHost, bool isPlayedGoldenQuestion, Action OnSuccess)
        {
            Log("SetGoldenQuestion");
            OnPricesPulled = OnSuccess;
            IsHost = isHost;
            IsPlayedGoldenQuestion = isPlayedGoldenQuestion;
            GoldenQuestion = goldenQuestion;
            if (goldenQuestion != null)
            {
                GoldenQuestionData = new GoldenQuestionData();
                // Same win bookkeeping as OnSetGoldenQuestionData: WinPriceId is copied from the
                // prize details only when Result is true.
                var isWinResult = GoldenQuestion.Result;
                GoldenQuestionData.GoldenSpinWinResult = isWinResult;
                if (isWinResult)
                {
                    GoldenQuestionData.WinPriceId = GoldenQuestion.PrizeDetails.PrizeCodeId;
                }

                GetGoldenQuestionConfig(config);
            }
        }

        /// <summary>
        /// The host re-reads the global config and republishes it. A client prefers the config
        /// already stored in the room properties and falls back to the passed string only when that
        /// property is missing or empty. Both paths then start the symbol image and logo downloads.
        /// </summary>
        private void GetGoldenQuestionConfig(string goldenConfig)
        {
            if (IsHost)
            {
                Config = GlobalConfigModel.GlobalConfig.GoldenQuestionConfig;
                // Stored as a room property rather than sent as an RPC, so players who join later
                // can still read it from the room.
                SetPhotonRoomCustomProperties(PhotonData.goldenQuestionConfig, JsonConvert.SerializeObject(Config));
            }
            else
            {
                string customProperties = (string)GetPhotonRoomCustomProperties(PhotonData.goldenQuestionConfig);
                if (!string.IsNullOrEmpty(customProperties))
                {
                    Config = JsonConvert.DeserializeObject<GoldenQuestionConfig>(customProperties);
                }
                else
                {
                    Config = JsonConvert.DeserializeObject<GoldenQuestionConfig>(goldenConfig);
                }
            }

            SetGoldenPriceData();
            PullLogo();
        }

        /// <summary>
        /// Only the host broadcasts the success flag; on other instances this does nothing.
        /// </summary>
        private void SendGoldenQuestionResult(bool result)
        {
            Log($"SendGoldenQuestionResult: GoldenQuestion");
            if (IsHost)
            {
                photonView.RPC("OnSendGoldenQuestionResult", RpcTarget.All, result);
            }
        }

        [PunRPC]
        private void OnSendGoldenQuestionResult(bool result)
        {
            Log($"OnSendGoldenQuestionResult: GoldenQuestion {result}");
            OnSendGoldenQuestionResultEvent?.Invoke(result);
        }

        /// <summary>
        /// The host marks the question loaded and sends the whole object. Every receiver, the host
        /// included, then replaces GoldenQuestion with the deserialised copy.
        /// </summary>
        private void SetGoldenQuestionData()
        {
            Log($"SetGoldenQuestionData: GoldenQuestion");
            if (IsHost)
            {
                GoldenQuestion.IsGoldenQuestionLoaded = true;
                photonView.RPC("OnSetGoldenQuestionData", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestion));
            }
        }

        [PunRPC]
        private void OnSetGoldenQuestionData(string goldenQuestiondata)
        {
            Log("OnSetGoldenQuestionData: GoldenQuestion");
            GoldenQuestion = JsonConvert.DeserializeObject<GoldenQuestion>(goldenQuestiondata);
            ReconnectModel?.SetGoldenQuestion(GoldenQuestion);
            
            // Rebuilds GoldenQuestionData from scratch, dropping any earlier data, and derives the
            // win flag and the prize id the same way as SetGoldenQuestion.
            GoldenQuestionData = new GoldenQuestionData();
            var isWinResult = GoldenQuestion.Result;
            GoldenQuestionData.GoldenSpinWinResult = isWinResult;
            if (isWinResult)
            {
                GoldenQuestionData.WinPriceId = GoldenQuestion.PrizeDetails.PrizeCodeId;
            }
        }

        #endregion

        #region Host Methods

        /// <summary>
        /// Host half of config sync. The handler below runs on every client, and each receiver
        /// writes the same config string into the room properties before parsing it.
        /// </summary>
        private void SetGoldenQuestionConfig()
        {
            if (IsHost)
            {
                Config = GlobalConfigModel.GlobalConfig.GoldenQuestionConfig;
                photonView.RPC("OnSetGoldenQuestionConfig", RpcTarget.All, JsonConvert.SerializeObject(Config));
            }
        }

        [PunRPC]
        private void OnSetGoldenQuestionConfig(string config)
        {
            SetPhotonRoomCustomProperties(PhotonData.goldenQuestionConfig, config);
            Config = JsonConvert.DeserializeObject<GoldenQuestionConfig>(config);
            SetGoldenPriceData();
            PullLogo();
        }

        /// <summary>
        /// Starts one download per symbol, and each callback writes its texture into that symbol
        /// object. A polling coroutine then waits until every image is present before firing
        /// OnPricesPulled.
        /// </summary>
        private void SetGoldenPriceData()
        {
            if (Config != null)
            {
                foreach (var symbol in Config.Symbols)
                {
                    StartCoroutine(ExtenssionMethods.GetRemoteTexture(symbol.Url, Image => symbol.Image = Image));
                }

                StartCoroutine("CheckForImagesLoaded");
            }
        }

        /// <summary>
        /// Polls once a second by starting a fresh copy of itself by name instead of looping. It
        /// fires OnPricesPulled only when all symbols have an Image, and with an empty symbol list
        /// it fires after one second. While any image stays null it keeps polling until Reset calls
        /// StopAllCoroutines.
        /// </summary>
        private IEnumerator CheckForImagesLoaded()
        {
            yield return new WaitForSeconds(1);
            if (Config.Symbols.All(s => s.Image != null))
            {
                OnPricesPulled?.Invoke();
            }
            else
            {
                StartCoroutine("CheckForImagesLoaded");
            }
        }

        /// <summary>
        /// logo is replaced only by a successful download; a failed or missing logo leaves the
        /// previous texture in place.
        /// </summary>
        public void PullLogo()
        {
            if (Config != null)
            {
                if (Config.LogoUrl != null)
                    StartCoroutine(ExtenssionMethods.GetRemoteTexture(Config.LogoUrl, (Image) =>
                    {
                        if (Image != null)
                        {
                            logo = Image;
                        }
                        else
                            Debug.Log("Golden Question Logo - loading failed!");
                    }));
                else
                    Debug.Log("Golden Question Logo not available");
            }
        }

        /// <summary>
        /// Host only. It builds three reels of 32, 45 and 60 symbols, each ending with the reward
        /// symbol, and broadcasts them. Clients never generate reels; they take the host's layout
        /// from GoldenSpinInitComplete.
        /// </summary>
        public void InitGoldenSpin()
        {
            Log("InitGoldenSpin: GoldenQuestion " + IsHost.ToString());

            if (IsHost)
            {
                GoldenSpinGameData data = new GoldenSpinGameData();
                data.Reels = new List<GoldenSpinReel>();
                for (int i = 0; i < 3; i++)
                {
                    // GetReward is evaluated once per reel, so all three reels end on the same
                    // symbol. If it returns null, GenerateReel fills every slot at random.
                    data.Reels.Add(GenerateReel(SymbolsCount[i], GetReward()));
                }

                SpinData = data;

                photonView.RPC("GoldenSpinInitComplete", RpcTarget.All, JsonConvert.SerializeObject(SpinData));
            }
        }

        /// <summary>
        /// Returns the first symbol whose PrizeTypeId equals GoldenQuestionData.GetWinPrice, or
        /// null when none matches.
        /// </summary>
        public GoldenSpinSymbol GetReward()
        {
            return Config.Symbols.Find(s => s.PrizeTypeId == GoldenQuestionData.GetWinPrice);
        }

        private GoldenSpinSymbol GetRandomSymbol()
        {
            // The int overload of Random.Range excludes its maximum, so every index from 0 to
            // Count-1 is equally likely.
            return Config.Symbols[UnityEngine.Random.Range(0, Config.Symbols.Count)];
        }

        /// <summary>
        /// Every reel starts at NormalisedPosition 1. With symbolsCount 32, indices 0–30 are random
        /// and index 31 is resultSymbol when one is given; otherwise index 31 is random as well.
        /// </summary>
        private GoldenSpinReel GenerateReel(int symbolsCount, GoldenSpinSymbol resultSymbol = null)
        {
            var reel = new GoldenSpinReel();
            reel.NormalisedPosition = 1;

            var symbols = new List<GoldenSpinSymbol>();

            for (int i = 0; i < symbolsCount; i++)
            {
                if (i == (symbolsCount - 1) && resultSymbol != null)
                {
                    symbols.Add(resultSymbol);
                }
                else
                {
                    var symbol = GetRandomSymbol();
                    symbols.Add(symbol);
                }
            }

            reel.Symbols = symbols;

            return reel;
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Replaces SpinData with the host's layout. It then re-attaches each symbol's texture by
        /// matching Id against the local Config.Symbols, whose images were loaded by
        /// SetGoldenPriceData, and it reads exactly three reels.
        /// </summary>
        [PunRPC]
        public void GoldenSpinInitComplete(string data)
        {
            Log("GoldenSpinInitCompleted: GoldenQuestion " + data);
            SpinData = JsonConvert.DeserializeObject<GoldenSpinGameData>(data);
            for (int i = 0; i < 3; i++)
            {
                foreach (GoldenSpinSymbol symbol in SpinData.Reels[i].Symbols)
                {
                    var img = Config.Symbols.Find(x => x.Id == symbol.Id).Image;
                    if (img != null)
                    {
                        symbol.Image = img;
                    }
                }
            }
            ReconnectModel?.SetGoldenSpinGameData(SpinData);
            OnGoldenSpinInitialized?.Invoke();
        }

        /// <summary>
        /// Restore counterpart of GoldenSpinInitComplete: it attaches the same textures but sends
        /// no RPC and fires no event.
        /// </summary>
        public void SetGoldenSpinData(GoldenSpinGameData spinData)
        {
            SpinData = spinData;
            for (int i = 0; i < 3; i++)
            {
                foreach (GoldenSpinSymbol symbol in SpinData.Reels[i].Symbols)
                {
                    var img = Config.Symbols.Find(x => x.Id == symbol.Id).Image;
                    if (img != null)
                    {
                        symbol.Image = img;
                    }
                }
            }
        }

        /// <summary>
        /// Not host-gated, so any player can start the spin. The SpinStarted guard only blocks a
        /// second start on an instance that has already begun spinning.
        /// </summary>
        public void StartGoldenSpin()
        {
            if (SpinData.SpinStarted)
                return;
            Log("StartGoldenSpin: GoldenQuestion");
            photonView.RPC("SpinnedGoldenSpin", RpcTarget.All);
        }

        [PunRPC]
        public void SpinnedGoldenSpin()
        {
            Log("SpinnedGoldenSpin: GoldenQuestion");
            GoldenSpinStarted();
        }

        /// <summary>
        /// Tweens each reel from its current NormalisedPosition to its NormalisedStopPosition.
        /// Append followed by two Joins makes all three reels start together and stop one after
        /// another. OnUpdate lets views redraw every frame, and only the host's OnComplete calls
        /// EndGoldenSpin, so the reveal is broadcast once.
        /// </summary>
        public void GoldenSpinStarted()
        {
            SpinData.SpinStarted = true;
            spinSequence = DOTween.Sequence();

            var ease = Ease.InOutCubic;

            spinSequence.Append(DOTween.To(() => SpinData.Reels[0].NormalisedPosition,
                    x => SpinData.Reels[0].NormalisedPosition = x,
                    SpinData.Reels[0].NormalisedStopPosition, REEL_SPIN_TIME)
                .SetEase(ease));

            spinSequence.Join(DOTween.To(() => SpinData.Reels[1].NormalisedPosition,
                    x => SpinData.Reels[1].NormalisedPosition = x,
                    SpinData.Reels[1].NormalisedStopPosition, REEL_SPIN_TIME + 0.6f)
                .SetEase(ease));

            spinSequence.Join(DOTween.To(() => SpinData.Reels[2].NormalisedPosition,
                    x => SpinData.Reels[2].NormalisedPosition = x,
                    SpinData.Reels[2].NormalisedStopPosition, REEL_SPIN_TIME + 1.2f)
                .SetEase(ease));

            spinSequence.OnUpdate(() => { OnReelsPositionUpdated?.Invoke(); });
            spinSequence.OnComplete(() =>
            {
                if (IsHost)
                {
                    EndGoldenSpin();
                }
            });

            ReconnectModel?.SetGoldenSpinGameData(SpinData);
            OnGoldenSpinStarted?.Invoke();
        }

        /// <summary>
        /// Sets IsResultRevealed locally before the broadcast; the handler sets it again on every
        /// receiver.
        /// </summary>
        public void EndGoldenSpin()
        {
            Log("EndGoldenSpin: GoldenQuestion");
            SpinData.IsResultRevealed = true;
            photonView.RPC("GoldenSpinEnded", RpcTarget.All);
        }

        [PunRPC]
        public void GoldenSpinEnded()
        {
            Log("GoldenSpinEnded: GoldenQuestion");
            SpinData.IsResultRevealed = true;
            if (GoldenQuestionData.GoldenSpinWinResult)
            {
                GoldenQuestion.Reward = GetReward().Name;
                ReconnectModel?.SetGoldenQuestion(GoldenQuestion);
            }
            spinSequence?.Kill(true);
            OnReelsPositionUpdated?.Invoke();
            ReconnectModel?.SetGoldenSpinGameData(SpinData);
            OnGoldenSpinEnded?.Invoke();
        }

        public void CompleteGoldenSpin()
        {
            Log("CompleteGoldenSpin: GoldenQuestion");
            if (IsHost)
            {
                photonView.RPC("GoldenSpinCompleted", RpcTarget.All);
            }
        }

        /// <summary>
        /// Clearing SpinData, and the ReconnectModel copy with it, stops a reconnect from restoring
        /// a finished spin.
        /// </summary>
        [PunRPC]
        public void GoldenSpinCompleted()
        {
            Log("GoldenSpinCompleted: GoldenQuestion");
            SpinData = null;
            ReconnectModel?.SetGoldenSpinGameData(SpinData);
            OnGoldenSpinCompleted?.Invoke();
        }

        /// <summary>
        /// Host only. It copies the question and its TimeAllowed into GoldenQuestionData;
        /// TimeAllowed becomes the countdown start in seconds, and the data is broadcast.
        /// </summary>
        public void InitGoldenQuestion()
        {
            Log("InitGoldenQuestion: GoldenQuestion");
            if (IsHost)
            {
                GoldenQuestionData.Question = GoldenQuestion.GoldenQuestionData;
                GoldenQuestionData.Timer = GoldenQuestion.GoldenQuestionData.TimeAllowed;
                photonView.RPC("GoldenQuestionInitComplete", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestionData));
            }
        }

        [PunRPC]
        public void GoldenQuestionInitComplete(string data)
        {
            Log("GoldenQuestionInitComplete: GoldenQuestion " + data);
            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(data);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            ReconnectModel?.SetGoldenQuestionTimer(GoldenQuestionData.Timer);
            OnGoldenQuestionInitialized?.Invoke();
        }

        public void SetGoldenQuestionData(GoldenQuestionData goldenQuestionData)
        {
            Log("SetGoldenQuestionData");
            GoldenQuestionData = goldenQuestionData;
        }

        /// <summary>
        /// Passes null when the question has no image URL; otherwise it passes on whatever texture
        /// the download returns.
        /// </summary>
        public void GetQuestionImage(Action<Texture2D> OnResult)
        {
            if (!String.IsNullOrEmpty(GoldenQuestionData.Question.ImageURL))
            {
                StartCoroutine(ExtenssionMethods.GetRemoteTexture(GoldenQuestionData.Question.ImageURL,
                    questionImage => { OnResult?.Invoke(questionImage); }));
            }
            else
            {
                OnResult?.Invoke(null);
            }
        }

        /// <summary>
        /// Host only. On the first call it records the start time in Unix seconds and sets the
        /// started flag. On a later call it subtracts the whole time since that start from Timer,
        /// clamped at 0. For example, Timestamp 1000, now 1012 and Timer 30 give Timer 18; with
        /// Timer 10 the result is 0. The countdown then restarts and the data is broadcast.
        /// </summary>
        public void StartGoldenQuestion()
        {
            if (IsHost)
            {
                Log("StartGoldenQuestion");
                if (GoldenQuestionData.IsGoldenQuestionStarted)
                {
                    long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    int timediff = (int)(timestamp - GoldenQuestionData.Timestamp);
                    int updatedTime = GoldenQuestionData.Timer - timediff < 0 ? 0 : GoldenQuestionData.Timer - timediff;
                    GoldenQuestionData.Timer = updatedTime;
                    Debug.Log($"Starting Time Stamp : {GoldenQuestionData.Timestamp}, Current Time Stamp : {timestamp}," +
                        $" Difference : {timediff}, Updated Time : {GoldenQuestionData.Timer}");
                }
                else
                {
                    GoldenQuestionData.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    GoldenQuestionData.IsGoldenQuestionStarted = true;
                }
                // The countdown runs only on the host; other players follow it through SyncTimer.
                questionTimerCoroutine = StartCoroutine(QuestionTimer());
                photonView.RPC("GoldenQuestionStarted", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestionData));
            }
        }

        [PunRPC]
        public void GoldenQuestionStarted(string jsonData)
        {
            Log("GoldenQuestionStarted " + jsonData);
            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(jsonData);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            OnGoldenQuestionStarted?.Invoke();
        }

        public void StopQuestionTimer()
        {
            if (IsHost)
            {
                Log("StopQuestionTimer");
                if (questionTimerCoroutine != null)
                {
                    StopCoroutine(questionTimerCoroutine);
                    questionTimerCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Every second it decrements Timer and broadcasts the new value; Timer 3 sends 2, 1 and 0,
        /// then a timeout about 3 s later. If Timer is already 0 the loop is skipped and the
        /// timeout is sent at once.
        /// </summary>
        private IEnumerator QuestionTimer()
        {
            while (GoldenQuestionData.Timer > 0)
            {
                yield return new WaitForSeconds(1);
                GoldenQuestionData.Timer--;
                photonView.RPC("SyncTimer", RpcTarget.All, GoldenQuestionData.Timer);
            }

            if (IsHost)
            {
                GoldenQuestionData.IsGoldenQuestionFinish = true;
                photonView.RPC("GoldenQuestionTimeout", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestionData));
            }
        }

        /// <summary>
        /// Each receiver also writes the remaining seconds to a room property, so the value is
        /// still there for players who join later.
        /// </summary>
        [PunRPC]
        public void SyncTimer(int timer)
        {
            GoldenQuestionData.Timer = timer;
            SetPhotonRoomCustomProperties(PhotonData.goldenQuestionTimer, timer);
            ReconnectModel?.SetGoldenQuestionTimer(GoldenQuestionData.Timer);
            OnSyncTimer?.Invoke(GoldenQuestionData.Timer);
        }

        /// <summary>
        /// Stops the host's countdown if it is still running. Receivers then take the host's data
        /// with IsGoldenQuestionFinish set and report 0 seconds left.
        /// </summary>
        [PunRPC]
        public void GoldenQuestionTimeout(string jsonData)
        {
            if (questionTimerCoroutine != null)
            {
                StopCoroutine(questionTimerCoroutine);
                questionTimerCoroutine = null;
            }

            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(jsonData);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);

            Log("GoldenQuestionTimeout");
            OnTimeout?.Invoke(0);
        }

        /// <summary>
        /// Ignored once an answer exists or time has run out. It is not host-gated, so the
        /// answering player's whole GoldenQuestionData, including the answer, is sent to everyone.
        /// Stopping the countdown here only has an effect on the instance that started it.
        /// </summary>
        public void SubmitAnswer(string answer)
        {
            if (GoldenQuestionData.IsAnswerSelected)
                return;
            if (GoldenQuestionData.Timer <= 0)
                return;
            Log("SubmitAnswer: GoldenQuestion");
            if (questionTimerCoroutine != null)
            {
                StopCoroutine(questionTimerCoroutine);
                questionTimerCoroutine = null;
            }

            GoldenQuestionData.IsAnswerSelected = true;
            GoldenQuestionData.Question.SelectedAnswer = answer;

            photonView.RPC("OnSubmitedAnswer", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestionData));
        }

        [PunRPC]
        public void OnSubmitedAnswer(string jsonData)
        {
            Log("OnSubmitedAnswer: GoldenQuestion " + jsonData);
            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(jsonData);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            OnSelectedAnswer?.Invoke();
        }

        /// <summary>
        /// Host only, and skipped once IsAnswerValidated is set. It sends the token, region and
        /// selected answer. On success it copies the verdict, the correct answer and the approval
        /// flag, and overwrites PrizeCode only when the response has one, then broadcasts the end.
        /// On an API error it skips straight to finishing the question.
        /// </summary>
        public void ValidateGoldenQuestion()
        {
            if (IsHost)
            {
                if (!GoldenQuestionData.IsAnswerValidated)
                {
                    var request = new ApiModel.ValidateGoldenQuestionRequest()
                    {
                        GoldenQuestionToken = GoldenQuestion.GoldenQuestionToken,
                        Region = GameRegistrationModel.User.CountryCode,
                        Answer = GoldenQuestionData.Question.SelectedAnswer
                    };

                    ApiModel.ValidateGoldenQuestion(request, response =>
                    {
                        GoldenQuestionData.IsAnswerValidated = true;
                        GoldenQuestionData.IsAnswerCorrect = response.IsAnswerCorrect;
                        GoldenQuestionData.Question.CorrectAnswer = response.CorrectAnswer;
                        GoldenQuestionData.AdminApprovalRequired = response.AdminApprovalRequired;
                        if (!String.IsNullOrEmpty(response.PrizeCode))
                        {
                            GoldenQuestionData.PrizeCode = response.PrizeCode;
                        }

                        EndGoldenQuestion();
                    }, error =>
                    {
                        Debug.Log(error);
                        FinishGoldenQuestion();
                    });
                }
            }
        }

        /// <summary>
        /// Broadcasts the whole data object, so every client gets the validation result along with
        /// the end event.
        /// </summary>
        public void EndGoldenQuestion()
        {
            Log("EndGoldenQuestion: GoldenQuestion");
            if (IsHost)
            {
                photonView.RPC("GoldenQuestionEnded", RpcTarget.All,
                    JsonConvert.SerializeObject(GoldenQuestionData));
            }
        }

        [PunRPC]
        public void GoldenQuestionEnded(string jsonData)
        {
            Log("GoldenQuestionCompleted: GoldenQuestion");
            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(jsonData);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            OnGoldenQuestionEnded?.Invoke();
        }

        /// <summary>
        /// Host only; the handler carries no data and only raises OnGoldenQuestionCompleted.
        /// </summary>
        public void CompleteGoldenQuestion()
        {
            Log("CompleteGoldenQuestion: GoldenQuestion");
            if (IsHost)
            {
                photonView.RPC("GoldenQuestionCompleted", RpcTarget.All);
            }
        }

        [PunRPC]
        public void GoldenQuestionCompleted()
        {
            Log("GoldenQuestionCompleted: GoldenQuestion");
            OnGoldenQuestionCompleted?.Invoke();
        }

        /// <summary>
        /// Not host-gated; it sets the finish flag locally and sends the whole data object to
        /// everyone.
        /// </summary>
        public void FinishGoldenQuestion()
        {
            GoldenQuestionData.IsGoldenQuestionFinish = true;
            photonView.RPC("GoldenQuestionFinished", RpcTarget.All, JsonConvert.SerializeObject(GoldenQuestionData));
        }

        [PunRPC]
        public void GoldenQuestionFinished(string jsonData)
        {
            Log("GoldenQuestionFinished: GoldenQuestion");
            GoldenQuestionData = JsonConvert.DeserializeObject<GoldenQuestionData>(jsonData);
            ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            OnGoldenQuestionFinished?.Invoke();
        }

        /// <summary>
        /// Sends a one-key table; Photon merges it into the room's existing properties, so other
        /// keys are kept. This needs an active room.
        /// </summary>
        private void SetPhotonRoomCustomProperties(string key, object value)
        {
            Hashtable table = new Hashtable();
            table.Add(key, value);
            PhotonNetwork.CurrentRoom.SetCustomProperties(table);
        }

        /// <summary>
        /// Returns null outside a room or when the key is absent, and callers treat that as "not
        /// set".
        /// </summary>
        private object GetPhotonRoomCustomProperties(string key)
        {
            if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(key))
            {
                return PhotonNetwork.CurrentRoom.CustomProperties[key];
            }
            return null;
        }

        /// <summary>
        /// Host only and not broadcast: the claim is stored locally and in ReconnectModel.
        /// </summary>
        public void ClaimedPrize()
        {
            if (IsHost)
            {
                GoldenQuestionData.IsPrizeClaimed = true;
                ReconnectModel?.SetGoldenQuestionData(GoldenQuestionData);
            }
        }

        #endregion

        /// <summary>
        /// Kill(false) stops the spin where it is without jumping to the end. StopAllCoroutines
        /// ends the countdown, image polling and downloads. Clearing OnPricesPulled keeps a later
        /// load from calling an old callback; Config, logo and the other event handlers are kept.
        /// </summary>
        public void Reset()
        {
            spinSequence?.Kill(false);
            IsHost = false;
            GoldenQuestion = null;
            GoldenQuestionData = null;
            SpinData = null;
            IsPlayedGoldenQuestion = false;
            StopAllCoroutines();
            OnPricesPulled = null;
        }

        private void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
