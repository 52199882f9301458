// Stand-in for I2 Localization's I2.Loc.LocalizationManager. The game ships no term data, so a translation
// gives back the term itself. The languages are the ones the game switches between (its region codes, see
// SettingsModel), each with its culture; choosing another one raises OnLocalizeEvent.
using System;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        // Language name (as the game names it) and its culture code.
        static readonly string[,] Languages =
        {
            { "UK", "en-GB" }, { "USA", "en-US" }, { "CAN", "en-CA" }, { "AUS", "en-AU" }, { "NZ", "en-NZ" },
            { "IND", "en-IN" }, { "NL", "nl-NL" }, { "BE", "nl-BE" }, { "FR", "fr-FR" }, { "DE", "de-DE" },
            { "IT", "it-IT" }, { "ES", "es-ES" },
        };

        static int current;

        public static string CurrentLanguage
        {
            get { return Languages[current, 0]; }
            set
            {
                int index = IndexOf(value);
                if (index < 0 || index == current) return;
                current = index;
                OnLocalizeEvent?.Invoke();
            }
        }

        public static CultureInfo CurrentCulture
        {
            get { return CultureInfo.GetCultureInfo(Languages[current, 1]); }
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            return IndexOf(Language) >= 0;
        }

        // The parameters after the term are named as the game's callers name them.
        public static string GetTranslation(string Term, bool fixForRTL = true, int maxLineLength = 0, bool ignoreRTLNumbers = true,
            bool applyParameters = false, GameObject mainTranslation = null, string secondaryTranslation = null,
            bool adjustProcessingLanguages = true)
        {
            return Term;
        }

        static int IndexOf(string language)
        {
            for (int i = 0; i < Languages.GetLength(0); i++)
                if (string.Equals(Languages[i, 0], language, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
    }
}
