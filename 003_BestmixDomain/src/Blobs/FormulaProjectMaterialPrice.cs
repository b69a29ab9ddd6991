/*
 * Carries one material's price figures and price-type flags, serialized under short JSON names,
 * plus change-tracking flags. Setting Changed to true also sets UpdateInFormula, which then stays
 * true until it is set false directly.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{

    public class FormulaProjectMaterialPrice
    {
        public FormulaProjectMaterialPrice()
        {
        }
        #region Prijs
        [JsonProperty("VP")]
        public double? VisualPrice { get; set; }

        [JsonProperty("VPDm")]
        public double? VisualPriceOnDM { get; set; }

        [JsonProperty("VPPercDm")]
        public double? VisualPriceOnPercentDM { get; set; }

        [JsonProperty("FCV")]
        public double? FixedCostValue { get; set; }

        [JsonProperty("IsPOvl")]
        public bool IsPriceOverlay { get; set; }

        [JsonProperty("IsPDef")]
        public bool IsPriceDefault { get; set; }

        [JsonProperty("IsPGer")]
        public bool IsPriceGeneral { get; set; }

        /// <summary>
        /// Zijn dit de vaste kosten
        /// </summary>
        [JsonProperty("IsFixedCost")]
        public bool IsOnlyFixedPrice { get; set; }

        [JsonProperty("IngPSId")]
        public int IngredientPriceSiteId { get; set; }

        [JsonProperty("IngPCId")]
        public int? IngredientPriceCustomerId { get; set; }



        /// <summary>
        /// Read-only alias for IngredientPriceSiteId, excluded from JSON, so the site appears there
        /// only as IngPSId.
        /// </summary>
        [JsonIgnore]
        public int SiteId { get { return IngredientPriceSiteId; } }

        #endregion
        /// <summary>
        /// ChangedByRemove, Changed and UpdateInFormula have no JSON attributes, so Json.NET writes
        /// them under their own names.
        /// </summary>
        public bool ChangedByRemove { get; set; }
        public bool Changed
        {
            get { return bChanged; }
            set
            {
                bChanged = value;
                // The OR assignment can only raise UpdateInFormula: Changed = false clears
                // bChanged but leaves UpdateInFormula as it was.
                UpdateInFormula |= bChanged;
            }
        }

        public bool UpdateInFormula { get; set; }
        private bool bChanged = false;

        public void ResetPriceTypes()
        {
            // Clears the general, fixed-cost and default flags in one chained assignment;
            // IsPriceOverlay keeps its value.
            IsPriceGeneral = IsOnlyFixedPrice = IsPriceDefault = false;
        }
    }
}
