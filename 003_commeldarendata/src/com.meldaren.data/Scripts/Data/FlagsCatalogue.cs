/*
 * Keeps a flag list on a ScriptableObject asset and looks up a flag's asset path by region.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "FlagsCatalogue", menuName = "ScriptableObjects/FlagsCatalogue", order = 1)]
    public class FlagsCatalogue : ScriptableObject
    {
        public List<FlagData> Flags;

        public string GetFlagPath(string region)
        {
            // Returns the AssetPath of the first entry whose Region matches exactly, or null when
            // none does, since ?. skips AssetPath for a missing entry.
            return Flags.Find(f => f.Region == region)?.AssetPath;
        }
    }
}
