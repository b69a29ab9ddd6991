/*
 * Bundles what is needed to change one field of a global material stock transfer constraint at one
 * site, moving from one dimension to another. Every property is get-only, so values are fixed once
 * the constructor runs.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg : CustomFunctionArgument
{
    public RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg(NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int fromDimensionId,
        int toDimensionId,
        string fieldName,
        object newValue)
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
    public string FieldName { get; }
    /// <summary>
    /// Typed as object, so any boxed value or null fits, and the reader must cast it to whatever
    /// the field named by FieldName expects.
    /// </summary>
    public object NewValue { get; }
}
