/*
 * Button whose image takes the disabled color in the Disable state and the normal color in every
 * other state, after the base class has handled the state.
 */
using Meldaren.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIValidateButton : UIButton
    {
        [SerializeField] private Image buttonImage;
        [SerializeField] private Color normal = new Color(41, 152, 207, 255);
        [SerializeField] private Color disable = new Color(77, 77, 77, 255);

        public override void SetState(State state)
        {
            base.SetState(state);
            if (state == State.Disable)
                buttonImage.color = disable;
            else
                buttonImage.color = normal;
        }
    }
}
