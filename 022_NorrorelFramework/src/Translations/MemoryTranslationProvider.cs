/*
 * Serves translations from an in-memory copy of a dictionary, matching keys case-insensitively and
 * ignoring the culture argument, so "Save" and "SAVE" find the same entry; an unknown key gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Norrorel.Framework.Translations {
    public class MemoryTranslationProvider : ITranslationProvider {
        private readonly IReadOnlyDictionary<string, string> _translations;

        public MemoryTranslationProvider(IDictionary<string, string> translations) {
            // Keys in the source that differ only by case make this constructor throw
            // ArgumentException.
            _translations = new Dictionary<string, string>(translations, StringComparer.OrdinalIgnoreCase);
        }

        public string Translate(string key, CultureInfo cultureInfo = null) {
            return !_translations.ContainsKey(key) ? null : _translations[key];
        }
    }
}
