// Named by `using Meldaren.View;` in SelectRemotePlayerView.cs; no type of it is left in the code.
namespace Meldaren.View
{
}
