/*
 * Answer button with default, win and lose looks. The default state re-enables the button, stops
 * the stars timeline and hides the glow. The win state plays the timeline and shows the glow, and
 * the lose state only swaps the sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

namespace Meldaren.UI
{
    public class UIPitfallAnswerButton : UIButton
    {
        [SerializeField]
        private Image button, glow;
        [SerializeField]
        private Sprite defaultSprite, winSprite, loseSprite;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private PlayableDirector starsTimeline;
        public string Answer;

        public void SetDefaultState()
        {
            IsActive = true;
            button.sprite = defaultSprite;
            starsTimeline.Stop();
            glow.enabled = false;
        }

        public void SetWinState()
        {
            button.sprite = winSprite;
            starsTimeline.Play();
            glow.enabled = true;
        }

        public void SetLoseState()
        {
            button.sprite = loseSprite;
        }

        public override void SetState(State state)
        {
            base.SetState(state);
            if (state == State.Disable)
            {
                // A disabled button keeps full opacity but no longer receives clicks or raycasts.
                canvasGroup.alpha = 1f;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
        }
    }
}
