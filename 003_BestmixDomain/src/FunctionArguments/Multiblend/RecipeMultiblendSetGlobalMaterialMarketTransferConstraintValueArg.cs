/*
 * Changes one field of a global market transfer constraint for a material at one site, from one
 * dimension to another. Apart from its type it matches the stock transfer argument member for
 * member, and the from and to dimension ids may be equal since nothing compares them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg(NorrorelTypedId materialTypedId,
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
    public object NewValue { get; }
}
