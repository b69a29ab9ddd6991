/*
 * Grid row for a main material constraint change. Unlike most rows here, its old and new values
 * are typed as nullable doubles, and the constraint types are kept as strings. Site and customer
 * come as both ids and display names.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailMainMaterialConstraintsHistoryGridDataRow
{
    public NorrorelImage Image { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public int? SiteId { get; set; }

    public string? Site { get; set; }

    public int? CustomerId { get; set; }

    public string? Customer { get; set; }

    public string? Dimension { get; set; }

    public string? SubRecipe { get; set; }

    public string? SubRecipeExtendedDescription { get; set; }

    public string? Field { get; set; }

    public double? VisualOldValue { get; set; }

    public double? VisualNewValue { get; set; }

    public string? OldType { get; set; }

    public string? NewType { get; set; }
}
