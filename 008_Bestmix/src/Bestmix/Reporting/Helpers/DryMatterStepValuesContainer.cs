/*
 * Looks up loading-sheet values by material, step, dry-matter step and concentrate flag; the base
 * container fills the table from the rows and returns 0 for unknown keys.
 */
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Reporting.Helpers;

public class DryMatterStepValuesContainer : ValuesContainer<DryMatterStepValuesKey>
{
    public DryMatterStepValuesContainer(List<ReportLoadingSheetRow>? loadingSheetRows) : base(loadingSheetRows)
    {
    }

    protected override DryMatterStepValuesKey CreateKey(ReportLoadingSheetRow row)
    {
        return new DryMatterStepValuesKey(row.MaterialTypedId, row.StepIndex, row.DryMatterStepIndex, row.IsConcentrate);
    }
}
