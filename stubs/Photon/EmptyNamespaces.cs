// Stand-in for Photon Chat and PUN's UtilityScripts: the game only names these namespaces in `using`s, so each
// holds one internal marker type, enough for the namespace to exist in the stubs assembly.
namespace Photon.Chat
{
    internal static class NamespaceMarker { }
}

namespace Photon.Pun.UtilityScripts
{
    internal static class NamespaceMarker { }
}
