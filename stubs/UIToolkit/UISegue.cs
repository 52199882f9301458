// Stand-in for the maker's view framework UIToolkit.UI (UISegue): a transition from the view that holds it
// to targetView.
using UnityEngine;

namespace UIToolkit.UI
{
    public class UISegue : MonoBehaviour
    {
        public UIView targetView;

        // Hides the source view (the UIView this segue sits in) and shows the target, passing the source.
        public void Perform()
        {
            if (targetView == null)
            {
                Debug.LogWarning($"UISegue {name}: no target view");
                return;
            }

            UIView source = FindSourceView();
            if (source != null)
                source.Hide();
            targetView.Show(source);
        }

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
