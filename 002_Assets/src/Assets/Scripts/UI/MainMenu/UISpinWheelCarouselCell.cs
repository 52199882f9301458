/*
 * Shows one option key as a carousel reward cell. It looks up the option's reward type in a
 * rewards catalog. For diamond and coin options it splits the key into a localization term and a
 * trailing amount, then builds the translated label. The owning list passes the key through Init
 * and a tint through SetData.
 */
using I2.Loc;
using Meldaren.Data;
using Meldaren.Data.Bonuses;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UISpinWheelCarouselCell : MonoBehaviour, IListCell
    {
        [Header("Reward type for Spin The Wheel View")]
        public Data.Rewards.Types Reward;
        public int amount;
        public Image image;
        public TMP_Text rewardTitle;
        private string optionKey;
        public RewardsCatalog SpinWheelRewardsCatalog;

        public void Init(object data)
        {
            optionKey = (string)data;
            // This takes the first catalog entry whose key appears anywhere inside the option key.
            Reward = SpinWheelRewardsCatalog.Rewards.Find(x => optionKey.ToString().Contains(x.key)).rewards;
            
            if (Reward == Data.Rewards.Types.Diamonds)
            {
                // A diamond key is read as a 20-character term followed by the amount. A term plus
                // "50" gives amount 50 and the title "50 " followed by the term's translation.
                amount = int.Parse(optionKey.Substring(20));
                string formattedKey = amount.ToString() + " " + LocalizationManager.GetTranslation(optionKey.Substring(0, 20), fixForRTL: true, maxLineLength: 0, ignoreRTLNumbers: true, applyParameters: false, mainTranslation: null, secondaryTranslation: null, adjustProcessingLanguages: true);
                rewardTitle.text = formattedKey;

                return;
            }
            else if(Reward == Rewards.Types.Coins)
            {
                // Coin keys use the same split with an 18-character term.
                amount = int.Parse(optionKey.Substring(18));
                string formattedKey = amount.ToString() + " " + LocalizationManager.GetTranslation(optionKey.Substring(0, 18), fixForRTL: true, maxLineLength: 0, ignoreRTLNumbers: true, applyParameters: false, mainTranslation: null, secondaryTranslation: null, adjustProcessingLanguages: true);
                rewardTitle.text = formattedKey;
                return;
            }
            else
            {
                rewardTitle.text = LocalizationManager.GetTranslation(optionKey, fixForRTL: true, maxLineLength: 0, ignoreRTLNumbers: true, applyParameters: false, mainTranslation: null, secondaryTranslation: null, adjustProcessingLanguages: true);
            }
        }

        public void SetData(Color color)
        {
            image.color = color;
        }

        /// <summary>
        /// This matches the string cast that Init performs.
        /// </summary>
        public System.Type GetDataType()
        {
            return typeof(string);
        }
    }
}
