// Named by `using Meldaren.BonusFramework;` in GrabBucksInitTestView.cs; no type of it is left in the code.
namespace Meldaren.BonusFramework
{
}
