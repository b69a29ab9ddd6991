/*
 * Narrows a production order audit record to the constraint changes whose grid rows match the
 * search string held by the base class. For each of the material, lot and nutrient constraint
 * change lists, the row helper builds display rows from the whole record, and the filtered result
 * replaces that list on the record itself. SetPermissions should be called first, since the
 * permission flag is passed to every row builder.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail
{
    public class ProductionOrderAuditTrailSearchHelper : AuditTrailSearchHelper<AuditProductionOrderChanges>
    {
        private readonly ProductionOrderAuditTrailRowHelper _rowHelper;
        /// <summary>
        /// Stays false until SetPermissions is called, so rows built before then always get false.
        /// </summary>
        private bool _hasCompositionPermission;

        public ProductionOrderAuditTrailSearchHelper(ProductionOrderAuditTrailRowHelper rowHelper, string searchString) : base(searchString)
        {
            _rowHelper = rowHelper;
        }

        public void SetPermissions(bool hasCompositionPermission)
        {
            _hasCompositionPermission = hasCompositionPermission;
        }

        public override void FilterBySearchString(AuditRecord<AuditProductionOrderChanges> auditRecord)
        {
            // Each assignment overwrites a change list in place, so the caller's record is mutated
            // rather than copied; the rows are built from the record before its list is replaced.
            auditRecord.Changes.MaterialConstraintChanges = FilterRows<AuditTrailMaterialConstraintsHistoryGridDataRow, AuditTrailMaterialConstraintsHistorySearchItem, AuditProductionOrderMaterialConstraintChange>(_rowHelper.GetMaterialConstraintsRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.MaterialConstraintChanges);
            auditRecord.Changes.LotConstraintChanges = FilterRows<AuditTrailLotConstraintsHistoryGridDataRow, AuditTrailLotConstraintsHistorySearchItem, AuditProductionOrderLotConstraintChange>(_rowHelper.GetLotConstraintRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.LotConstraintChanges);
            auditRecord.Changes.NutrientConstraintChanges = FilterRows<AuditTrailNutrientConstraintsHistoryGridDataRow, AuditTrailNutrientConstraintsHistorySearchItem, AuditProductionOrderNutrientConstraintChange>(_rowHelper.GetNutrientConstraintsRows(auditRecord, _hasCompositionPermission), auditRecord.Changes.NutrientConstraintChanges);
        }
    }
}
