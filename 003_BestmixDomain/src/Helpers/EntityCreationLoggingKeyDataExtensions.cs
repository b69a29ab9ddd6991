/*
 * Builds a readable logging key for an ingredient or formula. It starts with its code and appends
 * " - label value" segments for version, site and customer, plus the label definition when the
 * data is LabelLoggingKeyData. Each label comes from a translate token and falls back to the
 * token's default value when the translated text equals "NO PROVIDER SET". Site, customer and
 * label-definition descriptions are fetched from the shared list object cache by id and use the
 * same fallback. The collection overload runs this for each item in order.
 */
using System.Collections.Generic;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Extension class for EntityCreationLoggingKeyData.
    /// </summary>
    public static class EntityCreationLoggingKeyDataExtensions
    {
        /// <summary>
        /// Create a logging key for the provided EntityCreationLoggingKeyData.
        /// </summary>
        /// <param name="loggingData"></param>
        /// <param name="services"></param>
        /// <returns></returns>
        public static string CreateLoggingKey(this EntityCreationLoggingKeyData loggingData, ISharedBusinessServices services)
        {
            // The code starts the key, so a null code makes Ensure fail before anything is
            // appended.
            Norrorel.Framework.Exceptions.Ensure.That(loggingData.Code != null, "The code must be provided in order to correctly identify the ingredient or formula that is logged.");

            StringBuilder loggingKey = new StringBuilder(loggingData.Code);

            // Example: code "F100", version 3 and translated text "Version" give "F100 - Version
            // 3".
            if (loggingData.Version != null)
            {
                string versionText = NorrorelTranslateToken.Field_Version.TokenTranslatedValue;
                if (versionText == @"NO PROVIDER SET") versionText = NorrorelTranslateToken.Field_Version.TokenDefaultValue;
                loggingKey.Append($" - {versionText} {loggingData.Version.Value}");
            }
            // A site id of -1 is treated like null, so neither one adds a site segment; customer
            // ids follow the same rule below.
            if (loggingData.SiteId != null && loggingData.SiteId != -1)
            {
                ListSite listSite = services.ListObjectCache.Get<ListSite>(loggingData.SiteId.Value);
                string listSiteDescription = listSite.DescriptionOrNoDescription;
                // When the description comes back as the "NO PROVIDER SET" marker, the raw
                // description text is used, or the no-description default when there is no
                // description.
                if (listSiteDescription == @"NO PROVIDER SET") listSiteDescription = listSite.Description == null ? NorrorelTranslateToken.NoDescription.TokenDefaultValue : listSite.Description.Text;
                string siteText = BestmixToken.Field_Site.TokenTranslatedValue;
                if (siteText == @"NO PROVIDER SET") siteText = BestmixToken.Field_Site.TokenDefaultValue;

                loggingKey.Append($" - {siteText} {listSiteDescription}");
            }
            if (loggingData.CustomerId != null && loggingData.CustomerId != -1)
            {
                ListCustomer listCustomer = services.ListObjectCache.Get<ListCustomer>(loggingData.CustomerId.Value);
                string customerDescription = listCustomer.DescriptionOrNoDescription;
                if (customerDescription == @"NO PROVIDER SET") customerDescription = listCustomer.Description == null ? NorrorelTranslateToken.NoDescription.TokenDefaultValue : listCustomer.Description.Text;
                string customerText = BestmixToken.Field_Customer.TokenTranslatedValue;
                if (customerText == @"NO PROVIDER SET") customerText = BestmixToken.Field_Customer.TokenDefaultValue;

                loggingKey.Append($" - {customerText} {customerDescription}");
            }
            // Only LabelLoggingKeyData adds the label-definition segment, and it always comes
            // last, after version, site and customer.
            LabelLoggingKeyData? labelLogData = loggingData as LabelLoggingKeyData;
            if (labelLogData != null)
            {
                // LabelDefinitionId must have a value here, because reading .Value on a null id
                // throws.
                ListLabelDefinition listLabelDefinition = services.ListObjectCache.Get<ListLabelDefinition>(labelLogData.LabelDefinitionId!.Value);
                string listLabelDefinitionDescription = listLabelDefinition.DescriptionOrNoDescription;
                if (listLabelDefinitionDescription == @"NO PROVIDER SET") listLabelDefinitionDescription = listLabelDefinition.Description == null ? NorrorelTranslateToken.NoDescription.TokenDefaultValue : listLabelDefinition.Description.Text;
                string labelText = BestmixToken.Field_LabelDefinition.TokenTranslatedValue;
                if (labelText == @"NO PROVIDER SET") labelText = BestmixToken.Field_LabelDefinition.TokenDefaultValue;

                loggingKey.Append($" - {labelText} {listLabelDefinitionDescription}");
            }

            return loggingKey.ToString();
        }
        /// <summary>
        /// Keys are built eagerly into a list, one per input item in input order, so duplicate
        /// inputs give duplicate keys.
        /// </summary>
        public static IEnumerable<string> CreateLoggingKey(this IEnumerable<EntityCreationLoggingKeyData> loggingDataCollection, ISharedBusinessServices services)
        {
            List<string> loggingKeys = new List<string>();
            foreach (EntityCreationLoggingKeyData loggingData in loggingDataCollection)
            {
                loggingKeys.Add(loggingData.CreateLoggingKey(services));
            }
            return loggingKeys;
        }
    }
}
