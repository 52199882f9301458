// Stand-in for DarkTonic's Master Audio: the game names DarkTonic.MasterAudio in a `using` only, so the namespace
// holds one internal marker type, enough for it to exist.
namespace DarkTonic.MasterAudio
{
    internal static class NamespaceMarker
    {
    }
}
