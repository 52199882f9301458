// Stand-in for the maker's view framework UIToolkit.UI (UISegue): a transition from the view that holds it
// to targetView.
using UnityEngine;

namespace UIToolkit.UI
{
    public class UISegue : MonoBehaviour
    {
        public UIView targetView;

        // Hides the source view (the UIView this segue sits in) and shows the target, passing the source.
        // Without a target, a close or back segue (segueClose, SegueBack …: its target the scene leaves to run time)
        // goes back to the view the source was shown from.
        public void Perform()
        {
            UIView source = FindSourceView();
            // Closing an overlay (…Overlay, …OverlayView): it goes, the view beneath it stays as it is.
            if (targetView == null && IsOverlay(source))
            {
                source.Hide();
                return;
            }
            bool back = targetView == null && (name.IndexOf("close", System.StringComparison.OrdinalIgnoreCase) >= 0
                                               || name.IndexOf("back", System.StringComparison.OrdinalIgnoreCase) >= 0);
            UIView target = targetView != null ? targetView : back && source != null ? source.ShownFrom : null;
            if (target == null)
            {
                Debug.LogWarning($"UISegue {name}: no target view");
                return;
            }

            if (source != null && !IsOverlay(target))  // an overlay opens over its source, which stays shown beneath it
            {
                source.Hide();
                // From an overlay to another screen: the view beneath the overlay goes too.
                if (IsOverlay(source) && source.ShownFrom != null && source.ShownFrom != target && source.ShownFrom.IsVisible)
                    source.ShownFrom.Hide();
            }
            target.Show(source, back);
        }

        // An overlay by its name (…Overlay, …OverlayView, …PopupView), or a pop-up the scene opens over a game view
        // that handles its answer itself (SelectBoardTypeView, TimesUpView): the view beneath stays shown and listening.
        private static bool IsOverlay(UIView view) =>
            view != null && (view.GetType().Name.EndsWith("Overlay") || view.GetType().Name.EndsWith("OverlayView")
                             || view.GetType().Name.EndsWith("PopupView") || view.GetType().Name == "SelectBoardTypeView" || view.GetType().Name == "TimesUpView");

        // The nearest UIView on this object or above it, active or not.
        private UIView FindSourceView()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                UIView view = t.GetComponent<UIView>();
                if (view != null)
                    return view;
            }
            return null;
        }
    }
}
