/*
 * Describes one numeric composition condition. It names a material by type name, id and optional
 * version, and compares it with a named operator against a value of a named value type. Its clause
 * methods tell a consumer which entity id and which domain type name the material refers to.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition
{
    public class ProductCompositionValueFilter : INumericProductCompositionFilterClause
    {
        [DatabaseField]
        [JsonProperty]
        public string MaterialTypeName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public int? MaterialId { get; set; }

        [DatabaseField]
        [JsonProperty]
        public int? Version { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string ValueTypeName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField]
        [JsonProperty]
        public double Value { get; set; }

        #region IProductCompositionFilterClause

        public IEnumerable<int> GetEntityIds()
        {
            // This is an iterator, so MaterialId.Value is read only on enumeration; it throws
            // InvalidOperationException then if MaterialId is null.
            yield return MaterialId.Value;
        }

        public string GetDomainTypeName()
        {
            // The material type name "Product" maps to the domain type "ProductMaster". Any other
            // name, null included, passes through unchanged, and the match is case-sensitive.
            if (MaterialTypeName == "Product")
            {
                return "ProductMaster";
            }

            return MaterialTypeName;
        }

        #endregion
    }
}
