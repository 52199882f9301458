/*
 * Synced state of the points-grab bonus. It holds the same settings PointsGrabConfig carries,
 * except that GameTime is a float here. It also holds the numbered coin slots, each with a normal
 * or rare coin, and the points collected so far.
 */
using System;
using System.Collections.Generic;

namespace Meldaren.Data.Bonuses
{
    public enum CoinType
    {
        Normal,
        Rare
    }

    [Serializable]
    public class Coin
    {
        public CoinType CoinType;
    }

    [Serializable]
    public class CoinSlot
    {
        public int Id;
        public Coin Coin;

        /// <summary>
        /// Serializers need a parameterless constructor; Coin stays null until SetCoinData sets it.
        /// </summary>
        public CoinSlot() { }

        public CoinSlot(int id)
        {
            Id = id;
        }

        public void SetCoinData(Coin coin)
        {
            Coin = coin;
        }
    }

    [Serializable]
    public class PointsGrabData : BonusGameData
    {
        public float GameTime;
        public float SpinSpeed;
        public int CoinsCount;
        public float RareCoinProbability;
        public int CoinReward;
        public int RareCoinReward;
        public float RespawnTime;
        /// <summary>
        /// Each slot keeps the Id it was built with; SetCoinData replaces the coin that slot holds.
        /// </summary>
        public List<CoinSlot> Slots = new List<CoinSlot>();
        public int TotalCollectedPoints;
    }
}
