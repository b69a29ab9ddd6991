/*
 * Search projection of a consolidated material constraint history row. Initialize copies eleven
 * properties from the row, including the nullable double old and new values and the type strings.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailConsolidatedMaterialConstraintsHistorySearchItem : ISearchItem<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Customer { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }

    public double? VisualOldValue { get; set; }

    public double? VisualNewValue { get; set; }

    public string? OldType { get; set; }

    public string? NewType { get; set; }

    public string? SubRecipe { get; set; }

    /// <summary>
    /// Straight field copy with no conversion. The nullable doubles are copied by value, so later
    /// edits to the row do not affect them. The row must not be null.
    /// </summary>
    public void Initialize(AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Customer = row.Customer;
        Dimension = row.Dimension;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        OldType = row.OldType;
        NewType = row.NewType;
        SubRecipe = row.SubRecipe;
    }
}
