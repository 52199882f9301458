// Stand-in for the maker's view framework: the namespaces UIToolkit.UI.Events and UIToolkit.Audio, which the game
// names in a `using` but takes nothing from. A namespace in another assembly exists only through a type in it.
namespace UIToolkit.UI.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace UIToolkit.Audio
{
    internal static class NamespaceMarker
    {
    }
}
