/*
 * Holds the state of one trivia match in a GameData object and moves it through setup, rounds,
 * turns, category and question choice, answering, ring questions, the final round and saving. Most
 * public methods change GameData and then raise one of the Action callbacks, so controllers and
 * views can react. Handlers that Init subscribes to PhotonModel events write values received over
 * the network into the same GameData. Question picking goes through a QuestionSelector, and pool
 * bookkeeping goes through GameModelOperations; Init creates both, so it must run before any
 * question method. Only the host runs the turn-timer countdown and saves question content for
 * recovery, while SaveGame writes the serialized GameData to a local file plus PlayerPrefs markers
 * that SavedGameExists and LoadGameFromSavedFile read back.
 */
using Meldaren.Controllers;
using Photon.Pun;
using Photon.Realtime;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Meldaren.Data;
using Newtonsoft.Json;
using UnityEngine.UIElements;
using Meldaren.UI;


namespace Meldaren.Models
{
    /// <summary>
    /// Keeps the current match in the gameData field, and the read-only properties below all read
    /// through it. They therefore throw a NullReferenceException while no game is set, or after
    /// FinishGame has cleared it.
    /// </summary>
    public class GameModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// Tells which pool the selector last drew a question from; RingQuestionAvailable compares
        /// it with the string "unanswered". Like QuestionPriorites, it throws until Init has
        /// created the selector.
        /// </summary>
        public string QuestionPool => _QuestionSelector.LastQuestionGotFrom;
        public string QuestionPriorites => _QuestionSelector.QuestionPriorites;
       

        /// <summary>
        /// Hidden from the Inspector, so its value comes from this initializer or from code that
        /// sets it at runtime.
        /// </summary>
        [HideInInspector] public int FinalRoundRingsRequirement = 6;
        /// <summary>
        /// Use to add assist seconds, set to 15
        /// </summary>
        [HideInInspector] public int AssistExtraTimeSeconds = 15;

        /// <summary>
        /// True from StartTurnTimer until StopTurnTimer runs or the host's countdown reaches zero.
        /// AssistExtraTime reads it to decide whether the countdown must be restarted.
        /// </summary>
        public bool IsTurnTimeRunning => _turnTimeRunning;
        /// <summary>
        /// Seconds used on the current question. StartTurnTimer resets it to 0 on the host, and
        /// each countdown tick adds one, so only the host's value advances.
        /// </summary>
        public int SpendQuestionTime => _spendQuestionTimer;
        /// <summary>
        /// The last amount PointsToEarn computed. The answer callbacks pass this cached value, so
        /// it reflects the most recent scoring call rather than a fresh calculation.
        /// </summary>
        public int EarnedPoints => _pointsToEarn;
        /// <summary>
        /// Computes the reward for a correct answer and caches it. Normal categories scale with the
        /// streak: AnsweredCounter counts correct answers this turn, so with correctAnswerPoints 10
        /// and two earlier correct answers the reward is (2+1)*10 = 30. Ring categories pay the
        /// flat correctRingAnswerPoints. Both keys must exist in RewardPoints, or the dictionary
        /// lookup throws.
        /// </summary>
        public int PointsToEarn() {
            if (!GameData.CurrentCategory.IsRing)
            {
                _pointsToEarn = (GameData.CurrentPlayer.AnsweredCounter + 1) * PointsGameConfig.RewardPoints["correctAnswerPoints"];
            }
            else
            {
                _pointsToEarn = PointsGameConfig.RewardPoints["correctRingAnswerPoints"];
            }
            Debug.Log("Points to earn" + _pointsToEarn);
            return _pointsToEarn;


        }
        /// <summary>
        /// Reads the current player's total. It throws while CurrentPlayer is null, which is how
        /// CreateNewGame and JoinNewGame leave it.
        /// </summary>
        public int CollectedPoints => GameData.CurrentPlayer.CollectedPoints;

        // Variables
        public Data.GameData gameData;
        /// <summary>
        /// Name of the file Persistence uses for the serialized GameData. SavedGameExists needs
        /// both this file and the SavedGame PlayerPrefs key.
        /// </summary>
        public const string SavedGameFilename = "SavedGameData.json";

        /// <summary>
        /// Collaborators assigned in the scene. PhotonModel must be set before Init, because Init
        /// subscribes to its events.
        /// </summary>
        public ApiModel ApiModel;

        public PhotonModel PhotonModel;

        public CatalogModel CatalogModel;
        
        public QuestionStatisticsModel QuestionStatisticsModel;

        /// <summary>
        /// Saves and restores question content for the host: SaveGame calls SaveQuestionsIds, and
        /// the join, resume and load paths call RestoreQuestionsContentFromSavedFiles.
        /// </summary>
        [SerializeField]
        PersistenceForRecovery persistenceForRecovery;
        
        // Callbacks
        public Action OnGameCreated;
        public Action OnGameJoined;
        public Action OnGameStarted;
        public Action<Data.Player> OnPlayerSet;
        public Action<Data.Player> OnNextPlayerSet;
        /// <summary>
        /// Carries the player opening the round and whether that player already meets the
        /// final-round condition.
        /// </summary>
        public Action<Data.Player, bool> OnRoundStarted;
        public Action OnRoundCompleted;
        public Action<bool> OnTurnStarted;
        public Action<bool> OnTurnContinued;
        public Action<Data.CategoryData> OnCategorySelected;
        public Action<Data.CategoryData> OnRandomCategorySelected;
        public Action<Data.QuestionData> OnQuestionChoose;
        public Action<Data.QuestionData> OnQuestionAsked;
        public Action OnQuestionChooseFailed;
        public Action<bool> OnFinalRoundStarted;
        public Action OnFinalRoundContinued;
        public Action OnGameCompleted;
        public Action OnGameFinished;
        /// <summary>
        /// Raised with the user id and the ring color, including when the player already held that
        /// color.
        /// </summary>
        public Action<int, string> OnRingCollected;
        /// <summary>
        /// Both answer callbacks pass the player and the cached _pointsToEarn. For a wrong answer
        /// this is the value from the last scoring call, not the amount deducted.
        /// </summary>
        public Action<Data.Player, int> OnCorrectAnswer;
        public Action<Data.Player, int> OnWrongAnswer;
        public Action<bool> OnAssistsAwarded;
        public Action OnGameTimeout;
        public Action<bool> OnGamePaused;
        public Action<int> OnTurnTimerUpdate;
        public Action<int> OnTurnTimerUpdated;
        public Action<int> OnRingQuestionTimerUpdated;
        public Action OnRingQuestionTimerPause;
        public Action OnGoToRingReward;
        public Action OnExtraTimeAssist;
        public Action OnUpdateExtraTimeAssist;
        public Action OnSkipAssist;
        public Action OnUpdateSkipAssist;
        /// <summary>
        /// Receives the two wrong letters to hide and the player's remaining fifty-fifty count.
        /// </summary>
        public Action<List<string>, int> OnFiftyFiftyAssist;
        public Action OnUpdateFiftyFiftyAssist;
        public Action OnGameSaveDeleted;
        public Action OnGameSaved;
        public Action OnGameSavedToServer;
        public Action<int> OnPointsAdded;
        public Action<int> OnPointsUpdated;
        public Action<CategoryData, string> OnSetAutoRingCategory;
        public Action<bool> OnGameLoaded;
        public Action OnGameLoadedFailed;
        public Action<string, string, int, Dictionary<int, string>, string> OnGameRestore;
        public Action OnGameRestoreFailed;
        public Action<int> OnSetTurnTimer;
        public Action OnNextPlayerTurn;
        public Action<string> OnAnswerFromVoice;
        public Action<Board.Type> OnSetBoardType;
        public Action OnAddAssistReward;
        public Action OnLostAllAssistReward;
        /// <summary>
        /// When set, ShufflePlayers hands back the roster in its current order without shuffling.
        /// </summary>
        [HideInInspector] public bool BypassShufflingOfPlayersOption;
        /// <summary>
        /// One-shot flag: ChooseQuestion marks the next question it picks as
        /// IsLastUnansweredQuestion and then clears the flag.
        /// </summary>
        [HideInInspector] public bool SetCategoryOutOfQuestion;
        public Texture2D CurrentQuestionImage;
        /// <summary>
        /// Handle to the per-second TimePlayed loop. StartGameTimePlayed and OnDestroy keep it so
        /// they can stop the loop before another starts.
        /// </summary>
        private Coroutine gameTimePlayedCoroutine;
        private int _spendQuestionTimer;
        private bool _turnTimeRunning;
        private int _pointsToEarn;               
        public GameData GameData => gameData;
        public bool IsRingCategory => gameData.CurrentCategory.IsRing;
        private PointsGameConfig PointsGameConfig => GlobalConfigModel.GlobalConfig.PointsGameConfig;
        public int TotalTurnTime => GetTotalTurnTime();
        public int TurnTime => GameData.TurnTimer;
        /// <summary>
        /// True only when the timer equals zero. The countdown loop stops decrementing once it
        /// reaches zero.
        /// </summary>
        public bool IsTurnTimeOut => GameData.TurnTimer == 0;
        public TurnTime.Type TurnTimeType => GameData.TurnTimeType;
        /// <summary>
        /// Looks the id up in the catalog by a fixed key each time it is read.
        /// </summary>
        public int BreakingNewsCategoryId => CatalogModel.GetCategoryId("category_BREAKING NEWS");
        public CategoryData CurrentCategory => gameData.CurrentCategory;
        /// <summary>
        /// Ends the TimePlayed loop and makes server saves report a winner. GameCompleted sets it,
        /// and StartNewGame clears it.
        /// </summary>
        private bool gameCompleted = false;
        /// <summary>
        /// Created in Init; GameModelOperations receives the same selector instance, so both see
        /// one selection state.
        /// </summary>
        private QuestionSelector _QuestionSelector;
        private GameModelOperations gameModelOperations;

        #region Init
        /// <summary>
        /// In the editor, ApiModel's ForceFinalRound switch makes this return true straight away.
        /// Otherwise the current player qualifies once their ring count reaches
        /// GameData.TargetedRings: with TargetedRings 6, five rings give false and six give true.
        /// </summary>
        public bool IsFinalRoundActivated()
        {
            if (ApiModel.ForceFinalRound && Application.isEditor)
                return true;

            return gameData.CurrentPlayer.CollectedRings.Count >= GameData.TargetedRings;
        }

        /// <summary>
        /// Creates the selector and operations objects, subscribes the handlers below to
        /// PhotonModel events, then reports success through OnInitCompleted. No path here calls
        /// OnInitFailed. Because C# events stack, calling Init twice would subscribe each handler
        /// twice.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            _QuestionSelector = new QuestionSelector();
            gameModelOperations = new GameModelOperations(_QuestionSelector);
            PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
            PhotonModel.OnServerDisconnected += OnServerDisconnected;
            PhotonModel.SendTurnTimerUpdatedEvent += SendTurnTimerUpdatedEvent;
            PhotonModel.SendSetTurnTimerEvent += SendSetTurnTimerEvent;
            PhotonModel.SendPointsAddedEvent += SendPointsAddedEvent;
            PhotonModel.UpdateTurnTimerEvent += UpdateTurnTimerEvent;
            PhotonModel.SendUpdatedAssistsEvent += SendUpdatedAssistsEvent;
            PhotonModel.SetQuestionStatisticsEvent += SetQuestionStatisticsEvent;

            if (OnInitCompleted != null)
                OnInitCompleted(this);
        }


        /// <summary>
        /// Leaving the Photon room and a server disconnect both go to ResetGame.
        /// </summary>
        private void OnLeftRoomSuccessEvent()
        {
            ResetGame();

        }

        private void OnServerDisconnected(DisconnectCause cause)
        {
            ResetGame();
        }

        /// <summary>
        /// Stops every coroutine on this component, including the turn timer, the TimePlayed loop
        /// and pending image retries. gameData itself is left as it is.
        /// </summary>
        private void ResetGame()
        {
            StopAllCoroutines();
        }

        #endregion

        #region Setup/Start/Stop Game

        /// <summary>
        /// Finds the player by UserId and answers through callbacks instead of a return value;
        /// OnFailed runs when no player has that id.
        /// </summary>
        public void GetPlayerName(int playerId, Action<string> OnSuccess, Action OnFailed)
        {
            var player = gameData.Players.Find(x => x.UserId == playerId);

            if (player != null)
            {
                if (OnSuccess != null)
                    OnSuccess(player.Name);
                return;
            }

            if (OnFailed != null)
                OnFailed();
        }

        /// <summary>
        /// Takes the supplied GameData by reference and clears CurrentPlayer, so StartNewRound
        /// picks the first player. OnComplete runs before OnGameCreated.
        /// </summary>
        public void CreateNewGame(Data.GameData gameData, Action OnComplete)
        {
            this.gameData = gameData;
            this.gameData.CurrentPlayer = null;

            if (OnComplete != null)
                OnComplete();

            OnGameCreated?.Invoke();
        }

        /// <summary>
        /// Takes the incoming GameData. When this client is host and a local save exists, question
        /// content is restored from the recovery files before CurrentPlayer is cleared and
        /// OnGameJoined fires.
        /// </summary>
        public void JoinNewGame(Data.GameData gameData)
        {
            this.gameData = gameData;
            
            if (SavedGameExists() && PhotonModel.IsHost)
            {
                persistenceForRecovery.RestoreQuestionsContentFromSavedFiles();
            }
            
            this.gameData.CurrentPlayer = null;
            OnGameJoined?.Invoke();
        }

        /// <summary>
        /// Replaces gameData without touching CurrentPlayer. When a local save exists and this
        /// host's game has started, question content is restored and the TimePlayed loop restarts,
        /// so a resumed game keeps counting play time.
        /// </summary>
        public void SetGameData(Data.GameData gameData)
        {
            this.gameData = gameData;

            if (SavedGameExists() && PhotonModel.IsHost && PhotonModel.IsGameStart)
            {
                persistenceForRecovery.RestoreQuestionsContentFromSavedFiles();
                
                StartGameTimePlayed();
            }
        }
        
        /// <summary>
        /// Stops all coroutines first, so no earlier timer or loop keeps running. It clears
        /// gameCompleted before starting the TimePlayed loop; otherwise the loop's while condition
        /// would end it at once.
        /// </summary>
        public void StartNewGame()
        {
            StopAllCoroutines();
            gameCompleted = false;
            
            StartGameTimePlayed();

            OnGameStarted?.Invoke();
        }

        /// <summary>
        /// Keeps at most one TimePlayed loop by stopping the previous handle before starting a new
        /// one.
        /// </summary>
        private void StartGameTimePlayed()
        {
            if (gameTimePlayedCoroutine != null)
            {
                StopCoroutine(gameTimePlayedCoroutine);
            }

            gameTimePlayedCoroutine = StartCoroutine(UpdateGameTimePlayed());
        }

        /// <summary>
        /// Adds one second to gameData.TimePlayed per second until gameCompleted is set. The null
        /// check lets the loop survive FinishGame setting gameData to null; it then keeps waiting
        /// without counting.
        /// </summary>
        private IEnumerator UpdateGameTimePlayed()
        {
            while (!gameCompleted)
            {
                yield return new WaitForSeconds(1);
                
                if (gameData != null)
                {
                    gameData.TimePlayed++;
                }
            }
        }

        /// <summary>
        /// Registers the game with the backend and always sends GameMode 1. Only a nonzero GameId
        /// in the response stores GameId and SessionToken and calls OnComplete. SaveGame with a
        /// user later treats a GameId of 0 as no live game.
        /// </summary>
        public void AddNewGame(UserData user, Action OnComplete, Action<Data.AlertData> OnError)
        {
            ApiModel.AddGameRequest request = new ApiModel.AddGameRequest()
            {
                UserId = user.UserId,
                GameType = ApiModel.GetGameType(gameData),
                GameMode = 1,
                UserList = ApiModel.GetGamePlayersList(gameData.Players),
                CategoryList = ApiModel.GetCategoryList(gameData.Categories)
            };

            ApiModel.AddGame(request, response =>
            {
                Debug.Log("game id: " + response.GameId);

                // A successful response that carries GameId 0 is reported through OnError like a
                // failed request, and OnComplete is not called.
                if (response.GameId == 0)
                {
                    OnError?.Invoke(new Data.AlertData(null, ErrorCodes.AddGame));

                    Debug.LogError("[GameModel] response.GameId is 0");
                    return;
                }

                gameData.GameId = response.GameId;
                gameData.SessionToken = response.SessionToken;

                if (OnComplete != null)
                    OnComplete();
            },
            error =>
            {
                OnError?.Invoke(new Data.AlertData(error, ErrorCodes.AddGame));
                Debug.LogError(error);
            });
        }

        /// <summary>
        /// Shuffles the roster, replaces GameData.Players with the result and hands the new list to
        /// OnSuccess.
        /// </summary>
        public void ShufflePlayers(Action<List<Data.Player>> OnSuccess)
        {
            if (BypassShufflingOfPlayersOption)
            {
                if (OnSuccess != null)
                    OnSuccess(GameData.Players);
                return;
            }

            // OrderBy evaluates the key once per element, so each player gets one random Guid and
            // the resulting order is a random permutation.
            GameData.Players = GameData.Players.OrderBy(i => Guid.NewGuid()).ToList();

            if (OnSuccess != null)
                OnSuccess(GameData.Players);
        }

        /// <summary>
        /// Replaces the roster wholesale with an already ordered list, without shuffling.
        /// </summary>
        public void SetShufflePlayers(List<Data.Player> players)
        {
            GameData.Players = players;
        }

        /// <summary>
        /// The player at index 0 always opens a round, so roster order decides turn order; an empty
        /// roster throws. RoundsPlayed counts rounds. The final-round check is made for that first
        /// player and passed with OnRoundStarted, but gameData.IsFinalRound is not set here.
        /// </summary>
        public void StartNewRound()
        {
            gameData.CurrentPlayer = gameData.Players[0];
            gameData.CurrentPlayer.AnsweredCounter = 0;
            gameData.RoundsPlayed++;

            bool isFinalRound = IsFinalRoundActivated();
            OnRoundStarted?.Invoke(gameData.CurrentPlayer, isFinalRound);
        }

        /// <summary>
        /// Applies a round start: the incoming Player object itself becomes CurrentPlayer, not the
        /// entry found in Players, and the final-round flag is stored. The Players list is left
        /// unchanged.
        /// </summary>
        public void SetStartNewRoundEvent(Data.Player currentPlayer, bool isFinalRound)
        {
            var player = gameData.Players.Find(x => x.UserId == currentPlayer.UserId);
            player = currentPlayer;

            gameData.CurrentPlayer = player;
            gameData.IsFinalRound = isFinalRound;
        }

        /// <summary>
        /// Points CurrentPlayer at the instance inside Players, so later edits to CurrentPlayer
        /// also change the roster entry, and resets the streak and pre-question bonus. It throws if
        /// no player has that UserId, because Find then returns null.
        /// </summary>
        public void SetCurrentPlayer(Data.Player currentPlayer)
        {
            var player = gameData.Players.Find(x => x.UserId == currentPlayer.UserId);
            gameData.CurrentPlayer = player;
            gameData.CurrentPlayer.AnsweredCounter = 0;
            gameData.PreQuestionBonus = false;
        }

        /// <summary>
        /// Replaces the roster entry with the received player but carries over ProfileSprites from
        /// the old entry. If that player is current, CurrentPlayer is pointed at the new object so
        /// both references stay the same instance. An unknown UserId gives index -1 and throws.
        /// </summary>
        public void SyncPlayer(Data.Player currentPlayer)
        {
            int index = gameData.Players.FindIndex(x => x.UserId == currentPlayer.UserId);

            currentPlayer.ProfileSprites = gameData.Players[index].ProfileSprites;
            gameData.Players[index] = currentPlayer;

            if (gameData.CurrentPlayer != null && gameData.CurrentPlayer.UserId == currentPlayer.UserId)
                gameData.CurrentPlayer = gameData.Players[index];

            gameData.PreQuestionBonus = false;
        }

        /// <summary>
        /// Same replacement for a batch. CurrentPlayer is re-pointed only for the entry whose
        /// UserId equals currentPlayerId, and only if that player already was current. Unlike
        /// SyncPlayer, ProfileSprites are not carried over.
        /// </summary>
        public void SyncPlayers(List<Data.Player> players, int currentPlayerId)
        {
            for (int i = 0; i < players.Count; i++)
            {
                int index = gameData.Players.FindIndex(x => x.UserId == players[i].UserId);
                gameData.Players[index] = players[i];

                if (players[i].UserId == currentPlayerId && gameData.CurrentPlayer != null && gameData.CurrentPlayer.UserId == currentPlayerId)
                    gameData.CurrentPlayer = gameData.Players[index];
            }
        }

        /// <summary>
        /// Clears the final-round flag, streak and bonus. It then enters the final round if the
        /// player has enough rings; otherwise it raises OnTurnStarted with false.
        /// </summary>
        public void StartNewTurn()
        {
            gameData.IsFinalRound = false;
            gameData.CurrentPlayer.AnsweredCounter = 0;
            gameData.PreQuestionBonus = false;

            if (IsFinalRoundActivated())
            {
                StartFinalRound();
                return;
            }

            OnTurnStarted?.Invoke(gameData.IsFinalRound);
        }


        /// <summary>
        /// An active final round continues; a player who has just reached the ring target enters
        /// the final round; otherwise OnTurnContinued fires with false.
        /// </summary>
        public void ContinueTurn()
        {
            if (gameData.IsFinalRound)
            {
                FinalRoundContinued();
                return;
            }

            if (IsFinalRoundActivated())
            {
                StartFinalRound();
                return;
            }

            OnTurnContinued?.Invoke(gameData.IsFinalRound);
        }

        /// <summary>
        /// Marks the current player as final-round winner, adds finalRoundCompletePoints in points
        /// games, and sets gameCompleted so the TimePlayed loop stops and later server saves name a
        /// winner. It then writes the local save before raising OnGameCompleted.
        /// </summary>
        public void GameCompleted()
        {
            gameData.CurrentPlayer.IsFinalRoundWinner = true;
            AddFinalRoundCompletionPoints();
            gameCompleted = true;
            SaveGame();
            OnGameCompleted?.Invoke();
        }

        /// <summary>
        /// Drops the game data. Any member that reads gameData afterwards throws until a game is
        /// created, joined, set or loaded again.
        /// </summary>
        public void FinishGame()
        {
            gameData = null;
            OnGameFinished?.Invoke();
        }
        #endregion

        #region Category Selected

        /// <summary>
        /// A category the player picks clears the random and ring flags and the ring-bonus state
        /// before listeners are told. CategoryData is stored by reference, so the flags also change
        /// on the list entry it came from.
        /// </summary>
        public void SelectCategory(CategoryData category)
        {
            gameData.CurrentCategory = category;
            gameData.CurrentCategory.IsRandom = false;
            gameData.CurrentCategory.IsRing = false;
            gameData.CurrentPlayer.IsSelectedRingQuestion = false;
            gameData.GoToRingBonus = false;
            OnCategorySelected?.Invoke(gameData.CurrentCategory);
        }

        public void ResetSelectedCategory()
        {
            gameData.CurrentCategory = null;
        }

        /// <summary>
        /// Same as SelectCategory but marks the category random. It still raises
        /// OnCategorySelected, not OnRandomCategorySelected.
        /// </summary>
        public void SelectRandomCategory(CategoryData category)
        {
            gameData.CurrentCategory = category;
            gameData.CurrentCategory.IsRandom = true;
            gameData.CurrentCategory.IsRing = false;
            gameData.CurrentPlayer.IsSelectedRingQuestion = false;
            gameData.GoToRingBonus = false;
            OnCategorySelected?.Invoke(gameData.CurrentCategory);
        }

        /// <summary>
        /// Creates a Ring with the given color and records it on gameData and on the current
        /// player, together with the category id. A correct answer later lets AddRingToPlayer award
        /// that color.
        /// </summary>
        public void SelectRingCategory(CategoryData category, string ringColor)
        {
            gameData.SelectedRing = new Ring()
            {
                Color = ringColor
            };

            gameData.CurrentCategory = category;
            gameData.CurrentCategory.IsRandom = false;
            gameData.CurrentCategory.IsRing = true;
            gameData.CurrentPlayer.IsSelectedRingQuestion = true;
            gameData.CurrentPlayer.SelectedRing = gameData.SelectedRing ;
            gameData.CurrentPlayer.SelectedRingCategoryId = gameData.CurrentCategory.Id;
            gameData.GoToRingBonus = false;
            OnCategorySelected?.Invoke(gameData.CurrentCategory);
        }

        /// <summary>
        /// Finds the category named "Random"; listeners get null when there is none.
        /// </summary>
        public void GetRandomCategory()
        {
            var randomCategory = gameData.Categories.Find(x => x.Category == "Random");
            OnRandomCategorySelected?.Invoke(randomCategory);
        }

        #endregion

        #region Questions

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public CategoryData GetCategory(int categoryId)
        {
            return gameData.Categories.Find(x => x.Id == categoryId);
        }

        /// <summary>
        /// Scores the current question against the given answer letter. The first answer moves the
        /// question to the answered pile and applies CorrectAnswer or WrongAnswer, which change
        /// points and stats. A repeat for a question already in the answered list only raises the
        /// matching callback again with the cached points, so counters and points are not applied
        /// twice. The comparison is exact, case-sensitive string equality.
        /// </summary>
        public void AnswerQuestion(string givenAnswer)
        {
            Debug.Log("AnswerQuestion : " + givenAnswer);

            if (IsCurrentQuestionAlreadyInAnsweredList())
            {
                // Idempotency guard: the player already had this question recorded.
                Debug.Log("AnswerQuestion: idempotent re-fire; question already in answered list");
                if (givenAnswer.Equals(gameData.CurrentQuestion.CorrectAnswer))
                    OnCorrectAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
                else
                    OnWrongAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
                return;
            }

            // The question is moved before scoring, so a second call for the same question hits
            // the guard above.
            MoveCurrentQuestionToAnswered();

            if (givenAnswer.Equals(gameData.CurrentQuestion.CorrectAnswer))
            {
                Debug.Log("Correct answer");
                CorrectAnswer();
            }
            else
            {
                Debug.Log("Incorrect answer");
                WrongAnswer();
            }
        }

        /// <summary>
        /// True only when every link exists and the current category's answered list holds a
        /// question with the same QuestionMasterID. Any missing piece means the question is treated
        /// as not yet answered.
        /// </summary>
        private bool IsCurrentQuestionAlreadyInAnsweredList()
        {
            if (gameData.CurrentQuestion == null || gameData.CurrentCategory == null) return false;
            var category = gameData.CurrentCategory.Category;
            if (string.IsNullOrEmpty(category)) return false;
            if (gameData.AnsweredQuestions == null) return false;
            if (!gameData.AnsweredQuestions.TryGetValue(category, out var answered) || answered == null) return false;
            var currentId = gameData.CurrentQuestion.QuestionMasterID;
            return answered.Exists(q => q != null && q.QuestionMasterID == currentId);
        }

        /// <summary>
        /// The operations object owns the final-round answered pool; this only passes gameData
        /// along.
        /// </summary>
        public void AddToAnsweredFinalRoundQuestions(QuestionData questionData)
        {
            gameModelOperations.AddToAnsweredFinalRoundQuestions(gameData, questionData);
        }
        
        /// <summary>
        /// Picks the next normal-round question for the current category. QuestionsPlayed is
        /// counted before selection, so it also goes up when no question is found. On failure an
        /// alert is shown and OnQuestionChooseFailed fires. On success the per-age and per-player
        /// category stats are updated, the question becomes current and OnQuestionChoose fires.
        /// </summary>
        public void ChooseQuestion()
        {
            Debug.Log("Choose question");

            GameData.CurrentPlayer.QuestionsPlayed++;

            var currentCategory = gameData.CurrentCategory;
            var categoryKey = currentCategory.Category;

            var age = gameData.CurrentPlayer.WeightedAge;
            var filterByType = QuestionFilter.FilterType.NoFilter;

            // Only debug builds read the question type filter from SROptions; other builds always
            // use NoFilter.
            if (Debug.isDebugBuild)
            {
                Log("Filtering questions by type : " + SROptions.Current.QuestionFilterEnum.ToString());
                filterByType = SROptions.Current.QuestionFilterEnum;
            }
            
            // Sets the selector's alternative age groups from the player's weighted age before
            // each selection.
            _QuestionSelector.SetAlternativeAgeGroups((int)age);
            var bank = FilteredQuestionsBank.CreateForNormalRound(gameData, categoryKey);
            // Only the exact string "sequential" gives sequential order; any other value,
            // including null, means random.
            var sorting = currentCategory.CategorySequence == "sequential"
                ? QuestionSorting.SortingType.SEQUENTIAL
                : QuestionSorting.SortingType.RANDOM;
            // The chance is a fraction, turned into a whole percent and truncated: 0.755 becomes
            // 75.
            var highestPriorityPercentage = (int)(currentCategory.HighestPriorityChance * 100);
            var questionData = _QuestionSelector.GetQuestion(bank, age, null, sorting, filterByType,
                highestPriorityPercentage, currentCategory.LowerPriorityDepth);

            if (questionData == null)
            {
                var alertData = new AlertData()
                {
                    TitleTerm = Constants.QUESTION_ERROR,
                    MessageTerm = Constants.QUESTION_ERROR_DESCRIPTION,
                    ButtonTerms = new() {Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(alertData, true);

                OnQuestionChooseFailed?.Invoke();
                return;
            }

            // Uses up the one-shot flag, so only this question gets the last-unanswered mark.
            if (SetCategoryOutOfQuestion)
            {
                questionData.IsLastUnansweredQuestion = true;
                SetCategoryOutOfQuestion = false;
            }

            // Add to category played stats
            bool isCategoryAgeExists = gameData.CategoryAge.Exists(x => x.CategoryId == currentCategory.Id && x.AgeId == (int)age);
            // Keeps one CategoryAge record per category and age pair. A new pair starts at 1
            // question served; an existing one is found and incremented. CorrectAnswer later
            // increments the same record's correct count.
            CategoryAgeData categoryAge = new CategoryAgeData();
            if (!isCategoryAgeExists)
            {
                categoryAge.CategoryId = currentCategory.Id;
                categoryAge.AgeId = (int)age;
                categoryAge.TotalQuestionsServed = 1;
                gameData.CategoryAge.Add(categoryAge);
            }
            else
            {
                categoryAge = gameData.CategoryAge.Find(x => x.CategoryId == currentCategory.Id && x.AgeId == (int)age);
                categoryAge.TotalQuestionsServed = categoryAge.TotalQuestionsServed + 1;
            }

            // Add to category played stats per user

            bool isCategoryAgePlayerExists = gameData.CurrentPlayer.CategoriesPlayed.Exists(x => x.CategoryId == currentCategory.Id);
            // Per-player counterpart, keyed by category only. QuestionPlayed starts at 1 for the
            // player's first question in that category.
            CategoryPlayedData categoryAgePlayer = new CategoryPlayedData();
            if (!isCategoryAgePlayerExists)
            {
                categoryAgePlayer.CategoryId = currentCategory.Id;
                categoryAgePlayer.QuestionPlayed = 1;
                gameData.CurrentPlayer.CategoriesPlayed.Add(categoryAgePlayer);
            }
            else
            {
                categoryAgePlayer = gameData.CurrentPlayer.CategoriesPlayed.Find(x => x.CategoryId == currentCategory.Id);
                categoryAgePlayer.QuestionPlayed = categoryAgePlayer.QuestionPlayed + 1;
            }


            Debug.Log($"Question chosen: {questionData.QuestionMasterID}");

            // SetCurrentQuestion frees the previous question's texture and resets the correctness
            // statistic before listeners see the new question.
            SetCurrentQuestion(questionData);

            OnQuestionChoose?.Invoke(questionData);
        }
        
        /// <summary>
        /// Order matters: the old image is destroyed while gameData.CurrentQuestion still points at
        /// the old question, and only then is the new one stored. questionCorrectnessData is set to
        /// -1 until the host's statistics arrive.
        /// </summary>
        private void SetCurrentQuestion(QuestionData question)
        {
            Log("Setting a new CurrentQuestion in gameData");
            DeallocPreviousQuestionContent();
            gameData.CurrentQuestion = question;
            gameData.questionCorrectnessData = -1;
            Log("CurrentQuestion set");
        }

        /// <summary>
        /// Destroys the previous question's Texture2D immediately, with asset destruction allowed,
        /// then clears the reference so the question no longer points at a destroyed object.
        /// </summary>
        private void DeallocPreviousQuestionContent()
        {
            Log("It will dealloc previous question content");
            if (gameData.CurrentQuestion == null)
            {
                return;
            }
            
            if (gameData.CurrentQuestion.Image != null)
            {
                Debug.Log("It will dispose texture from previous question: " + gameData.CurrentQuestion.Image.name);
                DestroyImmediate(gameData.CurrentQuestion.Image, true);
                gameData.CurrentQuestion.Image = null;
            }
        }

        /// <summary>
        /// Receives the question as JSON and makes it current. For Manual timing it sets the timer
        /// from the question's TimeAllowed before OnQuestionAsked, so listeners see the new timer.
        /// It then has the host fetch statistics and writes the local save.
        /// </summary>
        public void AskQuestion(string questionData)
        {
            SetCurrentQuestion(JsonConvert.DeserializeObject<QuestionData>(questionData));

            if (GameData.TurnTimeType == Data.TurnTime.Type.Manual)
            {
                SetTurnTimer();
            }

            Debug.Log("Ask question: " + questionData);
            OnQuestionAsked?.Invoke(gameData.CurrentQuestion);

            LoadQuestionStatistics();
            SaveGame();
        }

        /// <summary>
        /// Only the host queries the statistics model. The result goes out through
        /// PhotonModel.SetQuestionStatistics, and the value comes back in through
        /// SetQuestionStatisticsEvent.
        /// </summary>
        public void LoadQuestionStatistics()
        {
            if (PhotonModel.IsHost)
            {
                QuestionStatisticsModel.LoadQuestionStatistics(gameData.CurrentQuestion,
                    questionCorrectnessData => { PhotonModel.SetQuestionStatistics(questionCorrectnessData);});
            }
        }
        
        private void SetQuestionStatisticsEvent(int questionCorrectnessData)
        {
            gameData.questionCorrectnessData = questionCorrectnessData;
        }
        
        /// <summary>
        /// Retry state shared with the image coroutine. A new GetQuestionImage call resets the
        /// count and replaces the callback and path, so a retry still running reports to the newer
        /// caller.
        /// </summary>
        private int imageDownloadRetryAttempts = 0;
        private Action<Texture2D> currentImageCallback;
        private string currentImagePath;

        /// <summary>
        /// Final-round questions get null at once. Otherwise the question's image URL, made web
        /// friendly, is used; without a URL it falls back to the category's button image path.
        /// </summary>
        public void GetQuestionImage(Action<Texture2D> OnResult)
        {
            imageDownloadRetryAttempts = 0;
            currentImageCallback = OnResult;
            
            if (gameData.IsFinalRound)
            {
                Log("Returning null question image as is Final Round");
                OnResult?.Invoke(null);
                return;
            }

            currentImagePath = !string.IsNullOrEmpty(gameData.CurrentQuestion.ImageURL)
                ? global::Utilities.TextUtils.WebFriendly(gameData.CurrentQuestion.ImageURL)
                : gameData.CurrentCategory.ButtonImagePath;
            
            StartCoroutine(LoadQuestionImageWithRetry(false));
        }
        
        /// <summary>
        /// The first attempt runs at once, and each retry waits one second first. Each failure
        /// increments the counter and starts a new coroutine, so there are three attempts in all:
        /// counts 1 and 2 retry, and count 3 logs, records an analytics event and returns null.
        /// </summary>
        private IEnumerator LoadQuestionImageWithRetry(bool isFromRetry)
        {
            if (isFromRetry)
            {
                yield return new WaitForSeconds(1);
            }
            
            yield return currentImagePath.GetRemoteTexture(questionImage => 
            {
                if (questionImage != null)
                {
                    currentImageCallback?.Invoke(questionImage);
                    return;
                }
                
                imageDownloadRetryAttempts++;
                if (imageDownloadRetryAttempts >= 3)
                {
                    Debug.LogError($"[GameModel] Max image load attempts reached. Path: {currentImagePath}, " +
                                   $"QuestionId: {gameData.CurrentQuestion?.QuestionMasterID}");
                    
                    AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogImageQuestionNotLoaded(gameData.CurrentQuestion);
                    
                    currentImageCallback?.Invoke(null);
                    return;
                }
                
                Debug.Log($"[GameModel] Retrying image load. Attempt {imageDownloadRetryAttempts + 1}/3. Path: {currentImagePath}");
                StartCoroutine(LoadQuestionImageWithRetry(true));
            });
        }

        /// <summary>
        /// Clears the selected answer, sets all three assist-used flags to false and empties the
        /// fifty-fifty removals, so the question object holds no answer or assist state from this
        /// attempt.
        /// </summary>
        public void CompleteQuestion()
        {
            if (gameData.CurrentQuestion != null)
            {
                gameData.CurrentQuestion.SelectedAnswer = null;
                gameData.CurrentQuestion.Assists = new Dictionary<string, bool>()
                {
                    { Constants.ASSIST_EXTRA_TIME, false },
                    { Constants.ASSIST_SKIP, false },
                    { Constants.ASSIST_HALFHALF, false }
                };

                // reset the 50/50 event
                gameData.CurrentQuestion.RemoveFiftyAssistAnswers?.Clear();
            }
        }

        /// <summary>
        /// Ring categories add ring points and the ring; normal ones add streak-scaled points;
        /// points only count in points games. A pending pre-question bonus grants one of each
        /// assist through AddRewardedAssists(3). Then the stats records made by ChooseQuestion gain
        /// a correct answer, the streak grows by one, and the bonus is used up.
        /// </summary>
        public void CorrectAnswer()
        {
            // Add Points or Ring to Player profile
            if(gameData.CurrentCategory.IsRing)
            {
                AddRingPoints();
                AddRingToPlayer();
                gameData.CurrentPlayer.IsSelectedRingQuestion = false;
            }
            else
            {
                AddPoints();
            }

           
            // Raised before the bonus is cleared, so listeners learn whether a bonus was active
            // for this answer.
            OnAssistsAwarded?.Invoke(gameData.PreQuestionBonus);
            Debug.Log("Correct Answer PreQuestionBonus " + gameData.PreQuestionBonus);
            if (gameData.PreQuestionBonus)
            {
                AddRewardedAssists(amount: 3);
            }

            #region GameStatistics
            // These records may be missing when no ChooseQuestion call created them on this
            // client; then only the player totals change.
            CategoryAgeData cuentAndGameData = gameData.CategoryAge.Find(x => x.CategoryId == gameData.CurrentCategory.Id && x.AgeId == (int)gameData.CurrentPlayer.WeightedAge);
            if (cuentAndGameData != null)
                cuentAndGameData.CorrectAnswerCount = cuentAndGameData.CorrectAnswerCount + 1;
            CategoryPlayedData currentAndPlayerData = gameData.CurrentPlayer.CategoriesPlayed.Find(x => x.CategoryId == gameData.CurrentCategory.Id);
            if (currentAndPlayerData != null)
                currentAndPlayerData.CorrectAnswerCount = currentAndPlayerData.CorrectAnswerCount + 1;
            GameData.CurrentPlayer.CorrectAnswers++;
            // The streak grows after scoring, so the first correct answer pays 1x the base, the
            // second 2x, the third 3x.
            gameData.CurrentPlayer.AnsweredCounter++;
            gameData.PreQuestionBonus = false;

            #endregion

            OnCorrectAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
        }

        /// <summary>
        /// Deducts wrongAnswerDeductPoints in points games. The streak counter is left as is, and
        /// the callback gets the last cached reward, not the deduction.
        /// </summary>
        public void WrongAnswer()
        {
            RemovePoints();
            OnWrongAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
        }


        /// <summary>
        /// Question id for which TurnEnd has already run, so a repeated call for the
        /// same question does not advance the player roster again.
        /// </summary>
        private int turnEndedForQuestionId = -1;

        /// <summary>
        /// Same guard as <see cref="turnEndedForQuestionId"/>, for the final-round path.
        /// </summary>
        private int turnEndedForFinalRoundId = -1;

        /// <summary>
        /// Resets the "TurnEnd already fired" guards.
        /// </summary>
        public void ResetTurnEndedGuard()
        {
            // -1 means no turn has ended yet. The TurnEnd checks never treat -1 as a match, so a
            // question without an id is never skipped.
            turnEndedForQuestionId = -1;
            turnEndedForFinalRoundId = -1;
        }

        /// <summary>
        /// Ends the turn once per question: the id is remembered, and a second call for the same
        /// current question returns early. With no current question the id is -1 and the call
        /// always goes through. Calling TurnEnd twice for question 42 moves on one player, not two.
        /// </summary>
        public void TurnEnd()
        {
            int currentQuestionId = gameData.CurrentQuestion != null ? gameData.CurrentQuestion.QuestionMasterID : -1;
            if (currentQuestionId != -1 && turnEndedForQuestionId == currentQuestionId)
            {
                Debug.Log($"[skip-turn] TurnEnd skipped — already ended for question {currentQuestionId}");
                return;
            }
            turnEndedForQuestionId = currentQuestionId;
            TurnEndCore();
        }

        /// <summary>
        /// Final-round overload. Returns silently when called again with the same id.
        /// </summary>
        /// <param name="finalRoundId">
        /// Compared against the last finalRoundId this ran for; matches → skip.
        /// </param>
        public void TurnEnd(int finalRoundId)
        {
            // Same once-only rule, keyed by the caller's final-round id; passing -1 turns the
            // check off.
            if (finalRoundId != -1 && turnEndedForFinalRoundId == finalRoundId)
            {
                Debug.Log($"[skip-turn] TurnEnd skipped — already ended for final round {finalRoundId}");
                return;
            }
            turnEndedForFinalRoundId = finalRoundId;
            TurnEndCore();
        }

        /// <summary>
        /// Moves play on: if the current player is last in the roster the round completes,
        /// otherwise the next player becomes current. For timed modes other than Manual the timer
        /// is loaded for the new player right away; Manual sets it per question in AskQuestion.
        /// Returns early when there are no players or no current player.
        /// </summary>
        private void TurnEndCore()
        {
            if (gameData.Players == null || gameData.CurrentPlayer == null)
                return;
            var index = gameData.Players.FindIndex(x => x.UserId == gameData.CurrentPlayer.UserId);
            // With three players, index 2 equals Count - 1 and completes the round, while index 0
            // or 1 moves on. An id missing from the list gives -1, and SetNextPlayer then picks
            // index 0.
            if (gameData.Players.Count - 1 == index)
                RoundCompleted();
            else
                SetNextPlayer();
            if (GameData.TurnTimeType != Data.TurnTime.Type.Manual)
                SetTurnTimer();
        }

        /// <summary>
        /// Only raises the event; the next round starts through StartNewRound.
        /// </summary>
        public void RoundCompleted()
        {
            OnRoundCompleted?.Invoke();
        }

        /// <summary>
        /// Announces the current player without changing any state.
        /// </summary>
        public void SetupPlayer()
        {
            OnPlayerSet?.Invoke(gameData.CurrentPlayer);
        }

        #endregion

        #region Final Round
        /// <summary>
        /// Each entry counts as one final-round attempt for the current player and sets the flag
        /// that ContinueTurn checks.
        /// </summary>
        public void StartFinalRound()
        {
            gameData.CurrentPlayer.FinalRoundAttempts++;
            gameData.IsFinalRound = true;
            OnFinalRoundStarted?.Invoke(gameData.IsFinalRound);

        }

        public void SetFinalRound(bool isFinalRound)
        {
            gameData.IsFinalRound = isFinalRound;
        }

        public void FinalRoundContinued()
        {
            OnFinalRoundContinued?.Invoke();
        }

        /// <summary>
        /// Sets the flag back without counting an attempt, unlike StartFinalRound.
        /// </summary>
        public void ReconnectFinalRound()
        {
            gameData.IsFinalRound = true;
        }

        /// <summary>
        /// Adds the selected ring only if the player lacks that color, so winning the same color
        /// twice keeps one ring. OnRingCollected fires either way.
        /// </summary>
        private void AddRingToPlayer()
        {
            if (!gameData.CurrentPlayer.CollectedRings.Exists(x => x.Color == gameData.SelectedRing.Color))
                gameData.CurrentPlayer.CollectedRings.Add(gameData.SelectedRing);

            OnRingCollected?.Invoke(gameData.CurrentPlayer.UserId, gameData.SelectedRing.Color);
        }

        /// <summary>
        /// Same rule as AddRingToPlayer, applied by user id to the roster entry of the player who
        /// collected the ring; it throws if the id is unknown.
        /// </summary>
        public void AddRingCollected(int userId, string ringColor)
        {
            var player = gameData.Players.Find(x => x.UserId == userId);

            if (!player.CollectedRings.Exists(x => x.Color == ringColor))
                player.CollectedRings.Add(new Ring()
                {
                    Color = ringColor
                });
        }

        /// <summary>
        /// Moves to the next roster entry. TurnEndCore calls this only when the current player is
        /// not last, so index + 1 stays in range.
        /// </summary>
        private void SetNextPlayer()
        {
            int index = gameData.Players.FindIndex(x => x.UserId == gameData.CurrentPlayer.UserId);
            index++;

            gameData.CurrentPlayer = gameData.Players[index];
            OnNextPlayerSet?.Invoke(gameData.CurrentPlayer);
        }

        /// <summary>
        /// Clears the last-unanswered mark before the operations object moves the current question
        /// between pools.
        /// </summary>
        private void MoveCurrentQuestionToAnswered()
        {
            gameData.CurrentQuestion.IsLastUnansweredQuestion = false;
            
            gameModelOperations.MoveCurrentQuestionToAnswered(gameData);
        }

        /// <summary>
        /// Does nothing when there is no current question.
        /// </summary>
        public void TimeOutCurrentQuestion()
        {
            if (gameData.CurrentQuestion == null) return;
            MoveCurrentQuestionToAnswered();
        }
        
        
        /// <summary>
        /// The answer and mark are cleared on gameData.CurrentQuestion even when a different
        /// question is passed in to be moved; an empty categoryKey is passed through unchanged.
        /// </summary>
        private void MoveQuestionToAnswered(QuestionData questionData, string categoryKey = "")
        {
            gameData.CurrentQuestion.SelectedAnswer = null;
            gameData.CurrentQuestion.IsLastUnansweredQuestion = false;
            
            gameModelOperations.MoveQuestionToAnswered(gameData, questionData, categoryKey);
        }

        /// <summary>
        /// Scores only in points games; PointsToEarn both computes and caches the amount. Unlike
        /// AddPoints(int), it does not raise OnPointsUpdated.
        /// </summary>
        private void AddPoints()
        {
            if (gameData.GameType == Data.Game.Type.Points)
            {
                gameData.CurrentPlayer.CollectedPoints += PointsToEarn();
                Debug.Log("Current points = " + gameData.CurrentPlayer.CollectedPoints);
            }
        }

        /// <summary>
        /// Same path as AddPoints. PointsToEarn returns the flat ring reward because
        /// CurrentCategory.IsRing is set for ring questions.
        /// </summary>
        private void AddRingPoints()
        {
            if (gameData.GameType == Data.Game.Type.Points)
            {
                gameData.CurrentPlayer.CollectedPoints += PointsToEarn();
                Debug.Log("Current points = " + gameData.CurrentPlayer.CollectedPoints);
            }
        }

        /// <summary>
        /// Adds any amount in points games and reports the new total.
        /// </summary>
        public void AddPoints(int amount)
        {
            if (gameData.GameType == Data.Game.Type.Points)
            {
                gameData.CurrentPlayer.CollectedPoints += amount;
                Debug.Log("Current points = " + gameData.CurrentPlayer.CollectedPoints);
                OnPointsUpdated?.Invoke(gameData.CurrentPlayer.CollectedPoints);
            }
        }

        /// <summary>
        /// The received value overwrites the current player's total: receiving 120 sets it to 120,
        /// whatever it was before.
        /// </summary>
        private void SendPointsAddedEvent(int amount)
        {
            gameData.CurrentPlayer.CollectedPoints = amount;
            OnPointsAdded?.Invoke(gameData.CurrentPlayer.CollectedPoints);
        }

        /// <summary>
        /// Adds finalRoundCompletePoints once per call, in points games only.
        /// </summary>
        public void AddFinalRoundCompletionPoints()
        {
            if (gameData.GameType == Data.Game.Type.Points)
            {
                gameData.CurrentPlayer.CollectedPoints = gameData.CurrentPlayer.CollectedPoints + PointsGameConfig.RewardPoints["finalRoundCompletePoints"];
                Debug.Log("Current points = " + gameData.CurrentPlayer.CollectedPoints);
                OnPointsUpdated?.Invoke(gameData.CurrentPlayer.CollectedPoints);
            }
        }

        /// <summary>
        /// Subtracts wrongAnswerDeductPoints with no lower bound, so a total of 5 minus a deduction
        /// of 10 gives -5.
        /// </summary>
        private void RemovePoints()
        {
            if (gameData.GameType == Data.Game.Type.Points)
            {
                gameData.CurrentPlayer.CollectedPoints = gameData.CurrentPlayer.CollectedPoints - PointsGameConfig.RewardPoints["wrongAnswerDeductPoints"];
                Debug.Log("Current points = " + gameData.CurrentPlayer.CollectedPoints);
            }
        }

        /// <summary>
        /// Sets the bonus flag that the next correct answer turns into extra assists; StartNewTurn
        /// and SetCurrentPlayer clear it.
        /// </summary>
        public void SetPreQuestionBoost()
        {
            Debug.Log("SetPreQuestionBoost");
            gameData.PreQuestionBonus = true;
        }

        /// <summary>
        /// An amount of exactly 3 adds one to every assist the player has. Any other amount adds
        /// one per step to a random assist at index 0 or 1, because the int overload of
        /// Random.Range leaves out its upper bound; amount 2 can give two extra-time, two skip, or
        /// one of each. It changes the current player's roster entry.
        /// </summary>
        public void AddRewardedAssists(int amount, Action OnSuccess = null)
        {
            Log($"Add assists: {amount}");
            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            if (amount == 3)
            {
                for (int i = 0; i < gameData.Players[playerIndex].Assists.Count; i++)
                {
                    gameData.Players[playerIndex].Assists[i].Amount += 1;
                }
            }
            else
            {
                for (int j = 0; j < amount; j++)
                {
                gameData.Players[playerIndex].Assists[UnityEngine.Random.Range(0, 2)].Amount += 1;
                }
              
            }

            if (OnSuccess != null)
                OnSuccess();
        }

        /// <summary>
        /// Sets every assist count of the current player to zero, then notifies listeners and
        /// saves.
        /// </summary>
        public void LossAllAssists()
        {
            Log("Loss all assists:");
            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            for (int i = 0; i < gameData.Players[playerIndex].Assists.Count; i++)
            {
                gameData.Players[playerIndex].Assists[i].Amount = 0;
            }
            OnLostAllAssistReward?.Invoke();
            SaveGame();
        }

        #endregion

        /// <summary>
        /// Sets the ring-bonus flag, which every category selection clears again, then notifies
        /// listeners and saves.
        /// </summary>
        public void GoToRingQuestions()
        {
            GameData.GoToRingBonus = true;
            OnGoToRingReward?.Invoke();
            SaveGame();
        }

        public void SetAutoRingCategory(CategoryData category, string ringColor)
        {
            OnSetAutoRingCategory?.Invoke(category, ringColor);
        }


        #region Assists

        /// <summary>
        /// Adds AssistExtraTimeSeconds to the timer. On the host, if the countdown had stopped but
        /// time now remains, the TurnTimer coroutine restarts and the running flag is set; a
        /// countdown already running just picks up the larger value. A timer stopped at 0 becomes
        /// 15 and ticks again.
        /// </summary>
        public void AssistExtraTime()
        {
            bool wasTimerRunning = !_turnTimeRunning && PhotonModel.IsHost;
            
            gameData.TurnTimer += AssistExtraTimeSeconds;
            
            if (wasTimerRunning && gameData.TurnTimer > 0)
            {
                _turnTimeRunning = true;
                StartCoroutine(nameof(TurnTimer));
            }
            
            SaveGame();

            OnExtraTimeAssist ?.Invoke();

            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(Constants.ASSIST_EXTRA_TIME, this, "none", 0);
        }

        /// <summary>
        /// Decrements slot 0, the slot this class uses for extra time; slot 1 is skip and slot 2 is
        /// fifty-fifty.
        /// </summary>
        public void UpdateExtraTimeAssist()
        {
            gameData.CurrentPlayer.Assists[0].Amount--;
            OnUpdateExtraTimeAssist?.Invoke();
        }

        /// <summary>
        /// Stops the countdown before saving and notifying; UpdateSkipAssist reduces the skip count
        /// separately.
        /// </summary>
        public void AssistSkip()
        {
            StopTurnTimer();
            SaveGame();
            OnSkipAssist?.Invoke();
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(Constants.ASSIST_SKIP, this, "none", 0);
        }

        /// <summary>
        /// Uses up one skip and moves the current question to the answered pile.
        /// </summary>
        public void UpdateSkipAssist()
        {
            gameData.CurrentPlayer.Assists[1].Amount--;
            MoveCurrentQuestionToAnswered();
            OnUpdateSkipAssist?.Invoke();
        }

        /// <summary>
        /// Picks two different wrong letters from A to D by drawing at random, removing each pick
        /// so it cannot come up again. The correct letter stays in the list but is rejected each
        /// time it is drawn. For any single correct letter three wrong ones remain, so the loop
        /// ends. The fifty-fifty count then drops, and listeners get the letters to hide.
        /// </summary>
        public void AssistFiftyFifty()
        {
            string correctAnswer = gameData.CurrentQuestion.CorrectAnswer;
            List<string> optionsList = new List<string>
            {
                "A",
                "B",
                "C",
                "D"
            };

            List<string> fiftyList = new List<string>();

            while (fiftyList.Count < 2)
            {
                int index = UnityEngine.Random.Range(0, optionsList.Count);
                if (optionsList[index] != correctAnswer)
                {
                    fiftyList.Add(optionsList[index]);
                    optionsList.Remove(optionsList[index]);
                }
            }

            gameData.CurrentPlayer.Assists[2].Amount--;
            OnFiftyFiftyAssist?.Invoke(fiftyList, gameData.CurrentPlayer.Assists[2].Amount);
            AnalyticsController.Instance.AnalyticModel.GameSessionMetrics.LogAssistUsed(Constants.ASSIST_HALFHALF, this, "none", 0);
        }

        /// <summary>
        /// Decrements slot 2 without picking any letters.
        /// </summary>
        public void UpdateFiftyFiftyAssist()
        {
            gameData.CurrentPlayer.Assists[2].Amount--;
            OnUpdateFiftyFiftyAssist?.Invoke();
        }

        #endregion

        #region Save/Load

        /// <summary>
        /// Sends the full game to the server. With no live game and no local save it only clears
        /// the markers. If the in-memory game is not live, the local save is loaded first. Only the
        /// host's client sends; other clients delete their save markers. OnComplete runs on success
        /// and on the early exits; on a server error only OnError runs.
        /// </summary>
        public void SaveGame(UserData user, string hostPlayerId, Action OnComplete, Action<Data.AlertData> OnError)
        {
            Log("SAVE GAME");
            // A game counts as live only when data exists, the backend has given a nonzero GameId
            // and the Photon game has started.
            var hasGameData = gameData != null && gameData.GameId != 0 && PhotonModel.IsGameStart;
            var hasLocalSavedGame = SavedGameExists();

            if (!hasGameData && !hasLocalSavedGame)
            {
                DeleteGameSave();
                OnComplete?.Invoke();
                return;
            }

            if (!hasGameData)
            {
                // Loading replaces gameData from the file. If loading fails, gameData keeps its
                // previous value and the checks below decide what happens.
                LoadGameFromSavedFile(IsLoadForSave: true);
            }

            // Only the host's client saves to the server; any other client clears its local save
            // markers and finishes.
            if (hostPlayerId != PhotonModel.MyUserId)
            {
                DeleteGameSave();
                OnComplete?.Invoke();
                return;
            }

            if (user == null)
            {
                Debug.LogError("SaveGame failed: The 'user' object was null.");
                OnComplete?.Invoke();
                return;
            }

            if (gameData == null)
            {
                Debug.LogError("SaveGame failed: The 'gameData' object was null.");
                OnComplete?.Invoke();
                return;
            }
            
            ApiModel.SaveGameDetailsRequest.FinalRoundData finalRoundData = new ApiModel.SaveGameDetailsRequest.FinalRoundData()
            {
                Questions = ApiModel.GetFinalQuestionsQuestionsList(gameData)
            };

            ApiModel.SaveGameDetailsRequest saveGameDetailsRequest = new ApiModel.SaveGameDetailsRequest()
            {
                UserId = user.UserId,
                GameId = gameData.GameId,
                Category = ApiModel.GetCategoryData(gameData),
                FinalRound = finalRoundData,
                CategoryAge = ApiModel.GetCategoryAgeData(gameData),
                Player = ApiModel.GetPlayersData(gameData),
                QuizBucks = 0
            };

            // In a completed game the winner is the first entry of GetPlayersRanking; otherwise 0
            // is sent.
            if (gameCompleted)
            {
                saveGameDetailsRequest.Winner = GetPlayersRanking()[0].UserId;
            }
            else
            {
                saveGameDetailsRequest.Winner = 0;
            }

            Log("SaveGameDetails");
            ApiModel.SaveGameDetails(saveGameDetailsRequest, response =>
            {
                // IsDataSavedToServer is set only in the success callback.
                gameData.IsDataSavedToServer = true;
                OnGameSavedToServer?.Invoke();
                OnComplete?.Invoke();
            },
            error =>
            {
                OnError?.Invoke(new Data.AlertData(error, ErrorCodes.SaveGamesDetails));
                Debug.LogError(error);
            });
        }

        /// <summary>
        /// Builds the same request without QuizBucks and without the early checks, and posts it to
        /// the per-round endpoint; user and gameData must not be null.
        /// </summary>
        public void SaveGamePerRound(UserData user, Action OnComplete, Action<string> OnError)
        {
            Debug.Log("SaveGamePerRound");

            ApiModel.SaveGameDetailsRequest.FinalRoundData finalRoundData = new ApiModel.SaveGameDetailsRequest.FinalRoundData()
            {
                Questions = ApiModel.GetFinalQuestionsQuestionsList(gameData)
            };

            Debug.Log("SaveGamePerRound1");

            ApiModel.SaveGameDetailsRequest saveGameDetailsRequest = new ApiModel.SaveGameDetailsRequest()
            {
                UserId = user.UserId,
                GameId = gameData.GameId,
                Category = ApiModel.GetCategoryData(gameData),
                FinalRound = finalRoundData,
                CategoryAge = ApiModel.GetCategoryAgeData(gameData),
                Player = ApiModel.GetPlayersData(gameData)
            };

            Debug.Log("SaveGamePerRound2");
            if (gameCompleted)
            {
                saveGameDetailsRequest.Winner = GetPlayersRanking()[0].UserId;
            }
            else
            {
                saveGameDetailsRequest.Winner = 0;
            }

            Log("SaveGamePerRound");
            ApiModel.SaveGameDetailsRound(saveGameDetailsRequest, response =>
            {
               OnComplete?.Invoke();
            },
            error =>
            {
              OnError?.Invoke(error);
            });
        }

        /// <summary>
        /// Ranks players by a chain of stable sorts, so the last sort is the main key. Points games
        /// order by points, then rings, then correct-answer percentage. Ring games order by rings,
        /// then percentage, and move a final-round winner passed in to first place. The first step
        /// shares the gameData.Players list, and CalculatePercentage writes into those player
        /// objects.
        /// </summary>
        public List<Data.Player> GetPlayersRanking(Data.Player winner = null)
        {
            List<Data.Player> playerRankings = new List<Data.Player>();
            playerRankings = gameData.Players;
            if (gameData.GameType == Data.Game.Type.Points)
            {
                playerRankings = CalculatePercentage(playerRankings);
                playerRankings = playerRankings.OrderByDescending(p => p.AnsweredPercentage).ToList();
                Debug.Log("Players Sorting (Correct Answer Percentage) :" + GetGamePlayersList(playerRankings));
                // Example for points games: A with 100 points and 2 rings, B with 100 points and 3
                // rings; the points sort keeps B ahead from this ring sort.
                playerRankings = playerRankings.OrderByDescending(p => p.CollectedRings.Count).ToList();
                Debug.Log("Players Sorting (Collected Rings) :" + GetGamePlayersList(playerRankings));
                playerRankings = playerRankings.OrderByDescending(p => p.CollectedPoints).ToList();
                Debug.Log("Players Sorting (Collected Points) :" + GetGamePlayersList(playerRankings));
            }
            else
            {
                playerRankings = CalculatePercentage(playerRankings);
                playerRankings = playerRankings.OrderByDescending(p => p.AnsweredPercentage).ToList();
                Debug.Log("Players Sorting (Correct Answer Percentage) :" + GetGamePlayersList(playerRankings));
                playerRankings = playerRankings.OrderByDescending(p => p.CollectedRings.Count).ToList();
                Debug.Log("Players Sorting (Collected Rings) :" + GetGamePlayersList(playerRankings));

              
                if (winner != null && winner.IsFinalRoundWinner)
                {
                    playerRankings.Remove(winner);
                    playerRankings.Insert(0, winner);
                }
            }
            return playerRankings;
        }
        /// <summary>
        /// Integer percentage of correct answers, truncated: 2 correct out of 3 played gives 66.
        /// Players with no questions get 0, which avoids a division by zero. The list is changed in
        /// place and returned.
        /// </summary>
        private List<Data.Player> CalculatePercentage(List<Data.Player> ranking)
        {
            for (int i = 0; i < ranking.Count; i++)
            {
                if (ranking[i].QuestionsPlayed > 0)
                {
                    ranking[i].AnsweredPercentage = (ranking[i].CorrectAnswers * 100) / (ranking[i].QuestionsPlayed);
                }
                else
                {
                    ranking[i].AnsweredPercentage = 0;
                }
                Debug.Log($"Player Name : {ranking[i].Name}, Percentage : {ranking[i].AnsweredPercentage}");
            }
            return ranking;
        }
        /// <summary>
        /// Joins player names with commas for the ranking log lines.
        /// </summary>
        private string GetGamePlayersList(List<Data.Player> Players)
        {
            string gamePlayersList = string.Empty;

            for (int i = 0; i < Players.Count; i++)
            {
                if (gamePlayersList == string.Empty)
                {
                    gamePlayersList = Players[i].Name.ToString();
                }
                else
                {
                    gamePlayersList = gamePlayersList + "," + Players[i].Name;
                }
            }

            return gamePlayersList;
        }

        /// <summary>
        /// True when the current player's roster entry has a board type other than None; false when
        /// the player is not in the roster.
        /// </summary>
        public bool IsBoardAssign()
        {
            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            if (playerIndex != -1)
            {
                if (gameData.Players[playerIndex].BoardType != Board.Type.None)
                {
                    return true;

                }
                else { return false; }
            }
            return false;


        }

        /// <summary>
        /// Writes the board to both CurrentPlayer and the roster entry, because after
        /// SetStartNewRoundEvent these can be different objects.
        /// </summary>
        public void SelectBoardType(Board.Type board)
        {
            gameData.CurrentPlayer.BoardType = board;

            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            if (playerIndex != -1)
            {
                gameData.Players[playerIndex].BoardType = board;

            }



            SaveGame();

            OnSetBoardType?.Invoke(board);
        }

        /// <summary>
        /// Stores the board index on both CurrentPlayer and the roster entry for the same reason as
        /// SelectBoardType, then saves.
        /// </summary>
        public void VirtualBoardIndex(int index)
        {
            gameData.CurrentPlayer.BoardIndex = index;
          

            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);

            if (playerIndex != -1)
            {
                gameData.Players[playerIndex].BoardIndex = index;
            }


            SaveGame();
        }

        /// <summary>
        /// Writes the serialized GameData to the local file and sets PlayerPrefs markers, including
        /// the Photon room name; the host also saves question ids for recovery. PlayerPrefs.Save is
        /// not called here, unlike in SaveGameForReconnection.
        /// </summary>
        public void SaveGame()
        {
            // Skip saving the game when joining a new game. Otherwise we will overwrite the saved game if joining another game after interrupted one
            if (!PhotonModel.IsGameStart)
                return;
            
            Log($"Saving game id:{gameData.GameId}, isGameCompleted: {gameCompleted}. Starts");
            
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            
            var serializedGameData = Serialization.Serialize(gameData, false);
            Persistence.SaveFile(SavedGameFilename, serializedGameData);
            
            if (PhotonModel.IsHost)
            {
                persistenceForRecovery.SaveQuestionsIds();
            }

            PlayerPrefs.SetString("SavedGame", "gameSaved");
            PlayerPrefs.SetString("PlayedRoomId", PhotonModel.RoomName);
            
            sw.Stop();
            Log($"Saving game finished: {sw.ElapsedMilliseconds} ms");
            
            OnGameSaved?.Invoke();
        }
        
        /// <summary>
        /// Save game without raising OnGameSaved event. This is intended to be used in situations where the app
        /// was interrupted and was put to background.
        /// </summary>
        public void SaveGameForReconnection()
        {
            // Writes whatever the value of IsGameStart, then flushes PlayerPrefs to disk with
            // Save, so the markers persist even if the process ends while in the background.
            var serializedGameData = Serialization.Serialize(gameData, false);
            Persistence.SaveFile(SavedGameFilename, serializedGameData);

            PlayerPrefs.SetString("SavedGame", "gameSaved");
            PlayerPrefs.SetString("PlayedRoomId", PhotonModel.RoomName);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Checks only the PlayerPrefs marker; SavedGameExists also needs the file.
        /// </summary>
        public bool IsGameSaved()
        {
            return PlayerPrefs.HasKey("SavedGame");
        }

        /// <summary>
        /// Replaces gameData with the deserialized file, puts back category colors and, on the
        /// host, restores question content. Any exception in these steps, or an empty or missing
        /// file, deletes the save markers and raises OnGameLoadedFailed. IsLoadForSave is handed to
        /// OnGameLoaded so listeners can tell a load made for SaveGame.
        /// </summary>
        public void LoadGameFromSavedFile(bool IsLoadForSave = false)
        {
            Log("LoadGame From Saved file");
            string game = Persistence.LoadFile(SavedGameFilename);
            if (!string.IsNullOrEmpty(game))
            {
                try
                {
                    var deserialized = Serialization.Deserialize(game);
                    gameData = deserialized;
                    RestoreColorCategories();

                    if (PhotonModel.IsHost)
                    {
                        persistenceForRecovery.RestoreQuestionsContentFromSavedFiles();
                    }
                    
                    OnGameLoaded?.Invoke(IsLoadForSave);
                }
                catch (Exception)
                {
                    DeleteGameSave();
                    OnGameLoadedFailed?.Invoke();
                }
            }
            else
            {
                DeleteGameSave();
                OnGameLoadedFailed?.Invoke();
            }
        }

        /// <summary>
        /// Removes only the PlayerPrefs markers. The save file stays on disk, but SavedGameExists
        /// reports false without the marker.
        /// </summary>
        public void DeleteGameSave()
        {
            Log("DeleteGameSave");
            PlayerPrefs.DeleteKey("SavedGame");
            PlayerPrefs.DeleteKey("PlayedRoomId");
            OnGameSaveDeleted?.Invoke();
        }

        public bool SavedGameExists()
        {
            if (PlayerPrefs.HasKey("SavedGame") && Persistence.Exists(SavedGameFilename))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets fixed colors by position, so the first six categories get green, orange, blue,
        /// purple, red and yellow in that order. Fewer than six categories throws, and
        /// LoadGameFromSavedFile catches that as a failed load.
        /// </summary>
        private void RestoreColorCategories()
        {
            GameData.Categories[0].CategoryColor = Constants.COLOR_GREEN;
            GameData.Categories[1].CategoryColor = Constants.COLOR_ORANGE;
            GameData.Categories[2].CategoryColor = Constants.COLOR_BLUE;
            GameData.Categories[3].CategoryColor = Constants.COLOR_PURPLE;
            GameData.Categories[4].CategoryColor = Constants.COLOR_RED;
            GameData.Categories[5].CategoryColor = Constants.COLOR_YELLOW;
        }

        #endregion
        # region Platform End of Game
        /// <summary>
        /// Records board movement only for players who chose a board, and saves the change.
        /// </summary>
        public void SetBoardPlayerMovement(bool value)
        {
            if (gameData.CurrentPlayer.BoardType != Board.Type.None)
            {
                gameData.CurrentPlayer.IsMomentActiveOnBoard = value;
                SaveGame();
            }
        }

        public Board.Type GetPlayerSelectBoardType()
        {
            int playerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            if (playerIndex != -1)
            {
                return gameData.Players[playerIndex].BoardType;
            }
            return Board.Type.None;
        }

        /// <summary>
        /// Wraps around with modulo, so after the last player it returns the first player's board:
        /// index 3 of 4 gives index 0.
        /// </summary>
        public Board.Type GetNextPlayerSelectBoardType()
        {
            if (gameData.Players == null || gameData.Players.Count == 0)
            {
                return Board.Type.None;
            }

            int currentPlayerIndex = gameData.Players.FindIndex(q => q.UserId == gameData.CurrentPlayer.UserId);
            if (currentPlayerIndex == -1)
            {
                return Board.Type.None;
            }

            int nextPlayerIndex = (currentPlayerIndex + 1) % gameData.Players.Count;
            return gameData.Players[nextPlayerIndex].BoardType;
        }

        /// <summary>
        /// Draws a random question from the category named PITFALL and updates the same stats as
        /// ChooseQuestion. It sets CurrentQuestion directly instead of through SetCurrentQuestion,
        /// does not count QuestionsPlayed and raises no events. It throws if no PITFALL category
        /// exists.
        /// </summary>
        public QuestionData ChoosePitfallQuestion()
        {

            string categoryKey = "PITFALL";
            int categoryId = gameData.Categories.Find(x => x.Category == categoryKey).Id;
            var currentCategory = gameData.Categories.Find(x => x.Id == categoryId);

            var age = gameData.CurrentPlayer.WeightedAge;
            
            var bank = FilteredQuestionsBank.CreateForNormalRound(gameData, categoryKey);
            var highestPriorityPercentage = (int)(currentCategory.HighestPriorityChance * 100);
            var questionData = _QuestionSelector.GetQuestion(bank, age, null, QuestionSorting.SortingType.RANDOM,
                    QuestionFilter.FilterType.NoFilter, highestPriorityPercentage, currentCategory.LowerPriorityDepth);

            if (questionData == null)
            {
                var alertData = new AlertData
                {
                    TitleTerm = Constants.QUESTION_ERROR,
                    MessageTerm = Constants.QUESTION_ERROR_DESCRIPTION,
                    ButtonTerms = new()
                    {
                        Constants.TERM_OK
                    }
                };
                ModalView.Instance.ShowAlert(alertData, true);
                return null;
            }
            bool isCategoryAgeExists = gameData.CategoryAge.Exists(x => x.CategoryId == categoryId && x.AgeId == (int)age);
            CategoryAgeData categoryAge = new CategoryAgeData();
            if (!isCategoryAgeExists)
            {
                categoryAge.CategoryId = categoryId;
                categoryAge.AgeId = (int)age;
                categoryAge.TotalQuestionsServed = 1;
                gameData.CategoryAge.Add(categoryAge);
            }
            else
            {
                categoryAge = gameData.CategoryAge.Find(x => x.CategoryId == categoryId && x.AgeId == (int)age);
                categoryAge.TotalQuestionsServed = categoryAge.TotalQuestionsServed + 1;
            }

            // Add to category played stats per user

            bool isCategoryAgePlayerExists = gameData.CurrentPlayer.CategoriesPlayed.Exists(x => x.CategoryId == categoryId);
            CategoryPlayedData categoryAgePlayer = new CategoryPlayedData();
            if (!isCategoryAgePlayerExists)
            {
                categoryAgePlayer.CategoryId = categoryId;
                categoryAgePlayer.QuestionPlayed = 1;
                gameData.CurrentPlayer.CategoriesPlayed.Add(categoryAgePlayer);
            }
            else
            {
                categoryAgePlayer = gameData.CurrentPlayer.CategoriesPlayed.Find(x => x.CategoryId == categoryId);
                categoryAgePlayer.QuestionPlayed = categoryAgePlayer.QuestionPlayed + 1;
            }


            gameData.CurrentQuestion = questionData;

            Debug.Log($"PITFALL Question chosen: {questionData.QuestionMasterID}");
            return questionData;
        }

        /// <summary>
        /// Moves the given pitfall question into the PITFALL answered pile.
        /// </summary>
        public void AnswerPitfallQuestion(QuestionData questionData)
        {
            string categoryKey = "PITFALL";
            MoveQuestionToAnswered(questionData, categoryKey);
        }

        #endregion

        # region Ring Question
        /// <summary>
        /// Draws from the current category for the given ring type and draws again while the
        /// options contain duplicates. A null result, or a question still invalid after the retry
        /// limit, fails with OnQuestionChooseFailed and OnFailed. Only a valid question counts
        /// toward QuestionsPlayed and the stats, becomes current and raises OnQuestionChoose before
        /// OnSucess.
        /// </summary>
        public void ChooseRingQuestion(string ringType, Action OnSucess, Action OnFailed)
        {
            Debug.Log("Choose Ring question");
            var currentCategory = gameData.CurrentCategory;

            var categoryKey = currentCategory.Category;

            var age = gameData.CurrentPlayer.WeightedAge;

            // Skip any ring question whose options array has duplicates.
            var question = GetRingQuestionFromBank(ringType, age, categoryKey, currentCategory);
            var attempts = 0;

            // attempts++ < 50 compares before incrementing, so redraws run for attempts 0 through
            // 49: at most 50 redraws after the first draw.
            while (question != null && question.RingData != null && HasDuplicateRingOptions(question.RingData) &&
                   attempts++ < 50)
            {
                Debug.LogError("[GameModel] Skipping invalid ring question (duplicate options). " +
                               $"Category: {currentCategory.Category} (id: {currentCategory.Id}), " +
                               $"QuestionMasterId: {question.QuestionMasterID}, ringType: {ringType}");

                question = GetRingQuestionFromBank(ringType, age, categoryKey, currentCategory);
            }

            // Checked again because the loop may have stopped at the attempt limit with an invalid
            // question still in hand.
            if (question == null || question.RingData == null || HasDuplicateRingOptions(question.RingData))
            {
                Debug.LogError(
                    $"[GameModel] ChooseRingQuestion failed: no valid question for ringType={ringType}");
                OnQuestionChooseFailed?.Invoke();

                if (OnFailed != null)
                    OnFailed();
                return;
            }

            GameData.CurrentPlayer.QuestionsPlayed++;

            // Add to category played stats
            bool isCategoryAgeExists = gameData.CategoryAge.Exists(x => x.CategoryId == currentCategory.Id && x.AgeId == (int)age);
            CategoryAgeData categoryAge = new CategoryAgeData();
            if (!isCategoryAgeExists)
            {
                categoryAge.CategoryId = currentCategory.Id;
                categoryAge.AgeId = (int)age;
                categoryAge.TotalQuestionsServed = 1;
                gameData.CategoryAge.Add(categoryAge);
            }
            else
            {
                categoryAge = gameData.CategoryAge.Find(x => x.CategoryId == currentCategory.Id && x.AgeId == (int)age);
                categoryAge.TotalQuestionsServed = categoryAge.TotalQuestionsServed + 1;
            }

            // Add to category played stats per user

            bool isCategoryAgePlayerExists = gameData.CurrentPlayer.CategoriesPlayed.Exists(x => x.CategoryId == currentCategory.Id);
            CategoryPlayedData categoryAgePlayer = new CategoryPlayedData();
            if (!isCategoryAgePlayerExists)
            {
                categoryAgePlayer.CategoryId = currentCategory.Id;
                categoryAgePlayer.QuestionPlayed = 1;
                gameData.CurrentPlayer.CategoriesPlayed.Add(categoryAgePlayer);
            }
            else
            {
                categoryAgePlayer = gameData.CurrentPlayer.CategoriesPlayed.Find(x => x.CategoryId == currentCategory.Id);
                categoryAgePlayer.QuestionPlayed = categoryAgePlayer.QuestionPlayed + 1;
            }

            Debug.Log($"Question chosen: {question.QuestionMasterID}");

            SetCurrentQuestion(question);

            OnQuestionChoose?.Invoke(question);

            if (OnSucess != null)
                OnSucess();
        }

        /// <summary>
        /// Shared by ChooseRingQuestion and RingQuestionAvailable. It passes ringType to the
        /// selector where normal questions pass null, and builds a new filtered bank on every call.
        /// </summary>
        public QuestionData GetRingQuestionFromBank(string ringType, AgeLevel.Age age, string categoryKey, CategoryData currentCategory)
        {
            _QuestionSelector.SetAlternativeAgeGroups((int)age);
            var bank = FilteredQuestionsBank.CreateForNormalRound(gameData, categoryKey);
            
            var sorting = currentCategory.CategorySequence == "sequential"
                ? QuestionSorting.SortingType.SEQUENTIAL
                : QuestionSorting.SortingType.RANDOM;
            var highestPriorityPercentage = (int)(currentCategory.HighestPriorityChance * 100);
            return _QuestionSelector.GetQuestion(bank, age, ringType, sorting, QuestionFilter.FilterType.NoFilter,
                    highestPriorityPercentage, currentCategory.LowerPriorityDepth);
        }


        /// <summary>
        /// Closes a ring question by moving it to answered. A winner gets ring points, the ring,
        /// the stats and any pre-question bonus assists; a loser has points deducted. Unlike
        /// CorrectAnswer, it neither clears the pre-question bonus flag nor raises
        /// OnAssistsAwarded. OnSuccess receives the cached _pointsToEarn.
        /// </summary>
        public void EndRingQuestion(bool isWinner, Action<int> OnSuccess)
        {
            MoveCurrentQuestionToAnswered();
            if (isWinner)
            {
                AddRingPoints();
                AddRingToPlayer();
                gameData.CurrentPlayer.IsSelectedRingQuestion = false;


                CategoryAgeData cuentAndGameData = gameData.CategoryAge.Find(x => x.CategoryId == gameData.CurrentCategory.Id && x.AgeId == (int)gameData.CurrentPlayer.WeightedAge);
                if (cuentAndGameData != null)
                    cuentAndGameData.CorrectAnswerCount = cuentAndGameData.CorrectAnswerCount + 1;
                CategoryPlayedData currentAndPlayerData = gameData.CurrentPlayer.CategoriesPlayed.Find(x => x.CategoryId == gameData.CurrentCategory.Id);
                if (currentAndPlayerData != null)
                    currentAndPlayerData.CorrectAnswerCount = currentAndPlayerData.CorrectAnswerCount + 1;
                GameData.CurrentPlayer.CorrectAnswers++;
                gameData.CurrentPlayer.AnsweredCounter++;
                Debug.Log("Correct Answer PreQuestionBonus " + gameData.PreQuestionBonus);

                if (gameData.PreQuestionBonus)
                {
                    AddRewardedAssists(amount: 3);
                }

                OnCorrectAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
            }
            else
            {
                RemovePoints();
                OnWrongAnswer?.Invoke(gameData.CurrentPlayer, _pointsToEarn);
            }

            if (OnSuccess != null)
                OnSuccess(_pointsToEarn);
        }

        #endregion

        # region Final Round
        /// <summary>
        /// Clears the ring and random flags and draws a random question from the final-round bank,
        /// with 100 percent highest priority and depth 1. On failure the QuestionsPlayed increment
        /// is undone and null is returned. A question found in SpentFinalRoundQuestions is taken
        /// out of that pool. CurrentQuestion is not set here.
        /// </summary>
        public QuestionData ChooseFinalRoundQuestion()
        {
            GameData.CurrentPlayer.QuestionsPlayed++;
            gameData.CurrentCategory.IsRing = false;
            gameData.CurrentCategory.IsRandom = false;
            gameData.CurrentPlayer.IsSelectedRingQuestion = false;

            var age = gameData.CurrentPlayer.WeightedAge;

            var bank = FilteredQuestionsBank.CreateForFinalRound(gameData);
            var questionData = _QuestionSelector.GetQuestion(bank, age, null, QuestionSorting.SortingType.RANDOM,
                    QuestionFilter.FilterType.NoFilter, 100, 1);

            // If the questions is none, display alert
            if (questionData == null)
            {
                var alertData = new AlertData
                {
                    TitleTerm = Constants.QUESTION_ERROR,
                    MessageTerm = Constants.QUESTION_ERROR_DESCRIPTION,
                    ButtonTerms = new()
                    {
                        Constants.TERM_OK
                    }
                };
                ModalView.Instance.ShowAlert(alertData, true);
                GameData.CurrentPlayer.QuestionsPlayed--;
                return null;
            }

            //start asking question from Final Round spent question
            Log($"Spent question pool size: {gameData.SpentFinalRoundQuestions.Count}");
            if (gameData.SpentFinalRoundQuestions.Contains(questionData))
            {
                Log($"Removing question from spent pool, question id: {questionData.QuestionMasterID}");
                gameData.SpentFinalRoundQuestions.Remove(questionData);
            }

            return questionData;
        }

        /// <summary>
        /// Moves the question to answered and counts a correct answer without adding points. It
        /// then sends the serialized current player, their points and the timer state as an answer
        /// result through PhotonModel.
        /// </summary>
        public void AnswerFinalRoundQuestion(QuestionData questionData, bool isCorrect)
        {
            // Take the question to the answered pile
            MoveQuestionToAnswered(questionData);

            if (isCorrect)
            {
                GameData.CurrentPlayer.CorrectAnswers++;
                gameData.CurrentPlayer.AnsweredCounter++;
                gameData.PreQuestionBonus = false;
            }

            var answerResultData = new AnswerResultData(Serialization.SerializePlayerData(gameData.CurrentPlayer),
                gameData.CurrentPlayer.CollectedPoints, true, IsTurnTimeRunning);

            PhotonModel.SendAnswerResult(answerResultData);
        }

        #endregion

        #region TurnTimer

        /// <summary>
        /// Looks up the turn length by speed and by player count as a string key: Normal with 3
        /// players reads NormalTurnTimes["3"]. Any type other than Slow or Normal, including Manual
        /// and NoLimit, uses the fast table; a missing count key throws.
        /// </summary>
        private int GetTotalTurnTime()
        {
            if (GameData.TurnTimeType == Data.TurnTime.Type.Slow)
                return GlobalConfigModel.GlobalConfig.TurnTimesConfig.SlowTurnTimes[GameData.Players.Count.ToString()];
            else if (GameData.TurnTimeType == Data.TurnTime.Type.Normal)
                return GlobalConfigModel.GlobalConfig.TurnTimesConfig.NormalTurnTimes[GameData.Players.Count.ToString()];
            else
                return GlobalConfigModel.GlobalConfig.TurnTimesConfig.FastTurnTimes[GameData.Players.Count.ToString()];
        }

        /// <summary>
        /// Manual timing uses the question's TimeAllowed, other types the table value. A player
        /// with IsAddExtraTime gets that value multiplied by AddExtraTime and truncated: 30 seconds
        /// times 1.5 gives 45.
        /// </summary>
        public void SetTurnTimer()
        {
            GameData.TurnTimer = GameData.TurnTimeType == Data.TurnTime.Type.Manual
                ? gameData.CurrentQuestion.TimeAllowed
                : TotalTurnTime;
            GameData.TurnTimer = gameData.CurrentPlayer.IsAddExtraTime ? (int)(GameData.TurnTimer * GlobalConfigModel.GlobalConfig.AddExtraTime) : GameData.TurnTimer;
            OnSetTurnTimer?.Invoke(GameData.TurnTimer);
        }

        /// <summary>
        /// Every client marks the timer as running, but only the host resets the spent counter and
        /// runs the countdown; other clients receive timer values through the Photon handlers.
        /// </summary>
        public void StartTurnTimer()
        {
            _turnTimeRunning = true;

            if (PhotonModel.IsHost)
            {
                _spendQuestionTimer = 0;
                // Started by name so that StopCoroutine(nameof(TurnTimer)) can stop it; Unity
                // stops coroutines by string only if they were started by that string.
                StartCoroutine(nameof(TurnTimer));
            }
        }

        /// <summary>
        /// Clears the running flag everywhere; only the host has a countdown coroutine to stop.
        /// </summary>
        public void StopTurnTimer()
        {
            _turnTimeRunning = false;

            if (PhotonModel.IsHost)
                StopCoroutine(nameof(TurnTimer));
        }

        /// <summary>
        /// Ticks once per second on the host, lowering TurnTimer and raising the spent counter
        /// until zero, then clears the running flag and raises OnGameTimeout. NoLimit ends at once
        /// without a timeout and leaves the running flag set. A timer already at zero times out
        /// without waiting.
        /// </summary>
        private IEnumerator TurnTimer()
        {
            if (GameData.TurnTimeType == Data.TurnTime.Type.NoLimit) yield break;  // no limit: the turn never times out
            while (GameData.TurnTimer > 0)
            {
                yield return new WaitForSeconds(1);
                GameData.TurnTimer--;

                _spendQuestionTimer++;

                OnTurnTimerUpdate?.Invoke(gameData.TurnTimer);
            }

            if (PhotonModel.IsHost)
            {
                _turnTimeRunning = false;
                OnGameTimeout?.Invoke();
            }
        }

        /// <summary>
        /// Applies a timer value received over Photon and notifies listeners; SendSetTurnTimerEvent
        /// stores its value without notifying.
        /// </summary>
        private void SendTurnTimerUpdatedEvent(int turnTimer)
        {
            gameData.TurnTimer = turnTimer;
            OnTurnTimerUpdated?.Invoke(gameData.TurnTimer);
        }

        private void SendSetTurnTimerEvent(int turnTime)
        {
            gameData.TurnTimer = turnTime;
        }

        /// <summary>
        /// Starts or stops the timer on request from a Photon event; the countdown parts still act
        /// only on the host.
        /// </summary>
        private void UpdateTurnTimerEvent(bool isStop)
        {
            if (isStop)
            {
                StopTurnTimer();
                return;
            }

            StartTurnTimer();
        }
        #endregion
        #region  Turn time out
        /// <summary>
        /// Only raises OnNextPlayerTurn and changes no state.
        /// </summary>
        public void GameTimeOut()
        {
           
            OnNextPlayerTurn?.Invoke();
        }

       

        #endregion

        #region TestGameData

        /// <summary>
        /// Copies points, rings, correct answers and questions played from the passed player onto
        /// the roster entry, then saves; the ring list is assigned by reference.
        /// </summary>
        public void SetWinningTestPlayerData(Data.Player player)
        {
            var index = gameData.Players.FindIndex(q => q.UserId == player.UserId);

            gameData.Players[index].CollectedPoints = player.CollectedPoints;
            gameData.Players[index].CollectedRings = player.CollectedRings;
            gameData.Players[index].CorrectAnswers = player.CorrectAnswers;
            gameData.Players[index].QuestionsPlayed = player.QuestionsPlayed;
            SaveGame();

            Debug.Log($"SetWinningTestPlayerData-> Name :{gameData.Players[index].Name},Points :{gameData.Players[index].CollectedPoints},Rings :{gameData.Players[index].CollectedRings.Count}, Corrected Answer : {gameData.Players[index].CorrectAnswers}, Total Questions Played :{gameData.Players[index].QuestionsPlayed}");
        }


        /// <summary>
        /// Throws for an unknown id, since FindIndex returns -1.
        /// </summary>
        public void SetControllerView(bool isSelected, int playerID)
        {
            var index = gameData.Players.FindIndex(q => q.UserId == playerID);
            gameData.Players[index].IsControllerViewSelected = isSelected;
            SaveGame();
        }

        /// <summary>
        /// An unknown id makes Find return null; the catch turns that, and any other exception,
        /// into false.
        /// </summary>
        public bool IsControllerViewSelected(int id)
        {
            try
            {
                return gameData.Players.Find(x => x.UserId == id).IsControllerViewSelected;
            }
            catch
            {
                return false;
            }
        }
        #endregion


        #region Trivia
        /// <summary>
        /// Adds the [GameModel] prefix and colors the message magenta through the Colored string
        /// extension.
        /// </summary>
        private void Log(string message)
        {
            Debug.Log(("[GameModel] " + message).Colored(Color.magenta));
        }
        #endregion

        #region MagicMic
        public void AnswerQuestionFromVoice(string answer)
        {
            OnAnswerFromVoice?.Invoke(answer);
        }
        /// <summary>
        /// Clears the save markers, then wipes every PlayerPrefs key and quits the application.
        /// </summary>
        public void LogoutGame()
        {
            DeleteGameSave();
            PlayerPrefs.DeleteAll();
            Application.Quit();
        }
        #endregion


        /// <summary>
        /// Checks whether a ring question with ring data is available from the unanswered pool for the given ring type
        /// </summary>
        /// <returns>true if such a question is available</returns>
        public bool RingQuestionAvailable(string ringType)
        {
            var currentCategory = gameData.CurrentCategory;
            var categoryKey = currentCategory.Category;
            var age = gameData.CurrentPlayer.WeightedAge;
            var question = GetRingQuestionFromBank(ringType, age, categoryKey, currentCategory);

            // Available only when the draw came from the pool named "unanswered" and has ring
            // data; a question taken from any other pool counts as not available. The drawn
            // question is not kept.
            var result = question != null && QuestionPool == "unanswered" && question.RingData != null;

            Debug.Log($"[RingOverride] Ring question {(result ? "available" : "not available")} for {ringType} - {categoryKey} - {age}, LastQuestion from {QuestionPool}");
            return result;
        }

        #region Virtual Board
        /// <summary>
        /// Applies received assist counts to the matching roster entry, makes that entry
        /// CurrentPlayer and saves, so the updated player also becomes the current one.
        /// </summary>
        private void SendUpdatedAssistsEvent(Data.Player player)
        {
            var playerIndex = gameData.Players.FindIndex(x => x.UserId == player.UserId);
            gameData.Players[playerIndex].Assists = player.Assists;
            gameData.CurrentPlayer = GameData.Players[playerIndex];
            SaveGame();
        }
        #endregion

        /// <summary>
        /// Stores the global golden question config as JSON inside GameData, so it is saved with
        /// the game.
        /// </summary>
        public void SetGoldenQuestionConfig(Action OnSuccess)
        {
            string goldenQuestionConfig = JsonConvert.SerializeObject(GlobalConfigModel.GlobalConfig.GoldenQuestionConfig);
            Debug.Log("SetGoldenQUestionConfig " + goldenQuestionConfig);
            gameData.GoldenQuestionConfig = goldenQuestionConfig;
            SaveGame();
            if (OnSuccess != null)
            {
              OnSuccess();
            }
            
        }

        /// <summary>
        /// Stops the TimePlayed loop when the component is destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (gameTimePlayedCoroutine != null)
            {
                StopCoroutine(gameTimePlayedCoroutine);
            }
        }

        /// <summary>
        /// Removes the current question from its category's unanswered, answered and spent pools
        /// wherever it is found. List.Remove matches by the element's Equals, and a pool without
        /// the question is left unchanged.
        /// </summary>
        public void RemoveCurrentQuestion()
        {
            if (gameData.UnansweredQuestions.TryGetValue(gameData.CurrentCategory.Category, out var unanswered))
            {
                unanswered.Remove(gameData.CurrentQuestion);
                Debug.Log($"[GameModel] Removed question with media error from unanswered: {gameData.CurrentQuestion.QuestionMasterID}");
          
             
            }

            if (gameData.AnsweredQuestions.TryGetValue(gameData.CurrentCategory.Category, out var answered))
            {
                answered.Remove(gameData.CurrentQuestion);
                Debug.Log($"[GameModel] Removed question with media error from answered: {gameData.CurrentQuestion.QuestionMasterID}");
            }

            if (gameData.SpentQuestions.TryGetValue(gameData.CurrentCategory.Category, out var spent))
            {
                spent.Remove(gameData.CurrentQuestion);
                Debug.Log($"[GameModel] Removed question with media error from spent: {gameData.CurrentQuestion.QuestionMasterID}");
            }
        }

        /// <summary>
        /// Returns true when the ring question's options contain duplicates. Slider range questions are not checked.
        /// </summary>
        private bool HasDuplicateRingOptions(QuestionData.RingQuestionData ringData)
        {
            List<string> options = ringData?.Options;
            // Missing ring data or options count as having no duplicates.
            if (options == null)
            {
                return false;
            }

            if (ringData.RingType == "SliderRange")
            {
                return false;
            }

            // HashSet.Add returns false on a value's second occurrence, so the first repeat ends
            // the scan: options A, B, A return true at the third item. Strings are compared with
            // the default case-sensitive ordinal comparer.
            var seen = new HashSet<string>();
            foreach (var option in options)
            {
                if (!seen.Add(option))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
