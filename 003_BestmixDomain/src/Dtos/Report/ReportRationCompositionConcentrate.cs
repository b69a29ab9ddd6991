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
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Represents Rationcategory data for Report
    /// </summary>
    public class ReportRationCompositionConcentrate : ReportValueCollection<ReportRationCompositionConcentrateValue>
    {
        /// <summary>
        /// Create an empty instance
        /// </summary>
        public ReportRationCompositionConcentrate()
        {
        }

        /// <summary>
        /// Use specified base values
        /// </summary>
        /// <param name="blobvalues">List of <see cref="ReportRationCompositionConcentrateValue"/> objects</param>
        public ReportRationCompositionConcentrate(IEnumerable<ReportRationCompositionConcentrateValue> blobvalues)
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
        /// <param name="productComposition">the product composition</param>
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
        public ReportRationCompositionConcentrate(
            Formula mainFormula,
            NorrorelTypedId formulaTypedId,
            bool expanded,
            CompositionValueCollection composition,
            List<ProductCompositionValue> productComposition,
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
            var reportValues = new List<ReportRationCompositionConcentrateValue>();
            // Running row index passed by reference into the fill helper; it starts at zero for
            // every composition built here.
            var valueIndex = 0;
            // Unlike the plain ration composition, the product composition is passed, and the
            // trailing arguments null, 0, 0, true, true fill the helper's optional parameters;
            // every other argument matches the plain ration call.
            DomainReportHelper.FillReportComposition(
                mainFormula,
                formulaTypedId,
                expanded,
                composition,
                productComposition,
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
                ref valueIndex,
                null,
                0,
                0,
                true,
                true);
            // Concentrate data is stamped onto the rows before consolidation and sorting, so
            // merged or reordered rows already carry their factors.
            foreach (var reportValue in reportValues)
            {
                // Only concentrate rows get the recipe id, and only when one is given; otherwise
                // the existing id is left as it is.
                if (concentrateRecipeId != null)
                    if (reportValue.ReportIsConcentrate)
                        reportValue.ConcentrateRecipeId = concentrateRecipeId;
                // Both factors go onto every row because the product and concentrate amounts
                // multiply by them; the default of 1.0 leaves amounts unscaled.
                reportValue.ConcentratePercentageFactor = concentratePercentageFactor;
                reportValue.ConcentrateBatchFactor = concentrateBatchFactor;
            }

            // consolidate icw than for active ingredients
            reportValues = DomainReportHelper.ConsolidateToHigherLevel(reportValues);
            // Sorting runs after consolidation so that the merged rows take part in the ordering.
            AddRange(DomainReportHelper.ApplySorting(reportValues, level1SortingMethod,
                isLevel1SortingAscending, level2SortingMethod, isLevel2SortingAscending));
        }
    }
}
