/*
 * Grid row for a production parameter change, with untyped old and new values and a data type.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailProductionParametersHistoryGridDataRow
{
    /// <summary>
    /// SiteId is a non-nullable int, so a row that never sets it has 0.
    /// </summary>
    public int SiteId { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }
    
    public string? ExtendedDescription { get; set; }

    public string? Unit { get; set; }

    public string? Field { get; set; }

    public NorrorelDataType DataType { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? SubRecipe { get; set; }
}
