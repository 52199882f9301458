// Named by `using Meldaren.Models.Localization;` in PostRoundMessagesModel.cs; no type of it is left in the code.
namespace Meldaren.Models.Localization
{
}
