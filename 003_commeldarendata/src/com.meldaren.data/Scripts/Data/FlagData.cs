/*
 * Pairs a region string with a flag asset path.
 */
using System;

namespace Meldaren.Data
{
    [Serializable]
    public class FlagData
    {
        public string Region;
        public string AssetPath;
    }
}
