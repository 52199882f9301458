// Named by `using Meldaren.LifeCycle;` in GeniusesView.cs; no type of it is left in the code.
namespace Meldaren.LifeCycle
{
}
