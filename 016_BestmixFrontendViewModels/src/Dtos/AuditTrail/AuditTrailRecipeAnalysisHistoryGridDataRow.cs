/*
 * Grid row for a recipe analysis change. Each side has a flag for whether its supply came from an
 * equation, next to untyped values, a data type and a decimal count.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailRecipeAnalysisHistoryGridDataRow
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Dimension { get; set; }

    public string? Unit { get; set; }

    public string? Field { get; set; }

    public bool OldSupplyFromEquation { get; set; }

    public bool NewSupplyFromEquation { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public NorrorelDataType DataType { get; set; }

    public int NumberOfDecimals { get; set; }

    public string? SubRecipe { get; set; }
}
