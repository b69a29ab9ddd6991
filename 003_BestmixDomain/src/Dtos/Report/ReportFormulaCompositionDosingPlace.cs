/*
 * Builds the dosing place collection for a formula report from a recipe base composition. The
 * converting constructor walks the source by index and has the helper add entries for each item to
 * a working list. It then adds that list to this collection in one step.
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
    public class ReportFormulaCompositionDosingPlace : ReportValueCollection<ReportFormulaCompositionDosingPlaceValue>
    {
        public ReportFormulaCompositionDosingPlace() : base()
        {

        }

        public ReportFormulaCompositionDosingPlace(IEnumerable<ReportFormulaCompositionDosingPlaceValue> blobvalues) : base(blobvalues)
        {
        }

        public ReportFormulaCompositionDosingPlace(ReportRecipeBaseComposition reportRecipeBaseComposition)
        {
            List<ReportFormulaCompositionDosingPlaceValue> newlist = new List<ReportFormulaCompositionDosingPlaceValue>();
            // A source with zero items leaves the collection empty.
            for (int i = 0; i < reportRecipeBaseComposition.Count; i++)
            {
                DomainReportHelper.AddReportFormulaCompositionDosingPlace(newlist, reportRecipeBaseComposition[i]);
            }
            this.AddRange(newlist);
            return;
        }
    }
}
