/*
 * Holds one recipe of formula data for import and export: identity by code, site and version,
 * pricing and production figures, a floater link, and nested analysis and composition lists that
 * start empty. It has no audit fields and no logic of its own.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System;
    using System.Collections.Generic;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Bestmix.ImportExport.Domain.Dtos;
    using Newtonsoft.Json;

    public class ImportExportFormulaDataRecipe : IImportExport, IHasImportExportFloater
    {
        /// <summary>
        /// With Newtonsoft, Required.Always makes deserialization throw when Code is absent or
        /// null, and serializing a null Code throws as well. SiteCode and Version carry the same
        /// rule, while CustomerCode may be left out.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Code { get; set; }                  // FORMDAT_REC_KEY

        public string CustomerCode { get; set; }          // FORMDAT_REC_KEY_CUST
        [JsonProperty(Required = Required.Always)]
        public string SiteCode { get; set; }

        /// <summary>
        /// Version is a non-nullable int, so the requirement is about the property being present in
        /// the input, and an explicit null cannot be stored.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int Version { get; set; }                  // FORMDAT_REC_VERSION
        public List<ImportExportTranslation> Description { get; set; } = new();            // FORMDAT_REC_DESC
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();            // FORMDAT_REC_DESC
        public double? BatchWeight { get; set; }          // FORMDAT_REC_BATCHWEIGHT
        public string Status { get; set; }                // FORMDAT_REC_STATUS
        public double? MBPrice { get; set; }              // FORMDAT_REC_MBPRICE
        public double? SBPrice { get; set; }              // FORMDAT_REC_SBPRICE
        public double? Forecast { get; set; }    // FORMDAT_REC_MFORECAST
        public string OptimizationTypeName { get; set; }  // FORMDAT_REC_OPTYPE_NAME
        public bool OptimizeMinPricePerRefNutr { get; set; } // FORMDAT_REC_SRCALCOPT
        /// <summary>
        /// Non-nullable, so an input without this property yields 0, not an unset value.
        /// </summary>
        public double EvaporationFactor { get; set; }     // FORMDAT_REC_EVPFACTOR
        public double? ProductionPrice { get; set; }      // FORMDAT_REC_PRODUCE_PRICE
        public DateTime? ProductCreatedOn { get; set; }   // FORMDAT_REC_PRODUCE_DATETIME
        public int? Sequence { get; set; }

        // Koppeling naar FormulaFloater
        public string FormulaFloaterCode { get; set; }
        /// <summary>
        /// Same six floater properties as on ImportExportFormula; both classes implement
        /// IHasImportExportFloater.
        /// </summary>
        public string FormulaFloaterCustomerCode { get; set; }
        public string FormulaFloaterSiteCode { get; set; }
        public int? FormulaFloaterVersion { get; set; }
        public string FormulaFloaterTypeName { get; set; }
        public bool? FormulaFloaterIsConcentrate { get; set; }
        // Nested objects
        public List<ImportExportRecipeMultiblendAnalysisValue> Analysis { get; set; } = new();
        public List<ImportExportFormulaDataCompositionValue> Composition { get; set; } = new();
    }
}
