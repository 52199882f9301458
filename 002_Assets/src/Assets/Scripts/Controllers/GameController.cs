/*
 * Acts as the entry point through which game flow, questions, assists, boards, scoring and saving
 * reach GameModel, QuestionsModel and the dice. Most methods forward straight to GameModel. The
 * ones with extra logic chain callbacks (creating a game, then registering it for the user), reset
 * the dice result after turn or round transitions, clear the local save and reconnect data
 * together, and validate user and game identifiers before a per-round save. It also answers a
 * server outage reported by ApiModel with a retry alert, and kills all DOTween tweens when the
 * application quits.
 */
using Meldaren.Data;
using Meldaren.Models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace Meldaren.Controllers
{
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Model and controller references are assigned in the Inspector and used directly by the
        /// methods below.
        /// </summary>
        public GameModel GameModel;
        public DiceController DiceController;
        public QuestionsModel QuestionsModel;
        public GameRegistrationModel GameRegistrationModel;
        public PhotonModel PhotonModel;
        public ReconnectModel ReconnectModel;
        public SettingsModel SettingsModel;
        public ApiModel ApiModel;
        public VoiceModel VoiceModel;

        /// <summary>
        /// ApiModel's outage event drives the retry alert further down, and both subscriptions are
        /// removed in OnDestroy.
        /// </summary>
        private void Start()
        {
            ApiModel.OnServerOutageDetected += ServerOutageDetected;
            PhotonModel.TurnTimeOutEvent += OnTimeout;
        }

        void OnTimeout()
        {
        }

        private void OnDestroy()
        {
            ApiModel.OnServerOutageDetected -= ServerOutageDetected;
            PhotonModel.TurnTimeOutEvent -= OnTimeout;
        }

        /// <summary>
        /// These properties read through GameModel, and IsSelectedRingQuestion also needs GameData
        /// and its CurrentPlayer to be set.
        /// </summary>
        public bool IsSelectedRingQuestion => GameModel.GameData.CurrentPlayer.IsSelectedRingQuestion;
        /// <summary>
        /// IsGameSaved calls GameModel.IsGameSaved() on every read rather than caching the result.
        /// </summary>
        public bool IsGameSaved => GameModel.IsGameSaved();
        public bool IsRingCategory => GameModel.IsRingCategory;
        public int TotalTurnTime => GameModel.TotalTurnTime;
        public int TurnTime => GameModel.TurnTime;
        public TurnTime.Type TurnTimeType => GameModel.TurnTimeType;
        public bool IsTurnTimeRunning => GameModel.IsTurnTimeRunning;
        public CategoryData CurrentCategory => GameModel.CurrentCategory;
        public int CollectedPoints => GameModel.CollectedPoints;

        public void CreateNewGame(Data.GameData gameData, string hostState, string roomName, string hostPlayerId, Action onComplete, Action<AlertData> onError)
        {
            // The steps run in order: the model creates the game, then reconnect data is recorded
            // with the host state, room name and host player id, then the game is added for the
            // signed-in user. onComplete and onError are reached only from that last step.
            GameModel.CreateNewGame(gameData, () =>
            {
                ReconnectController.Instance.InitReconnectData(hostState, roomName, hostPlayerId);
                GameModel.AddNewGame(GameRegistrationModel.User, () =>
                {
                    onComplete?.Invoke();
                }, (data) =>
                {
                    onError?.Invoke(data);
                });
            });
        }

        public void JoinNewGame(Data.GameData gameData)
        {
            GameModel.JoinNewGame(gameData);
        }

        public void ShufflePlayers(Action<List<Player>> OnSuccess)
        {
            GameModel.ShufflePlayers(OnSuccess);
        }

        public void SetShufflePlayers(List<Player> players)
        {
            GameModel.SetShufflePlayers(players);
        }

        public void LoadQuestions(Action OnSuccess, Action<string> OnFailed)
        {
            // QuestionsModel.LoadQuestions runs as a coroutine on this component, so loading stops
            // if this object is destroyed or deactivated. Sequential questions are sorted before
            // OnSuccess, so callers see them in order.
            StartCoroutine(QuestionsModel.LoadQuestions(GameModel.GameData, GameRegistrationModel.User, () =>
            {
                QuestionsModel.SortSequentialQuestions(GameModel.GameData);
                OnSuccess?.Invoke();
            }, (error) =>
            {
                // Failures reach the caller before they are logged as errors.
                OnFailed?.Invoke(error);
                Debug.LogError(error);
            }));
        }
        
        public void LoadFinalRoundQuestions(Action OnSuccess, Action<string> OnFailed)
        {
            // Unlike LoadQuestions, this is called directly rather than as a coroutine, and no
            // sorting follows.
            QuestionsModel.LoadFinalRoundQuestions(GameModel.GameData, GameRegistrationModel.User, () =>
            {
                OnSuccess?.Invoke();
            }, (error) =>
            {
                OnFailed?.Invoke(error);
                Debug.LogError(error);
            });
        }

        public void StartNewGame(Dictionary<int, string> remotePlayers)
        {
            // Remote players are handed to the reconnect controller before the model starts the
            // game.
            ReconnectController.Instance.SetReconnectPlayers(remotePlayers);
            GameModel.StartNewGame();
        }

        public void StartNewRound()
        {
            GameModel.StartNewRound();
        }

        public void StartNewTurn()
        {
            GameModel.StartNewTurn();
        }

        public void SetCurrentPlayer(Player player)
        {
            GameModel.SetCurrentPlayer(player);
        }

        public void SetStartNewRoundEvent(Player player, bool isFinalRound)
        {
            // The dice result is cleared after the model has set up the round.
            GameModel.SetStartNewRoundEvent(player, isFinalRound);
            DiceController.ResetDiceResult();
        }

        public void SetupPlayer()
        {
            GameModel.SetupPlayer();
        }

        public void SyncPlayer(Player player)
        {
            GameModel.SyncPlayer(player);
        }

        public void SyncPlayers(List<Player> players, int currentPlayerId)
        {
            GameModel.SyncPlayers(players, currentPlayerId);
        }

        public void SelectCategory(CategoryData category)
        {
            GameModel.SelectCategory(category);
        }

        public void SelectRingCategory(CategoryData category, string ringColor)
        {
            GameModel.SelectRingCategory(category, ringColor);
        }
        
        public void SetAutoRingCategory(CategoryData category, string ringColor)
        {
            // SetAutoRingCategory passes the same category and colour pair as SelectRingCategory,
            // but to a separate model method.
            GameModel.SetAutoRingCategory(category, ringColor);
        }
        
        public void SetFinalRound(bool isFinalRound) 
        {
            GameModel.SetFinalRound(isFinalRound);
        }
        
        public void ReconnectFinalRound()
        {
            GameModel.ReconnectFinalRound();
        }

        public void SelectRandomCategory(CategoryData category)
        {
            GameModel.SelectRandomCategory(category);
        }

        public void GameOver()
        {
            GameModel.GameCompleted();
        }
        
        public void GetRandomCategory()
        {
            GameModel.GetRandomCategory();
        }

        public CategoryData GetCategory(int categoryId)
        {
            return GameModel.GetCategory(categoryId);
        }

        public void FinishGame()
        {
            GameModel.FinishGame();
        }

        public void ResetSelectedCategory()
        {
            GameModel.ResetSelectedCategory();
        }

        public void AnswerQuestion(string givenAnswer)
        {
            GameModel.AnswerQuestion(givenAnswer);
        }

        public void ChooseQuestion()
        {
            GameModel.ChooseQuestion();
        }

        public void AskQuestion(string question)
        {
            GameModel.AskQuestion(question);
        }

        public void CompleteQuestion()
        {
            GameModel.CompleteQuestion();
        }

        public void TimeOutCurrentQuestion()
        {
            GameModel.TimeOutCurrentQuestion();
        }

        public void TurnEnd()
        {
            // Both TurnEnd overloads clear the dice result only after the model has ended the
            // turn.
            GameModel.TurnEnd();
            DiceController.ResetDiceResult();
        }

        public void TurnEnd(int finalRoundId)
        {
            GameModel.TurnEnd(finalRoundId);
            DiceController.ResetDiceResult();
        }

        public void ResetTurnEndedGuard()
        {
            GameModel.ResetTurnEndedGuard();
        }

        public void ContinueTurn()
        {
            // A continued turn also starts from a cleared dice result.
            GameModel.ContinueTurn();
            Debug.Log($"Continue Turn");
            DiceController.ResetDiceResult();
        }

        /// <summary>
        /// Rings are recorded against a player by user id and colour.
        /// </summary>
        public void AddRingCollected(int userId, string ringColor)
        {
            GameModel.AddRingCollected(userId, ringColor);
        }

        public void SetTurnTimer()
        {
            GameModel.SetTurnTimer();
        }

        public void StartTurnTimer()
        {
            GameModel.StartTurnTimer();
        }

        public void StopTurnTimer()
        {
            GameModel.StopTurnTimer();
        }

        public void GameTimeOut()
        {
            // The turn is ended, and the dice reset, before the model handles the game timeout.
            TurnEnd();
            GameModel.GameTimeOut();
        }

        public void GoToRingQuestions()
        {
            GameModel.GoToRingQuestions();
        }

        public void AddRewardedAssists(int amount, Action OnSuccess)
        {
            // OnSuccess is passed through to the model, which decides when to call it.
            GameModel.AddRewardedAssists(amount, OnSuccess);
        }

        public void LossAllAssists()
        {
            GameModel.LossAllAssists();
        }

        public void SetPreQuestionBoost()
        {
            GameModel.SetPreQuestionBoost();
        }

        public void AssistExtraTime()
        {
            GameModel.AssistExtraTime();
        }

        public void UpdateExtraTimeAssist()
        {
            GameModel.UpdateExtraTimeAssist();
        }

        public void AssistSkip()
        {
            GameModel.AssistSkip();
        }

        public void UpdateSkipAssist()
        {
            GameModel.UpdateSkipAssist();
        }

        public void AssistFiftyFifty()
        {
            GameModel.AssistFiftyFifty();
        }

        public void UpdateFiftyFiftyAssist()
        {
            GameModel.UpdateFiftyFiftyAssist();
        }

        public bool IsBoardAssign()
        {
            return GameModel.IsBoardAssign();
        }

        public void SelectBoardType(Board.Type board)
        {
            GameModel.SelectBoardType(board);
        }

        public void SetBoardPlayerMovement(bool value)
        {
            GameModel.SetBoardPlayerMovement(value);
        }

        public void VirtualBoardIndex(int index)
        {
            GameModel.VirtualBoardIndex(index);
        }

        public void StartFinalRound()
        {
            GameModel.StartFinalRound();
        }

        public void AddFinalRoundCompletionPoints()
        {
            GameModel.AddFinalRoundCompletionPoints();
        }

        public void AddPoints(int amount)
        {
            GameModel.AddPoints(amount);
        }

        public void SaveGameToServer(Action OnComplete, Action<AlertData> OnError)
        {
            if (GameRegistrationModel.User != null)
            {
                // On a successful server save, the local save and reconnect data are deleted
                // before OnComplete runs, and OnError is passed straight to the model.
                GameModel.SaveGame(GameRegistrationModel.User, ReconnectModel.HostPlayerId, () =>
                {
                    DeleteGameSave();
                    OnComplete?.Invoke();
                }, OnError);
            }
            else
            {
                // With no signed-in user nothing is sent, and the local save and reconnect data
                // are simply discarded.
                DeleteGameSave();
            }
        }

        public void SaveGameDetailsToServer(Action OnComplete, Action<AlertData> OnError)
        {
            if (GameRegistrationModel.User != null)
            {
                // Differs from SaveGameToServer in keeping the local save after a successful
                // upload.
                GameModel.SaveGame(GameRegistrationModel.User, ReconnectModel.HostPlayerId, OnComplete, OnError);
            }
            else
            {
                DeleteGameSave();
            }
        }

        public void SaveGame()
        {
            GameModel.SaveGame();
        }

        public void SaveGameForReconnection()
        {
            GameModel.SaveGameForReconnection();
        }

        public void SaveGamePerRound(Action OnComplete, Action<string> OnError)
        {
            // The checks run in order and stop at the first failure, each reporting its own
            // message: null user, UserId 0, null GameData, GameId 0. For example, a signed-in user
            // whose GameId is still 0 gets "SaveGamePerRound gameId is 0".
            if (GameRegistrationModel.User == null)
            {
                OnError?.Invoke("SaveGamePerRound user is null");
                return;
            }
            else if (GameRegistrationModel.User.UserId == 0)
            {
                OnError?.Invoke("SaveGamePerRound userId is 0");
                return;
            }
            else if (GameModel.GameData == null)
            {
                OnError?.Invoke("SaveGamePerRound GameData is null");
                return;
            }
            else if (GameModel.GameData.GameId == 0)
            {
                OnError?.Invoke("SaveGamePerRound gameId is 0");
                return;
            }
            else if (!SettingsModel.IsEnableSaveRoundGameDetails())
            {
                OnComplete?.Invoke();
                return;
            }
            GameModel.SaveGamePerRound(GameRegistrationModel.User, () =>
            {
                OnComplete?.Invoke();
            }, OnError);
        }

        public void LoadGameFromSavedFile()
        {
            GameModel.LoadGameFromSavedFile();
        }

        public void DeleteGameSave()
        {
            // Local save and reconnect data are cleared together wherever this is called.
            GameModel.DeleteGameSave();
            ReconnectModel.ClearReconnectData();
        }

        public Board.Type GetPlayerSelectBoardType()
        {
            return GameModel.GetPlayerSelectBoardType();
        }

        public Board.Type GetNextPlayerSelectBoardType()
        {
            return GameModel.GetNextPlayerSelectBoardType();
        }

        public void SetWinningTestPlayerData(Player player)
        {
            GameModel.SetWinningTestPlayerData(player);
        }

        public void SetControllerView(bool isSelected, int playerID)
        {
            // Selection is stored per player id, and IsControllerViewSelected reads it back by the
            // same id.
            GameModel.SetControllerView(isSelected, playerID);
        }

        public bool IsControllerViewSelected(int id)
        {
            return GameModel.IsControllerViewSelected(id);
        }
        
        /// <summary>
        /// winner defaults to null, and the model decides how a given winner affects the ranking.
        /// </summary>
        public List<Player> GetPlayersRanking(Player winner = null)
        {
            return GameModel.GetPlayersRanking(winner);
        }

        public void SetGoldenQuestionConfig(Action OnSuccess)
        {
            GameModel.SetGoldenQuestionConfig(OnSuccess);
        }

        void ServerOutageDetected(string dataAsText, Action callbackForRetry)
        {
            // The outage payload text is logged to analytics before the UI changes.
            AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogServerOutageDetected(dataAsText);

            // The loading view is hidden while the alert is up. It is shown again when Try Again
            // is pressed, just before the retry callback runs, so the retried request runs behind
            // a loading screen.
            Meldaren.UI.LoadingView.Instance.Hide();
            var alertData = new AlertData
            {
                TitleTerm = Constants.TERM_ERROR,
                MessageTerm = Constants.TERM_SERVER_OUTAGE,
                ButtonTerms = new List<string>() { Constants.TERM_TRY_AGAIN },
            };
            Meldaren.UI.ModalView.Instance.ShowAlert(alertData, true, (term) =>
            {
                // back with callback command when click Try Again
                Meldaren.UI.LoadingView.Instance.Show();
                callbackForRetry?.Invoke();
            });
        }

        private void OnApplicationQuit()
        {
            // KillAll returns how many tweens were stopped, and that count is used only for the
            // log line.
            int killedCount = DG.Tweening.DOTween.KillAll();
            Debug.Log($"[GameController] Killed {killedCount} tweens on application quit");
        }
    }

}
