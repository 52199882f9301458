/*
 * Button for choosing a character. Init spawns the character's model from Resources under
 * geniusRect, SetState toggles whether the button takes taps and tints the model, and taps are
 * forwarded through OnTapped with the character name. Init has to run before SetState, which uses
 * the UIGenius component found in Init.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UICharacterButton : MonoBehaviour, IPointerClickHandler
    {
        public Image CharacterImage;
        public State CurrentState;
        public CharacterData.CharacterName CharacterName;
        public Action<CharacterData.CharacterName> OnTapped;

        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private GeniusAnimationController geniusAnimationController;
        private GameObject genius;
        private UIGenius uiGenius;


        public enum State
        {
            Selected,
            Unselected
        }

        public void Init()
        {
            // The Resources path is the enum member's name, so each CharacterName needs a prefab
            // of exactly that name.
            genius = Instantiate(Resources.Load(CharacterName.ToString()), geniusRect) as GameObject;
            // The model is scaled by 250 on every axis under the UI rect.
            genius.transform.localScale = new Vector3(250, 250, 250);
            geniusAnimationController = genius.GetComponent<GeniusAnimationController>();
            uiGenius = genius.GetComponent<UIGenius>();
        }

        public void DestroyGenius()
        {
            // A second call does nothing, because genius has been cleared.
            if (genius != null)
            {
                Destroy(genius.gameObject);
                genius = null;
                geniusAnimationController = null;
            }
        }

        public void SetState(State state)
        {
            // Unselected buttons take raycasts and show the default colour; a selected one stops
            // receiving taps and is darkened.
            if (state == State.Unselected)
            {
                CharacterImage.raycastTarget = true;
                uiGenius.SetDefaultColor();
            }                
            else
            {
                CharacterImage.raycastTarget = false;
                uiGenius.SetDarkColor();
            }

            CurrentState = state;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Does nothing when no handler is attached.
            OnTapped?.Invoke(CharacterName);
        }
    }
}
