/*
 * Changes one field of a global consolidated material constraint for a material, its concentrate
 * flag, a site and a dimension. NewValue is an object, so any boxed value or null is accepted and
 * the reader must cast it to the type FieldName implies.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg(NorrorelTypedId materialTypedId,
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
