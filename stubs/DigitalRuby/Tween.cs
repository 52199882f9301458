// Stand-in for DigitalRuby's Tween: the game names DigitalRuby.Tween in a `using` only, so the namespace holds
// one internal marker type, enough for it to exist.
namespace DigitalRuby.Tween
{
    internal static class NamespaceMarker
    {
    }
}
