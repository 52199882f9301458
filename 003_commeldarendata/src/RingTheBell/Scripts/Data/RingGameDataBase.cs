using System;

namespace Meldaren
{
    // What every ring's synced state shares.
    [Serializable]
    public abstract class RingGameDataBase
    {
        public bool IsTurnTimerRunning;
    }
}
