/*
 * Fills a list cell for one golden-spin symbol: each image in the list gets the symbol's texture,
 * tinted white, and the label shows the symbol's name.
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
    public class UIGoldenSpinSymbolReward : MonoBehaviour, IListCell
    {
        [SerializeField] private List<RawImage> symbols;
        [SerializeField] private TMP_Text rewardLabel;

        private GoldenSpinSymbol symbol;
        
        public void Init(object data)
        {
            // A non-GoldenSpinSymbol argument throws InvalidCastException here.
            symbol = (GoldenSpinSymbol)data;
            
            foreach (var image in symbols)
            {
                // With no image, the images keep whatever texture and colour they already had.
                if (symbol.Image != null)
                {
                    image.texture = symbol.Image;
                    image.color = Color.white;
                }
            }
            
            rewardLabel.text = symbol.Name;
        }

        public Type GetDataType()
        {
            return typeof(GoldenSpinSymbol);
        }
    }
}
