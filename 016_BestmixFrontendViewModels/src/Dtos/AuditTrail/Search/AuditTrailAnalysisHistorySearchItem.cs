/*
 * Search projection of an analysis history grid row. Its properties are filled from the row by
 * Initialize.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailAnalysisHistorySearchItem : ISearchItem<AuditTrailAnalysisHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? Customer { get; set; }

    public string? Unit { get; set; }

    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    /// <summary>
    /// Copies the nine listed properties by name, and there is no data type property to fill.
    /// Object values are copied as references. A null row throws on the first access.
    /// </summary>
    public void Initialize(AuditTrailAnalysisHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Site = row.Site;
        Customer = row.Customer;
        Unit = row.Unit;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
    }
}
