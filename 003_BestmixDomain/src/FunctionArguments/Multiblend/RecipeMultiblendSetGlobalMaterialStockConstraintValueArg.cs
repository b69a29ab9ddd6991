/*
 * Changes one field of a global material stock constraint for a material and concentrate flag at a
 * site and dimension. The new value is stored as an object as received, and the reader must cast
 * it to the type FieldName calls for.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialStockConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialStockConstraintValueArg(NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int dimensionId,
        string fieldName,
        object newValue)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        DimensionId = dimensionId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public int SiteId { get; }
    public int DimensionId { get; }
    public string FieldName { get; }
    public object NewValue { get; }
}
