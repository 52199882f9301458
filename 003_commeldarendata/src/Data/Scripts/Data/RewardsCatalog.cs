/*
 * A Unity asset, created from the editor menu, that maps reward key strings to a Rewards.Types
 * kind, one RewardsOptions entry per key. Nothing here stops two entries from sharing a key.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "RewardsCatalog", menuName = "ScriptableObjects/RewardsCatalog", order = 1)]
    public class RewardsCatalog : ScriptableObject
    {
        public List<RewardsOptions> Rewards;
    }

    [System.Serializable]
    public class RewardsOptions
    {
        public string key;
        public Rewards.Types rewards;
    }

}
