/*
 * Serializable record of a composition value tied to a customer, a site and an optional lot,
 * identified by a material type name and an Id. The typed id and the ingredient, recipe-base and
 * product flags are derived from MaterialTypeName on every read and marked JsonIgnore. Only the
 * name and Id are written to JSON, so the derived values cannot drift from them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class CompositionValueWithCustomerSite
    {
        public NorrorelTypedId FormulaTypedId { get; set; }

        public int Id { get; set; }

        public string MaterialTypeName { get; set; }

        /// <summary>
        /// Built anew on each access from MaterialTypeName and Id, so changing either changes the
        /// result.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        public bool IsConcentrate { get; set; }

        public int MainId { get; set; }

        public string MainMaterialTypeName { get; set; }
        
        public double? Value { get; set; }

        public double? ValueOutgoing { get; set; }

        public int  CustomerId { get; set; }

        public int  SiteId { get; set; }

        /// <summary>
        /// Nullable, unlike CustomerId and SiteId, so a value need not name a lot.
        /// </summary>
        public int?  LotId { get; set; }

        public CompositionValue CompositionValue { get; set; }

        public EnzymeModel EnzymeModel { get; set; }

        /// <summary>
        /// Overlaymaterialen kunnen in recepturen de prijs van een product aanpassen, waardoor de prijs per
        /// klantlocatie ook geraakt wordt.
        /// </summary>
        public double? RecipeOverlayPrice { get; set; }
    }
}
