/*
 * Shows a dice face from Results and controls whether the dice button can be pressed; index 0 is
 * the face shown at start and after Reset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIDice : MonoBehaviour
    {
        public Button DiceButton;
        public Image ResultImage;
        public System.Collections.Generic.List<Sprite> Results;

        public void Start()
        {
            ResultImage.sprite = Results[0];
        }

        public void UpdateState(int number, bool state)
        {
            DiceButton.interactable = state;
            // number indexes Results directly, so it has to lie within the list.
            ResultImage.sprite = Results[number];
        }

        public void Reset()
        {
            ResultImage.sprite = Results[0];
            DiceButton.interactable = true;
        }

        public void SetDisableState()
        {
            DiceButton.interactable = false;
        }
    }
}
