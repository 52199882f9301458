// Stand-in for RotaryHeart's serializable dictionary (RotaryHeart.Lib.SerializableDictionary): a dictionary the
// Inspector could edit; here a plain Dictionary.
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
