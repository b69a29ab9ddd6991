/*
 * Wraps consolidated composition rows as report values: each row becomes one
 * ReportFormulaConsolidatedCompositionValue paired with a report argument, and the values are
 * stored in the base ReportValueCollection.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaConsolidatedComposition : ReportValueCollection<ReportFormulaConsolidatedCompositionValue>
    {
        public ReportFormulaConsolidatedComposition()
        {
        }

        public ReportFormulaConsolidatedComposition(IEnumerable<ReportFormulaConsolidatedCompositionValue> blobValues) : base(blobValues)
        {
        }

        /// <summary>
        /// All values built here share the same arg instance, so one set of factors applies to
        /// every row; an empty row collection yields an empty report collection.
        /// </summary>
        public ReportFormulaConsolidatedComposition(ConsolidatedCompositionRowCollection consolidatedCompositionRows, ReportFormulaConsolidatedCompositionArg arg)
        {
            var reportValues = consolidatedCompositionRows.Select(consolidatedCompositionRow =>
                new ReportFormulaConsolidatedCompositionValue
                {
                    Arg = arg,
                    ConsolidatedCompositionRow = consolidatedCompositionRow
                }).ToList();
            AddRange(reportValues);
        }
    }
}
