using System.Collections.Generic;
using System.Globalization;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Maps a culture to the language name the Inno Setup installer takes in its /LANG= switch.
    /// </summary>
    public static class LanguageMapper
    {
        private static readonly Dictionary<string, string> _languages = new Dictionary<string, string>
        {
            { "en", "english" },
            { "de", "german" },
            { "fr", "french" },
            { "es", "spanish" },
            { "it", "italian" },
            { "pl", "polish" },
            { "pt", "portuguese" },
            { "ru", "russian" }
        };

        /// <summary>
        /// The installer language of the culture; English when the installer has none for it.
        /// </summary>
        public static string ResolveLanguage(CultureInfo culture)
        {
            string language;
            return _languages.TryGetValue(culture.TwoLetterISOLanguageName, out language) ? language : "english";
        }
    }
}
