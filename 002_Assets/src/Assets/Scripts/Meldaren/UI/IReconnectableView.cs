namespace Meldaren.UI
{
    // A view the game can come back to after a reconnect: it names its state and records it as the one to restore.
    public interface IReconnectableView
    {
        string StateName { get; }

        void UpdateReconnectData();
    }
}
