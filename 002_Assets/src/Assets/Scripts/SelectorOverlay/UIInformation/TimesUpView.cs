/*
 * Plays an "out of time" animation, followed by a hand-off to the next player. ViewWillAppear
 * subscribes to room events, resets the elements, and starts creating the next-player icon
 * asynchronously with Addressables; ViewAppeared then plays a DOTween sequence. The view closes
 * through SegueClose when the room asks it to close or the server disconnects. An answer result or
 * leaving the room instead kills the animation and hides the view directly. ViewDisappeared
 * removes the handlers, releases the icon instance and stops the arrows.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.UI;
using Photon.Realtime;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Assertions;
using TMPro;
using I2.Loc;

public class TimesUpView : UIView
{
    #region PUBLIC VARS
    public GameModel GameModel;
    public AudioController AudioController;
    public UISegue SegueClose;
    public PhotonController PhotonController;
    public PhotonModel PhotonModel;

    #endregion
    #region PRIVATE VARS

    [SerializeField] RectTransform eggTimerRect = null;
    [SerializeField] private RectTransform outOfTimeText;
    [SerializeField] private GameObject nextPlayerIcon;
    [SerializeField] private RectTransform nextPlayerText;
    [SerializeField] private GameObject arrows;
    [SerializeField] private UIArrowsAnimation arrowsAnimation;
    [SerializeField] private TMP_Text outOfTime;
    /// <summary>
    /// The running sequence. It is killed before a new one replaces it, on the answer-result and
    /// left-room paths, and on destroy.
    /// </summary>
    private Sequence animation;
    
    #endregion

    #region IMPLEMENTATION

    #region Virtual methods
    public override void ViewWillAppear(UIView sourceView = null)
    {
        base.ViewWillAppear(sourceView);
        PhotonModel.OnLeftRoomSuccessEvent += OnLeftRoomSuccessEvent;
        PhotonModel.SendCloseTimesUpViewEvent += SendCloseTimesUpViewEvent;
        PhotonModel.OnServerDisconnected += OnServerDisconnected;
        PhotonModel.SendAnswerResultEvent += SendAnswerResultEvent;
        Init();
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        arrowsAnimation.Init();
        PlayAnimation();
    }

    public override void ViewDisappeared()
    {
        base.ViewDisappeared();
        PhotonModel.OnLeftRoomSuccessEvent -= OnLeftRoomSuccessEvent;
        PhotonModel.SendCloseTimesUpViewEvent -= SendCloseTimesUpViewEvent;
        PhotonModel.OnServerDisconnected -= OnServerDisconnected;
        PhotonModel.SendAnswerResultEvent -= SendAnswerResultEvent;
        // Releases the Addressables instance created in Init. The field is null if instantiation
        // has not completed successfully.
        if (nextPlayerIcon != null)   Addressables.ReleaseInstance(nextPlayerIcon);
        arrowsAnimation.KillAnimation();
    }

    private void OnServerDisconnected(DisconnectCause cause)
    {
        // A server disconnect closes the view the same way as a close request from the room.
        SendCloseTimesUpViewEvent();
    }
    void SendCloseTimesUpViewEvent()
    {
        SegueClose.Perform();
    }
    #endregion

    #region Other methods

    /// <summary>
    /// isSelected makes only the first call after each Init send the close request to the room.
    /// </summary>
    public void CloseView()
    {

        if (!isSelected)
        {
            PhotonController.CloseTimesUpView();
            isSelected = true;
        }
    }

    void Init() {
        // The message term depends on whether the game is played by individuals or by teams.
        if (GameModel.GameData.PlayersType == Players.Type.Individual) {
            outOfTime.text = LocalizationManager.GetTranslation(Constants.TERM_OUT_OF_TIME_INDIVIDUAL);
        } else {
            outOfTime.text = LocalizationManager.GetTranslation(Constants.TERM_OUT_OF_TIME_TEAM);
        }
        // Restores the start pose: the timer at full size and unrotated, and both texts at zero
        // scale so they can bounce in.
        eggTimerRect.localScale = Vector3.one;
        eggTimerRect.eulerAngles = Vector3.zero;
        outOfTimeText.localScale = Vector3.zero;
        // The icon is created asynchronously under viewContent and hidden once ready. The
        // animation callback checks for null, so the icon is simply skipped if it is not ready
        // when its turn comes.
        nextPlayerIconHandle = Addressables.InstantiateAsync("NextPlayerIcon.prefab", viewContent, false, true);
        nextPlayerIconHandle.Completed += (handle =>
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                nextPlayerIcon = handle.Result;
                nextPlayerIcon.SetActive(false);
            }
            else
            {
                Debug.LogError("Instantiation failed: " + handle.OperationException);
            }
        });
        nextPlayerText.localScale = Vector3.zero;
        arrows.SetActive(false);
        isSelected = false;
    }

    /// <summary>
    /// The timeline runs 0.2 s wait, 0.5 s timer spin, 0.8 s text bounce-in, 0.5 s pause, 0.5 s
    /// shrink of timer and text together, icon shown, 1 s next-player text, then arrows. That is
    /// about 3.5 s in all.
    /// </summary>
    void PlayAnimation()
    {
            if (animation != null) animation.Kill();

            animation = DOTween.Sequence();
            animation.AppendInterval(0.2f);
            animation.Append(eggTimerRect.DOLocalRotate(new Vector3(0, 0, -360), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear));
            animation.Append(outOfTimeText.DOScale(1, 0.8f).SetEase(Ease.OutBounce));
            animation.AppendInterval(0.5f);
            animation.Append(eggTimerRect.DOScale(0, 0.5f).SetEase(Ease.InBounce));
            animation.Join(outOfTimeText.DOScale(0, 0.5f).SetEase(Ease.InBounce));
            animation.AppendCallback(() => {
                if (nextPlayerIcon != null) nextPlayerIcon.SetActive(true);
            });
            animation.Append(nextPlayerText.DOScale(1, 1).SetEase(Ease.OutBounce));
            animation.AppendCallback(() => {
                arrows.SetActive(true);
                arrowsAnimation.Animate();
            });
    }
    #endregion
    #endregion

    /// <summary>
    /// An answer result hides the view at once, without the close segue.
    /// </summary>
    void SendAnswerResultEvent(AnswerResultData result) {
        if (animation != null) animation.Kill();
        ViewWillDissappear();
        SetVisible(false);
        ViewDisappeared();
    }
    void OnLeftRoomSuccessEvent()
    {
        if (animation != null) animation.Kill();
        ViewWillDissappear();
        SetVisible(false);
        ViewDisappeared();
    }

    void OnDestroy() {
        if(animation != null) animation.Kill();
    }
    /// <summary>
    /// Handle from InstantiateAsync. Its Completed callback stores the created icon.
    /// </summary>
    private AsyncOperationHandle<GameObject> nextPlayerIconHandle;
    private bool isSelected;
}
