/*
 * Adds the materials a user picks to the shared wizard state and builds the lookup grids used to
 * choose each material's replacement. PlusButtonEntitiesSelected locks picked recipes first and
 * turns picked product masters into active products. It then records the typed ids in
 * _sharedState.MaterialTypedIds and creates rows in _sharedState.CompositionRows, marking the page
 * and the shared state as changed. CreateMaterialsGridContexts loads the ingredient, product
 * master and recipe lists and returns one filtered grid context per domain type. The product types
 * get a grid only when the UseProducts feature is on. Each grid's select-from-list command runs
 * SelectFromListCommand, which opens a filtered dialog and passes the chosen item to
 * SetReplaceWithMaterial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using System.Windows.Threading;
using Norrorel.Framework.Frontend.Enums;
using DynamicQueries = Norrorel.Framework.DynamicQueries;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
    public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
    {
        #region Private methods

        /// <summary>
        /// Handles entities picked with a plus button. materialType chooses the path: recipes must
        /// pass the lock step, product masters are expanded into active products, and every other
        /// type is added as picked.
        /// </summary>
        private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
        {
            // This is taken before materialType can be reassigned. In the product master branch it
            // is replaced by the active product ids.
            var materialIds = args.Entities.Select(x => x.Id).ToList();

            // If Recipe was selected => lock recipe and dimensions
            if (materialType.Name == BestmixDomainType.Recipe.Name)
            {
                // Find out which dimensions need to be checked for existing locks later on
                var typedIdsToCheckForLocks = args.Entities.Select(x => x.GetTypedId()).ToList();
                // This is awaited before the lock call below, and both calls use the same typed id
                // list.
                await _entityLockHelper.HydrateRecipeDimensionsToLockForBatch(typedIdsToCheckForLocks);

                // Only CancelCurrentAction stops the add. Any other result lets the recipes go on
                // to the else branch, where they are stored under the Recipe type name.
                var result = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.BatchProcessing, typedIdsToCheckForLocks, this, true);
                if (result == LockResult.CancelCurrentAction)
                {
                    // Returning here leaves MaterialTypedIds and CompositionRows untouched, so a
                    // cancelled lock adds nothing.
                    return;
                }
            }

            // If ProductMaster was selected => try determine active product
            if (materialType.Name == BestmixDomainType.ProductMaster.Name)
            {
                // A null or empty result, checked below, ends the method before any state changes.
                var activeProductIds = await DetermineActiveProductByProductMaster(materialIds);

                // Handle left or cancel at product selection dialog
                if (activeProductIds.IsNullOrEmpty())
                {
                    // No product materials were added yet! Escape
                    return;
                }

                // => Replace productMaster selections by products from active products
                materialIds = activeProductIds;
                // From here on, the composition rows use the Product type, while MaterialTypedIds
                // still gets the original ProductMaster ids just below.
                materialType = BestmixDomainType.Product;

                // => Add product masters to the typedId collection so they are updated on backend
                // If user adds a product as well, their is logic in BatchProcessingChangeCompositionService to make sure products are not doubled
                AddMaterialsToMaterialTypedIds(
                    [.. args.Entities.Select(x => x.Id)],
                    BestmixDomainType.ProductMaster.Name);

                // Passing true flags each new row as standing for the product master's active
                // product.
                AddMaterialsToCompositionRows(materialIds, materialType.Name, true);
            }
            else
            {
                // In this branch these ids are the same as materialIds, so both collections get
                // the picked entities under the picked type name.
                AddMaterialsToMaterialTypedIds([.. args.Entities.Select(x => x.Id)], materialType.Name);

                AddMaterialsToCompositionRows(materialIds, materialType.Name, false);
            }
        }

        /// <summary>
        /// Appends one typed id per input id, keeping input order. Each candidate is checked
        /// against the list as it grows, so repeats inside the input are skipped as well as ones
        /// already stored. Matching uses NorrorelTypedId's == operator.
        /// </summary>
        private void AddMaterialsToMaterialTypedIds(List<int> materialIds, string materialTypeName)
        {
            foreach (var materialId in materialIds)
            {
                // The typed id combines the type name and the number, so the same number under two
                // type names gives two typed ids.
                var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);

                // Skip if already contained
                if (_sharedState.MaterialTypedIds.Any(x => x == materialTypedId))
                {
                    continue;
                }

                _sharedState.MaterialTypedIds.Add(materialTypedId);
            }
        }

        /// <summary>
        /// Creates one row per id whose typed id is not yet in CompositionRows. HasPendingChanges
        /// is set after the loop even when the list is empty or every id was a duplicate.
        /// </summary>
        private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName, bool asActiveProduct)
        {
            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);

                // Skip if already contained
                if (_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
                {
                    // This is shown once for each duplicate id, so three duplicates show three
                    // message boxes. The duplicate then gets no row.
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplace_Message, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Hint);
                    continue;
                }

                // A new row starts with an empty composition value and a constraint with Use set
                // to true. Its replacement type comes from permissions. Its composition is
                // read-only unless ActionName is a replace-on-top or replace-as-part action.
                var row = new BatchProcessingChangeCompositionMaterialRow
                {
                    MaterialId = materialId,
                    MaterialTypeName = materialTypeName,
                    ReplaceByTypeName = GetDefaultReplaceByTypeName(),
                    MaterialAsActiveProduct = asActiveProduct,
                    CompositionValue = new BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue(),
                    MaterialConstraint = new BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint { Use = true },
                    IsReadOnlyComposition = !BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(ActionName),
                    IsQuantityCheckedInTemplate = _isQuantityColumnVisible,
                };
                _sharedState.CompositionRows.Add(row);
                // This is raised after each added row so the bound enabled state is read again
                // against the changed collection.
                NotifyOfPropertyChange(() => IsReplaceDeclarationActionEnabled);
            }

            // The chained assignment sets the flag on both the shared state and this page.
            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }

        /// <summary>
        /// Returns the first replacement type the user may add, checked in this order: Ingredient,
        /// Recipe, ActiveProduct, Product. The two product types also need the UseProducts feature.
        /// For example, a user without the add-ingredient permission but with add-recipe gets
        /// Recipe.
        /// </summary>
        private string GetDefaultReplaceByTypeName()
        {
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient, false))
            {
                return BestmixDomainType.Ingredient.Name;
            }
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe, false))
            {
                return BestmixDomainType.Recipe.Name;
            }
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct, false))
            {
                return BestmixDomainType.ActiveProduct.Name;
            }
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct, false))
            {
                return BestmixDomainType.Product.Name;
            }

            // Should not be needed this way, but compiler warns so returning ingredient
            return BestmixDomainType.Ingredient.Name;
        }

        /// <summary>
        /// The result always holds Ingredient and Recipe, and also ActiveProduct and Product when
        /// UseProducts is on. Both product grids are built over the product master list and share
        /// one filter object.
        /// </summary>
        private async Task<Dictionary<NorrorelDomainType,INorrorelGridContext>> CreateMaterialsGridContexts()
        {
            // The three lists are awaited one after another. The product master list is loaded
            // even when UseProducts is off and it goes unused.
            var ingredients = await ApiClient.GetListObjects<ListIngredient>(null);
            var productMasters = await ApiClient.GetListObjects<ListProductMaster>(null);
            var recipes = await ApiClient.GetListObjects<ListRecipe>(null);

            #region Ingredient grid context
            var ingredientGridContext = GridContextBuilder.CreateLookupEditContext(ingredients)
                .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    // The empty-state callback gets whether the user may update ingredients.
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, Norrorel.Framework.Enums.EntityPermission.Update));
                }, EEmptyStatesViewSize.Normal));

            var enzymeTypeFilter = new DynamicQueries.NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
            var phytaseEnzymeFilter = new DynamicQueries.NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, DynamicQueries.NorrorelFilterOperator.NotEqual, BestmixEnzymeType.Phytase.Name);
            //(EnzymeTypeName null or not Phytase)
            var nonPhytaseEnzymesFilter = new DynamicQueries.NorrorelFilter<ListIngredient>(DynamicQueries.NorrorelBooleanOperator.Or, [enzymeTypeFilter, phytaseEnzymeFilter]);

            // This is stored on the instance. A row must satisfy all three parts: the list filter
            // built from _ingredientMaterialIds, the non-phytase condition and the ingredient site
            // filters.
            IngredientFilter = new DynamicQueries.NorrorelFilter<ListIngredient>(DynamicQueries.NorrorelBooleanOperator.And,
            [
                GetListFilter<ListIngredient>(_ingredientMaterialIds, true),
                nonPhytaseEnzymesFilter,
                FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
            ]);

            // The grid gets the filter object assigned just above.
            ingredientGridContext.FixedFilter = IngredientFilter;
            // The lambda reads the IngredientFilter property each time it runs. A later
            // reassignment would change the dialog's filter but not the FixedFilter already set on
            // the grid.
            ingredientGridContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
                    await this.SelectFromListCommand(arg, IngredientFilter)
            );
            #endregion

            #region Recipe grid context
            // The recipe grid uses the recipe update permission for its empty state.
            var recipeGridContext = GridContextBuilder.CreateLookupEditContext(recipes)
                .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                {
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, Norrorel.Framework.Enums.EntityPermission.Update));
                }, EEmptyStatesViewSize.Normal));

            //Fill Material Filter to make sure no removed materials are shown
            var recipeFilter = GetListFilter<ListRecipe>(_recipeMaterialIds, true);

            // This captures the local recipeFilter, so the dialog and the grid's FixedFilter use
            // the same object.
            recipeGridContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
                    await SelectFromListCommand(arg, recipeFilter)
            );

            recipeGridContext.FixedFilter = recipeFilter;
            #endregion

            // Ingredient and Recipe are added every time. The product entries are added below only
            // when the feature is on.
            var materialsGridContext = new Dictionary<NorrorelDomainType, INorrorelGridContext>
            {
                { BestmixDomainType.Ingredient, ingredientGridContext },
                { BestmixDomainType.Recipe, recipeGridContext }
            };

            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                #region ProductMaster grid context
                // One filter object is shared by the ActiveProduct and Product grids, both for
                // their fixed filters and for their dialogs.
                var productMasterFilter = GetListFilter<ListProductMaster>(_productMasterMaterialIds, true);

                #region ActiveProduct grid context
                // The ActiveProduct grid lists product masters rather than products.
                var activeProdctGridContext = GridContextBuilder.CreateLookupEditContext(productMasters)
                    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                    {
                        // The empty state checks the Product update permission, the same as the
                        // Product grid.
                        NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, Norrorel.Framework.Enums.EntityPermission.Update));
                    }, EEmptyStatesViewSize.Normal));
                activeProdctGridContext.FixedFilter = productMasterFilter;

                activeProdctGridContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
                        await SelectFromListCommand(arg, productMasterFilter)
                );

                materialsGridContext.Add(BestmixDomainType.ActiveProduct, activeProdctGridContext);
                #endregion

                // This is built the same way as the ActiveProduct grid, from the same list with
                // the same filter. It differs only by its dictionary key.
                var productGridContext = GridContextBuilder.CreateLookupEditContext(productMasters)
                    .WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                    {
                        NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, Norrorel.Framework.Enums.EntityPermission.Update));
                    }, EEmptyStatesViewSize.Normal));
                productGridContext.FixedFilter = productMasterFilter;

                productGridContext.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
                        await SelectFromListCommand(arg, productMasterFilter)
                );

                // The Product key is added after ActiveProduct.
                materialsGridContext.Add(BestmixDomainType.Product, productGridContext);
                #endregion
            }

            return materialsGridContext;
        }

        /// <summary>
        /// The row arrives as an object because it comes from a command argument. Anything that is
        /// not a BatchProcessingChangeCompositionMaterialRow makes the method return without doing
        /// anything.
        /// </summary>
        private async Task SelectFromListCommand<T>(object batchProcessingChangeCompositionMaterialRow, DynamicQueries.NorrorelFilter<T> filter) where T : class, IListObject
        {
            if (batchProcessingChangeCompositionMaterialRow is not BatchProcessingChangeCompositionMaterialRow rowEntity) return;

            // Get Task to await lists
            var selections = (await ApiClient.GetListObjects<ListSelection>(null)).Where(x => x.DomainType.DomainObjectType == typeof(T));
            // Selections and query definitions are fetched in full and then narrowed on the client
            // to those whose domain object type is T.
            var queryDefinitions = (await ApiClient.GetListObjects<ListQueryDefinition>(null)).Where(x => x.DomainType.DomainObjectType == typeof(T));
            // Only this helper's QueryExecutor is handed to the dialog.
            var qrySelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

            // Dialog
            var dlg = new SelectFromListDialogViewModel<T>(false, filter, () => null, selections, queryDefinitions, qrySelectionHelper.QueryExecutor);

            // Dialog MUST be shown via dispatcher because recipeDetailsView and drugDetailsView are shown from a thread other than the creatin thread!!
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                // If ShowDialog returns false, the row stays unchanged.
                if (await DialogProvider.ShowDialog(dlg, this))
                {
                    var selectedListObject = dlg.SelectedItem;
                    // A confirmed dialog with no selected item also leaves the row unchanged.
                    if (selectedListObject == null)
                        return;

                    // Create actual entity
                    await SetReplaceWithMaterial(rowEntity, selectedListObject);

                    // Focus is cleared only after the replacement material has been set on the
                    // row.
                    UiThreadInvoker.FocusResetter.SetFocus(null);
                }
            });
        }
        #endregion
    }
}
