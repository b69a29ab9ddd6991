/*
 * Holds one grid row for a constraint change: code, descriptions, dimension and type, with
 * nullable double old and new values, old and new type strings and a sub recipe.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailExtraMaterialConstraintsHistoryGridDataRow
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
}
