/*
 * Flat audit record of a saved ingredient overlay, with the analysis values kept as a JSON string.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Ingredient
{
    using Norrorel.Framework.Core;

    public class AuditEventIngredientOverlaySaved : AuditEventEntitySavedBase
    {
        public int IngredientId { get; set; }
        public int IngredientOverlayId { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public string AnalysisValuesJson { get; set; }

        public override int EntityId => this.IngredientId;
        /// <summary>
        /// The key combines ingredient, site and customer ids; IngredientOverlayId is not part of
        /// it.
        /// </summary>
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.IngredientId, this.SiteId, this.CustomerId);
    }
}
