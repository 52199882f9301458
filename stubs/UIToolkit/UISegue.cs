// Stand-in for the maker's view framework UIToolkit.UI (UISegue): a transition from the view that holds it
// to targetView.
using UnityEngine;

namespace UIToolkit.UI
{
    public class UISegue : MonoBehaviour
    {
        public UIView targetView;

        // How the target opens, as the scene sets it: Replace hides the source; Over leaves the source shown and
        // listening beneath the target (an overlay, or a screen whose source waits for its end); Cover leaves the
        // source shown beneath but disappeared, until no view opened over it is left, when it appears again.
        public enum Presentation { Replace, Over, Cover }
        public Presentation presentation;

        // Shows the target as the presentation says, passing the source. Without a target, a close or back segue
        // (segueClose, SegueBack, dismiss …: its target the scene leaves to run time) hides the source and shows again the
        // view it was opened from, if that one was hidden (an overlay left it shown: if it is hidden now, a segue of its
        // own replaced it meanwhile, and closing the overlay leaves it so).
        public void Perform()
        {
            UIView source = FindSourceView();
            bool back = targetView == null && System.Text.RegularExpressions.Regex.IsMatch(name, "close|back|dismiss",
                                                                                              System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (targetView == null && (!back || source == null))
            {
                Debug.LogWarning($"UISegue {name}: no target view");
                return;
            }
            if (back)
            {
                source.Hide();
                UIView previous = source.ShownFrom;
                if (previous != null && !previous.IsVisible && !source.OpenedOver)
                    previous.Show(source, previous.ShownFrom, previous.Beneath, previous.OpenedOver);
                return;
            }

            UIView beneath = source != null ? source.Beneath : null;
            UIView openedFrom = source;
            bool over = presentation == Presentation.Over;
            if (presentation == Presentation.Cover && source != null)
            {
                source.Cover();
                beneath = source;
            }
            else if (presentation == Presentation.Replace && source != null)
            {
                source.Hide();
                if (source.OpenedOver)  // in place of an overlay: over the view beneath it, as the overlay was
                {
                    openedFrom = source.ShownFrom;
                    over = true;
                }
            }
            targetView.Show(source, openedFrom, beneath, over);
        }

        // The nearest UIView on this object or above it.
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
