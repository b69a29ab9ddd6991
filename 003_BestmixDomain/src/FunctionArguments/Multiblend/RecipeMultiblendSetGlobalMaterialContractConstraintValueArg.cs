/*
 * Changes one field of a global material contract constraint. The contract is identified by its
 * typed id rather than a material id, the constraint kind travels as the string
 * ContractConstraintTypeName, and NewValue is untyped and may be null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalMaterialContractConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalMaterialContractConstraintValueArg(NorrorelTypedId contractTypedId,
        int siteId,
        int dimensionId,
        string contractConstraintTypeName,
        string fieldName,
        object newValue)
    {
        ContractTypedId = contractTypedId;
        SiteId = siteId;
        DimensionId = dimensionId;
        ContractConstraintTypeName = contractConstraintTypeName;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId ContractTypedId { get; }
    public int SiteId { get; }
    public int DimensionId { get; }
    public string ContractConstraintTypeName { get; }
    public string FieldName { get; }
    public object NewValue { get; }
}
