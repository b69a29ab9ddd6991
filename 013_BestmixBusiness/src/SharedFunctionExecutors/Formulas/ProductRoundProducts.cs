/*
 * Rounds the products of a recipe or product entity by delegating to RecipeRoundProductsHelper,
 * passing along whether the evaluation and financial equations should run automatically.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas.PostProcessing;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("ProductRoundProducts")]
    public class ProductRoundProducts : BestmixSharedFunctionExecutor<RecipeBase>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var argument = args.Json.FromJson<RecipeRoundProductsArg>();

            // A Product is rounded under its parent recipe's id, which must have a value, while a
            // recipe uses its own id.
            var recipeId = Entity is Product product ? product.RecipeId.Value : Entity.Id;

            var recipeRoundProductsHelper = new RecipeRoundProductsHelper(BusinessServices);
            // The helper's response is returned unchanged as this function's result.
            return await recipeRoundProductsHelper.RecipeRoundProducts(Entity, recipeId, Entity.Products, true,argument.AutomaticRunEvaluationEquation,argument.AutomaticRunFinancialEquation);
        }
    }
}
