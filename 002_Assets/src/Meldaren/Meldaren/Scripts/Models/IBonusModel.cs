namespace Meldaren.Models
{
    // The family of the bonus-game models. ModelsInitializer initialises them as models; the game reaches each by
    // its own type, so nothing more is called through this contract.
    public interface IBonusModel : IModel
    {
    }
}
