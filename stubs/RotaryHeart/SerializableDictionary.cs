// Stand-in for RotaryHeart's serializable dictionary: the game names RotaryHeart.Lib.SerializableDictionary in a
// `using` only, so the namespace holds nothing the game uses.
namespace RotaryHeart.Lib.SerializableDictionary
{
    internal static class NamespaceMarker
    {
    }
}
