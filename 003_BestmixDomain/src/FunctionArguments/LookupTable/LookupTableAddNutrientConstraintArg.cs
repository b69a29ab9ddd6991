/*
 * Names the nutrient, and the constraint to add to a lookup table by type name and field name. The
 * strings are passed through without any check here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.LookupTable;

public class LookupTableAddNutrientConstraintArg : CustomFunctionArgument
{
    public LookupTableAddNutrientConstraintArg(int nutrientId, 
        string constraintTypeName, string constraintFieldName)
    {
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
        ConstraintFieldName = constraintFieldName;
    }

    public int NutrientId { get; set; }
    public string ConstraintTypeName { get; set; }
    public string ConstraintFieldName { get; set; }
}
