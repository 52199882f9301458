// Named by `using Meldaren.SceneFlow;` in GeniusesView.cs; no type of it is left in the code.
namespace Meldaren.SceneFlow
{
}
