/*
 * Turns production order lot composition rows into report rows, then sorts them and adds them to
 * this collection. Each row is matched to the lot analysis list by lot id to get its dry matter
 * values. Its available quantity is dropped when the lot has unlimited quantity. A packaging size
 * is derived when the row has packaging. Sorting follows the report's chosen method and direction,
 * using the report language for description keys.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder {
    public class ReportProductionOrderLotComposition : ReportValueCollection<ReportProductionOrderLotCompositionValue> {
        /// <summary>
        /// Leaves the collection empty; used by ReportProductionOrderData.InitializeLists.
        /// </summary>
        public ReportProductionOrderLotComposition() {
        }

        public ReportProductionOrderLotComposition(ProductionOrderLotCompositionRowCollection lotComposition, BestmixCompositionReportSortingMethod lotSortingMethod, bool isLotSortAscending, List<IngredientAnalysisValues> lotAnalysis, int reportLanguageId) {
            var materialComposition = new List<ReportProductionOrderLotCompositionValue>();
            foreach (var compositionValue in lotComposition) {
                // Searches the whole analysis list once per lot, and the first entry with a
                // matching LotId wins. With no match the value is null, so FormattedDM and
                // PercentageDM stay null. lotAnalysis itself must not be null.
                var lotAnalysisValue = lotAnalysis.FirstOrDefault(x => x.LotId == compositionValue.Id);
                var value = new ReportProductionOrderLotCompositionValue {
                    MaterialId = compositionValue.LinkedMaterialTypedId.Id,
                    MaterialTypeName = compositionValue.LinkedMaterialTypedId.DomainTypeName,
                    LotId = compositionValue.Id,
                    Code = compositionValue.Code,
                    QuantityPerBatch = compositionValue.QuantityPerBatch,
                    AllocatedQuantity = compositionValue.AllocatedQuantity,
                    AvailableQuantity = compositionValue.HasUnlimitedQuantity ? null : compositionValue.AvailableQuantity,
                    IgnoreCompletePackaging = compositionValue.IgnoreCompletePackaging,
                    StorageBin = compositionValue.StorageBin,
                    StorageLocation = compositionValue.StorageLocation,
                    VisualAmountPercentage = compositionValue.VisualAmountPercentage,
                    VisualMinimum = compositionValue.VisualMinimum,
                    VisualMinimumBatch = compositionValue.VisualMinimumBatch,
                    VisualMinimumQuantity = compositionValue.VisualMinimumQuantity,
                    VisualMaximum = compositionValue.VisualMaximum,
                    VisualMaximumBatch = compositionValue.VisualMaximumBatch,
                    VisualMaximumQuantity = compositionValue.VisualMaximumQuantity,
                    VisualPrice = compositionValue.VisualPrice,
                    InternalReference = compositionValue.InternalReference,
                    LotPackagingId = compositionValue.PackagingId,
                    ShelfLifeDate = compositionValue.ShelflifeDate,
                    Status = compositionValue.Status,
                    ExternalReference = compositionValue.ExternalReference,
                    ArticleType = compositionValue.ArticleType,
                    HasUnlimitedQuantity = compositionValue.HasUnlimitedQuantity,
                    FormattedDM = lotAnalysisValue?.VisualDryMatterValue,
                    PercentageDM = lotAnalysisValue?.VisualDryMatterValuePercentage,
                };

                // Packaging size is filled only when LotPackaging is present; otherwise
                // PackagingSize keeps its default.
                if (value.LotPackaging != null) {
                    // Scales the packaging size by its unit factor; for example, size 25 with
                    // factor 1000 gives 25000.
                    value.PackagingSize = value.LotPackaging.Size * value.LotPackaging.Unit.Factor;
                }

                materialComposition.Add(value);
            }

            // Rows are built in source order first and only then sorted, so the collection
            // receives them already in report order.
            var sortedMaterialComposition = ApplySorting(materialComposition, lotSortingMethod, isLotSortAscending, reportLanguageId);
            AddRange(sortedMaterialComposition);
        }

        /// <summary>
        /// Each OrderBy call pairs a sort key with a condition that compares lotSortingMethod to a
        /// different enum member, and every call uses the same ascending flag. The chosen method
        /// decides which key applies. NoSort uses the constant key 0, which gives every row the
        /// same key. Description keys are resolved in the report language. ToList materializes the
        /// result before AddRange.
        /// </summary>
        private List<ReportProductionOrderLotCompositionValue> ApplySorting(List<ReportProductionOrderLotCompositionValue> materialComposition, BestmixCompositionReportSortingMethod lotSortingMethod, bool isLotSortAscending, int reportLanguageId) =>
            materialComposition.OrderBy(x => 0, isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.NoSort)
                               .OrderBy(x => x.Code, isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.Code)
                               .OrderBy(x => x.Description.GetText(reportLanguageId), isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.Description)
                               .OrderBy(x => x.ExtendedDescription.GetText(reportLanguageId), isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.ExtendedDescription)
                               .OrderBy(x => x.MaterialDescription.GetText(reportLanguageId), isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.MaterialDescription)
                               .OrderBy(x => x.MaterialExtendedDescription.GetText(reportLanguageId), isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.MaterialExtendedDescription)
                               .OrderBy(x => x.VisualAmountPercentage, isLotSortAscending, () => lotSortingMethod == BestmixCompositionReportSortingMethod.Amount)
                               .ToList();
    }
}
