/*
 * Holds one grid row that pairs a field's untyped old and new visual values with a code,
 * descriptions and a DataType.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailClaimsHistoryGridDataRow
{
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? ExtendedDescription { get; set; }
    public string? Field { get; set; }
    public object? VisualOldValue { get; set; }
    public object? VisualNewValue { get; set; }
    public NorrorelDataType DataType { get; set; }
}
