/*
 * Packs the inputs for changing one field of a stock transfer constraint between two dimensions of
 * a material at one site. All values are set once in the constructor and read through get-only
 * properties.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg(NorrorelTypedId materialTypedId,
        bool isConcentrate, int siteId, int fromDimensionId, int toDimensionId, string fieldName, object newValue)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        FromDimensionId = fromDimensionId;
        ToDimensionId = toDimensionId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public int SiteId { get; }
    public int FromDimensionId { get; }
    public int ToDimensionId { get; }
    /// <summary>
    /// Names the field to change; NewValue is typed object, so values of any type can travel with
    /// it.
    /// </summary>
    public string FieldName { get; }
    public Object NewValue { get; }
}
