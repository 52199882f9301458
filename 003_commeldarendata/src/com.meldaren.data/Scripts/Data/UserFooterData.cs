using System;

namespace Meldaren.Data
{
    // What UIUserFooter shows of the current player. The footer takes everything from its Init(Player, ...) call,
    // so this holder has no members yet.
    [Serializable]
    public class UserFooterData
    {
    }
}
