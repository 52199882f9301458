// Stand-in for the maker's view framework UIToolkit.UI (UIView): a screen whose content is shown and hidden while its
// GameObject stays active (a hidden view still runs coroutines and receives events), with the appear/disappear
// callbacks the screens override.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UIToolkit.UI
{
    public class UIView : MonoBehaviour
    {
        // The camera that renders this view (screens read its aspect) and the root of its content.
        public Camera camera;
        public RectTransform viewContent;

        // Whether the content shows (SetVisible); the GameObject stays active either way.
        public bool IsVisible => visible;
        private bool visible = true;

        // The view this one was opened from: where a segue without a target (segueClose, SegueBack) goes back to.
        internal UIView ShownFrom { get; private set; }

        // The view that stays shown beneath this one (a segue that covers its source), passed on to the views that
        // replace this one; and whether this one opened over its source (an overlay).
        internal UIView Beneath { get; private set; }
        internal bool OpenedOver { get; private set; }

        // Views between ViewAppeared and ViewDisappeared, and the views covered by them (shown, but disappeared).
        private static readonly HashSet<UIView> appeared = new HashSet<UIView>();
        private static readonly Dictionary<UIView, float> covered = new Dictionary<UIView, float>();  // → since when uncovered
        private static bool revealPosted;
        private bool left;  // left by a segue of its own while it was appearing

        // How long the screens over a covered view stay gone before it appears again (a screen that hides itself and
        // shows again within its own transition keeps it covered).
        private const float RevealDelay = 2f;

        public virtual void Awake()
        {
        }

        // Called before the view is shown; sourceView is the view it came from, if any.
        public virtual void ViewWillAppear(UIView sourceView = null)
        {
        }

        public virtual void ViewAppeared()
        {
            appeared.Add(this);
        }

        public virtual void ViewWillDissappear()
        {
        }

        // A view gone from the screen: a covered view that no appeared view stands on any more appears again, once that
        // has lasted RevealDelay (the views that replace this one are shown by then).
        public virtual void ViewDisappeared()
        {
            appeared.Remove(this);
            PostReveal();
        }

        private static void PostReveal()
        {
            if (revealPosted) return;
            revealPosted = true;
            PlayerLoop.Post(RevealUncovered);
        }

        public void SetVisible(bool visible)
        {
            this.visible = visible;
        }

        // Shows this view with its callbacks: ViewWillAppear(source), shown, then ViewAppeared. A view shown again
        // from a view it opened itself keeps where it was opened from.
        internal void Show(UIView sourceView, UIView openedFrom, UIView beneath, bool over)
        {
            if (openedFrom == null || openedFrom.ShownFrom != this) ShownFrom = openedFrom;
            Beneath = beneath;
            OpenedOver = over;
            covered.Remove(this);
            left = false;
            ViewWillAppear(sourceView);
            if (left) return;  // it went on to another view as it appeared
            SetVisible(true);
            ViewAppeared();
        }

        // Hides this view with its callbacks: ViewWillDissappear, hidden, then ViewDisappeared.
        internal void Hide()
        {
            left = true;
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        // Covered by a view opened from it: it disappears (its events stop) but stays shown beneath.
        internal void Cover()
        {
            ViewWillDissappear();
            ViewDisappeared();
            covered[this] = -1f;
        }

        private static void RevealUncovered()
        {
            revealPosted = false;
            foreach (var view in covered.Keys.ToList())
            {
                if (view == null || !view.IsVisible) { covered.Remove(view); continue; }
                if (appeared.Any(v => v != null && v.Beneath == view)) { covered[view] = -1f; continue; }
                if (covered[view] < 0) covered[view] = Time.realtimeSinceStartup;
                if (Time.realtimeSinceStartup - covered[view] < RevealDelay) { PostReveal(); continue; }
                covered.Remove(view);
                view.ViewWillAppear();
                view.ViewAppeared();
            }
        }
    }
}
