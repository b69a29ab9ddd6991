/*
 * Grid row for a parameter settings change, with untyped old and new values and a data type.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailParameterSettingsHistoryGridDataRow
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? Site { get; set; }

    public string? Customer { get; set; }

    public int? Version { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }

    /// <summary>
    /// Because the setter is internal, only code in this assembly can assign DataType; other
    /// callers can only read it.
    /// </summary>
    public NorrorelDataType DataType { get; internal set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? SubRecipe { get; set; }
}
