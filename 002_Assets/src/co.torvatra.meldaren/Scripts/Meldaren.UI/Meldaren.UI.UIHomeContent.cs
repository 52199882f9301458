/*
 * Gives each of the home screen's four advertisement slots (one banner and three buttons) its data
 * from AdvertisementsData, all sharing the same AudioController.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIHomeContent : MonoBehaviour
    {
        public UIAdvertisement Banner;

        public UIAdvertisement ButtonLeft;

        public UIAdvertisement ButtonMiddle;

        public UIAdvertisement ButtonRight;

        public void Init(AdvertisementsData data, AudioController audioController)
        {
            Banner.Init(data.Banner, audioController);
            ButtonLeft.Init(data.ButtonLeft, audioController);
            ButtonMiddle.Init(data.ButtonMiddle, audioController);
            ButtonRight.Init(data.ButtonRight, audioController);
        }
    }
}
