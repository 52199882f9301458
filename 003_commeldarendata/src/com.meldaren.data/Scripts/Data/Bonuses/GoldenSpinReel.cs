/*
 * Symbols and reels of the golden spin. A symbol has an id, a name, an image URL and a prize type.
 * A reel has a symbol list and normalised current and stop positions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Meldaren.Data.Bonuses
{
    [Serializable]
    public class GoldenSpinSymbol
    {
        public int Id;
        public string Name;
        public string Url;
        public int PrizeTypeId;
        // Downloaded from Url; not sent over the network.
        [JsonIgnore] public Texture Image;
    }

    [Serializable]
    public class GoldenSpinReel
    {
        public List<GoldenSpinSymbol> Symbols = new List<GoldenSpinSymbol>();
        public float NormalisedPosition;
        public float NormalisedStopPosition;
    }
}
