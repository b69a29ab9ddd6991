/*
 * Identifies one local external material constraint by its parent formula and constraint id, plus
 * the field to change. Unlike the sibling local material arguments it carries no material id,
 * concentrate flag or new value.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraintArg : CustomFunctionArgument
{
    public RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraintArg(NorrorelTypedId materialParentFormulaTypedId,
        int constraintId,
        string fieldName)
    {
        MaterialParentFormulaTypedId = materialParentFormulaTypedId;
        ConstraintId = constraintId;
        FieldName = fieldName;
    }

    public NorrorelTypedId MaterialParentFormulaTypedId { get; }
    public int ConstraintId { get; }
    public string FieldName { get; }
}
