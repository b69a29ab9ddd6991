/*
 * Runs a product equation over all products of the recipe. It passes the argument's string inputs
 * and domain key to RecipeProductExecuteEquationHelper and returns the helper's response as it is.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("RecipeProductExecuteEquation", false)]
public class RecipeProductExecuteEquation : BestmixSharedFunctionExecutor<RecipeBase>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<string> inputs = args.StringList;
        string domainKey = args.DomainKey;

        RecipeProductExecuteEquationHelper recipeProductExecuteEquationHelper = new(BusinessServices);

        return await recipeProductExecuteEquationHelper.ExecuteProductEquation(Entity.Products, inputs, domainKey);
    }
}
