/*
 * Rebuilds the layout of the content rect when the view is about to appear and each time the
 * language changes, so translated text of a new length is laid out again.
 */
using Febucci.UI;
using Meldaren.Controllers;
using System.Collections;
using System.Collections.Generic;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Meldaren.UI
{
    public class TravelPlayView : WaysToPlayView
    {
        [SerializeField] private RectTransform content;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            StartCoroutine(FixLayout());
            // Paired with the unsubscribe in ViewWillDissappear, so a hidden view does not react
            // to language changes.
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

        /// <summary>
        /// Waits for two end-of-frame points before forcing the rebuild.
        /// </summary>
        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
        }
    }
}
