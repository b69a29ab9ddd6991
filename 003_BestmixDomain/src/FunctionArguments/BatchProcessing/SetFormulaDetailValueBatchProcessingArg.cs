/*
 * Argument for setting formula detail values in batch. The formula, site, animal type and template
 * ids are required. The pricelist, concentrate ingredient pricelist and the three evaporation
 * values are optional and default to null when omitted.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetFormulaDetailValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetFormulaDetailValueBatchProcessingArg(int formulaId, int siteId, int animalTypeId, int templateId, int? priceListId = null, int? concentrateIngredientPricelistId = null, string evaporationMethod = null, double? evaporationPercent = null, double? evaporationTill = null)
        {
            this.FormulaId = formulaId;
            this.SiteId = siteId;
            this.AnimalTypeId = animalTypeId;
            this.TemplateId = templateId;
            this.PriceListId = priceListId;
            this.ConcentrateIngredientPricelistId = concentrateIngredientPricelistId;
            this.EvaporationMethod = evaporationMethod;
            this.EvaporationPercent = evaporationPercent;
            this.EvaporationTill = evaporationTill;
        }

        public int FormulaId { get; set; }
        public int SiteId { get; set; }
        public int AnimalTypeId { get; set; }
        public int TemplateId { get; set; }
        /// <summary>
        /// The nullable members keep null when a caller leaves them out, so a consumer can tell an
        /// omitted value from zero or an empty string.
        /// </summary>
        public int? PriceListId { get; set; }
        public int? ConcentrateIngredientPricelistId { get; set; }
        public string EvaporationMethod { get; set; }
        public double? EvaporationPercent { get; set; }
        public double? EvaporationTill { get; set; }
    }
}
