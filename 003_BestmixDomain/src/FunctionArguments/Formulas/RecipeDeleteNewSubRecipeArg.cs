/*
 * Identifies a new sub-recipe to delete by formula id and domain type name, with a dimension id
 * that may be null; all three values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeDeleteNewSubRecipeArg : CustomFunctionArgument
    {
        public RecipeDeleteNewSubRecipeArg(
            int formulaId,
            string formulaDomainTypeName,
            int? formulaDimensionId)
        {
            FormulaId = formulaId;
            FormulaDomainTypeName = formulaDomainTypeName;
            FormulaDimensionId = formulaDimensionId;
        }

        public int FormulaId { get; }
        public string FormulaDomainTypeName { get; }
        public int? FormulaDimensionId { get; }
    }
}
