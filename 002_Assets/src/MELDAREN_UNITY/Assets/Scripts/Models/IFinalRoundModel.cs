namespace Meldaren.Models
{
    // The contract of the final-round model. Its callers reach FinalRoundModel by its own type, so nothing is
    // called through this contract.
    public interface IFinalRoundModel
    {
    }
}
