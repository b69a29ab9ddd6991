using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

/// <summary>
/// Grid row for a recipe composition change. It has an image, old and new types, untyped old and
/// new values and an action, but no data type field.
/// </summary>
public class AuditTrailRecipeCompositionHistoryGridDataRow
{
    public NorrorelImage Image { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }
    
    public string? Site { get; set; }

    public string? Customer { get; set; }

    public int? Version { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }

    public string? OldType { get; set; }

    public string? NewType { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }

    public string? Action { get; set; }

    public string? SubRecipe { get; set; }
}
