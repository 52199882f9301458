using System;
using System.Collections.Generic;

// A dictionary a ScriptableObject can hold as a field (BonusJackpotSymbolAssets: symbol id -> sprite).
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
