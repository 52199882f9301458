/*
 * List cell that draws one Symbol: its sprite is looked up by Id in the shared assets, its aspect
 * ratio is taken from the sprite's size, and its reward is shown as text. GetDataType tells the
 * list which data type this cell accepts.
 */
using Meldaren.Data.Bonuses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.Bonuses.Jackpot
{
    public class UIReelSymbol : MonoBehaviour, IListCell
    {
        public BonusJackpotSymbolAssets SymbolAssets;

        public Image Image;
        public AspectRatioFitter AspectRatioFitter;
        public TMP_Text Reward;

        private Symbol symbol;
        
        public void Init(object data)
        {
            symbol = (Symbol) data;

            Image.sprite = SymbolAssets.Sprites[symbol.Id];
            // Width is divided by height, so a 200 by 100 sprite gives a ratio of 2.
            AspectRatioFitter.aspectRatio = (float)Image.sprite.rect.width / Image.sprite.rect.height;
            Reward.text = symbol.Reward.ToString();
        }

        public System.Type GetDataType()
        {
            return typeof(Symbol);
        }
    }
}
