/*
 * Grid row for one lot-constraint change. It holds its own identifying columns, storage bin and
 * location, and a second set of Material columns, plus the field, a data type and old and new
 * values.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailLotConstraintsHistoryGridDataRow
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? StorageBin { get; set; }

    public string? StorageLocation { get; set; }

    /// <summary>
    /// The Material properties form their own set, separate from the row's Code, Description and
    /// Site at the top.
    /// </summary>
    public string? MaterialCode { get; set; }

    public string? MaterialDescription { get; set; }

    public string? MaterialExtendedDescription { get; set; }

    public string? MaterialSite { get; set; }

    public string? MaterialCustomer { get; set; }

    public int? MaterialVersion { get; set; }

    public string? Field { get; set; }

    public NorrorelDataType DataType { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? SubMaterial { get; set; }
}
