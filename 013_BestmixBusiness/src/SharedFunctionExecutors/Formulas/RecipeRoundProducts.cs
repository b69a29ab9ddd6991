/*
 * Checks the JSON argument and the pass-through pricelist data, then hands rounding of all recipe
 * products to RecipeRoundProductsHelper and returns its response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Business.Helpers.Formulas.PostProcessing;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("RecipeRoundProducts", false)]
public class RecipeRoundProducts : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RecipeRoundProductsArg arg = args.Json.FromJson<RecipeRoundProductsArg>();
        Ensure.That(arg != null, "SharedFunction RecipeRoundProducts requires RecipeRoundProductsArg");
            
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeRoundProducts requires BatchPostProcessingIngredientPricelistData");
        
        // The cast throws if the pass-through object is present but of another type.
        BatchPostProcessingIngredientPricelistData pricelistData = (BatchPostProcessingIngredientPricelistData)args.PassThroughObject;

        // Passed to the helper empty, as nothing is added before the call.
        Dictionary<Tuple<Type, string>, Func<double[], double>> aggregateParameterMapping = new();


        
        // The recipe's own id serves as the working copy id.
        int workingCopyId =  Entity.Id;

        RecipeRoundProductsHelper recipeRoundProductsHelper = new(BusinessServices);
        // Only the two automatic-equation flags come from the argument, and the other two boolean
        // flags are always true.
        return await recipeRoundProductsHelper.RecipeRoundProducts(Entity, workingCopyId, Entity.Products, true, arg.AutomaticRunEvaluationEquation, arg.AutomaticRunFinancialEquation,  true, pricelistData, aggregateParameterMapping);
    }
}
