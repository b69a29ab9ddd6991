/*
 * Flat audit record of a saved production order, with its material, added, consolidated, nutrient
 * and lot constraints each kept as a JSON string.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.ProductionOrder
{
    using Norrorel.Framework.Core;

    public class AuditEventProductionOrderSaved : AuditEventEntitySavedBase
    {
        public override int EntityId => this.ProductionOrderId;
        /// <summary>
        /// Built from ProductionOrderId alone; PONumber is recorded but does not enter the key.
        /// </summary>
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.ProductionOrderId);

        public int ProductionOrderId { get; set; }
        public int PONumber { get; set; }
        public string ProductionOrderMaterialConstraintsJson { get; set; }
        public string ProductionOrderAddedMaterialConstraintsJson { get; set; }
        public string ProductionOrderConsolidatedMaterialConstraintsJson { get; set; }
        public string ProductionOrderNutrientConstraintsJson { get; set; }
        public string ProductionOrderLotConstraintsJson { get; set; }
    }
}
