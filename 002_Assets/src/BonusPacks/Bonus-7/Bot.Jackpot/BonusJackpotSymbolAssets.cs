/*
 * Asset that maps symbol Ids to sprites; UIReelSymbol reads it to draw each symbol.
 */
using UnityEngine;

namespace Meldaren.Bonuses.Jackpot
{
    [CreateAssetMenu(fileName = "BonusJackpotSymbolAssets", menuName = "ScriptableObjects/BonusJackpotSymbolAssets", order = 1)]
    public class BonusJackpotSymbolAssets : ScriptableObject
    {
        public SerializableDictionary<string, Sprite> Sprites;
    }
}
