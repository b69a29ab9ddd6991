/*
 * Looks translations up in a .NET resource set given by base name and assembly; with a null
 * culture ResourceManager uses the current UI culture. A null or empty result is logged at debug
 * level under the translation category and then returned unchanged, so callers get null or empty
 * for a missing key.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Translations {
    public class ResourceTranslationProvider : ITranslationProvider {
        private readonly ResourceManager _resourceManager;

        public ResourceTranslationProvider(string baseName, Assembly assembly) {
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        public string Translate(string key, CultureInfo cultureInfo) {
            var translation = cultureInfo == null
                ? _resourceManager.GetString(key)
                : _resourceManager.GetString(key, cultureInfo);

            if (string.IsNullOrEmpty(translation)) {
                NorrorelTracker.Debug.Log(NorrorelTrackCategory.Translation, $"not in '{cultureInfo?.Name}' for : {key}");
            }

            return translation;
        }
    }
}
