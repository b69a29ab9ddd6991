/*
 * Grid row for a swing change. It holds site and customer as ids and names, untyped old and new
 * values with a data type, old and new deviation types, and a nullable decimal count.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailSwingHistoryGridDataRow
{
    public NorrorelImage Image { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public int? SiteId { get; set; }

    public string? Site { get; set; }

    public int? CustomerId { get; set; }

    public string? Customer { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }
    
    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? OldDeviationType { get; set; }

    public string? NewDeviationType { get; set; }

    public NorrorelDataType DataType { get; set; }

    public int? NumberOfDecimals { get; set; }

    public string? SubRecipe { get; set; }
}
