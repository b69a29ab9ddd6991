/*
 * Grid row for one changed field in general-information history: identifying columns, the field
 * name, untyped old and new display values, and a NorrorelDataType kept alongside them.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailGeneralInformationHistoryGridDataRow
{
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

    public string? SubRecipe { get; set; }
}
