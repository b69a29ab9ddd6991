/*
 * Sets the recipe's pricelist source from an enum name, then recalculates prices. When the source
 * is Recipe, the ingredient pricelist override is cleared. After the price recalculation, the
 * active product master is reapplied if one is set. The optional Bool argument is passed to
 * AfterPriceChange.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeSetPricelistSource))]
public class RecipeSetPricelistSource : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RequireCondition(args.EnumName != null, "Enum argument must be provided");
        var pricelistSource = NorrorelEnum.GetByName<BestmixPricelistSource>(args.EnumName);
        // A missing Bool argument is treated as false.
        var setAllRecipes = args.Bool ?? false;

        var result = SetEnum(recipe => recipe.PricelistSourceName, pricelistSource);

        // The enum values are compared by name. Only the Recipe source clears the ingredient
        // pricelist override.
        if (pricelistSource.Name == BestmixPricelistSource.Recipe.Name)
            Entity.IngredientPricelistIdOverride = null;

        var calculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        await calculatePricesHelper.AfterPriceChange(Entity, setAllRecipes);

        // we have to update the active product when the pricelistsource changes. 
        if (Entity.ActiveProductProductMasterId.HasValue)
            await ExecuteSharedFunction(SharedFunction.FormulaSetActiveProductProductMaster, Entity,
                new FunctionArgument().WithInt(Entity.ActiveProductProductMasterId));
        // The response from SetEnum is returned, not the results of the recalculation steps after
        // it.
        return result;
    }
}
