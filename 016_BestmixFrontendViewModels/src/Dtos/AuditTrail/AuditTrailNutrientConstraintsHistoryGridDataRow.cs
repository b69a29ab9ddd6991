/*
 * Grid row for a nutrient constraint change. Each side carries a flag for whether its value came
 * from an equation, and NumberOfDecimals travels with the untyped old and new values.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailNutrientConstraintsHistoryGridDataRow
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Dimension { get; set; }

    public string? Unit { get; set; }

    public string? Type { get; set; }

    public string? Field { get; set; }

    public NorrorelDataType DataType { get; set; }

    public bool OldValueFromEquation { get; set; }

    public bool NewValueFromEquation { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public int NumberOfDecimals { get; set; }

    public string? SubItem { get; set; }
}
