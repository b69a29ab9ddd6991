/*
 * Grid row for a parameter change. Besides the untyped old and new values and their data type, it
 * carries the parameter's ListValues collection and a decimal count, each of which may be empty or
 * zero.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailParametersHistoryGridDataRow
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Dimension { get; set; }

    public string? Type { get; set; }

    public string? Unit { get; set; }
    
    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public NorrorelDataType DataType { get; set; }

    public ParameterListValueCollection? ListValues { get; set; }

    public int NumberOfDecimals { get; set; }

    public string? SubRecipe { get; set; }
}
