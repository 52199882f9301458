using System;

namespace Meldaren.Models
{
    // The contract of every model: ModelsInitializer calls Init and waits for one of the two callbacks.
    public interface IModel
    {
        void Init(Action<IModel> onInitCompleted, Action<IModel, string> onInitFailed);
    }
}
