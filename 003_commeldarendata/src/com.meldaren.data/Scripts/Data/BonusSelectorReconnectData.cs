/*
 * Stores a previous round number plus two string-keyed flag maps, one for even turns and one for
 * odd turns.
 */
using System.Collections.Generic;

namespace Meldaren.Data
{
    public class BonusSelectorReconnectData
    {
        public int PreviousRound;
        public Dictionary<string, bool> GivenEvenTurns;
        public Dictionary<string, bool> GivenOddTurns;
    }
}
