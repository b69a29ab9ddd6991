/*
 * Reloads the formula's included sub-recipes from the database by handing the current entity to
 * FormulaUpdateIncludedSubRecipesHelper; the function argument is not read, and Ok is returned
 * once the helper completes.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("UpdateIncludedSubRecipes", false)]
public class UpdateIncludedSubRecipes : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Updating sub formulas from database
        await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity);

        return FunctionResponse.Ok();
    }
}
