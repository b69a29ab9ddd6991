/*
 * Search projection of a general-information history grid row. Initialize copies the identifying
 * columns, version, field, old and new values and sub recipe from the row.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailGeneralInformationHistorySearchItem : ISearchItem<AuditTrailGeneralInformationHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? Customer { get; set; }

    public int? Version { get; set; }

    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? SubRecipe { get; set; }

    /// <summary>
    /// The row's DataType has no counterpart here, so it is not copied and takes no part in
    /// searching. Object values are copied as references. A null row throws.
    /// </summary>
    public void Initialize(AuditTrailGeneralInformationHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Site = row.Site;
        Customer = row.Customer;
        Version = row.Version;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        SubRecipe = row.SubRecipe;
    }
}
