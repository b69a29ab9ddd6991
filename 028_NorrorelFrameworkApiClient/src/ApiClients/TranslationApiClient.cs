/*
 * Fetches UI languages and translations from the translation domain's public endpoints and
 * deserializes the JSON reply into lists. Both filter by ApplicationCode, with translations also
 * filtered by LanguageCode. Any failure gives an empty list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;


namespace Norrorel.Framework.ApiClient.ApiClients;

public class TranslationApiClient(INorrorelClientContext norrorelClientContext) : NorrorelRestApiClient(norrorelClientContext), ITranslationApiClient
{
    protected override NorrorelDomain Domain => NorrorelDomain.Translation;

    public async Task<IList<UiLanguage>> GetAllLanguages(string applicationName, string domainName)
    {
        try
        {
            var filter = new ApiFilter
            {
                {"ApplicationCode", applicationName},
            };

            var json = await this.EntityServiceProxy.GetJsonFromUrl($"/public/languages",  filter);

            return json.FromJson<List<UiLanguage>>();
        }
        catch
        {
            // Any request or parsing error lands here, so callers cannot tell a failure from an
            // empty result.
            return [];
        }
    }

    public async Task<IList<UiTranslation>> GetTranslations(string applicationName, string domainName, string languageCode)
    {
        try
        {
            var filter = new ApiFilter
            {
                {"ApplicationCode", applicationName},
                {"LanguageCode", languageCode},
            };

            var json = await this.EntityServiceProxy.GetJsonFromUrl($"/public/translations", filter);

            return json.FromJson<List<UiTranslation>>();
        }
        catch
        {
            return [];
        }
    }
}
