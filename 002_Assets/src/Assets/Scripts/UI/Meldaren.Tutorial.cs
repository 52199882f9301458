// Named by `using Meldaren.Tutorial;` in NewGameSetupView.cs; no type of it is left in the code.
namespace Meldaren.Tutorial
{
}
