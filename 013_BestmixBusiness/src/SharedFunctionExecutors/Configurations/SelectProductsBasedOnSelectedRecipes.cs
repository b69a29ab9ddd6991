/*
 * Finds the products that belong to product masters using any recipe selected in the
 * configuration. Selected recipe ids come from an object collection chosen by the configuration's
 * composed type. Product masters from the list-object cache are matched against them, and their
 * products are fetched through an API function with a version count. Security is then filled in,
 * the products are filtered by permission, and if requested the third object collection is
 * replaced with the ids of the usable products.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("SelectProductsBasedOnSelectedRecipes")]
public class SelectProductsBasedOnSelectedRecipes : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argObj = args.Json.FromJson<SelectProductsBasedOnSelectedRecipesArg>();

        var selectedRecipeIds = GetSelectedRecipeIds();
        var checkUpdatePermissions = argObj.CheckUpdatePermissions;
        var updateWorkingCopy = argObj.UpdateWorkingCopy;
        var amountOfVersions = argObj.AmountOfVersions;
        
        // The cache is filled and awaited before the Get below reads it.
        await BusinessServices.ListObjectCache.CacheListObjects<ListProductMaster>();

        // Masters with null RecipeIds are skipped. Example: selected {5, 9}; a master with recipes
        // [1, 5] matches, and one with [2] does not.
        var productMasterIds = BusinessServices.ListObjectCache.Get<ListProductMaster>()
            .Where(pm => pm.RecipeIds is not null && pm.RecipeIds.Any(x => selectedRecipeIds.Contains(x)))
            .Select(pm => pm?.Id).ToList();

        // With no matching master, no products are fetched, ObjectCollection3 is left unchanged
        // and Ok is returned without a result.
        if (productMasterIds.Any())
        {
            GetListProductsByProductMasterIdsAndAmountOfVersionsArg argToUse =
                new(productMasterIds, amountOfVersions);

            var response = await ExecuteFunction(ApiFunction.GetListProductsByProductMasterIdsAndAmountOfVersions, argToUse);

            var matchingListProducts =
                response.Result.Json.FromJson<List<ListProduct>>()!;

            // Permission flags must be filled before ProductFilter reads HasReadPermission and
            // HasUpdatePermission.
            await BusinessServices.SecurityManager.FillSecurity(matchingListProducts);

            // Where is deferred, so the filter runs again each time usableProducts is enumerated,
            // both for the ids and for the returned result.
            var usableProducts =
                matchingListProducts.Where(product => ProductFilter(product, checkUpdatePermissions));

            if (updateWorkingCopy)
            {
                var idsToSelect = usableProducts.Select(x => x.Id).ToList();

                // Clearing first makes the selection an exact replacement rather than a merge with
                // earlier ids.
                Entity.Selections.ObjectCollection3.EntityIds.Clear();

                EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.Selections.ObjectCollection3, idsToSelect);
            }

            return FunctionResponse.Ok(usableProducts);
        }

        return FunctionResponse.Ok();
    }

    private HashSet<int> GetSelectedRecipeIds()
    {
        // ItemReportProducts reads recipes from ObjectCollection2, and the four other listed types
        // read ObjectCollection1; any other type name throws NotImplementedException.
        var selectedRecipeIds = Entity.ConfigurationComposedTypeName switch
        {
            "ItemReportProducts" => Entity.Selections.ObjectCollection2.EntityIds.ToHashSet(),
            "ListReportProductPrices" => Entity.Selections.ObjectCollection1.EntityIds.ToHashSet(),
            "ListReportProductCompare" => Entity.Selections.ObjectCollection1.EntityIds.ToHashSet(),
            "BatchProcessingProductsParameterValues" => Entity.Selections.ObjectCollection1.EntityIds.ToHashSet(),
            "BatchProcessingProductsDetail" => Entity.Selections.ObjectCollection1.EntityIds.ToHashSet(),
            _ => throw new NotImplementedException("Please extend the GetSelectedRecipeIds Function with " +
                                                   Entity.ConfigurationComposedTypeName +
                                                   " in the SelectProductsBasedOnSelectedRecipes FunctionExecutor to access correct ObjectCollection.")
        };
        
        return selectedRecipeIds;
    }

    private static bool ProductFilter(ListProduct product, bool checkUpdatePermissions)
    {
        // Read permission is always required, and update permission only when
        // checkUpdatePermissions is set. Example: read true, update false and check true excludes
        // the product.
        var usableProduct = product.HasReadPermission && (!checkUpdatePermissions || product.HasUpdatePermission);
        
        return usableProduct;
    }
}
