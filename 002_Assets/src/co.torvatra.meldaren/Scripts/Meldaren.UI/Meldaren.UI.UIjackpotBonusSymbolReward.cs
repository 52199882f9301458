/*
 * List cell for one jackpot symbol: each image takes the sprite stored for the symbol's Id, and
 * the label shows the reward followed by the localized word for points, such as 50 and the
 * translation of "Points".
 */
using System;
using System.Collections.Generic;
using Meldaren.Bonuses.Jackpot;
using Meldaren.Data.Bonuses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIJackpotSymbolReward : MonoBehaviour, IListCell
    {
        public BonusJackpotSymbolAssets SymbolAssets;

        [SerializeField] 
        private List<Image> symbols;

        [SerializeField] 
        private TMP_Text rewardLabel;

        private Symbol symbol;
        
        public void Init(object data)
        {
            symbol = (Symbol)data;
            
            foreach (var image in symbols)
            {
                image.sprite = SymbolAssets.Sprites[symbol.Id];
                // Set inside the loop, so with an empty image list the label keeps its old text.
                rewardLabel.text = symbol.Reward + " " + I2.Loc.LocalizationManager.GetTranslation("Points");
            }
        }

        public Type GetDataType()
        {
            return typeof(Symbol);
        }
    }
}
