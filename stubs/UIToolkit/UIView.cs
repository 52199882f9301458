// Stand-in for the maker's view framework UIToolkit.UI (UIView): a screen that is shown and hidden by
// activating its GameObject, with the appear/disappear callbacks the screens override.
using UnityEngine;

namespace UIToolkit.UI
{
    public class UIView : MonoBehaviour
    {
        // The camera that renders this view (screens read its aspect) and the root of its content.
        public Camera camera;
        public RectTransform viewContent;

        // A view is visible while its GameObject is active; while it is being shown (ViewWillAppear) it is still
        // what it was before the show began.
        public bool IsVisible => appearing ? wasVisible : gameObject.activeSelf;
        private bool appearing, wasVisible;

        // The view this one was last shown from: where a segue without a target (segueClose, SegueBack) goes back to.
        internal UIView ShownFrom { get; private set; }

        public virtual void Awake()
        {
        }

        // Called before the view is shown; sourceView is the view it came from, if any.
        public virtual void ViewWillAppear(UIView sourceView = null)
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewWillDissappear()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public void SetVisible(bool visible)
        {
            if (gameObject.activeSelf != visible)
                gameObject.SetActive(visible);
        }

        // Shows this view with its callbacks: activated, then ViewWillAppear(source), then ViewAppeared.
        internal void Show(UIView sourceView, bool back = false)
        {
            if (!back) ShownFrom = sourceView;
            wasVisible = gameObject.activeSelf;
            SetVisible(true);
            appearing = true;
            try { ViewWillAppear(sourceView); } finally { appearing = false; }
            ViewAppeared();
        }

        // Hides this view with its callbacks: ViewWillDissappear, deactivated, then ViewDisappeared.
        internal void Hide()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }
    }
}
