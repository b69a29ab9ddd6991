/*
 * Search projection of an extra material constraint history row. Initialize copies eleven
 * properties from the row, including Type, the nullable double values and the old and new type
 * strings.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailExtraMaterialConstraintsHistorySearchItem : ISearchItem<AuditTrailExtraMaterialConstraintsHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Dimension { get; set; }

    public string? Type { get; set; }

    public string? Field { get; set; }

    public double? VisualOldValue { get; set; }

    public double? VisualNewValue { get; set; }

    public string? OldType { get; set; }

    public string? NewType { get; set; }

    public string? SubRecipe { get; set; }

    /// <summary>
    /// Plain assignment of each property. The doubles are copied by value and the strings by
    /// reference, which is harmless since strings are immutable. A null row throws at the first
    /// read.
    /// </summary>
    public void Initialize(AuditTrailExtraMaterialConstraintsHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Dimension = row.Dimension;
        Type = row.Type;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        OldType = row.OldType;
        NewType = row.NewType;
        SubRecipe = row.SubRecipe;
    }
}
