/*
 * Provides a global loading overlay, reached through the static Instance, that starts hidden. Show
 * displays a spinner, ShowStatic displays static text, and Hide turns both off. Each runs the full
 * view lifecycle itself, so callers only need to make one call.
 */
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class LoadingView : UIView
    {
        public static LoadingView Instance;

        [SerializeField]
        private GameObject spinner;

        [SerializeField]
        private GameObject staticLoadingText;

        public override void Awake()
        {
            base.Awake();
            // Whichever LoadingView wakes last becomes the shared Instance.
            Instance = this;
            // Raises the depth by 2 above its configured value, so this camera renders after
            // cameras with lower depth.
            camera.depth = camera.depth + 2;
            spinner.SetActive(false);

            // The view starts hidden; Show or ShowStatic must be called before the overlay
            // appears.
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        public void Show()
        {
            Debug.Log("Show Loading View");
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
            staticLoadingText.SetActive(false);
            
            ShowSpinner();
        }

        public void ShowStatic()
        {
            Debug.Log("Show Static Loading View");
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
            // The static mode hides the spinner that a previous Show may have left on.
            spinner.SetActive(false);
            staticLoadingText.SetActive(true);
        }

        public void Hide()
        {
            Debug.Log("Hide Loading View");
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
            spinner.SetActive(false);
            staticLoadingText.SetActive(false);
        }

        private void ShowSpinner()
        {
            spinner.SetActive(true);
        }
    }
}
