/*
 * Flat audit record of an ingredient's production settings at one site, such as availability,
 * threshold, capacity, dosing and bin.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Ingredient
{
    using Norrorel.Framework.Core;

    public class AuditEventIngredientProductionPropertySaved : AuditEventEntitySavedBase
    {
        public int IngredientId { get; set; }
        public int IngredientProductionPropertyId { get; set; }
        public int SiteId { get; set; }
        public bool IsAvailable { get; set; }
        public double? Threshold { get; set; }
        public double? Capacity { get; set; }
        public string RoundingFactor { get; set; }
        public string Scale { get; set; }
        public int? DosingOrder { get; set; }
        public int? DosingPlaceId { get; set; }
        public int? Bin { get; set; }

        public override int EntityId => this.IngredientId;
        /// <summary>
        /// Keyed by ingredient and site, so IngredientProductionPropertyId does not tell records
        /// apart. EntityId reports the ingredient, not the property row.
        /// </summary>
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.IngredientId, this.SiteId);
    }
}
