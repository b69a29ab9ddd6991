/*
 * Carries a request to set one field of a material's global constraint, named by FieldName, to a
 * new value, which may be null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectSetGlobalMaterialConstraintValueArg(NorrorelTypedId materialTypedId, string fieldName, double? newValue) : CustomFunctionArgument
{
    public NorrorelTypedId MaterialTypedId { get; } = materialTypedId;
    public string FieldName { get; } = fieldName;
    public double? NewValue { get; } = newValue;
}
