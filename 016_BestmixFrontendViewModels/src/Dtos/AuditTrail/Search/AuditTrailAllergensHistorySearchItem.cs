/*
 * Search projection of an allergens history grid row. Initialize fills each property here from the
 * row that has the same name, so the item can serve as the searchable form of that row.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailAllergensHistorySearchItem : ISearchItem<AuditTrailAllergensHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Unit { get; set; }

    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public NorrorelDataType DataType { get; set; }

    /// <summary>
    /// Copies each property one to one. The object values are copied as references, so they are
    /// shared with the row, and a null row throws on its first member access.
    /// </summary>
    public void Initialize(AuditTrailAllergensHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Unit = row.Unit;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        DataType = row.DataType;
    }
}
