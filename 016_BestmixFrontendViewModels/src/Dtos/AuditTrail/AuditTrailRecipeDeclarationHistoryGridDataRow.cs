using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

/// <summary>
/// Grid row for a recipe declaration change. It is grouped under a declaration set and a parent
/// display value, and its old and new values are plain strings, with no data type.
/// </summary>
public class AuditTrailRecipeDeclarationHistoryGridDataRow
{
    public string? DeclarationSet { get; set; }

    public string? ParentDisplayValue { get; set; }

    public NorrorelImage Image { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }

    public string? ExtendedDescription { get; set; }

    public string? Site { get; set; }

    public string? Customer { get; set; }

    public int? Version { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }

    public string? VisualOldValue { get; set; }

    public string? VisualNewValue { get; set; }
}
