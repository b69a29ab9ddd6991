/*
 * Builds the composition collection for a formula report. The detailed constructor has the helper
 * fill a working list from the composition, product composition, material constraints, scrap
 * values and remarks. It then consolidates that list and adds it in two-level sorted order. The
 * other constructors either start empty or pass existing values to the base collection.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaComposition : ReportValueCollection<ReportFormulaCompositionValue>
    {
        public ReportFormulaComposition() : base()
        {

        }

        public ReportFormulaComposition(IEnumerable<ReportFormulaCompositionValue> blobvalues) : base(blobvalues)
        {
        }

        public ReportFormulaComposition(Formula mainFormula, NorrorelTypedId formulaTypedId, bool expanded, CompositionValueCollection composition, List<Dtos.Formulas.ProductCompositionValue> productComposition, MaterialConstraintCollection materialConstraints, MaterialScrapValueCollection materialScrapValues, CompositionRemarkValueCollection compositionRemarks, NutrientDisplayFormatter referenceNutrientDisplayFormatter, Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues, int? dryMatterNutrientId, bool hasReportPricelistAssigned, BestmixCompositionReportSortingMethod level1SortingMethod, bool isLevel1SortingAscending, BestmixCompositionReportSortingMethod level2SortingMethod, bool isLevel2SortingAscending, double percentageFactor, double batchFactor, bool toBatchWeight, string displayTypeName, int reportLangugageId, int unitSystemId, string referenceExternalConstraintName, bool hasPermissionIgnoreBlockedRecipe)
        {
            List<ReportFormulaCompositionValue> newlist = new List<ReportFormulaCompositionValue>();
            // Starts at zero and goes into the fill call by ref, so that call can advance it
            // across the rows it adds.
            int counter = 0;
            DomainReportHelper.FillReportComposition(mainFormula, formulaTypedId, expanded, composition, productComposition, materialConstraints, materialScrapValues, compositionRemarks, referenceNutrientDisplayFormatter, dryMatterValues, dryMatterNutrientId, newlist, percentageFactor, batchFactor, null, null, toBatchWeight, displayTypeName, hasReportPricelistAssigned, reportLangugageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, ref counter, null, 0, 0, true, false, false, null);
            // Consolidation runs on the fully filled list before sorting, and its returned list
            // replaces newlist.
            newlist = DomainReportHelper.ConsolidateToHigherLevel(newlist);
            // Sorting takes two method and direction pairs, and only its returned list is added to
            // this collection.
            this.AddRange(DomainReportHelper.ApplySorting(newlist, level1SortingMethod, isLevel1SortingAscending, level2SortingMethod, isLevel2SortingAscending));
            return;
        }
    }
}
