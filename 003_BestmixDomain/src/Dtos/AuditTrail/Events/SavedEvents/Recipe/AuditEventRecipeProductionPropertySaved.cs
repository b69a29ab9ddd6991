/*
 * Flat audit record of a recipe's production settings at one site, keyed by recipe and site id.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Recipe
{
    using Norrorel.Framework.Core;

    public class AuditEventRecipeProductionPropertySaved : AuditEventEntitySavedBase
    {
        public int RecipeId { get; set; }
        public int RecipeProductionPropertyId { get; set; }
        public int SiteId { get; set; }
        public bool IsAvailable { get; set; }
        public double? Threshold { get; set; }
        public double? Capacity { get; set; }
        public string RoundingFactor { get; set; }
        public string Scale { get; set; }
        public int? DosingOrder { get; set; }
        public int? Bin { get; set; }

        public override int EntityId => this.RecipeId;
        /// <summary>
        /// RecipeProductionPropertyId stays outside the key, and EntityId reports the recipe rather
        /// than the property row.
        /// </summary>
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.RecipeId, this.SiteId);
    }
}
