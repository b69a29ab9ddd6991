using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Represents Rationcategory data for Report
    /// </summary>
    public class ReportRationComposition : ReportValueCollection<ReportRationCompositionValue>
    {
        /// <summary>
        /// Create an empty instance
        /// </summary>
        public ReportRationComposition()
        {
        }

        /// <summary>
        /// Use specified base values
        /// </summary>
        /// <param name="blobvalues">List of <see cref="ReportRationCompositionValue"/> objects</param>
        public ReportRationComposition(IEnumerable<ReportRationCompositionValue> blobvalues)
            : base(blobvalues)
        {
        }

        /// <summary>
        /// Gets a blob instance based on the given
        /// </summary>
        /// <param name="mainFormula">the main product where the composition for</param>
        /// <param name="formulaTypedId">the formula for the report (can be different than the main product, for cost price report . . . preference or multiple report)</param>
        /// <param name="expanded">composition should be expanded (concentrate)</param>
        /// <param name="composition">the composition to enrich</param>
        /// <param name="materialConstraints">material constraints where linked to the given formula</param>
        /// <param name="referenceNutrientDisplayFormatter">Reference NutrientDisplayFormatter used for calculating the Reference values. if null, reference nutrient values are not calculated</param>
        /// <param name="dryMatterValues">the dry matter values</param>
        /// <param name="dryMatterNutrientId">the presentation nutrient id for dry matter calculation</param>
        /// <param name="percentageFactor">percentage factor</param>
        /// <param name="batchFactor">batch factor</param>
        /// <param name="toBatchWeight">indication of the results should be calculated on batch weight</param>
        /// <param name="displayTypeName">display type name for value calculations</param>
        /// <param name="hasReportPricelistAssigned">Indication if report pricelist is assigned</param>
        /// <param name="compositionRemarks">the composition remarks</param>
        /// <param name="level1SortingMethod">Level 1 sorting</param>
        /// <param name="isLevel1SortingAscending">Is level 1 sorted ascending</param>
        /// <param name="level2SortingMethod">Level 2 sorting</param>
        /// <param name="isLevel2SortingAscending">Is level 2 sorted ascending</param>
        /// <param name="reportLangugageId">Report language id</param>
        /// <param name="unitSystemId">unit system id</param>
        /// <param name="referenceExternalConstraintName">external constraint name to reference against</param>
        /// <param name="concentrateRecipeId">the concentrateId if this composition should be shown as a concentrate, otherwise it is null</param>
        /// <param name="concentratePercentageFactor">percentage factor for concentrate</param>
        /// <param name="concentrateBatchFactor">batch factor for concentrate</param>
        /// <param name="hasPermissionIgnoreBlockedRecipe">indication if current user has permission to ignore blocked recipes</param>
        public ReportRationComposition(
            Formula mainFormula,
            NorrorelTypedId formulaTypedId,
            bool expanded,
            CompositionValueCollection composition,
            MaterialConstraintCollection materialConstraints,
            CompositionRemarkValueCollection compositionRemarks,
            NutrientDisplayFormatter referenceNutrientDisplayFormatter,
            Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues,
            int? dryMatterNutrientId,
            Boolean hasReportPricelistAssigned,
            BestmixCompositionReportSortingMethod level1SortingMethod,
            Boolean isLevel1SortingAscending,
            BestmixCompositionReportSortingMethod level2SortingMethod,
            Boolean isLevel2SortingAscending,
            Double percentageFactor,
            Double batchFactor,
            Double concentratePercentageFactor,
            Double concentrateBatchFactor,
            Boolean toBatchWeight,
            String displayTypeName,
            int reportLangugageId,
            int unitSystemId,
            String referenceExternalConstraintName,
            bool hasPermissionIgnoreBlockedRecipe,
            int? concentrateRecipeId = null)
        {
            // Rows are collected in a local list first so that concentrate data, consolidation and
            // sorting can all be applied before anything is added to this collection.
            var reportValues = new List<ReportRationCompositionValue>();
            // Running row index passed by reference into the fill helper, which can advance it as
            // it adds rows; it starts at zero for every composition built here.
            var valueIndex = 0;
            // The null arguments switch off product composition, scrap values and the two other
            // optional inputs of the shared fill helper, so this ration report builds only the
            // plain composition rows.
            DomainReportHelper.FillReportComposition(
                mainFormula,
                formulaTypedId,
                expanded,
                composition,
                null,
                materialConstraints,
                null,
                compositionRemarks,
                referenceNutrientDisplayFormatter,
                dryMatterValues,
                dryMatterNutrientId,
                reportValues,
                percentageFactor,
                batchFactor,
                null,
                null,
                toBatchWeight,
                displayTypeName,
                hasReportPricelistAssigned,
                reportLangugageId,
                unitSystemId,
                referenceExternalConstraintName,
                hasPermissionIgnoreBlockedRecipe,
                ref valueIndex);
            // Concentrate data is stamped onto the rows before consolidation and sorting, so any
            // row that is merged or reordered later already carries its factors.
            foreach (var reportValue in reportValues)
            {
                // The recipe id goes only on rows that report as concentrate; when no concentrate
                // recipe id is given, every row keeps whatever id it already had.
                if (concentrateRecipeId != null)
                    if (reportValue.ReportIsConcentrate)
                        reportValue.ConcentrateRecipeId = concentrateRecipeId;
                // Both factors are set on every row, concentrate or not, because the value getters
                // multiply by them; the default of 1.0 leaves amounts unscaled.
                reportValue.ConcentratePercentageFactor = concentratePercentageFactor;
                reportValue.ConcentrateBatchFactor = concentrateBatchFactor;
            }

            // consolidate icw than for active ingredients
            reportValues = DomainReportHelper.ConsolidateToHigherLevel(reportValues);
            // Sorting comes after consolidation, so the merged higher-level rows are ordered
            // together with the remaining rows.
            AddRange(DomainReportHelper.ApplySorting(reportValues, level1SortingMethod,
                isLevel1SortingAscending, level2SortingMethod, isLevel2SortingAscending));
        }
    }
}
