/*
 * A serializable pairing of a product tier string with an amount.
 */
using System;
namespace Meldaren.Data
{
    [Serializable]
    public class Quizbucks
    {
        public string ProductTier;
        public int Amount;
    }    
}
