/*
 * Extends WaysToPlayView so the content layout is rebuilt after the view appears and again after
 * each language change while it is shown. Waiting two end-of-frame points gives text and child
 * layouts time to update before the forced rebuild.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class RemotePlayView : WaysToPlayView
    {
        [SerializeField] private RectTransform content;
        public override void ViewWillAppear(UIToolkit.UI.UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            StartCoroutine(FixLayout());
            SettingsModel.OnLanguageUpdated += UpdateLayout;
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();
            SettingsModel.OnLanguageUpdated -= UpdateLayout;
        }

        private void UpdateLayout(string region)
        {
            StartCoroutine(FixLayout());
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }

    }
}
