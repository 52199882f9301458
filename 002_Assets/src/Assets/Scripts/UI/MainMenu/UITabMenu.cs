/*
 * Owns the row of tab buttons. Init gives each button the default tab and shows the shop and
 * players tabs only for registered users. Taps are forwarded to OnTapMenuTapped as TabMenu.Tab
 * values. While enabled, it listens for language changes and rebuilds the tab row's layout once
 * the new labels are in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UITabMenu : MonoBehaviour
    {
        public List<UITabMenuButton> TabMenuButtons = null;

        [SerializeField] private RectTransform tabsRect;
        [SerializeField] private bool animateInitState = true;

        [SerializeField] private GameObject shopTab;
        [SerializeField] private GameObject playersTab;

        public TabMenu.Tab defaultSelectedTab = TabMenu.Tab.Play;

        public Action<TabMenu.Tab> OnTapMenuTapped;

        private void OnEnable()
        {
            // This is paired with the removal in OnDisable, so a disabled menu gets no language
            // events.
            LocalizationManager.OnLocalizeEvent += OnLanguageUpdated;
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLanguageUpdated;
        }

        private void OnLanguageUpdated()
        {
            // The coroutine is started by name, so FixLayout must stay an IEnumerator method on
            // this component.
            StartCoroutine(nameof(FixLayout));
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(tabsRect);
        }

        public void Init(bool isRegistered)
        {
            for (int i = 0; i < TabMenuButtons.Count; i++)
            {
                TabMenuButtons[i].Init(animateInitState, defaultSelectedTab);
            }

            shopTab.SetActive(isRegistered);
            playersTab.SetActive(isRegistered);
        }

        public void ButtonTapMenuTapped(UITabMenuButton tabMenuButton)
        {
            OnTapMenuTapped?.Invoke(tabMenuButton.Tab);
        }
    }
}
