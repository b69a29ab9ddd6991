/*
 * Grid row for a material constraint change. It holds untyped old and new values with a
 * NorrorelDataType, old and new type strings, an action, and a sub item and dimension.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailMaterialConstraintsHistoryGridDataRow
{
    public NorrorelImage Image { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? Customer { get; set; }

    public int? Version { get; set; }

    public string? Field { get; set; }
    
    public NorrorelDataType DataType { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? OldType { get; set; }

    public string? NewType { get; set; }

    public string? Action { get; set; }

    public string? SubItem { get; set; }

    public string? Dimension { get; set; }
}
