/*
 * Holds one grid row that pairs a field's untyped old and new visual values with the code,
 * descriptions and unit they belong to, and carries a DataType alongside them.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailAllergensHistoryGridDataRow
{
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? ExtendedDescription { get; set; }
    public string? Unit { get; set; }
    public string? Field { get; set; }
    public object? VisualOldValue { get; set; }
    public object? VisualNewValue { get; set; }
    public NorrorelDataType DataType { get; set; }
}
