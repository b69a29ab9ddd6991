/*
 * Holds one grid row that records a change to a field for a declaration ingredient, giving set,
 * method and ingredient texts, the old and new values, an Action string and the DataType.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailDeclarationHistoryGridDataRow
{
    public string? DeclarationSetDescription { get; set; }
    public string? DeclarationMethodDescription { get; set; }
    public string? DeclarationIngredientCode { get; set; }
    public string? DeclarationIngredientDescription { get; set; }
    public string? DeclarationIngredientENumber { get; set; }
    public string? DeclarationIngredientType { get; set; }
    public string? Field { get; set; }
    public object? VisualOldValue { get; set; }
    public object? VisualNewValue { get; set; }
    public string? Action { get; set; }
    public NorrorelDataType DataType { get; set; }
}
