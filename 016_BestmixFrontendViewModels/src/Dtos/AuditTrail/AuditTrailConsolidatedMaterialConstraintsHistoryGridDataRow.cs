/*
 * Holds one grid row for a constraint change. Old and new values are nullable doubles rather than
 * objects, and they come with an old and a new type string, an image, an optional customer, a
 * dimension and a sub recipe.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow
{
    public NorrorelImage Image { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? ExtendedDescription { get; set; }
    public int? CustomerId { get; set; }
    public string? Customer { get; set; }
    public string? Dimension { get; set; }
    public string? Field { get; set; }
    public double? VisualOldValue { get; set; }
    public double? VisualNewValue { get; set; }
    public string? OldType { get; set; }
    public string? NewType { get; set; }
    public string? SubRecipe { get; set; }
}
