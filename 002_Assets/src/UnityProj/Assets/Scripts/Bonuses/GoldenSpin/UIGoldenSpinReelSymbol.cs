/*
 * List cell for one golden spin symbol: Init casts its data to GoldenSpinSymbol, which GetDataType
 * also reports, and shows that symbol's Image texture in the RawImage.
 */
using Meldaren.Data.Bonuses;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.Bonuses
{
    public class UIGoldenSpinReelSymbol : MonoBehaviour, IListCell
    {
        [SerializeField]
        private RawImage image;

        private GoldenSpinSymbol symbol;

        public void Init(object data)
        {
            symbol = (GoldenSpinSymbol)data;
            image.texture = symbol.Image;
        }

        public Type GetDataType()
        {
            return typeof(GoldenSpinSymbol);
        }
    }
}
