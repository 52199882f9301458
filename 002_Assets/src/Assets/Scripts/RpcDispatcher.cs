/*
 * Relays game events between Photon PUN clients. Each public method sends an RPC through
 * PhotonView, either to one given Player (mostly a parameter named hostPlayer or host) or to
 * RpcTarget.All or RpcTarget.AllBuffered. On every receiving client, the matching [PunRPC] method
 * raises the Action field of the same topic, which other scripts subscribe to. Many topics come as
 * a pair: a Select/tap call goes to the host only, and a Send/Move call broadcasts the resulting
 * data to everyone. The two close-view broadcasts share one local cooldown.
 */
using Meldaren.Utilities;
using Meldaren.Utilities.Networking;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RpcDispatcher : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before any send method runs, because every method dereferences it without a
    /// check. RPCs only reach this same component on the matching view on other clients, so each
    /// client needs this script on that view.
    /// </summary>
    public PhotonView PhotonView;
    #region Actions

    /// <summary>
    /// These are public delegate fields, not events, so any script can add handlers with +=. An
    /// assignment with = replaces every existing handler. The receivers use ?.Invoke, so an RPC
    /// that arrives while no handler is attached is dropped without error.
    /// </summary>
    public Action<bool> OnHostPlayerChangedEvent;
    public Action OnHostPlayerLeaveRoomEvent;
    public Action<string> OnShufflePlayersEvent;
    public Action OnStartNewGameEvent;
    /// <summary>
    /// The Player argument is filled from the sender of the RPC on the receiving side, not by the
    /// caller.
    /// </summary>
    public Action<int[], Player> OnSelectRemotePlayerEvent;
    public Action<string, Player> OnUpdateRemotePlayerStatusEvent;
    public Action<string, string> OnSendRemotePlayerStatusEvent;
    public Action<string> OnRemoveRemotePlayerEvent;
    public Action OnSelectRollADiceEvent;
    public Action<int, bool> OnSelectCategoryEvent;
    public Action<string> OnSendCurrentCategoryDataEvent;
    public Action<int, string> OnSelectRingCategoryEvent;
    public Action<string> OnSendCurrentRingCategoryDataEvent;
    public Action<int, string> OnRingCollectedEvent;
    public Action OnSelectQuestionEvent;
    public Action<string> OnSendQuestionDataEvent;
    public Action OnSelectRandomQuestionEvent;
    public Action OnSelectFinalRoundQuestionEvent;
    public Action OnShowQuestionEvent;
    public Action<string> OnSubmitAnswerEvent;
    public Action<string> OnSelectAnswerEvent;
    public Action<string> OnSendAnswerResultEvent;
    public Action OnSendRoundCompletedEvent;
    public Action<bool> OnSendAssistsAwardedEvent;

    public Action<byte[]> OnSetNextPlayerEvent;
    public Action<bool> OnSendTurnStartedEvent;
    public Action<bool> OnSendTurnContinuedEvent;

    public Action<bool> OnSendFinalRoundStartedEvent;
    public Action OnSendFinalRoundContinuedEvent;
    public Action OnSelectTimeAssistEvent;
    public Action<int> OnSendTimeAssistEvent;
    public Action OnSelectSkipAssistEvent;
    public Action<int> OnSendSkipAssistEvent;
    public Action OnSelectFiftyFiftyAssistEvent;
    public Action<string, int> OnSendFiftyFiftyAssistEvent;
    public Action<string> OnNextPlayerButtonEvent;
    public Action<string> OnSendNextPlayerTurnEvent;
    public Action<string> OnContinuePlayerButtonEvent;
    public Action<string> OnSendContinuePlayerTurnEvent;

    public Action<byte[], bool> OnSendStartNewRoundEvent;
    public Action OnStartNewTurnEvent;
    public Action OnSendStartNewTurnEvent;
    public Action OnSelectRingQuestionEvent;
    public Action OnMoveToRingQuestionEvent;

    public Action<string> OnSendPlayersRankingEvent;
    public Action OnSendGameCompletedEvent;
    public Action<Player> OnFinishGameEvent;
    public Action OnSendFinishGameEvent;

    public Action<string> OnSelectBoardTypeEvent;
    public Action<string> OnSendBoardTypeEvent;
    public Action OnSelectVitualBoardEvent;
    public Action OnMoveToVirtualBoardEvent;

    public Action <string> OnSelectBoardCategoryEvent;
    public Action <string> OnChooseBoardCategoryEvent;
    public Action OnButtonBackTappedEvent;
    public Action OnGoToBackViewEvent;

    public Action<int> OnSendTurnTimerUpdatedEvent;
    public Action<int> OnSendSetTurnTimerEvent;
    public Action OnTurnTimeOutEvent;
    public Action<bool> OnUpdateTurnTimerEvent;
    public Action OnSendNoBoostGivenEvent;
    public Action OnSendPreQuestionBoostEvent;
    public Action<int> OnSendPointsAddedEvent;

    public Action<bool, int> OnSetControllerViewEvent;
    public Action OnCloseTimesUpViewEvent;
    public Action OnSendCloseTimesUpViewEvent;
    public Action<bool> OnCloseExplanationViewEvent;
    public Action<bool> OnSendCloseExplanationViewEvent;
    public Action<byte[]> OnSendUpdatedAssistsEvent;

    public Action OnSelectGoldenQuestionEvent;
    public Action<int> OnSetQuestionStatisticsEvent;
    #endregion

    /// <summary>
    /// Only the master client actually sends this. Any other client calling it does nothing and
    /// gets no error. With RpcTarget.All, the sending client runs the handler too.
    /// </summary>
    public void HostPlayerChanged(bool isGameStart)
    {
        if (PhotonNetwork.IsMasterClient)
            PhotonView.RPC(nameof(OnHostPlayerChanged), RpcTarget.All, isGameStart);
    }

    [PunRPC]
    void OnHostPlayerChanged(bool isGameStart) => OnHostPlayerChangedEvent?.Invoke(isGameStart);

    /// <summary>
    /// AllBuffered makes the server keep this call in the room's buffer, so clients that join later
    /// still receive it when they enter, until the buffer is cleared.
    /// </summary>
    public void HostPlayerLeaveRoom()
    {
        if (PhotonNetwork.IsMasterClient)
            PhotonView.RPC(nameof(OnHostPlayerLeaveRoom), RpcTarget.AllBuffered);
    }

    [PunRPC]
    void OnHostPlayerLeaveRoom() => OnHostPlayerLeaveRoomEvent?.Invoke();

    /// <summary>
    /// The list is copied to an int[] because the receiving RPC takes an int[]. A null list throws
    /// here before anything is sent.
    /// </summary>
    public void SelectRemotePlayer(List<int> Id, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectRemotePlayer), RpcTarget.All, Id.ToArray());
    }

    /// <summary>
    /// PUN appends PhotonMessageInfo on the receiving side; the caller does not pass it.
    /// info.Sender identifies which client made the selection.
    /// </summary>
    [PunRPC]
    void OnSelectRemotePlayer(int[] PlayerId, PhotonMessageInfo info) => OnSelectRemotePlayerEvent?.Invoke(PlayerId, info.Sender);

    /// <summary>
    /// Goes only to hostPlayer. The host then learns who reported the status through info.Sender.
    /// </summary>
    public void UpdateRemotePlayerStatus(string Ids, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnUpdateRemotePlayerStatus), hostPlayer, Ids);
    }

    [PunRPC]
    void OnUpdateRemotePlayerStatus(string Ids, PhotonMessageInfo info) => OnUpdateRemotePlayerStatusEvent?.Invoke(Ids, info.Sender);

    /// <summary>
    /// Broadcast form of the status update, where the sender id travels as an explicit string
    /// instead of coming from PhotonMessageInfo.
    /// </summary>
    public void SendRemotePlayerStatus(string Ids, string senderId)
    {
        PhotonView.RPC(nameof(OnSendRemotePlayerStatus), RpcTarget.All, Ids, senderId);
    }

    [PunRPC]
    void OnSendRemotePlayerStatus(string Ids, string senderId, PhotonMessageInfo info) => OnSendRemotePlayerStatusEvent?.Invoke(Ids, senderId);

    /// <summary>
    /// The removal list is a single string. How it is encoded is left to the subscribers.
    /// </summary>
    public void RemoveRemotePlayer(string removeRemotePlayers)
    {
        PhotonView.RPC(nameof(OnRemoveRemotePlayer), RpcTarget.All, removeRemotePlayers);
    }

    [PunRPC]
    void OnRemoveRemotePlayer(string removeRemotePlayers) => OnRemoveRemotePlayerEvent?.Invoke(removeRemotePlayers);

    /// <summary>
    /// Every client receives the same player string, so all clients apply one order instead of
    /// shuffling on their own.
    /// </summary>
    public void ShufflePlayers(string players)
    {
        PhotonView.RPC(nameof(OnShufflePlayers), RpcTarget.All, players);
    }

    [PunRPC]
    void OnShufflePlayers(string players) => OnShufflePlayersEvent?.Invoke(players);

    /// <summary>
    /// Sent to all clients, including the caller, with no master-client check.
    /// </summary>
    public void StartNewGame()
    {
        PhotonView.RPC(nameof(OnStartNewGame), RpcTarget.All);
    }

    [PunRPC]
    void OnStartNewGame() => OnStartNewGameEvent?.Invoke();
    /// <summary>
    /// Sent to one player only. The caller's own handler runs only if the caller is that player.
    /// </summary>
    public void SelectRollADice(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectRollADice), hostPlayer);
    }

    [PunRPC]
    void OnSelectRollADice() => OnSelectRollADiceEvent?.Invoke();

    /// <summary>
    /// The host receives the chosen id and the random flag. It replies to everyone through
    /// SendCurrentCategoryData.
    /// </summary>
    public void SelectCategory(int id, bool isRandom, Player host)
    {
        PhotonView.RPC(nameof(OnSelectCategory), host, id, isRandom);
    }

    [PunRPC]
    void OnSelectCategory(int id, bool isRandom) => OnSelectCategoryEvent?.Invoke(id, isRandom);
    /// <summary>
    /// Broadcasts the category data as one string to all clients.
    /// </summary>
    public void SendCurrentCategoryData(string categoryData)
    {
        PhotonView.RPC(nameof(OnSendCurrentCategoryData), RpcTarget.All, categoryData);
    }

    [PunRPC]
    void OnSendCurrentCategoryData(string categoryData) => OnSendCurrentCategoryDataEvent?.Invoke(categoryData);

    /// <summary>
    /// Request to the host, which answers everyone through SendQuestionData.
    /// </summary>
    public void SelectQuestion(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectQuestion), hostPlayer);
    }

    [PunRPC]
    void OnSelectQuestion() => OnSelectQuestionEvent?.Invoke();

    public void SendQuestionData(string data)
    {
        PhotonView.RPC(nameof(OnSendQuestionData), RpcTarget.All, data);
    }

    [PunRPC]
    void OnSendQuestionData(string data) => OnSendQuestionDataEvent?.Invoke(data);

    /// <summary>
    /// The RPC method here is OnRandomSelectQuestion, but it raises OnSelectRandomQuestionEvent.
    /// Because the call uses nameof, renaming the method keeps the sent name correct.
    /// </summary>
    public void SelectRandomQuestion(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnRandomSelectQuestion), hostPlayer);
    }

    [PunRPC]
    void OnRandomSelectQuestion() => OnSelectRandomQuestionEvent?.Invoke();

    /// <summary>
    /// Request to the host for a final-round question.
    /// </summary>
    public void SelectFinalRoundQuestion(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectFinalRoundQuestion), hostPlayer);
    }

    [PunRPC]
    void OnSelectFinalRoundQuestion() => OnSelectFinalRoundQuestionEvent?.Invoke();

    /// <summary>
    /// Broadcast with no payload. Receivers show a question they already received through
    /// SendQuestionData.
    /// </summary>
    public void ShowQuestion()
    {
        PhotonView.RPC(nameof(OnShowQuestion), RpcTarget.All);
    }

    [PunRPC]
    void OnShowQuestion() => OnShowQuestionEvent?.Invoke();

    /// <summary>
    /// The answer goes only to the host. SelectAnswer and SendAnswerResult are the broadcast
    /// counterparts.
    /// </summary>
    public void SubmitAnswer(string answer, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSubmitAnswer), hostPlayer, answer);
    }

    [PunRPC]
    void OnSubmitAnswer(string answer) => OnSubmitAnswerEvent?.Invoke(answer);

    public void SelectAnswer(string answer)
    {
        PhotonView.RPC(nameof(OnSelectAnswer), RpcTarget.All, answer);
    }

    [PunRPC]
    void OnSelectAnswer(string answer) => OnSelectAnswerEvent?.Invoke(answer);

    /// <summary>
    /// The result is a single string broadcast to all clients.
    /// </summary>
    public void SendAnswerResult(string resultData)
    {
        PhotonView.RPC(nameof(OnSendAnswerResult), RpcTarget.All, resultData);
    }

    [PunRPC]
    void OnSendAnswerResult(string resultData) => OnSendAnswerResultEvent?.Invoke(resultData);

    /// <summary>
    /// Tells all clients whether assists were awarded.
    /// </summary>
    public void SendAssistsAwarded(bool isAssistsAwarded)
    {
        PhotonView.RPC(nameof(OnSendAssistsAwarded), RpcTarget.All, isAssistsAwarded);
    }

    [PunRPC]
    void OnSendAssistsAwarded(bool isAssistsAwarded) => OnSendAssistsAwardedEvent?.Invoke(isAssistsAwarded);

    public void SendRoundCompleted()
    {
        PhotonView.RPC(nameof(OnSendRoundCompleted), RpcTarget.All);
    }

    [PunRPC]
    void OnSendRoundCompleted() => OnSendRoundCompletedEvent?.Invoke();

    /// <summary>
    /// The next player is sent as raw bytes. Subscribers of OnSetNextPlayerEvent must decode them.
    /// </summary>
    public void SetNextPlayer(byte[] player)
    {
        PhotonView.RPC(nameof(OnSetNextPlayer), RpcTarget.All, player);
    }

    [PunRPC]
    void OnSetNextPlayer(byte[] player) => OnSetNextPlayerEvent?.Invoke(player);

    /// <summary>
    /// The flag tells receivers whether this turn belongs to the final round.
    /// </summary>
    public void SendTurnStarted(bool isFinalRound)
    {
        PhotonView.RPC(nameof(OnSendTurnStarted), RpcTarget.All, isFinalRound);
    }

    [PunRPC]
    void OnSendTurnStarted(bool isFinalRound) => OnSendTurnStartedEvent?.Invoke(isFinalRound);

    public void SendTurnContinued(bool isFinalRound)
    {
        PhotonView.RPC(nameof(OnSendTurnContinued), RpcTarget.All, isFinalRound);
    }

    [PunRPC]
    void OnSendTurnContinued(bool isFinalRound) => OnSendTurnContinuedEvent?.Invoke(isFinalRound);

    /// <summary>
    /// The handler receives the same flag it was sent.
    /// </summary>
    public void SendFinalRoundStarted(bool isFinalRound)
    {
        PhotonView.RPC(nameof(OnSendFinalRoundStarted), RpcTarget.All, isFinalRound);
    }

    [PunRPC]
    void OnSendFinalRoundStarted(bool isFinalRound) => OnSendFinalRoundStartedEvent?.Invoke(isFinalRound);

    /// <summary>
    /// Buffered, so a client joining later still receives the final-round continuation.
    /// </summary>
    public void SendFinalRoundContinued()
    {
        PhotonView.RPC(nameof(OnSendFinalRoundContinued), RpcTarget.AllBuffered);
    }

    [PunRPC]
    void OnSendFinalRoundContinued() => OnSendFinalRoundContinuedEvent?.Invoke();

    /// <summary>
    /// Despite the Event suffix, this sends an RPC to the host. On the host it raises
    /// OnNextPlayerButtonEvent with the name of the view that was tapped.
    /// </summary>
    public void ButtonNextPlayerTappedEvent(Player hostPlayer, string viewName)
    {
        PhotonView.RPC(nameof(OnButtonNextPlayerTappedEvent), hostPlayer, viewName);
    }

    [PunRPC]
    void OnButtonNextPlayerTappedEvent(string viewName) => OnNextPlayerButtonEvent?.Invoke(viewName);

    /// <summary>
    /// Buffered to all, so late joiners also replay the move to the next player's turn.
    /// </summary>
    public void SendNextPlayerTurnEvent(string viewName)
    {
        PhotonView.RPC(nameof(OnSendNextPlayerTurn), RpcTarget.AllBuffered, viewName);
    }

    [PunRPC]
    void OnSendNextPlayerTurn(string viewName) => OnSendNextPlayerTurnEvent?.Invoke(viewName);

    /// <summary>
    /// Sends the continue-button tap to the host with the view name.
    /// </summary>
    public void ButtonContinuePlayerTappedEvent(Player hostPlayer, string viewName)
    {
        PhotonView.RPC(nameof(OnButtonContinuePlayerTappedEvent), hostPlayer, viewName);
    }

    [PunRPC]
    void OnButtonContinuePlayerTappedEvent(string viewName) => OnContinuePlayerButtonEvent?.Invoke(viewName);

    /// <summary>
    /// Sent with RpcTarget.All and not buffered, so a client that joins afterward does not receive
    /// it.
    /// </summary>
    public void SendContinuePlayerTurnEvent(string viewName)
    {
        PhotonView.RPC(nameof(OnSendContinuePlayerTurn), RpcTarget.All, viewName);
    }

    [PunRPC]
    void OnSendContinuePlayerTurn(string viewName) => OnSendContinuePlayerTurnEvent?.Invoke(viewName);

    /// <summary>
    /// Assist requests go to the host. The Send* methods broadcast the resulting amount.
    /// </summary>
    public void SelectTimeAssist(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectTimeAssist), hostPlayer);
    }

    [PunRPC]
    void OnSelectTimeAssist() => OnSelectTimeAssistEvent?.Invoke();

    /// <summary>
    /// Broadcasts the time-assist amount. Its meaning is decided by subscribers.
    /// </summary>
    public void SendTimeAssist(int amount)
    {
        PhotonView.RPC(nameof(OnSendTimeAssist), RpcTarget.All, amount);
    }

    [PunRPC]
    void OnSendTimeAssist(int amount) => OnSendTimeAssistEvent?.Invoke(amount);

    public void SelectSkipAssist(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectSkipAssist), hostPlayer);
    }

    [PunRPC]
    void OnSelectSkipAssist() => OnSelectSkipAssistEvent?.Invoke();

    /// <summary>
    /// Broadcasts the skip-assist amount.
    /// </summary>
    public void SendSkipAssist(int amount)
    {
        PhotonView.RPC(nameof(OnSendSkipAssist), RpcTarget.All, amount);
    }

    [PunRPC]
    void OnSendSkipAssist(int amount) => OnSendSkipAssistEvent?.Invoke(amount);

    public void SelectFiftyFiftyAssist(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectFiftyFiftyAssist), hostPlayer);
    }

    [PunRPC]
    void OnSelectFiftyFiftyAssist() => OnSelectFiftyFiftyAssistEvent?.Invoke();

    /// <summary>
    /// Carries the answers string and an amount to all clients.
    /// </summary>
    public void SendFiftyFiftyAssist(string answers, int amount)
    {
        PhotonView.RPC(nameof(OnSendFiftyFiftyAssist), RpcTarget.All, answers, amount);
    }

    [PunRPC]
    void OnSendFiftyFiftyAssist(string answers, int amount) => OnSendFiftyFiftyAssistEvent?.Invoke(answers, amount);

    /// <summary>
    /// The player bytes and the final-round flag arrive together, so receivers get both in one
    /// handler call.
    /// </summary>
    public void SendStartNewRound(byte[] player, bool isFinalRound)
    {
        PhotonView.RPC(nameof(OnSendStartNewRound), RpcTarget.All, player, isFinalRound);
    }

    [PunRPC]
    void OnSendStartNewRound(byte[] player, bool isFinalRound) => OnSendStartNewRoundEvent?.Invoke(player, isFinalRound);

    /// <summary>
    /// Request to the host to start a turn. SendStartNewTurn is the broadcast that follows it.
    /// </summary>
    public void StartNewTurn(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnStartNewTurn), hostPlayer);
    }

    [PunRPC]
    void OnStartNewTurn() => OnStartNewTurnEvent?.Invoke();

    public void SendStartNewTurn()
    {
        PhotonView.RPC(nameof(OnSendStartNewTurn), RpcTarget.All);
    }

    [PunRPC]
    void OnSendStartNewTurn() => OnSendStartNewTurnEvent?.Invoke();

    /// <summary>
    /// The host receives the ring category id and its colour string.
    /// </summary>
    public void SelectRingCategory(int id, string color, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectRingCategory), hostPlayer, id, color);
    }

    [PunRPC]
    void OnSelectRingCategory(int id, string color) => OnSelectRingCategoryEvent?.Invoke(id, color);

    public void SendCurrentRingCategoryData(string categoryData)
    {
        PhotonView.RPC(nameof(OnSendCurrentRingCategoryData), RpcTarget.All, categoryData);
    }

    [PunRPC]
    void OnSendCurrentRingCategoryData(string categoryData) => OnSendCurrentRingCategoryDataEvent?.Invoke(categoryData);

    /// <summary>
    /// Every client is told which user collected which ring colour.
    /// </summary>
    public void RingCollected(int userId, string ringColor)
    {
        PhotonView.RPC(nameof(OnRingCollected), RpcTarget.All, userId, ringColor);
    }

    [PunRPC]
    void OnRingCollected(int userId, string ringColor) => OnRingCollectedEvent?.Invoke(userId, ringColor);

    public void SelectRingQuestion(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectRingQuestion), hostPlayer);
    }

    [PunRPC]
    void OnSelectRingQuestion() => OnSelectRingQuestionEvent?.Invoke();

    /// <summary>
    /// Broadcast with no payload that moves all clients to the ring question.
    /// </summary>
    public void MoveToRingQuestion()
    {
        PhotonView.RPC(nameof(OnMoveToRingQuestion), RpcTarget.All);
    }

    [PunRPC]
    void OnMoveToRingQuestion() => OnMoveToRingQuestionEvent?.Invoke();

    /// <summary>
    /// The ranking is sent as one string.
    /// </summary>
    public void SendPlayersRanking(string playersRanking)
    {
        PhotonView.RPC(nameof(OnSendPlayersRanking), RpcTarget.All, playersRanking);
    }

    [PunRPC]
    void OnSendPlayersRanking(string playersRanking) => OnSendPlayersRankingEvent?.Invoke(playersRanking);

    public void SendGameCompleted()
    {
        PhotonView.RPC(nameof(OnSendGameCompleted), RpcTarget.All);
    }

    [PunRPC]
    void OnSendGameCompleted() => OnSendGameCompletedEvent?.Invoke();

    /// <summary>
    /// Goes to hostPlayer. The host's handler gets the requesting player from info.Sender.
    /// </summary>
    public void FinishGame(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnFinishGame), hostPlayer);
    }

    [PunRPC]
    void OnFinishGame(PhotonMessageInfo info) => OnFinishGameEvent?.Invoke(info.Sender);

    /// <summary>
    /// Sent only to the given player, not broadcast, so a single client can be told to finish.
    /// </summary>
    public void SendFinishGame(Player player)
    {
        PhotonView.RPC(nameof(OnSendFinishGame), player);
    }

    [PunRPC]
    void OnSendFinishGame() => OnSendFinishGameEvent?.Invoke();

    /// <summary>
    /// The board type string goes to the host. SendBoardType rebroadcasts it to everyone.
    /// </summary>
    public void SelectBoardType(string boardType, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectBoardType), hostPlayer, boardType);
    }

    [PunRPC]
    void OnSelectBoardType(string boardType) => OnSelectBoardTypeEvent?.Invoke(boardType);

    public void SendBoardType(string boardType)
    {
        PhotonView.RPC(nameof(OnSendBoardType), RpcTarget.All, boardType);
    }
    [PunRPC]
    void OnSendBoardType(string boardType) => OnSendBoardTypeEvent?.Invoke(boardType);

    /// <summary>
    /// Request to the host for the virtual board. MoveToVirtualBoard is the broadcast that follows.
    /// </summary>
    public void SelectVitualBoard(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectVitualBoard), hostPlayer);
    }

    [PunRPC]
    void OnSelectVitualBoard() => OnSelectVitualBoardEvent?.Invoke();

    public void MoveToVirtualBoard()
    {
        PhotonView.RPC(nameof(OnMoveToVirtualBoard), RpcTarget.All);
    }

    [PunRPC]
    void OnMoveToVirtualBoard() => OnMoveToVirtualBoardEvent?.Invoke();

    /// <summary>
    /// Board category data goes to the host. ChooseBoardCategory broadcasts the choice.
    /// </summary>
    public void SelectBoardCategory(string boardCategoryData, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSelectBoardCategory), hostPlayer, boardCategoryData);
    }

    [PunRPC]
    void OnSelectBoardCategory(string boardCategoryData) => OnSelectBoardCategoryEvent?.Invoke(boardCategoryData);

    public void ChooseBoardCategory(string boardCategoryData)
    {
        PhotonView.RPC(nameof(OnChooseBoardCategory), RpcTarget.All, boardCategoryData);
    }

    [PunRPC]
    void OnChooseBoardCategory(string boardCategoryData) => OnChooseBoardCategoryEvent?.Invoke(boardCategoryData);

    /// <summary>
    /// A back tap is reported to the host. GoToBackView tells all clients to step back.
    /// </summary>
    public void ButtonBackTappedEvent(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnButtonBackTapped), hostPlayer);
    }

    [PunRPC]
    void OnButtonBackTapped() => OnButtonBackTappedEvent?.Invoke();

    public void GoToBackView()
    {
        PhotonView.RPC(nameof(OnGoToBackView), RpcTarget.All);
    }

    [PunRPC]
    void OnGoToBackView() => OnGoToBackViewEvent?.Invoke();

    /// <summary>
    /// Broadcasts the timer value once per call. How often it is sent depends on the caller.
    /// </summary>
    public void SendTurnTimerUpdated(int timer)
    {
        PhotonView.RPC(nameof(OnSendTurnTimerUpdated), RpcTarget.All, timer);

    }

    [PunRPC]
    void OnSendTurnTimerUpdated(int timer) => OnSendTurnTimerUpdatedEvent?.Invoke(timer);

    /// <summary>
    /// Sets the turn time on all clients. SendTurnTimerUpdated only reports progress.
    /// </summary>
    public void SendSetTurnTimer(int turnTime)
    {
        PhotonView.RPC(nameof(OnSendSetTurnTimer), RpcTarget.All, turnTime);
    }

    [PunRPC]
    void OnSendSetTurnTimer(int timer) => OnSendSetTurnTimerEvent?.Invoke(timer);

    /// <summary>
    /// Buffered, so a client joining after the timeout still receives it.
    /// </summary>
    public void TurnTimeOut()
    {
        PhotonView.RPC(nameof(OnTurnTimeOut), RpcTarget.AllBuffered);

    }
    [PunRPC]
    void OnTurnTimeOut() => OnTurnTimeOutEvent?.Invoke();

    /// <summary>
    /// isStop goes only to the host, which owns the turn timer.
    /// </summary>
    public void UpdateTurnTimer(bool isStop, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnUpdateTurnTimer), hostPlayer, isStop);
    }

    [PunRPC]
    void OnUpdateTurnTimer(bool isStop) => OnUpdateTurnTimerEvent?.Invoke(isStop);

    /// <summary>
    /// Tells all clients that no boost was given.
    /// </summary>
    public void SendNoBoostGiven()
    {
        PhotonView.RPC(nameof(OnSendNoBoostGiven), RpcTarget.All);
    }

    [PunRPC]
    void OnSendNoBoostGiven() => OnSendNoBoostGivenEvent?.Invoke();

    public void SendPreQuestionBoost()
    {
        PhotonView.RPC(nameof(OnSendPreQuestionBoost), RpcTarget.All);
    }

    [PunRPC]
    void OnSendPreQuestionBoost() => OnSendPreQuestionBoostEvent?.Invoke();
    /// <summary>
    /// The amount is broadcast. Each receiver decides whom it applies to.
    /// </summary>
    public void SendPointsAdded(int amount)
    {
        PhotonView.RPC(nameof(OnSendPointsAdded), RpcTarget.All, amount);
    }

    [PunRPC]
    void OnSendPointsAdded(int amount) => OnSendPointsAddedEvent?.Invoke(amount);

    /// <summary>
    /// The host gets the flag and the player id together.
    /// </summary>
    public void SetControllerView(bool value, int playerID, Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnSetControllerView), hostPlayer, value, playerID);
    }
    [PunRPC]
    void OnSetControllerView(bool isSetControllerView, int playerID) => OnSetControllerViewEvent?.Invoke(isSetControllerView, playerID);

    /// <summary>
    /// Sent only to hostPlayer, with no cooldown, unlike its broadcast counterpart.
    /// </summary>
    public void CloseTimesUpView(Player hostPlayer)
    {
        PhotonView.RPC(nameof(OnCloseTimesUpView), hostPlayer);
    }
    [PunRPC]
    void OnCloseTimesUpView() => OnCloseTimesUpViewEvent?.Invoke();
    /// <summary>
    /// Rate-limited on the calling client. If activeTime is still in the future, the call is
    /// dropped, not queued. Example: a call at Time.time 10 sends and sets activeTime to 12. A call
    /// at 11 is ignored, and a call at 12 passes because 12 &lt;= 12.
    /// </summary>
    public void SendCloseTimesUpView()
    {
        // This gate uses the same activeTime as SendCloseExplanationView. Sending either close
        // view blocks both for cooldownSecs. The gate does not apply to calls made on other
        // clients.
        if (activeTime <= Time.time)
        {
            activeTime = Time.time + cooldownSecs;

            PhotonView.RPC(nameof(OnSendCloseTimesUpView), RpcTarget.All);
        }
    }

    [PunRPC]
    void OnSendCloseTimesUpView() => OnSendCloseTimesUpViewEvent?.Invoke();

    /// <summary>
    /// The host receives whether the answer was correct. SendCloseExplanationView then broadcasts
    /// it.
    /// </summary>
    public void CloseExplanationView(Player hostPlayer, bool isCorrectAnswer)
    {
        PhotonView.RPC(nameof(OnCloseExplanationView), hostPlayer, isCorrectAnswer);
    }

    [PunRPC]
    void OnCloseExplanationView(bool isCorrectAnswer) => OnCloseExplanationViewEvent?.Invoke(isCorrectAnswer);

    public void SendCloseExplanationView(bool isCorrectAnswer)
    {

        // Uses the same shared cooldown window as SendCloseTimesUpView. A recent times-up close
        // makes this call return without sending.
        if (activeTime <= Time.time)
        {
            activeTime = Time.time + cooldownSecs;
            PhotonView.RPC(nameof(OnSendCloseExplanationView), RpcTarget.All, isCorrectAnswer);
        }
    }

    [PunRPC]
    void OnSendCloseExplanationView(bool isCorrectAnswer) => OnSendCloseExplanationViewEvent?.Invoke(isCorrectAnswer);

    /// <summary>
    /// The assists are sent as raw player bytes for subscribers to decode.
    /// </summary>
    public void SendUpdatedAssists(byte[] player)
    {
        PhotonView.RPC(nameof(OnSendUpdatedAssists), RpcTarget.All, player);
    }

    [PunRPC]
    void OnSendUpdatedAssists(byte[] player) => OnSendUpdatedAssistsEvent?.Invoke(player);

    /// <summary>
    /// The correctness value is sent as a single int.
    /// </summary>
    public void SetQuestionStatistics(int questionCorrectnessData)
    {
        PhotonView.RPC(nameof(OnSetQuestionStatistics), RpcTarget.All, questionCorrectnessData);
    }

    [PunRPC]
    void OnSetQuestionStatistics(int questionCorrectnessData) => OnSetQuestionStatisticsEvent?.Invoke(questionCorrectnessData);

    /// <summary>
    /// Unlike most Select methods, this one goes to all clients instead of to a host player.
    /// </summary>
    public void SelectGoldenQuestion()
    {
        PhotonView.RPC(nameof(OnSelectGoldenQuestion), RpcTarget.All);
    }

    [PunRPC]
    void OnSelectGoldenQuestion() => OnSelectGoldenQuestionEvent?.Invoke();

    /// <summary>
    /// Private and not marked for serialization, so Unity does not show it in the inspector. It
    /// stays 2 seconds unless code changes it.
    /// </summary>
    private float cooldownSecs = 2f;

    /// <summary>
    /// Starts at 0. Time.time is never negative, so the first gated call always sends.
    /// </summary>
    private float activeTime;
}
