/*
 * Grid row for one change in a recipe's list of ingredients: label, description, dimension, field,
 * data type and untyped old and new values.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailRecipeListOfIngredientsHistoryGridDataRow
{
    public string? Label { get; set; }

    public string? Description { get; set; }

    public string? Dimension { get; set; }

    public string? Field { get; set; }

    public NorrorelDataType DataType { get; set; }

    public object? VisualOldValue { get; set; }

    public object? VisualNewValue { get; set; }
}
