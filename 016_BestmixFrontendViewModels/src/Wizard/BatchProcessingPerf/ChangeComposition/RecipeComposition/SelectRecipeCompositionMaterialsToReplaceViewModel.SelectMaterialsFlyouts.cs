/*
 * Builds the plus-button flyouts for a wizard page that picks recipe composition materials to
 * replace. GetPossibleMaterialTypedIds asks the server which materials occur in the selected
 * recipes, splitting large selections into parallel requests. It then sorts the returned ids into
 * ingredient, recipe, product master and product fields. CreatePlusButton builds one searchable
 * flyout per permitted material type, and each flyout's filter reads those id fields plus
 * PossibleCustomerIds, so the ids must be loaded before the button is built. A selection in any
 * flyout is passed to PlusButtonEntitiesSelected together with its domain type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
    public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
    {
        private async Task GetPossibleMaterialTypedIds()
        {
            // Starts from an empty response so the chunked branch has something to merge each
            // partial response into.
            var responseObject = GetMaterialTypedIdsFromRecipesResponse.CreateEmpty();
            // Only selections of more than 100 recipes are split; smaller ones go out as a single
            // request.
            if (_selectedRecipeIds.Count > 100)
            {
                // The chunk size is a quarter of the count, so 250 ids give 62. Because the count
                // is above 100 here, the quotient is at least 25 and Math.Max never changes it.
                var chunkSize = Math.Max(1, _selectedRecipeIds.Count / 4);
                var chunks = _selectedRecipeIds.ChunkList(chunkSize);
                // The lambdas run concurrently, so results go into a thread-safe bag. Their order
                // in the bag is arbitrary, which the merge loop below does not depend on.
                var responses = new ConcurrentBag<GetMaterialTypedIdsFromRecipesResponse>();
                // At most four chunk requests are in flight at once.
                await Parallel.ForEachAsync(chunks, new ParallelOptions { MaxDegreeOfParallelism = 4 }, async (chunk, _) =>
                {
                    var response = await ExecuteFunction(ApiFunction.GetAllMaterialTypedIdsFromRecipes,
                        new Recipe(), new FunctionArgument().WithIntList(chunk));
                    responses.Add(response.Result.Json.FromJson<GetMaterialTypedIdsFromRecipesResponse>());
                });
                foreach (var response in responses)
                {
                    responseObject.MergeData(response);
                }
            }
            else
            {
                var response = await ExecuteFunction(ApiFunction.GetAllMaterialTypedIdsFromRecipes,
                    new Recipe(), new FunctionArgument().WithIntList(_selectedRecipeIds));
                responseObject = response.Result.Json.FromJson<GetMaterialTypedIdsFromRecipesResponse>();
            }

            // Each field holds a deferred LINQ query over CompositionMaterials, not a materialized
            // list, so it is re-filtered every time it is enumerated. Ids whose domain type
            // matches none of the four names are dropped.
            _ingredientMaterialIds = responseObject.CompositionMaterials
                .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name).Select(x => x.Id);
            _recipeMaterialIds = responseObject.CompositionMaterials
                .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id);
            _productMasterMaterialIds = responseObject.CompositionMaterials
                .Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(x => x.Id);
            _productMaterialIds = responseObject.CompositionMaterials
                .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name).Select(x => x.Id);

            // The linked-products cache starts empty after every reload of the material ids.
            _linkedProductsByProductMasterIdCache = new Dictionary<int, List<ListProduct>>();
        }

        /// <summary>
        /// Returns null when no flyout is permitted, so callers must handle a missing button. The
        /// label also names active products when the UseProducts feature is on.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var options = CreateSearchableMaterialsFlyoutViewModels();
            if (!options.Any())
            {
                return null;
            }

            return NorrorelPlusButtonBuilder.Create(
                        Permissions.HasFeature(BestmixFeature.UseProducts)
                            ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                            : BestmixToken.UiLabel_Add_Ingredient_Recipe, options);
        }

        private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
        {
            // Customer ids are recomputed every time the flyouts are built, so they follow the
            // current selection.
            DeterminePossibleCustomerIds();

            // Each factory returns null when its permission or feature check fails; those entries
            // are dropped, so the array may be empty.
            var options = new List<ISelectModelsFromSearchableFlyoutViewModel>
            {
                CreateSelectIngredientsViewModel(), CreateSelectRecipesViewModel(),
                CreateSelectProductMastersFromFlyoutViewModel(), CreateSelectProductFromFlyoutViewModel()
            }.Where(x => x != null).ToArray();
            return options;
        }

        /// <summary>
        /// Collects the distinct customer ids of the selected list objects and makes sure -1 is
        /// among them. For example, ids 5, 5 and 7 become [5, 7, -1]. Every list object is cast to
        /// IHasCustomerId, so an object that lacks it throws InvalidCastException.
        /// </summary>
        private void DeterminePossibleCustomerIds()
        {
            _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                .Select(x => ((IHasCustomerId)x).CustomerId)
                .Distinct()
                .ToList();
            if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
            {
                _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
            }
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
        {
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient))
            {
                return null;
            }

            var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();

            // Restricts ingredients to the allowed customers and to the ingredient ids found in
            // the selected recipes.
            var listFilter = GetListFilter<ListIngredient>(_ingredientMaterialIds, true);

            var enzymeFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
            var phytaseEnzymeFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.IsEqual,
                BestmixEnzymeType.Phytase.Name);
            // Or-combines the single-selector enzyme filter with an equality test for the Phytase
            // enzyme type. This pair is then And-ed with the list filter.
            var isEnzymeFilter =
                new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, enzymeFilter, phytaseEnzymeFilter);
            var filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, listFilter, isEnzymeFilter);

            viewModel.Filter = filter;
            // Only the ingredient flyout sets ActOnAsyncNotification.
            viewModel.ActOnAsyncNotification = true;
            viewModel.EntitiesSelected += async (sender, args) =>
            {
                await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
            };
            return viewModel;
        }

        /// <summary>
        /// Returns an And of a customer filter over PossibleCustomerIds and an id filter over
        /// materialIds. When isFilterByMaterialIds is false, an empty filter takes the id filter's
        /// place. Every caller in this class passes true.
        /// </summary>
        private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds, bool isFilterByMaterialIds) where T : IListObject, IHasCustomerId
        {
            var filterByCustomer = new NorrorelFilter<T>(x => ((IHasCustomerId)x).CustomerId, PossibleCustomerIds, false);
            var filterByRecipeIds = isFilterByMaterialIds ? new NorrorelFilter<T>(x => ((IHasId)x).Id, materialIds, true) : new NorrorelFilter<T>();

            var filter = new NorrorelFilter<T>(NorrorelBooleanOperator.And, filterByCustomer, filterByRecipeIds);
            return filter;
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectRecipesViewModel()
        {
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe))
            {
                return null;
            }

            // Unlike the ingredient flyout, the recipe flyout loads its items through
            // GetListRecipe and passes null for image and token.
            var viewModel =
                SelectModelsFromSearchableFlyoutViewModelBuilder
                    .Create<ListRecipe>(async () => await GetListRecipe(), null, null, true);

            var filter = GetListFilter<ListRecipe>(_recipeMaterialIds, true);
            viewModel.Filter = filter;
            viewModel.EntitiesSelected += async (sender, args) =>
            {
                await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);
            };
            return viewModel;
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductMastersFromFlyoutViewModel()
        {
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct))
            {
                return null;
            }

            // Product masters need both the function permission and the UseProducts feature;
            // failing either returns null.
            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(async () => await GetListProductMaster(),
                        BestmixDomainType.ActiveProduct.Image, BestmixDomainType.ActiveProduct.TranslateToken, true);

                // Product masters are restricted to the product master ids found in the selected
                // recipes.
                viewModel.Filter = GetListFilter<ListProductMaster>(_productMasterMaterialIds, true);
                viewModel.EntitiesSelected += async (sender, args) =>
                {
                    await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
                };
                return viewModel;
            }

            return null;
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductFromFlyoutViewModel()
        {
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct))
            {
                return null;
            }

            // Products are gated like product masters: the permission and the UseProducts feature
            // are both required.
            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                var viewModel =
                    SelectModelsFromSearchableFlyoutViewModelBuilder
                        .Create<ListProduct>(async () => await GetListProduct(), BestmixDomainType.Product.Image,
                            BestmixDomainType.Product.TranslateToken, true);

                viewModel.Filter = GetListFilter<ListProduct>(_productMaterialIds, true);
                viewModel.EntitiesSelected += async (sender, args) =>
                {
                    await PlusButtonEntitiesSelected(args, BestmixDomainType.Product);
                };
                return viewModel;
            }

            return null;
        }

        /// <summary>
        /// OrderByDescending on a bool puts true first, so entries with CustomerId other than -1
        /// come before those with -1. Ties are then sorted by site description and code. For
        /// example, (-1, "A") sorts after (3, "Z").
        /// </summary>
        private async Task<List<ListRecipe>> GetListRecipe()
        {
            return (await ApiClient.GetListObjects<ListRecipe>()).OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
        }

        private async Task<List<ListProductMaster>> GetListProductMaster()
        {
            return (await ApiClient.GetListObjects<ListProductMaster>()).OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
        }

        /// <summary>
        /// Merges the general product list with any composition products it lacks, then applies the
        /// same ordering as GetListRecipe.
        /// </summary>
        private async Task<List<ListProduct>> GetListProduct()
        {
            var listProducts = await ApiClient.GetListObjects<ListProduct>();

            var loadedProductIds = listProducts.Select(x => x.Id).ToHashSet();
            // Except also removes duplicate ids, so each missing product is requested once. The
            // query is lazy and is enumerated by both Any and the request argument.
            var missingProductIds = _productMaterialIds.Except(loadedProductIds);
            if (missingProductIds.Any())
            {
                // Fetches by id the products referenced by the selected recipes but absent from
                // the general list, so the product id filter can still match them.
                var missingProducts = (await ExecuteFunction(ApiFunction.GetListProductsById, new Product(),
                        new FunctionArgument().WithJsonObject(missingProductIds)))
                    .Result.Json.FromJson<List<ListProduct>>();
                listProducts.AddRange(missingProducts);
            }
            
            return listProducts.OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
        }
    }
}
