/*
 * Header that shows its close button only in a Windows standalone player, quits the app when that
 * button is tapped, and can rebuild its own layout on request.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIHeaderButtons : MonoBehaviour
    {
        [SerializeField] 
        private GameObject buttonClose;

        private RectTransform rect;

        private void OnEnable()
        {
            buttonClose.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
        }

        private void Awake()
        {
            rect = GetComponent<RectTransform>();
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
        
        /// <summary>
        /// Defers the rebuild to the end of the current frame through FixLayout.
        /// </summary>
        public void LayoutFix()
        {
            StartCoroutine(FixLayout());
        }

        public void OnCloseAppTapped()
        {
            Application.Quit();
        }
    }
}
