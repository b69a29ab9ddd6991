/*
 * Identifies one field of a local material constraint through the parent formula, the material and
 * its concentrate flag. The constructor only assigns, so a null FieldName is passed on as is, and
 * every property is read-only afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg : CustomFunctionArgument
{
    public RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg(NorrorelTypedId materialParentFormulaTypedId,
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        string fieldName)
    {
        MaterialParentFormulaTypedId = materialParentFormulaTypedId;
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        FieldName = fieldName;
    }

    public NorrorelTypedId MaterialParentFormulaTypedId { get; }
    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public string FieldName { get; }
}
