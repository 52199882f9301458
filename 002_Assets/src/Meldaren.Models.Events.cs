// Named by `using Meldaren.Models.Events;` in SplashView.cs; no type of it is left in the code.
namespace Meldaren.Models.Events
{
}
