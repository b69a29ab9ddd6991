/*
 * Search projection of a lot-constraint history grid row. Initialize copies fourteen of the row's
 * seventeen properties: its own identifying columns, the full Material set, the field, old and new
 * values and sub material.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search;

public class AuditTrailLotConstraintsHistorySearchItem : ISearchItem<AuditTrailLotConstraintsHistoryGridDataRow>
{
    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? MaterialCode { get; set; }

    public string? MaterialDescription { get; set; }

    public string? MaterialExtendedDescription { get; set; }

    public string? MaterialSite { get; set; }

    public string? MaterialCustomer { get; set; }

    public int? MaterialVersion { get; set; }

    public string? Field { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? SubMaterial { get; set; }

    /// <summary>
    /// The row's StorageBin, StorageLocation and DataType have no counterpart here, so they are not
    /// copied and do not take part in search. MaterialVersion is copied as a nullable int, so a
    /// missing version stays null instead of becoming 0. Object values are copied as references,
    /// and a null row throws on the first access.
    /// </summary>
    public void Initialize(AuditTrailLotConstraintsHistoryGridDataRow row)
    {
        Code = row.Code;
        Description = row.Description;
        ExtendedDescription = row.ExtendedDescription;
        Site = row.Site;
        MaterialCode = row.MaterialCode;
        MaterialDescription = row.MaterialDescription;
        MaterialExtendedDescription = row.MaterialExtendedDescription;
        MaterialSite = row.MaterialSite;
        MaterialCustomer = row.MaterialCustomer;
        MaterialVersion = row.MaterialVersion;
        Field = row.Field;
        VisualOldValue = row.VisualOldValue;
        VisualNewValue = row.VisualNewValue;
        SubMaterial = row.SubMaterial;
    }
}
