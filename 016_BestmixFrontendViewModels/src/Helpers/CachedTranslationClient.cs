/*
 * Wraps another ITranslationApiClient and keeps the last successful result of each call in a JSON
 * file under the application directory. A call that succeeds overwrites the file and returns the
 * live data. A call that throws falls back to the file, and to an empty list when the file is
 * missing or unreadable. Errors while reading or writing the cache are tracked and swallowed, so
 * they never reach the caller.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using System.IO;
using Norrorel.Framework.Tracking;
using Jaldatia.Launcher.Shared;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public class CachedTranslationClient : ITranslationApiClient
    {
        private readonly ITranslationApiClient _translationApiClientImplementation;

        public CachedTranslationClient(ITranslationApiClient translationApiClientImplementation)
        {
            _translationApiClientImplementation = translationApiClientImplementation;
        }

        public async Task<IList<UiLanguage>> GetAllLanguages(string applicationName, string domainName)
        {
            try
            {
                var allLanguages = await _translationApiClientImplementation.GetAllLanguages(applicationName, domainName);
                await SaveToCache(allLanguages);
                return allLanguages;
            }
            catch (Exception)
            {
                // Any exception from the wrapped client, not only a network failure, switches to
                // the cached copy.
                return await GetAllLanguagesFromCache() ?? new List<UiLanguage>();
            }
        }

        public async Task<IList<UiTranslation>> GetTranslations(string applicationName, string domainName, string languageCode)
        {
            try
            {
                var uiTranslations = await _translationApiClientImplementation.GetTranslations(applicationName, domainName, languageCode);
                // The write is awaited before returning, but a failed write still lets the fresh
                // translations through, because SaveToCache catches the error.
                await SaveToCache(languageCode, uiTranslations);
                return uiTranslations;
            }
            catch (Exception)
            {
                return await GetAllUiTranslationsFromCache(languageCode) ?? new List<UiTranslation>();
            }
        }

        private async Task SaveToCache(IList<UiLanguage> allLanguages)
        {
            try
            {
                await File.WriteAllTextAsync(AllLanguagesFile(), allLanguages.ToJson());
            }
            catch (Exception e)
            {
                NorrorelTracker.TrackException(e);
            }
        }

        private async Task SaveToCache(string languageCode, IList<UiTranslation> uiTranslations)
        {
            try
            {
                await File.WriteAllTextAsync(UiTranslationsFile(languageCode), uiTranslations.ToJson());
            }
            catch (Exception e)
            {
                NorrorelTracker.TrackException(e);
            }
        }

        private async Task<List<UiLanguage>> GetAllLanguagesFromCache()
        {
            try
            {
                var text = File.Exists(AllLanguagesFile()) ? await File.ReadAllTextAsync(AllLanguagesFile()) : null;
                // A missing file yields null here, which the caller turns into an empty list.
                return text?.FromJson<List<UiLanguage>>();
            }
            catch (Exception e)
            {
                NorrorelTracker.TrackException(e);
                return null;
            }
        }
    
        private async Task<IList<UiTranslation>> GetAllUiTranslationsFromCache(string languageCode)
        {
            try
            {
                // File.Exists is checked before reading. If the file disappears in between, the
                // read throws, the error is tracked and null is returned.
                var text = File.Exists(UiTranslationsFile(languageCode)) ? await File.ReadAllTextAsync(UiTranslationsFile(languageCode)) : null;
                return text?.FromJson<List<UiTranslation>>();
            }
            catch (Exception e)
            {
                NorrorelTracker.TrackException(e);
                return null;
            }
        }

        private static string AllLanguagesFile()
        {
            // The language file ignores applicationName and domainName, and so does the
            // translations file, so results for different applications overwrite each other.
            return Path.Combine(ApplicationPaths.ApplicationDirectory, "AllLanguages.json");
        }
        private static string UiTranslationsFile(string languageCode)
        {
            // Each language code gets its own file: for "de" the path is the application directory
            // plus "UiTranslations de.json", including the space.
            return Path.Combine(ApplicationPaths.ApplicationDirectory, "UiTranslations " + languageCode + ".json");
        }
    }
}
