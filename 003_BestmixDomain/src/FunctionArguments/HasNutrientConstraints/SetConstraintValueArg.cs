/*
 * Argument setting one field of a nutrient constraint, addressed by nutrient id, constraint type
 * name and field name. The visual value is nullable, and none of the strings are checked here.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasNutrientConstraints;

public class SetConstraintValueArg : CustomFunctionArgument
{
    public SetConstraintValueArg(int nutrientId, string constraintTypeName, string fieldName, double? visualValue)
    {
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
        FieldName = fieldName;
        VisualValue = visualValue;
    }

    public int NutrientId { get; set; }

    public string ConstraintTypeName { get; set; }

    public string FieldName { get; set; }

    public double? VisualValue { get; set; }
}
