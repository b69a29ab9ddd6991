/*
 * Picks the translation API client from the UseOnPremiseBackend app setting: only when it parses
 * as true is the plain client wrapped in a CachedTranslationClient.
 */
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;


namespace Bestmix.Frontend.ViewModels.Helpers;

public static class TranslationApiClientFactory
{
    public static ITranslationApiClient Create(INorrorelClientContext context)
    {
        return bool.TryParse(ConfigurationAppSettings.Get("UseOnPremiseBackend"), out bool useOnPremise) && useOnPremise
            ? new CachedTranslationClient(new TranslationApiClient(context))
            : new TranslationApiClient(context);
    }
}
