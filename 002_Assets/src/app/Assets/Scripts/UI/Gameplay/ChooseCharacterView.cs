/*
 * Drives the genius picker. Awake publishes the view as Instance and runs the closing sequence so
 * it starts hidden. Show keeps the caller's callback and runs the appear sequence. On appear, each
 * button subscribes to OnGeniusTapped and is initialised, and a button whose genius is missing
 * from the setup model's available list is marked selected. A tap asks GameSetupController to take
 * that genius; its completion closes the view and then reports the genius. Closing always runs
 * ViewWillDissappear, SetVisible(false) and ViewDisappeared in that order.
 */
using System;
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    // The character (genius) picker of the new-game setup, opened from a player's or team's card: the geniuses
    // other cards have taken are shown dark; tapping a free one takes it for the game and hands it to the card.
    public class ChooseCharacterView : UIView
    {
        /// <summary>
        /// Set by each Awake, so it holds the view that woke last.
        /// </summary>
        public static ChooseCharacterView Instance;

        public GameSetupController GameSetupController;

        [SerializeField] private List<UIGeniusButton> geniusButtons = new List<UIGeniusButton>();

        private Action<CharacterData.CharacterName> onCharacterSelected;

        public override void Awake()
        {
            base.Awake();
            Instance = this;

            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }

        /// <summary>
        /// The callback is kept until a genius is taken or the close button clears it; a later Show
        /// replaces it.
        /// </summary>
        public void Show(Action<CharacterData.CharacterName> onCharacterSelected)
        {
            this.onCharacterSelected = onCharacterSelected;

            ViewWillAppear(null);
            SetVisible(true);
            ViewAppeared();
        }

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            foreach (UIGeniusButton geniusButton in geniusButtons)
            {
                UIGeniusButton button = geniusButton;
                // Paired with the unsubscribe in ViewWillDissappear, so opening the view again
                // does not add a second handler.
                button.OnTapped += OnGeniusTapped;
                button.Init(() =>
                {
                    // A genius missing from AvailableCharacters is one another card has taken, so
                    // its button is shown selected.
                    if (!IsAvailable(button.Id))
                    {
                        button.SetSelected();
                    }
                });
            }
        }

        public override void ViewWillDissappear()
        {
            base.ViewWillDissappear();

            foreach (UIGeniusButton button in geniusButtons)
            {
                button.OnTapped -= OnGeniusTapped;
                button.DestroyGenius();
            }
        }

        public void ButtonCloseTapped()
        {
            // Cleared first, so closing without a choice reports nothing to the card.
            onCharacterSelected = null;
            Close();
        }

        private void OnGeniusTapped(CharacterData.CharacterName characterName)
        {
            GameSetupController.SelectCharacter(characterName, () =>
            {
                // Copied and cleared before Close, so the callback may call Show again without its
                // new callback being wiped.
                Action<CharacterData.CharacterName> callback = onCharacterSelected;
                onCharacterSelected = null;
                Close();
                callback?.Invoke(characterName);
            });
        }

        private bool IsAvailable(CharacterData.CharacterName characterName)
        {
            // If AvailableCharacters is empty, every genius counts as taken.
            return GameSetupController.GameSetupModel.AvailableCharacters.Exists(genius => genius.Id == characterName);
        }

        private void Close()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }
    }
}
