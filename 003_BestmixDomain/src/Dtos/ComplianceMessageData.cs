/*
 * Stores a filter clause as a JSON string together with the name of its concrete type, and turns
 * that pair back into an IFilterClause. DeserializeClause matches FilterTypeName exactly and
 * case-sensitively against twelve known names, then deserializes FilterClauseJson into that type.
 * Both properties are database fields and are serialized under short JSON keys.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos
{
    public class ComplianceMessageData
    {
        /// <summary>
        /// Newtonsoft reads and writes this property under "FCJ", so changing the key stops
        /// existing JSON from binding to it; the same holds for "FTN" below.
        /// </summary>
        [JsonProperty("FCJ")]
        [DatabaseField]
        public string FilterClauseJson { get; set; }

        /// <summary>
        /// Must hold the plain class name, such as "ForeignKeyFilter", because only those exact
        /// strings are matched.
        /// </summary>
        [JsonProperty("FTN")]
        [DatabaseField]
        public string FilterTypeName { get; set; }

        /// <summary>
        /// A new filter type needs its own branch here, with the same name that was stored in
        /// FilterTypeName; there is no other mapping.
        /// </summary>
        public IFilterClause DeserializeClause()
        {
            IFilterClause clause;

            if (FilterTypeName == "StringFilter")
            {
                clause = FilterClauseJson.FromJson<StringFilter>();
            }
            else if (FilterTypeName == "ForeignKeyFilter")
            {
                clause = FilterClauseJson.FromJson<ForeignKeyFilter>();
            }
            else if (FilterTypeName == "ProductCompositionValueFilter")
            {
                clause = FilterClauseJson.FromJson<ProductCompositionValueFilter>();
            }
            else if (FilterTypeName == "ProductConsolidatedCompositionValueFilter")
            {
                clause = FilterClauseJson.FromJson<ProductConsolidatedCompositionValueFilter>();
            }
            else if (FilterTypeName == "FormulaAnalysisFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaAnalysisFilter>();
            }
            else if (FilterTypeName == "InclusionRateFilter")
            {
                clause = FilterClauseJson.FromJson<InclusionRateFilter>();
            }
            else if (FilterTypeName == "FormulaParametersBooleanFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaParametersBooleanFilter>();
            }
            else if (FilterTypeName == "ParametersFieldListFilter")
            {
                clause = FilterClauseJson.FromJson<ParametersFieldListFilter>();
            }
            else if (FilterTypeName == "FormulaParametersMultiLanguageTextFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaParametersMultiLanguageTextFilter>();
            }
            else if (FilterTypeName == "FormulaParametersNumericFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaParametersNumericFilter>();
            }
            else if (FilterTypeName == "FormulaParametersPriceFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaParametersPriceFilter>();
            }
            else if (FilterTypeName == "FormulaParametersTextFilter")
            {
                clause = FilterClauseJson.FromJson<FormulaParametersTextFilter>();
            }

            else
            {
                // Reached for a null FilterTypeName or any unlisted name; for example,
                // "stringfilter" differs in case from "StringFilter" and ends here.
                throw new ArgumentOutOfRangeException();
            }

            
            
            return clause;

        }
        }
}
