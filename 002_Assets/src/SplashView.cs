/*
 * Startup screen that plays a splash video and then runs the startup sequence before moving on. A
 * video that ends, fails to load or is stopped in a debug build leads to OnVideoEnds, which shows
 * a spinner and starts model initialization. Model completion starts a coroutine. A global config
 * update starts a login. A failed login targets the registration view and marks setup done. A
 * successful login targets the new game view and loads ads, and their arrival marks setup done.
 * The coroutine performs NextViewSegue once setup is done and categories exist or the player is
 * unregistered. A server disconnect shows a no-connection alert, and a later reconnect reloads the
 * Main scene.
 */
using UIToolkit.UI;
using Meldaren.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Models;
using Meldaren.Models.Events;
using Photon.Realtime;
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine.SceneManagement;
using VideoController = Meldaren.Controllers.VideoController;

#pragma warning disable 0618


namespace Meldaren.UI
{
    public class SplashView : UIView
    {
        public CategoriesModel CategoriesModel;
        public ModelsInitializer ModelsInitializer;
        public GlobalConfigModel GlobalConfigModel;
        public SettingsController SettingsController;
        public GameRegistrationModel GameRegistrationModel;
        public GameRegistrationController GameRegistrationController;
        public AdvertisementModel AdvertisementModel;
        public PhotonModel PhotonModel;
        public VideoController VideoController;
        public AdvertisementController AdvertisementController;

        [SerializeField] private VideoObject    videoPlayer;
        [SerializeField] private RawImage       video;

        [SerializeField] private GameObject spinner;

        /// <summary>
        /// Shared between the event handlers and CheckIfSetupCompleted. Set by OnLoginFailed or
        /// OnAllAdvertisementsLoaded, and only ever set to true here.
        /// </summary>
        private bool setupCompleted;

        public UIView RegisterGameView;
        public UIView PlayNewGameView;
        public UISegue NextViewSegue;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            
            spinner.SetActive(false);

            // Each subscription here is undone in ViewWillDissappear. The OnServerConnected
            // handler is not subscribed here; OnServerDisconnected assigns it instead.
            ModelsInitializer.OnModelsInitializationComplete += OnInitComplete;

            GlobalConfigModel.OnGlobalConfigUpdated += OnGlobalConfigUpdated;

            GameRegistrationModel.OnSuccessLogin += OnSuccessLogin;
            GameRegistrationModel.OnLoginFailed += OnLoginFailed;

            AdvertisementModel.OnAdvertisementsLoaded += OnAllAdvertisementsLoaded;

            videoPlayer.loopPointReached += OnVideoEnds;
            PhotonModel.OnServerDisconnected += OnServerDisconnected;

            // Keeps the device screen awake while the video plays and setup runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            
            // When the video loads, its texture goes into the RawImage and the colour is set to
            // white before playback. When it fails, the error path still moves startup forward.
            videoPlayer.LoadAndPrepareFromAddressable("Splash", texture =>
            {
                video.texture = texture;
                video.color = Color.white;
                videoPlayer.Play();
            }, error =>
            {
                OnSplashVideoError(error);
            });
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            
            ModelsInitializer.OnModelsInitializationComplete -= OnInitComplete;
            GlobalConfigModel.OnGlobalConfigUpdated -= OnGlobalConfigUpdated;
            GameRegistrationModel.OnSuccessLogin -= OnSuccessLogin;
            GameRegistrationModel.OnLoginFailed -= OnLoginFailed;

            videoPlayer.loopPointReached -= OnVideoEnds;
            AdvertisementModel.OnAdvertisementsLoaded -= OnAllAdvertisementsLoaded;
            PhotonModel.OnServerDisconnected -= OnServerDisconnected;
            PhotonModel.OnServerConnected -= OnServerConnected;
            
            // Video resources are released when the view goes away, and the spinner is hidden for
            // the next appearance.
            videoPlayer.Release();
            spinner.SetActive(false);
        }
        
        private void OnSplashVideoError(string message)
        {
            Debug.LogError("Splash video error: " + message + ". Skipping video");
            // Reuses the normal end-of-video path, so a missing or broken video only skips
            // playback and does not stall startup.
            OnVideoEnds();
        }

        private void OnInitComplete()
        {
            // The stored flag must be exactly the string "true"; a missing key defaults to
            // "false". OnSuccessLogin and OnLoginFailed also set the segue target, so whichever of
            // these runs last decides where to go.
            if (PlayerPrefs.GetString(Constants.FORCE_REGISTER, "false") == "true")
            {
                GameRegistrationModel.ClearDataForUpgrade();
                NextViewSegue.targetView = RegisterGameView;
            }
            
            SettingsController.CheckAppLanguage();
            // The wait for setup starts only after model initialization completes, so the segue
            // can never fire earlier than that.
            StartCoroutine(CheckIfSetupCompleted());
        }

        private void OnGlobalConfigUpdated()
        {
            GameRegistrationController.LoginUser();
        }

        private void OnLoginFailed(string error)
        {
            NextViewSegue.targetView = RegisterGameView;
            // A failed login counts as finished setup, so the player is sent on to registration
            // without waiting for ads.
            setupCompleted = true;
        }

        private void OnSuccessLogin()
        {
            NextViewSegue.targetView = PlayNewGameView;
            
            // A successful login does not finish setup by itself; setupCompleted waits for
            // OnAllAdvertisementsLoaded.
            AdvertisementController.LoadAdvertisements();
        }

        private void OnAllAdvertisementsLoaded(AdvertisementsData data)
        {
            setupCompleted = true;
        }
        
        private void GoToNextView()
        {
            NextViewSegue.Perform();
        }

        private void ShowSpinner()
        {
            spinner.SetActive(true);
        }
        
        private void OnVideoEnds()
        {
            // Turning off raycastTarget stops the video image from receiving pointer input once
            // playback is over.
            video.raycastTarget = false;
            ShowSpinner();

            ModelsInitializer.InitializeModels();
        }

        private IEnumerator CheckIfSetupCompleted()
        {
            // Setup done and the player unregistered proceeds at once; setup done with a
            // registered player keeps waiting until CategoriesModel.Categories is non-null.
            // Example: a failed login for a registered player with null categories waits here
            // until categories are set.
            yield return new WaitUntil(() => setupCompleted && (CategoriesModel.Categories != null || !GameRegistrationModel.IsRegistered));
            GoToNextView();
        }

        private void OnServerDisconnected(DisconnectCause cause)
        {
            // Disconnects caused by a disconnect message are ignored. Any other cause sets up the
            // reconnect handler and may show an alert.
            if (cause != DisconnectCause.DisconnectByDisconnectMessage)
            {
                // Plain assignment, so this replaces whatever handler the delegate held instead of
                // adding to it.
                PhotonModel.OnServerConnected = OnServerConnected;

                // Skips the alert if a modal is already on screen, so repeated disconnects do not
                // stack alerts.
                if (!ModalView.Instance.IsVisible)
                {
                    var buttonTerms = new List<string>()
                    {
                        Constants.TERM_TRY_AGAIN
                    };

                    AlertData data = new AlertData
                    {
                        TitleTerm = Constants.TERM_ERROR,
                        MessageTerm = Constants.TERM_NO_INTERNET_CONNECTION,
                        ButtonTerms = buttonTerms
                    };

                    // The button callback does nothing; recovery happens only through
                    // OnServerConnected.
                    ModalView.Instance.ShowAlert(data, true, delegate (string buttonTerm)
					{
					});
                }
            }
        }

        private void OnServerConnected()
        {
            // On reconnect, all tweens are killed, Photon is disconnected, the modal is hidden and
            // the Main scene is loaded again, which restarts the startup flow.
            DOTween.KillAll(false);
            PhotonModel.Disconnect();
            ModalView.Instance.Hide();
            SceneManager.LoadSceneAsync("Main");
        }
        
        public void StopVideoPlayer()
        {
            // In debug builds only, this skips the video and starts the same initialization path
            // as OnVideoEnds; in other builds the call does nothing.
            if (Debug.isDebugBuild)
            {
                video.raycastTarget = false;
                videoPlayer.Stop();
                ShowSpinner();

                ModelsInitializer.InitializeModels();
            }
        }
    }
}
