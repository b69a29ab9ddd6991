/*
 * Supplies the lists of ConfigurationCustomData that a configuration screen offers, chosen by a
 * type name and, for production properties, a domain type name. The production-property entries
 * are static singletons reused across the lists. Security-role entries are built fresh on each
 * call from the registered function permissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    public static class ConfigurationCustomDataProvider
    {
        /// <summary>
        /// These static instances are shared by every list returned below, and their properties
        /// have public setters, so changing one changes it in all lists.
        /// </summary>
        public static ConfigurationCustomData Available { get; } = new ConfigurationCustomData(
            BestmixToken.Field_Availability.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData Threshold { get; } = new ConfigurationCustomData(
            BestmixToken.Field_Threshold.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData Capacity { get; } = new ConfigurationCustomData(
            BestmixToken.Field_Capacity.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData RoundingFactor { get; } = new ConfigurationCustomData(
            BestmixToken.Field_RoundingFactor.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData Scale { get; } = new ConfigurationCustomData(
            BestmixToken.Field_Scale.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData DosingOrder { get; } = new ConfigurationCustomData(
            BestmixToken.Field_DosingOrder.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        /// <summary>
        /// Its token comes from the DosingPlace domain type rather than from BestmixToken.
        /// </summary>
        public static ConfigurationCustomData DosingPlace { get; } = new ConfigurationCustomData(
            BestmixDomainType.DosingPlace.TranslateToken.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        public static ConfigurationCustomData Bin { get; } = new ConfigurationCustomData(
            BestmixToken.Field_Bin.TokenName,
            BestmixConfigurationCustomType.ProductionProperties);

        /// <summary>
        /// The match is exact and case-sensitive; an unknown typeName, or a ProductionProperties
        /// request whose domainTypeName is null or unmatched, yields a new empty list.
        /// </summary>
        public static List<ConfigurationCustomData> GetAll(string typeName, string domainTypeName = null)
        {
            return typeName switch
            {
                "ProductionProperties" => domainTypeName switch
                {
                    "Recipe" => GetRecipeProductionPropertiesCustomData(),
                    "Product" => GetProductProductionPropertiesCustomData(),
                    "Ingredient" => GetIngredientProductionPropertiesCustomData(),
                    _ => new List<ConfigurationCustomData>()
                },
                "SecurityRoleFunctional" => GetSecurityRoleFunctionalCustomData(),
                _ => new List<ConfigurationCustomData>()
            };
        }

        /// <summary>
        /// Each call builds a new list around the same shared items; the Product list has the same
        /// entries.
        /// </summary>
        private static List<ConfigurationCustomData> GetRecipeProductionPropertiesCustomData()
        {
            return new List<ConfigurationCustomData>
            {
                Available,
                Threshold,
                Capacity,
                RoundingFactor,
                Scale,
                DosingOrder,
                Bin
            };
        }

        /// <summary>
        /// Matches the recipe list, with DosingPlace added between DosingOrder and Bin.
        /// </summary>
        private static List<ConfigurationCustomData> GetIngredientProductionPropertiesCustomData()
        {
            return new List<ConfigurationCustomData>
            {
                Available,
                Threshold,
                Capacity,
                RoundingFactor,
                Scale,
                DosingOrder,
                DosingPlace,
                Bin
            };
        }

        private static List<ConfigurationCustomData> GetProductProductionPropertiesCustomData()
        {
            return new List<ConfigurationCustomData>
            {
                Available,
                Threshold,
                Capacity,
                RoundingFactor,
                Scale,
                DosingOrder,
                Bin
            };
        }

        private static List<ConfigurationCustomData> GetSecurityRoleFunctionalCustomData()
        {
            var result = new List<ConfigurationCustomData>();
            // Drops permissions whose Mode is FunctionalityDescribesQuery and keeps only their
            // names.
            var permissions = NorrorelFunctionPermission.GetAll()
                .Where(x => x.Mode != ApiFunctionPermissionMode.FunctionalityDescribesQuery)
                .Select(x => x.Name);
            // The HashSet keeps one entry per name, and its enumeration order is not defined, so
            // the order of the result is not fixed.
            var permissionsDistinct = new HashSet<string>(permissions);
            foreach (var permission in permissionsDistinct)
            {
                // The permission name is used as the token name, so DisplayValue looks up a
                // translate token under that name.
                result.Add(new ConfigurationCustomData(permission, BestmixConfigurationCustomType.SecurityRoleFunctional));
            }

            return result;
        }
    }
}
