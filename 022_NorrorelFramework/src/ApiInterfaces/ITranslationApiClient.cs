/*
 * Declares two asynchronous lookups scoped by application and domain name: the available UI
 * languages, and the UI translations for one language code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;

namespace Norrorel.Framework.ApiInterfaces;

public interface ITranslationApiClient
{
    Task<IList<UiLanguage>> GetAllLanguages(string applicationName, string domainName);
    Task<IList<UiTranslation>> GetTranslations(string applicationName, string domainName, string languageCode);
}
