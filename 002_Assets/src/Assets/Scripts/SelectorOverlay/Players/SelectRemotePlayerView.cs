/*
 * Lets this device claim one or more players or teams in an online room, and keeps each cell's
 * look (Taken, Selected, ToSelect) matching the room's shared state. On appearing it subscribes to
 * room, game and voice events, reads the room's game data and stored claims, and joins the game;
 * GameModel.OnGameJoined then calls PopulatePlayers to build the cells. Each tap updates the
 * claims dictionary (cell index to claiming user id) and broadcasts it as JSON through
 * PhotonController, and incoming status and removal events redraw every cell from that dictionary.
 * Continue submits the locally claimed user ids and moves to the game view, the first time through
 * a microphone prompt.
 */
using I2.Loc;
using Newtonsoft.Json;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using static Meldaren.States;
using Meldaren.UI;
using Meldaren.View;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class SelectRemotePlayerView : SettingsView, IReconnectableView
{
    #region PUBLIC FIELDS

    public PhotonModel PhotonModel;

    public PhotonController PhotonController;

    public GameModel GameModel;

    public GameController GameController;

    public AudioController AudioController;

    public GameRegistrationController GameRegistrationController;

    public VoiceModel VoiceModel;

    public VoiceController VoiceController;

    public UIMicrophoneButton MicButton;

    public TMP_Text Subtitle;

    public UIList Players;

    public List<GameObject> EmptyPodiums;

    public RectTransform LeraderboardContainer;

    public GameObject ContinueButton;

    public UISegue SegueToPlayGameView;

    #endregion PUBLIC FIELDS

    #region PRIVATE FIELDS

    //references
   [SerializeField] private UIGeniusRenderTexture uIGeniusRenderTexture;

    /// <summary>
    /// User ids of players claimed from this device. Continue is shown only while this list is
    /// non-empty, and ButtonContinueTapped hands it to PhotonController.SelectRemotePlayer.
    /// </summary>
    private List<int> RemoteIds = new List<int>();

    /// <summary>
    /// The room's connected remote players, keyed by player id. A cell whose player id is a key
    /// here is drawn as Taken. Every redraw refetches it from PhotonController.
    /// </summary>
    private Dictionary<int, string> connectedRemotePlayers = new Dictionary<int, string>();

    /// <summary>
    /// Shared claims, keyed by cell index in Players.Cells rather than by player id, with the
    /// claiming user id as value. For example, {2:"u7"} means the third cell is claimed by user u7.
    /// </summary>
    private Dictionary<int, string> selectedRemotePlayers = new Dictionary<int, string>();

 

    #endregion PRIVATE FIELDS

    #region PROPERTIES

    /// <summary>
    /// Name handed to ReconnectController, so a reconnect can come back to this view.
    /// </summary>
    public string StateName { get => "SelectRemotePlayerView"; }

    #endregion PROPERTIES 

    #region PUBLIC METHODS

    public void UpdateReconnectData()
    {
        ReconnectController.Instance.SetReconnectState(StateName);
    }

    #endregion PUBLIC METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// Runs the full hide sequence. That removes the handlers in ViewWillDissappear and then
    /// empties the cells and claims in ViewDisappeared.
    /// </summary>
    private void Dismiss()
    {
        ViewWillDissappear();

        SetVisible(false);

        ViewDisappeared();
    }

    public override void ViewWillAppear(UIView sourceView = null)
    {
        // If the view is already shown, it is torn down first, so the handlers below are not added
        // a second time.
        if (IsVisible)
        {
            Dismiss();
        }

        base.ViewWillAppear(sourceView);

        GameModel.OnGameJoined += PopulatePlayers;

        PhotonModel.StartGameEvent += StartGameEvent;

        PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;

        PhotonModel.SendRemotePlayerStatusEvent += SendRemotePlayerStatusEvent;

        PhotonModel.SetRemotePlayersEvent += SetRemotePlayersEvent;

        PhotonModel.OnRemoveRemotePlayer += OnRemoveRemotePlayer;

        PhotonModel.OnGoToHome += OnGoToHomeHandler;

        VoiceModel.OnReceivingAudio += OnReceivingAudio;

        // Room data and claims are read before the null check. If the room has no game data, the
        // device disconnects and nothing after that is set up, including the mic toggle handler.
        var data = PhotonController.GetGameDataFromRoom();
        connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
        var selectedPlayers = PhotonController.GetSelectedRemotePlayers();
        // When the room holds no claims JSON, the dictionary left from earlier is kept;
        // ViewDisappeared has already emptied it.
        if(selectedPlayers != null) selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(selectedPlayers);

        if (data == null)
        {
            PhotonController.Disconnect();
            return;
        }

        MicButton.Init(VoiceController.IsTransmittingAudio(), VoiceController.IsVoiceChatAvailable());

        MicButton.OnToggleSet += OnMicToggleSet;

        RemoteIds.Clear();
        // Local claims start empty on each appearance, so Continue stays hidden until this device
        // selects a cell.
        ContinueButton.SetActive(false);

        // PopulatePlayers runs only through the OnGameJoined subscription made above, so that
        // subscription is in place before the game is joined.
        GameController.JoinNewGame(data);

        GameController.SaveGameForReconnection();

        ReconnectController.Instance.SaveReconnectDataFromRoom();

        FixLayout();

        // The subtitle asks for a team or a player, depending on how the game's players are typed.
        if (data.PlayersType == Meldaren.Data.Players.Type.Team)
        {
            Subtitle.text = LocalizationManager.GetTranslation("Select_Team");
        }
        else
        {
            Subtitle.text = LocalizationManager.GetTranslation("Select_Player");
        }
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
    }

    /// <summary>
    /// Removes every handler added in ViewWillAppear and sets the mic button to off and
    /// unavailable. The base call also closes the sound settings overlay.
    /// </summary>
    public override void ViewWillDissappear()
    {
        base.ViewWillDissappear();

        GameModel.OnGameJoined -= PopulatePlayers;

        PhotonModel.StartGameEvent -= StartGameEvent;

        PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;

        PhotonModel.SendRemotePlayerStatusEvent -= SendRemotePlayerStatusEvent;

        PhotonModel.SetRemotePlayersEvent -= SetRemotePlayersEvent;

        PhotonModel.OnRemoveRemotePlayer -= OnRemoveRemotePlayer;

        PhotonModel.OnGoToHome -= OnGoToHomeHandler;

        MicButton.OnToggleSet -= OnMicToggleSet;

        VoiceModel.OnReceivingAudio -= OnReceivingAudio;

        uIGeniusRenderTexture.Cleanup();

        MicButton.Init(false, false);
    }

    public override void ViewDisappeared()
    {
        // The cells and both claim collections are emptied. connectedRemotePlayers is kept,
        // because it is refetched before it is next used.
        base.ViewDisappeared();

        Players.Clear();

        if (selectedRemotePlayers != null) selectedRemotePlayers.Clear();

        if (RemoteIds != null) RemoteIds.Clear();
    }

    void Start()
    {

    }

    /// <summary>
    /// The host started the game while this device was still choosing, so it leaves the room and
    /// shows a warning. ButtonContinueTapped removes this handler, so a device that has already
    /// continued is not sent out.
    /// </summary>
    private void StartGameEvent()
    {
        PhotonController.LeaveRoom();
        var alert = new AlertData()
        {
            TitleTerm = Constants.TERM_WARNING,
            MessageTerm = Constants.TERM_GAME_STARTED_BY_HOST,
            ButtonTerms = new List<string> { Constants.TERM_OK }
        };

        ModalView.Instance.ShowAlert(alert, true, null);
    }

    private void OnLeftRoomSuccessEvent()
    {
        Dismiss();
    }

    private void OnGoToHomeHandler(bool isInBackground)
    {
        Dismiss();
    }

    /// <summary>
    /// Refetches the connected players and only moves matching cells to Taken. Cells that don't
    /// match keep their current state.
    /// </summary>
    private void SetRemotePlayersEvent(int[] connectedId)
    {
        if (connectedRemotePlayers != null) connectedRemotePlayers.Clear();
        connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
        for (int i = 0; i < Players.Cells.Count; i++)
        {
            if ((connectedRemotePlayers != null) && (connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIRemotePlayerCell>().GetPlayerId)))
                Players.Cells[i].GetComponent<UIRemotePlayerCell>().SetState(UIRemotePlayerCell.State.Taken);
        }
    }

    /// <summary>
    /// A full redraw from a received claims JSON, which also becomes the local claims. Each cell is
    /// first reset to Taken if its player is connected, or to ToSelect otherwise. Then each claim
    /// overrides its cell: Selected if the claimant is this user, Taken otherwise. For example,
    /// {0:"me",3:"other"} with four cells leaves cell 0 Selected and cell 3 Taken.
    /// </summary>
    private void SendRemotePlayerStatusEvent(string remotePlayers, string senderId)
    {
        selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(remotePlayers);
        connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
        for (int i = 0; i < Players.Cells.Count; i++)
        {
            if ((connectedRemotePlayers != null) && (connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIRemotePlayerCell>().GetPlayerId)))
            {
                Players.Cells[i].GetComponent<UIRemotePlayerCell>().SetState(UIRemotePlayerCell.State.Taken);
            }
            else
            {
                Players.Cells[i].GetComponent<UIRemotePlayerCell>().SetState(UIRemotePlayerCell.State.ToSelect);
            }
        }
        foreach (KeyValuePair<int, string> remotePlayer in selectedRemotePlayers)
        {
            // Keys are cell indices sent by another device. Any key outside this list's range is
            // skipped, so Cells is never indexed past its end.
            if (remotePlayer.Key >= 0 && remotePlayer.Key < Players.Cells.Count)
            {
                var remotePlayerCell = Players.Cells[remotePlayer.Key].GetComponent<UIRemotePlayerCell>();
                if (remotePlayer.Value == PhotonController.MyUserId)
                {
                    remotePlayerCell.CurrentState = UIRemotePlayerCell.State.Selected;
                }
                else
                {
                    remotePlayerCell.CurrentState = UIRemotePlayerCell.State.Taken;
                }
                remotePlayerCell.SetState(remotePlayerCell.CurrentState);
            }
        }
    }

    /// <summary>
    /// The same two-pass redraw as SendRemotePlayerStatusEvent, except the claims are reread from
    /// the room. Any claimed cell whose player id appears in the removal JSON goes back to
    /// ToSelect. A null or empty payload changes nothing.
    /// </summary>
    private void OnRemoveRemotePlayer(string removeRemotePlayers)
    {
        if (string.IsNullOrEmpty(removeRemotePlayers)) return;
        var removeRemotePlayer = JsonConvert.DeserializeObject<Dictionary<string,string>>(removeRemotePlayers);
        connectedRemotePlayers = PhotonController.GetAllRemotePlayers();
        var selectedPlayers = PhotonController.GetSelectedRemotePlayers();
        if (selectedPlayers != null) selectedRemotePlayers = JsonConvert.DeserializeObject<Dictionary<int, string>>(selectedPlayers);
        for (int i = 0; i < Players.Cells.Count; i++)
        {
            if ((connectedRemotePlayers != null) && (connectedRemotePlayers.ContainsKey(Players.Cells[i].GetComponent<UIRemotePlayerCell>().GetPlayerId)))
            {
                Players.Cells[i].GetComponent<UIRemotePlayerCell>().SetState(UIRemotePlayerCell.State.Taken);
            }
            else
            {
                Players.Cells[i].GetComponent<UIRemotePlayerCell>().SetState(UIRemotePlayerCell.State.ToSelect);
            }
        }
        foreach (KeyValuePair<int, string> remotePlayer in selectedRemotePlayers)
        {
            if (remotePlayer.Key >= 0 && remotePlayer.Key < Players.Cells.Count)
            {
                var remotePlayerCell = Players.Cells[remotePlayer.Key].GetComponent<UIRemotePlayerCell>();
                // The removal dictionary has string keys, so the cell's player id is converted
                // with ToString before the lookup.
                if (removeRemotePlayer.ContainsKey(remotePlayerCell.GetPlayerId.ToString()))
                {
                    remotePlayerCell.CurrentState = UIRemotePlayerCell.State.ToSelect;
                }
                else if (remotePlayer.Value == PhotonController.MyUserId)
                {
                    remotePlayerCell.CurrentState = UIRemotePlayerCell.State.Selected;
                }
                else 
                {
                    remotePlayerCell.CurrentState = UIRemotePlayerCell.State.Taken;
                }
                remotePlayerCell.SetState(remotePlayerCell.CurrentState);
            }

        }
    }
    /// <summary>
    /// Handles a tap on a cell. If the cell's CurrentState is Selected, the tap claims its player;
    /// any other state releases it.
    /// </summary>
    private void OnSelected(Meldaren.Data.Player Player, UIRemotePlayerCell uIRemotePlayerCell)
    {
        AudioController.PlaySound("Button Tap");
        // After any tap, clicks are blocked on every cell, not just the tapped one.
        for (int i = 0; i < Players.Cells.Count; i++)
        {
            Players.Cells[i].GetComponent<UIRemotePlayerCell>().BlockClickEvent();
        }
        // The claim key is the tapped cell's position in Players.Cells, found by matching
        // GameObjects.
        var id = Players.Cells.FindIndex(x => x.gameObject == uIRemotePlayerCell.gameObject);

        if (uIRemotePlayerCell.CurrentState == UIRemotePlayerCell.State.Selected)
        {
            RemoteIds.Add(Player.UserId);
            // An existing entry is overwritten, so this user replaces any earlier claimant of the
            // same cell.
            if (selectedRemotePlayers.ContainsKey(id))
            {
                selectedRemotePlayers[id] = PhotonController.MyUserId;
            }
            else
            {
                selectedRemotePlayers.Add(id, PhotonController.MyUserId);
            }
        }
        else
        {
            RemoteIds.Remove(Player.UserId);
            if (selectedRemotePlayers.ContainsKey(id)) {
                selectedRemotePlayers.Remove(id);
            }
        }

        // Continue follows the local claim count, and the whole updated claims dictionary is
        // broadcast to the room.
        ContinueButton.SetActive(RemoteIds.Count != 0);
        var json =  JsonConvert.SerializeObject(selectedRemotePlayers);
        PhotonController.UpdateRemotePlayerStatus(json);
    }

    private void UpdateEmptyPodiums()
    {
        // The row has six slots, so empty podiums fill whatever the cells leave. With 4 cells, the
        // first 2 podiums are active; with 6 or more, the clamp gives 0 and all are hidden.
        int EmptyPodiumsCount = 6 - Players.Cells.Count;
        EmptyPodiumsCount = Mathf.Clamp(EmptyPodiumsCount, 0, 6);

        for(int i = 0; i < EmptyPodiums.Count; i++)
        {
            EmptyPodiums[i].SetActive(i < EmptyPodiumsCount);
        }
    }


    /// <summary>
    /// Builds cells from GameModel.GameData.Players and places them among the podiums. It then
    /// applies the connected players and the known claims, hooks each cell's tap, and starts two
    /// end-of-frame coroutines.
    /// </summary>
    private void PopulatePlayers() {
        Debug.Log("PopulatePlayers");
        Players.Populate(new ArrayList(GameModel.GameData.Players), false);
        for (int i = Players.Cells.Count - 1; i >= 0; i--)
        {
            // The middle podium index, Count/2, is 3 for six podiums. On each pass, from the last
            // cell back to the first, that podium is moved to the front of its siblings and the
            // cell is put at that sibling index.
            int currenthostId = EmptyPodiums.Count / 2;

            EmptyPodiums[currenthostId].transform.SetAsFirstSibling();

            Players.Cells[i].transform.SetSiblingIndex(currenthostId);
        }

        UpdateEmptyPodiums();

        for (int i = 0; i < Players.Cells.Count; i++) {

            var remotePlayerCell = Players.Cells[i].GetComponent<UIRemotePlayerCell>();
            // A connected player makes the cell Taken. Otherwise a claim stored under this cell
            // index decides its state. A cell with neither keeps the state it was populated with.
            if ((connectedRemotePlayers != null) && (connectedRemotePlayers.ContainsKey(remotePlayerCell.GetPlayerId)))
            {
                remotePlayerCell.SetState(UIRemotePlayerCell.State.Taken);
            }
            else if ((selectedRemotePlayers != null) && (selectedRemotePlayers.ContainsKey(i)))
            {
                if (selectedRemotePlayers[i] == PhotonController.MyUserId)
                {
                remotePlayerCell.CurrentState = UIRemotePlayerCell.State.ToSelect;
                }
                else
                {
                remotePlayerCell.CurrentState = UIRemotePlayerCell.State.Taken;
                }
                remotePlayerCell.SetState(remotePlayerCell.CurrentState);
            }
            // The tap handler is added to each cell on every call of PopulatePlayers.
            remotePlayerCell.OnSelected += OnSelected;
        }

        // The claims are re-broadcast only when this device already holds local claims.
        if (RemoteIds.Count > 0)
        {
            var json = JsonConvert.SerializeObject(selectedRemotePlayers);
            PhotonController.UpdateRemotePlayerStatus(json);
        }
        ContinueButton.SetActive(RemoteIds.Count > 0);

        // Both coroutines wait until the end of the current frame, so the new cells have gone
        // through a frame before the render texture is set up and the font sizes are read.
        StartCoroutine(InitGeniusesTexture());

        StartCoroutine(SetPlayersFontSize());
    }

    private IEnumerator InitGeniusesTexture()
    {
        yield return new WaitForEndOfFrame();
        uIGeniusRenderTexture.Init();
    }

    /// <summary>
    /// The mic icon animates while voice audio is being received and stops when it ends.
    /// </summary>
    private void OnReceivingAudio(bool receiving)
    {
        if (receiving)
        {
            MicButton.AnimateMicrophone(true);
            return;
        }

        MicButton.AnimateMicrophone(false);
    }

    /// <summary>
    /// The toggle turns this device's voice transmission on or off.
    /// </summary>
    private void OnMicToggleSet(bool isOn)
    {
        Debug.Log($"[DEBUG] OnMicToggleSet {isOn}");
        AudioController.PlaySound("Button Tap");
        VoiceController.ManageTrasmitVoice(isOn);
    }

    private void OnDestroy()
    {

    }

    #endregion PRIVATE METHODS
    #region UITAPPEDMETHODS

    /// <summary>
    /// Asks for confirmation first. Only OK deletes the saved game and leaves the room; Cancel
    /// changes nothing.
    /// </summary>
    public void ButtonHomeTapped()
    {
        var alert = new AlertData()
        {
            TitleTerm = Constants.TERM_WARNING,
            MessageTerm = Constants.TERM_ARE_YOU_SURE_YOU_WANT_TO_GO_HOME,
            ButtonTerms = new List<string> { Constants.TERM_OK, Constants.TERM_CANCEL }
        };

        ModalView.Instance.ShowAlert(alert, true, (string buttonTerm) =>
        {
            if (buttonTerm == Constants.TERM_OK)
            {   
                GameController.DeleteGameSave();
                GoToHomeView();
            }
        });
    }

    public void GoToHomeView()
    {
        PhotonController.LeaveRoom();
    }

    /// <summary>
    /// Submits the local claims. The first time, while VoiceModel.MicModalShown is false, the mic
    /// prompt runs and moves on by itself; otherwise the segue happens at once. Removing
    /// StartGameEvent stops the host's game start from sending this device out of the room.
    /// </summary>
    public void ButtonContinueTapped()
    {
        PhotonController.SelectRemotePlayer(RemoteIds);
        AudioController.PlaySound("Button Tap");
        if (!VoiceModel.MicModalShown)
        {
            VoiceModel.MicModalShown = true;
            ShowMicModal();
        }
        else
        {
            SegueToPlayGameView.Perform();
        }

        PhotonModel.StartGameEvent -= StartGameEvent;
    }
    /// <summary>
    /// Yes turns voice transmission on and sets the button on. "Button No" only sets the button
    /// off. Whatever the answer, a loading view shows for a 1-second DOTween interval before the
    /// segue to the game view.
    /// </summary>
    private void ShowMicModal()
    {
     
        ModalView.Instance.ShowAlert(new AlertData()
        {
            TitleTerm = "TURN_ON_MIC_ALERT_TITLE",
            MessageTerm = "TURN_ON_MIC_ALERT_MESSAGE",
            ButtonTerms = new List<string> { "Yes", "Button No" }
        }, true,
         (string buttonTerm) =>
         {
             if (buttonTerm == "Yes")
             {
                 VoiceController.ManageTrasmitVoice(true);
                 MicButton.SetState(true);
             }
             else if (buttonTerm == "Button No")
             {
                 MicButton.SetState(false);
             }
             LoadingView.Instance.Show();
             DG.Tweening.DOTween.Sequence().
                AppendInterval(1.0f).OnComplete(() =>
                {
                LoadingView.Instance.Hide();
                 SegueToPlayGameView.Perform();
            });
         });
    }
    #endregion UITAPPEDMETHODS

    private void FixLayout()
    {
        // Only screens wider than about 16:9 (an aspect ratio above 1.78) are changed. The ratio
        // is remapped from the 1.77–2.162 range onto 250–500 and applied as an equal inset on both
        // sides of the leaderboard container.
        float ratio = camera.aspect;
        if (ratio > 1.78f)
        {
            float offset = ratio.Remap(1.77f, 2.162f, 250, 500);
            LeraderboardContainer.offsetMin = new Vector2(offset, LeraderboardContainer.offsetMin.y);
            LeraderboardContainer.offsetMax = new Vector2(-offset, LeraderboardContainer.offsetMax.y);
        }
    }

    /// <summary>
    /// Every cell gets the smallest name font size found among the cells, capped at 65. For
    /// example, sizes 65, 48 and 56 give 48 for all three.
    /// </summary>
    private IEnumerator SetPlayersFontSize()
    {
        float fontSize = 65;
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < Players.Cells.Count; i++)
        {
            float currentFontSize = Players.Cells[i].GetComponent<UIRemotePlayerCell>().GetPlayerNameFontSize();
            if (currentFontSize < fontSize) fontSize = currentFontSize;
        }

        foreach (GameObject cell in Players.Cells)
        {
            cell.GetComponent<UIRemotePlayerCell>().SetPlayerNameFontSize(fontSize);
        }
    }

}
