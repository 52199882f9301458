/*
 * Home button that swaps its background sprite and label colour to match one of three states,
 * using the Text inherited from UIButton.
 */
#region

using UnityEngine.UI;
using UnityEngine;

#endregion

namespace Meldaren.UI
{
    public class UIHomeButton : UIButton
    {
        public enum State
        {
            Normal,
            Selected,
            Dark
        }
        
        [SerializeField]
        private Image buttonImage;
        
        [SerializeField]
        private Sprite normal;
        
        [SerializeField]
        private Sprite selected;
        
        [SerializeField]
        private Sprite dark;

        /// <summary>
        /// Light grey for Normal; Selected uses pure white and Dark uses a mid grey of 128.
        /// </summary>
        Color textNormal = new Color32(230, 230, 230, 255);
        Color textSelected = Color.white;
        Color textDark = new Color32(128, 128, 128, 255);
        
        /// <summary>
        /// Selected and Dark are matched explicitly; Normal and any other value fall through to the
        /// last branch.
        /// </summary>
        public void SetState(State state)
        {
            if (state == State.Selected)
            {
                buttonImage.sprite = selected;
                Text.color = textSelected;
            }
            else if (state == State.Dark)
            {
                buttonImage.sprite = dark;
                Text.color = textDark;
            }
            else
            {
                buttonImage.sprite = normal;
                Text.color = textNormal;
            }
        }
    }
}
