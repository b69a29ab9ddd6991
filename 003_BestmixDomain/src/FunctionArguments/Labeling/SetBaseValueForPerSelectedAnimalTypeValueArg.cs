/*
 * Names one per-animal-type value by domain key and field name, and carries the visual value to
 * set on it. That value is nullable, so null can be passed.
 */
#nullable disable
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Labeling;

public class SetBaseValueForPerSelectedAnimalTypeValueArg : CustomFunctionArgument
{
    public SetBaseValueForPerSelectedAnimalTypeValueArg(string domainKey, string fieldName, double? visualValue)
    {
        DomainKey = domainKey;
        FieldName = fieldName;
        VisualValue = visualValue;
    }

    public string DomainKey { get; set; }
    public string FieldName { get; set; }
    public double? VisualValue { get; set; }
}
