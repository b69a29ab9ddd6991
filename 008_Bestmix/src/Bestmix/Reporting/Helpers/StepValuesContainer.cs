/*
 * Looks up loading-sheet values by material, step and concentrate flag through the base container,
 * which returns 0 for any unknown key.
 */
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Reporting.Helpers;

public class StepValuesContainer : ValuesContainer<StepValuesKey>
{
    public StepValuesContainer(List<ReportLoadingSheetRow>? loadingSheetRows) : base(loadingSheetRows)
    {
    }

    protected override StepValuesKey CreateKey(ReportLoadingSheetRow row)
    {
        return new StepValuesKey(row.MaterialTypedId, row.StepIndex, row.IsConcentrate);
    }
}
