/*
 * Offers three static query definition helpers. One lists the query definitions of a given subtype
 * that the user may read. One creates a fresh dummy query definition of a subtype to act as a
 * default. One turns a filter group and a customer-specific filter name into the concrete filter
 * for a query definition type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class QueryDefinitionHelper
{
    public static async Task<List<ListQueryDefinition>> GetQueryDefinitions(ViewModelBase viewModelBase, BestmixQueryDefinitionType bestmixQueryDefinitionType)
    {
        // The API filters on these two keys, so only definitions whose subtype matches and that
        // the user has read permission for are returned.
        ApiFilter apiFilter = new ApiFilter
        {
            { "HasReadPermission", "True" },
            { "DomainSubTypeName", bestmixQueryDefinitionType.Name }
        };

        return (await viewModelBase.ApiClient.GetListObjects<ListQueryDefinition>(apiFilter)).ToList();
    }

    public static async Task<QueryDefinition> GetDefaultQueryDefinition(ViewModelBase viewModelBase, BestmixQueryDefinitionType bestmixQueryDefinitionType)
    {
        // Several setter functions are chained into one argument, so the whole object is set up by
        // a single Create call.
        FunctionArgument functionArgument = new ApiFunctionWithArgumentCollection
            {
                new ApiFunctionWithArgument(NorrorelApiFunction.SetIsDummy, new FunctionArgument().WithBool(true)),
                new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument().WithString(Guid.NewGuid().ToString("N")[..20])),
                new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(-1)),
                new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(bestmixQueryDefinitionType.Name))
            }
            .ComposeChainedFunctionArgument();

        return await viewModelBase.ApiClient.Create<QueryDefinition>(functionArgument);
    }

    /// <summary>
    /// The type name picks the concrete filter, and filterGroup must be the matching group type, or
    /// the cast throws InvalidCastException. Only the ingredient, recipe and used-in-recipe cases
    /// read customerSpecificFilterName; the product and ration cases ignore it.
    /// </summary>
    public static IFilter GetFilterBasedOnQueryDefinitionType(IFilterGroup filterGroup, string bestmixQueryDefinitionTypeName, string customerSpecificFilterName)
    {
        switch (bestmixQueryDefinitionTypeName)
        {
            case nameof(BestmixQueryDefinitionType.IngredientQueryDefinition):
                IngredientCustomerSpecificFilter ingredientCustomerSpecificFilter =
                    NorrorelEnum.GetByName<IngredientCustomerSpecificFilter>(customerSpecificFilterName);
                return new IngredientFilter((IngredientFilterGroup)filterGroup, ingredientCustomerSpecificFilter);
            case nameof(BestmixQueryDefinitionType.RecipeQueryDefinition):
                RecipeCustomerSpecificFilter recipeCustomerSpecificFilter = NorrorelEnum.GetByName<RecipeCustomerSpecificFilter>(customerSpecificFilterName);
                return new RecipeFilter((RecipeFilterGroup)filterGroup, recipeCustomerSpecificFilter);
            // Used-in-recipe queries resolve their customer-specific filter from the recipe enum,
            // not from a separate one.
            case nameof(BestmixQueryDefinitionType.UsedInRecipeQueryDefinition):
                RecipeCustomerSpecificFilter recipeCustomerSpecificFilterWrapper = NorrorelEnum.GetByName<RecipeCustomerSpecificFilter>(customerSpecificFilterName);
                return new UsedInRecipeFilter((UsedInRecipeFilterGroup)filterGroup, recipeCustomerSpecificFilterWrapper);
            case nameof(BestmixQueryDefinitionType.ProductQueryDefinition):
                return new ProductFilter((ProductFilterGroup)filterGroup);
            case nameof(BestmixQueryDefinitionType.RationQueryDefinition):
                return new RationFilter((RationFilterGroup)filterGroup);
            default:
                // Any type name not listed above ends here, with an ArgumentException that carries
                // no message.
                throw new ArgumentException();
        }
    }
}
