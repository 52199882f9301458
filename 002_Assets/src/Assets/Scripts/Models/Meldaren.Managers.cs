// Named by `using Meldaren.Managers;` in PostRoundMessagesModel.cs; no type of it is left in the code.
namespace Meldaren.Managers
{
}
