/*
 * Holds one grid row with a field's old and new visual values, the code and descriptions they
 * belong to, optional site and customer ids and names, and a decimal count.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailAnalysisHistoryGridDataRow
{
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? ExtendedDescription { get; set; }
    public int? SiteId { get; set; }
    public string? Site { get; set; }
    public int? CustomerId { get; set; }
    public string? Customer { get; set; }
    public string? Unit { get; set; }
    public string? Field { get; set; }
    public object? VisualOldValue { get; set; }
    public object? VisualNewValue { get; set; }
    public int NumberOfDecimals { get; set; }
}
