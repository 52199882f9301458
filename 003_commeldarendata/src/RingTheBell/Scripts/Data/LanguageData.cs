/*
 * A serializable language entry with a numeric index, a string id and a language name.
 */
using System;
namespace Meldaren.Data
{
    [Serializable]
    public class LanguageData
    {
        public int Index;
        public string Id;
        public string Language;
    }    
}
