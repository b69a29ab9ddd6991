/*
 * Custom function argument that pairs one material typed id with a nullable visual value and a
 * value type name; a null VisualValue is accepted and stored as given.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductMasters;

public class SetExtraIngredientValueArg : CustomFunctionArgument
{
    public SetExtraIngredientValueArg(NorrorelTypedId materialTypedId, double? visualValue, string valueTypeName)
    {
        MaterialTypedId = materialTypedId;
        VisualValue = visualValue;
        ValueTypeName = valueTypeName;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public double? VisualValue { get; }
    public string ValueTypeName { get; }
}
