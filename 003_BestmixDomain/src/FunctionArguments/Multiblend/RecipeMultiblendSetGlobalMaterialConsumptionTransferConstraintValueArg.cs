/*
 * Changes one field of a global consumption transfer constraint between a from-dimension and a
 * to-dimension at one site. Unlike the stock and market transfer arguments it also carries
 * TransferTypeName, a string kept exactly as given.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg(NorrorelTypedId materialTypedId,
        bool isConcentrate,
        string transferTypeName,
        int siteId,
        int fromDimensionId,
        int toDimensionId,
        string fieldName,
        object newValue)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        TransferTypeName = transferTypeName;
        SiteId = siteId;
        FromDimensionId = fromDimensionId;
        ToDimensionId = toDimensionId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public string TransferTypeName { get; }
    public int SiteId { get; }
    public int FromDimensionId { get; }
    public int ToDimensionId { get; }
    public string FieldName { get; }
    /// <summary>
    /// Untyped; the reader casts it according to FieldName, and null passes through.
    /// </summary>
    public object NewValue { get; }
}
