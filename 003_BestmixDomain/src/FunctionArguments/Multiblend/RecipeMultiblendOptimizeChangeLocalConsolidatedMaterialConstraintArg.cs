/*
 * Carries the key for editing one field of a local consolidated material constraint: the main
 * formula, the material, whether it is a concentrate, and the field name. No new value travels
 * with it, and all four properties are fixed after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraintArg : CustomFunctionArgument
{
    public RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraintArg(NorrorelTypedId mainFormulaTypedId,
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        string fieldName)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        FieldName = fieldName;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }
    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public string FieldName { get; }
}
