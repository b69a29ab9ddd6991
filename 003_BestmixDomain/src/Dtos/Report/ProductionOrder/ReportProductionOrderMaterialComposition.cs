/*
 * Builds a sorted report collection of material composition values from a production order's
 * material composition rows. The converting constructor copies each row into a new value and
 * buffers the values in a temporary list. It orders that list once through ApplySorting, using the
 * requested method, direction and report language, then appends the result, so the collection's
 * order is the sorted order. The parameterless constructor leaves the collection empty.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public class ReportProductionOrderMaterialComposition : ReportValueCollection<ReportProductionOrderMaterialCompositionValue>
    {
        public ReportProductionOrderMaterialComposition()
        {
            
        }

        public ReportProductionOrderMaterialComposition(
            ProductionOrderMaterialCompositionRowCollection materialComposition,
            BestmixCompositionReportSortingMethod sortingMethod,
            bool isSortingAscending,
            int reportLanguageId)
        {
            // The values are buffered first because sorting needs the complete set before anything
            // is added to the collection.
            List<ReportProductionOrderMaterialCompositionValue> tempComposition = new();
            foreach (ProductionOrderMaterialCompositionRow row in materialComposition)
            {
                // MaterialId comes from the row's Id. ProductionOrderVisualAmountPercentage is
                // filled from the row's OnLevel percentage, which is the value the Amount sort
                // orders by.
                var _tempValue = new ReportProductionOrderMaterialCompositionValue
                {
                    MaterialId = row.Id,
                    MaterialTypeName = row.MaterialTypeName,
                    ConstraintTypeName = row.ConstraintTypeName,
                    AllocatedLots = row.AllocatedLots,
                    AllocatedQuantity = row.AllocatedQuantity,
                    NumberOfBatches = row.NumberOfBatches,
                    NumberOfLots = row.NumberOfLots,
                    PreviousProductionOrderVisualAmountPercentage = row.PreviousProductionOrderVisualAmountPercentage,
                    ProductVisualAmountAbsolute = row.ProductVisualAmountAbsolute,
                    ProductVisualAmountPercentage = row.ProductVisualAmountPercentage,
                    ProductionOrderVisualAmountOnType = row.ProductionOrderVisualAmountOnType,
                    ProductionOrderVisualAmountPercentage = row.ProductionOrderVisualAmountPercentageOnLevel,
                    AvailableQuantity = row.AvailableQuantity,
                    VisualLowerLimit = row.VisualLowerLimit,
                    VisualUpperLimit = row.VisualUpperLimit,
                    VisualMinimum = row.VisualMinimum,
                    VisualMaximum = row.VisualMaximum,
                    VisualMinimumBatch = row.VisualMinimumBatch,
                    VisualMinimumQuantity = row.VisualMinimumQuantity,
                    VisualProductionMinimum = row.VisualProductionMinimum,
                    VisualCapacity = row.VisualCapacity,
                    VisualStepValue = row.VisualStepValue,
                    VisualMaximumBatch = row.VisualMaximumBatch,
                    VisualMaximumQuantity = row.VisualMaximumQuantity,
                };
                tempComposition.Add(_tempValue);

            }

            var orderedList = this.ApplySorting(tempComposition, sortingMethod, isSortingAscending, reportLanguageId);
            // Appending after sorting keeps the order that ApplySorting chose.
            AddRange(orderedList);
        }

        /// <summary>
        /// Chains one conditional OrderBy per sorting method. Each condition compares sortingMethod
        /// with a different enum member, so at most one of the five can be true in a call. The
        /// description and extended description keys use the text in reportLanguageId, so the same
        /// rows can sort differently per report language. NoSort uses the constant key 0.
        /// </summary>
        private List<ReportProductionOrderMaterialCompositionValue> ApplySorting(
            List<ReportProductionOrderMaterialCompositionValue> materialComposition,
            BestmixCompositionReportSortingMethod sortingMethod,
            bool isSortingAscending,
            int reportLanguageId)
        {
            return materialComposition
                .OrderBy(x => 0, isSortingAscending, () => sortingMethod == BestmixCompositionReportSortingMethod.NoSort)
                .OrderBy(x => x.MaterialCode, isSortingAscending, () => sortingMethod == BestmixCompositionReportSortingMethod.Code)
                .OrderBy(x => x.MaterialDescription.GetText(reportLanguageId), isSortingAscending, () => sortingMethod == BestmixCompositionReportSortingMethod.Description)
                .OrderBy(x => x.MaterialExtendedDescription.GetText(reportLanguageId), isSortingAscending, () => sortingMethod == BestmixCompositionReportSortingMethod.ExtendedDescription)
                .OrderBy(x => x.ProductionOrderVisualAmountPercentage, isSortingAscending, () => sortingMethod == BestmixCompositionReportSortingMethod.Amount)
                .ToList();
        }
    }
}
