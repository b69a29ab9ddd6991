/*
 * Search projection of a claims history grid row, filled by Initialize with the property of the
 * same name.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailClaimsHistorySearchItem : ISearchItem<AuditTrailClaimsHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public NorrorelDataType DataType { get; set; }

    /// <summary>
    /// Copies the seven properties one to one, including DataType. The row must not be null,
    /// because the first read would throw.
    /// </summary>
    public void Initialize(AuditTrailClaimsHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        DataType = row.DataType;
    }
}
