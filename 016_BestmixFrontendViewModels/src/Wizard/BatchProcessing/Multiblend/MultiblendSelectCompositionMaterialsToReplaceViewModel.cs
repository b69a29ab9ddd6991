/*
 * Drives a wizard page where the user lists materials to be replaced across the multiblend recipes
 * chosen earlier, and picks an ingredient to replace each one with. On initialization and on
 * activation it reads the recipe selection from the shared state. From it, it derives the
 * ingredient ids those recipes use and the allowed customer ids, and builds a plus-button flyout
 * whose filter uses them. Picked materials become BatchProcessingChangeCompositionMaterialRow
 * entries in the shared CompositionRows, which the composition grid reads live; the replace-with
 * column and its select-from-list dialog write back through SetReplaceWithMaterial, which keeps
 * the shared MaterialTypedIds in step. HasPendingChanges, kept both locally and in the shared
 * state, tells OnActivated whether to refresh, and EvaluatePage checks the rows and pushes
 * TakeOverAmount into them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    /// <summary>
    /// Composition rows, customer ids, replace-with typed ids and the pending-change flag live in
    /// the RecipeChangeCompositionSharedState passed in, so other wizard pages see what this page
    /// changes.
    /// </summary>
    public class MultiblendSelectCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
    {
        private readonly RecipeMultiblendBatchProcessingWizardHelper _wizardHelper;
        private readonly RecipeChangeCompositionSharedState _sharedState;
        private readonly EntityLockHelper _entityLockHelper;
        /// <summary>
        /// Typed ids of the materials found in the selected recipes' compositions for the current
        /// dimension; recomputed only when the recipe selection differs from _selectedRecipeIds.
        /// </summary>
        private HashSet<NorrorelTypedId> _materialTypedIdsFromRecipesComposition;
        /// <summary>
        /// Distinct ids of the Ingredient entries in _materialTypedIdsFromRecipesComposition, held
        /// as a deferred LINQ query; it stays null until GetPossibleMaterialTypedIds first
        /// recomputes.
        /// </summary>
        private IEnumerable<int> _ingredientMaterialIds;
        /// <summary>
        /// When false, the recipes' compositions are not read, and the plus-button filter does not
        /// restrict ingredients by material id.
        /// </summary>
        private bool _getPossibleMaterialsFromRecipesCompositions;
        /// <summary>
        /// Set by GetPossibleMaterialTypedIds; true when the current recipe selection holds the
        /// same ids as the cached _selectedRecipeIds, which lets
        /// RefreshPlusButtonAndCompositionGridContext keep the existing rows.
        /// </summary>
        private bool _isSelectedRecipesIdsNotChanged;

        /// <summary>
        /// All ingredient list objects loaded for the replace-with lookup grid; reloaded on each
        /// CreateMaterialsGridContexts call.
        /// </summary>
        private IList<ListIngredient> _ingredients;
        /// <summary>
        /// Fixed filter of the replace-with ingredient lookup; the select-from-list command reads
        /// this property when it runs, so it follows the latest assignment.
        /// </summary>
        private NorrorelFilter<ListIngredient> _ingredientFilter
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default TakeOverAmount for new rows; EvaluatePage copies it to every row and to the
        /// shared state when it differs from TakeOverAmountGeneral.
        /// </summary>
        public bool TakeOverAmount
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Composition;

        public Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection CompositionMaterialPlusButton
        {
            get => field;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CompositionContext
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recipe ids the material data was last computed for; it starts empty, so the first
        /// non-empty recipe selection counts as changed.
        /// </summary>
        private List<int> _selectedRecipeIds
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();;
            }
        }

        /// <summary>
        /// Reads through to the shared state, so clearing this list clears the shared list itself.
        /// </summary>
        private List<int> _possibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;

        public MultiblendSelectCompositionMaterialsToReplaceViewModel(
            RecipeMultiblendBatchProcessingWizardHelper wizardHelper,
            RecipeChangeCompositionSharedState sharedState,
            EntityLockHelper entityLockHelper,
            bool getPossibleMaterialsFromRecipesCompositions = true)
        {
            if (sharedState == null) throw new ArgumentNullException();
            _entityLockHelper = entityLockHelper;
            _sharedState = sharedState;
            _wizardHelper = wizardHelper;
            _materialTypedIdsFromRecipesComposition = new HashSet<NorrorelTypedId>();
            _getPossibleMaterialsFromRecipesCompositions = getPossibleMaterialsFromRecipesCompositions;
            _selectedRecipeIds = new List<int>();
            // Rows added before the user touches the option take over amounts;
            // RefreshPlusButtonAndCompositionGridContext resets it to true as well.
            TakeOverAmount = true;
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Materials);
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Material ids must be loaded before CreatePlusButton, because the ingredient filter
            // built there is created from _ingredientMaterialIds.
            if (_getPossibleMaterialsFromRecipesCompositions)
                await GetPossibleMaterialTypedIds();

            // A null button, returned when no flyout is permitted, leaves the menu empty rather
            // than holding a null entry.
            Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
            CompositionMaterialPlusButton = plusButton == null
                ? new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection()
                : new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection { plusButton };
        }

        private Task GetPossibleMaterialTypedIds()
        {
            NorrorelObservableCollection<int> selectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
            // Order-insensitive comparison: equal counts and no current id missing from the cache.
            // Example: current [4, 9] against cached [9, 4] gives counts 2 and 2 and an empty
            // Except, so the flag is true and nothing is reloaded.
            _isSelectedRecipesIdsNotChanged = selectedRecipeIds.Count == _selectedRecipeIds.Count && !selectedRecipeIds.Except(_selectedRecipeIds).Any();
            if (!_isSelectedRecipesIdsNotChanged)
            {
                // Only here are the recipes queried; the ids are filtered by the Ingredient domain
                // type name, so other material types in the compositions do not restrict the
                // flyout.
                _materialTypedIdsFromRecipesComposition = _wizardHelper.GetMaterialsForCurrentDimension(_sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList());
                _ingredientMaterialIds = _materialTypedIdsFromRecipesComposition
                    .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                    .Select(x => x.Id).Distinct();

                // The cache is updated only after a recompute, so it matches the data held in the
                // two fields above.
                _selectedRecipeIds = selectedRecipeIds.ToList();
            }

            // All work here is synchronous; the completed Task only fits the awaiting caller.
            return Task.CompletedTask;
        }

        private Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFlyoutButton CreatePlusButton()
        {
            ISelectModelsFromSearchableFlyoutViewModel[] selectModelsFromSearchableFlyoutViewModels = CreateSearchableMaterialsFlyoutViewModels();
            // With no permitted flyout there is nothing to show, so no button is built.
            if (selectModelsFromSearchableFlyoutViewModels.Length == 0) return null;
            // The label changes with the UseProducts feature; the flyouts passed are the same
            // either way.
            var plusButton = NorrorelPlusButtonBuilder.Create(Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                : BestmixToken.UiLabel_Add_Ingredient_Recipe, selectModelsFromSearchableFlyoutViewModels);
            return plusButton;
        }

        private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
        {
            // Must run before the ingredient view model is built, because GetListFilter reads
            // _possibleCustomerIds while building its customer filter.
            DeterminePossibleCustomerIds();
            // The factory may return null when the user lacks permission; nulls are dropped, so an
            // empty array means no plus button.
            return new List<ISelectModelsFromSearchableFlyoutViewModel>
            {
                CreateSelectIngredientsViewModel()
            }.Where(x => x != null).ToArray();
        }

        private void DeterminePossibleCustomerIds()
        {
            // Every list object in the recipe selection is cast to IHasCustomerId, so one that
            // does not implement it throws InvalidCastException. Example: recipes with customers
            // 3, 3 and 8 give [3, 8].
            _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                .Select(x => ((IHasCustomerId)x).CustomerId)
                .Distinct()
                .ToList();
            // Then -1 is appended once, turning [3, 8] into [3, 8, -1]; if a recipe already
            // carries -1, no second entry is added.
            if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
            {
                _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
            }
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
        {
            // Without the add-ingredient permission no flyout is offered, which leaves the page
            // without a plus button.
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient)) return null;
            ISelectModelsFromSearchableFlyoutViewModel vm =
                SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            // Ingredients must belong to one of the possible customers and, when compositions are
            // read, be among the ingredient ids used in the selected recipes.
            NorrorelFilter<ListIngredient> ingFilter = GetListFilter<ListIngredient>(_ingredientMaterialIds, _getPossibleMaterialsFromRecipesCompositions);
            var enzymeFilter1 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
            var enzymeFilter2 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName,
                NorrorelFilterOperator.NotEqual, BestmixEnzymeType.Phytase.Name);
            // An ingredient passes the enzyme part when it matches the bare EnzymeTypeName filter
            // or its enzyme type is not Phytase; this is then and-combined with the customer and
            // material filter.
            var enzymeFilterCombined = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, enzymeFilter1,
                enzymeFilter2);
            NorrorelFilter<ListIngredient> finalFilter = new(NorrorelBooleanOperator.And, ingFilter,
                enzymeFilterCombined);
            vm.Filter = finalFilter;

            vm.ActOnAsyncNotification = true;
            // Selected entities are routed to PlusButtonEntitiesSelected tagged with the
            // Ingredient type.
            vm.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
            return vm;
        }

        /// <summary>
        /// Builds an And filter of a customer filter over CustomerId and _possibleCustomerIds, plus
        /// either an Id filter over materialIds or a default-constructed filter when
        /// isFilterByMaterialIds is false. DeterminePossibleCustomerIds has to run first, otherwise
        /// the shared customer list may be stale or unset.
        /// </summary>
        private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds, bool isFilterByMaterialIds) where T : IListObject, IHasCustomerId
        {
            var customerFilter = new NorrorelFilter<T>(x => ((IHasCustomerId)x).CustomerId, _possibleCustomerIds, false);
            NorrorelFilter<T> materialFilter = isFilterByMaterialIds ? new NorrorelFilter<T>(x => x.Id, materialIds, true) : new NorrorelFilter<T>();

            return new NorrorelFilter<T>(NorrorelBooleanOperator.And,
                customerFilter,
                materialFilter);
        }

        /// <summary>
        /// Puts recipes whose CustomerId is not -1 first, since OrderByDescending on a bool places
        /// true before false, then sorts by site description and code.
        /// </summary>
        private async Task<List<ListRecipe>> GetListRecipe() => (await ApiClient.GetListObjects<ListRecipe>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(r => r.Code).ToList();

        /// <summary>
        /// Same ordering as GetListRecipe, applied to product masters.
        /// </summary>
        private async Task<List<ListProductMaster>> GetListProductMaster() => (await ApiClient.GetListObjects<ListProductMaster>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(r => r.Code).ToList();


        /// <summary>
        /// Entry point for flyout selections. Recipes are locked for batch processing before being
        /// added, and a CancelCurrentAction result returns with nothing added. Product masters are
        /// swapped for their active product ids and added with the Product type; an empty answer
        /// adds nothing.
        /// </summary>
        private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
        {
            List<int> materialIds = args.Entities.Select(x => x.Id).ToList();

            if (materialType.Name == BestmixDomainType.Recipe.Name)
            {
                List<NorrorelTypedId> entityIds = args.Entities.Select(x => x.GetTypedId()).ToList();
                EntityLockActionType lockActionType = EntityLockActionType.BatchProcessing;
                bool showMdcInCaseOfErrors = true;
                // The lock helper may show its own dialog on errors, since showMdcInCaseOfErrors
                // is true.
                if (await _entityLockHelper.AddLocksToGroupOrShowMdc(lockActionType, entityIds, this,
                        showMdcInCaseOfErrors) == LockResult.CancelCurrentAction)
                    return;
            }

            if (materialType.Name == BestmixDomainType.ProductMaster.Name)
            {
                List<int> activeProductIds = await DetermineActiveProductByProductMaster(materialIds);
                if (activeProductIds.IsNullOrEmpty()) return;
                materialIds = activeProductIds;
                materialType = BestmixDomainType.Product;
            }

            AddMaterialsToCompositionRows(materialIds, materialType.Name);
        }

        /// <summary>
        /// Each id becomes a row unless a row with the same material typed id exists; each
        /// duplicate raises its own warning box. Example: ids [5, 7] with 5 already present shows
        /// one warning and adds only a row for 7. The pending flag is set afterwards even if every
        /// id was a duplicate.
        /// </summary>
        private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
        {
            foreach (int materialId in materialIds)
            {
                NorrorelTypedId materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
                if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
                {
                    // New rows default to replacement by an ingredient and copy the page's current
                    // TakeOverAmount.
                    _sharedState.CompositionRows.Add(new BatchProcessingChangeCompositionMaterialRow
                    {
                        MaterialId = materialId,
                        MaterialTypeName = materialTypeName,
                        ReplaceByTypeName = BestmixDomainType.Ingredient.Name,
                        TakeOverAmount = TakeOverAmount,
                    });
                }
                else
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplace_Message,
                        NorrorelTranslateToken.NullToken, buttons: Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok, image: Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning, defaultButton: Norrorel.Framework.Frontend.Enums.MsgBoxResult.Ok);
                }
            }

            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }

        /// <summary>
        /// Builds the composition grid: code with the row image, description, hidden extended
        /// description, customer, a read-only Replace by column and the Replace with lookup.
        /// </summary>
        private async Task<NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>> CreateCompositionGridContext()
        {
            var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
                .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
                ;
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
                .WithIsVisible(false);

            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            List<NorrorelDomainType> replaceOptions = new()
            {
                BestmixDomainType.Ingredient
            };
            // The only option offered is Ingredient, and the column is set to not editable.
            ctx
                .AddFieldEnumLookup(BestmixToken.Field_ReplaceBy, x => x.ReplaceByType, replaceOptions,
                    SelectedReplaceBy, false).WithIsEditable(false);

            // The lookup picks the grid context from this dictionary by the row's ReplaceByType,
            // and writes picks through SetReplaceWithMaterial.
            Dictionary<NorrorelDomainType, INorrorelGridContext> replaceByGridContexts = await CreateMaterialsGridContexts();
            ctx.AddFieldLookupMultiEntities(this, BestmixToken.Field_ReplaceWith, x => x.ReplaceWithMaterial, x => x.ReplaceByType,
                    replaceByGridContexts, SetReplaceWithMaterial)
                .WithShowClearButton(true).WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionReplaceWithCodeDecorator).ShowSelectFromList = true;

            // The grid reads the shared CompositionRows through this delegate, so rows added or
            // removed elsewhere appear without a new context.
            ctx.DynamicItems = () => _sharedState.CompositionRows;
            // Remove is also bound to the Delete key; it reads CompositionContext's selection when
            // executed, not when the menu is built.
            ctx.ContextMenuItems = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection
            {
                new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                    CommandBuilder.Create(_ =>
                        RemoveMaterials(CompositionContext?.SelectedItems), null, Key.Delete))
            };
            
            return ctx;
        }

        /// <summary>
        /// Loads all ingredients and builds the replace-with lookup context, whose empty state
        /// depends on the user's permission to create ingredients.
        /// </summary>
        private async Task<Dictionary<NorrorelDomainType, INorrorelGridContext>> CreateMaterialsGridContexts()
        {
            _ingredients = await ApiClient.GetListObjects<ListIngredient>();
            var ingredientsCtx = GridContextBuilder.CreateLookupEditContext(_ingredients).WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
                    NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2,
                        gridFiltersActive,
                        Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
                            Norrorel.Framework.Enums.EntityPermission.Create))));


            NorrorelFilter<ListIngredient> enzymeFilter1 = new (x => x.EnzymeTypeName);
            NorrorelFilter<ListIngredient> enzymeFilter2 = new (x => x.EnzymeTypeName,
                 NorrorelFilterOperator.NotEqual, BestmixEnzymeType.Phytase.Name);
            NorrorelFilter<ListIngredient> enzymeFilterCombined = new (NorrorelBooleanOperator.Or, enzymeFilter1,
                    enzymeFilter2);
            // Unlike the plus-button filter, the material-id part is off here, so any ingredient
            // of an allowed customer that passes the enzyme and site filters can be chosen as a
            // replacement.
            _ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And,
                GetListFilter<ListIngredient>(_ingredientMaterialIds, false), enzymeFilterCombined,
                FilterHelper.GetIngredientSiteFilters<ListIngredient>());
            ingredientsCtx.FixedFilter = _ingredientFilter;
            ingredientsCtx.SelectFromListCommand = CommandBuilder.CreateAsync(async arg =>
                await SelectFromListCommand(arg, _ingredientFilter));
            return new Dictionary<NorrorelDomainType, INorrorelGridContext>
            {
                { BestmixDomainType.Ingredient, ingredientsCtx }
            };
        }

        /// <summary>
        /// Lets the user pick a replacement from a list dialog. The argument must be a composition
        /// row, otherwise nothing happens; saved list selections are limited to those whose domain
        /// object type is T. A cancelled dialog or a selected item that is not an IListObject
        /// changes nothing.
        /// </summary>
        private async Task SelectFromListCommand<T>(object batchProcessingChangeCompositionMaterialRow,
            NorrorelFilter<T> filter) where T : class, IListObject
        {
            if (batchProcessingChangeCompositionMaterialRow is not BatchProcessingChangeCompositionMaterialRow rowEntity)
                return;

            var listSelections = (await ApiClient.GetListObjects<ListSelection>()).Where(x => x.DomainType.DomainObjectType == typeof(T));
            var dlg = new SelectFromListDialogViewModel<T>(false, filter, () => null, listSelections, null, null);
            if (await DialogProvider.ShowDialog(dlg, this))
            {
                if (dlg.SelectedItem is not IListObject material) return;
                await SetReplaceWithMaterial(rowEntity, material);
                // Focus is reset after the pick has been written.
                UiThreadInvoker.FocusResetter.SetFocus(null);
            }
        }

        /// <summary>
        /// Changing the type clears the chosen replacement, since it was picked for the previous
        /// type.
        /// </summary>
        private async Task SelectedReplaceBy(BatchProcessingChangeCompositionMaterialRow row, NorrorelDomainType domainType)
        {
            await Task.CompletedTask;
            row.ReplaceByTypeName = domainType.Name;
            row.ReplaceWithMaterialId = null;
        }

        /// <summary>
        /// Marks changes pending even when clearing. For a material, the row's entry is first
        /// removed from the shared MaterialTypedIds, then the new id and type are written and
        /// registered again. For the ActiveProduct type the picked id is treated as a product
        /// master: the first active product id goes into ReplaceWithProductId and the type is
        /// recorded as ProductMaster; no active product clears the row instead.
        /// </summary>
        private async Task SetReplaceWithMaterial(BatchProcessingChangeCompositionMaterialRow row, IListObject material)
        {
            _sharedState.HasPendingChanges =HasPendingChanges = true;
            if (material != null)
            {
                var materialId = material.Id;
                string replaceByTypeName = row.ReplaceByTypeName;
                var selection = new NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> { row };
                // Runs before the row's replace-with fields are overwritten, so the entry removed
                // is the one from the previous pick.
                RemoveFromMaterialTypedIds(selection);

                if (replaceByTypeName == BestmixDomainType.ActiveProduct.Name)
                {
                    List<int> activeProductIds = await DetermineActiveProductByProductMaster(new List<int> { materialId });
                    if (activeProductIds.IsNullOrEmpty())
                    {
                        ClearReplaceWithValue(row);
                        return;
                    }
                    row.ReplaceWithProductId = activeProductIds.First();
                    replaceByTypeName = BestmixDomainType.ProductMaster.Name;
                }

                // Id and type are written before AddMaterialsToMaterialTypedIds, which builds the
                // typed id from the row's replace-with fields.
                row.ReplaceWithMaterialId = materialId;
                row.ReplaceByMaterialTypeName = replaceByTypeName;
                AddMaterialsToMaterialTypedIds(new List<BatchProcessingChangeCompositionMaterialRow>{row});
            }
            else
            {
                ClearReplaceWithValue(row);
            }
        }

        /// <summary>
        /// Resets all three replace-with fields, including the product id set on the ActiveProduct
        /// path.
        /// </summary>
        private static void ClearReplaceWithValue(BatchProcessingChangeCompositionMaterialRow row)
        {
            row.ReplaceByMaterialTypeName = null;
            row.ReplaceWithMaterialId = null;
            row.ReplaceWithProductId = null;
        }

        /// <summary>
        /// Asks the server for active product ids of the given product masters: the ids and the
        /// ProductMaster type name go in a function argument, a new Product is passed as the target
        /// object, and the JSON result is read back as a list of ints.
        /// </summary>
        private async Task<List<int>> DetermineActiveProductByProductMaster(List<int> productMasterIds)
        {
            var functionArgument = new FunctionArgument()
                .WithIntList(productMasterIds).WithString(BestmixDomainType.ProductMaster.Name);
            var result = await ExecuteFunction(ApiFunction.GetActiveProductIdsToAddToComposition,
                new Product(), functionArgument);
            return result.Result.Json.FromJson<List<int>>();
        }

        /// <summary>
        /// Shows the row's image as an icon on the code cell; with no image the decoration stays
        /// empty.
        /// </summary>
        private NorrorelGridCellDecoration CompositionCodeDecorator(
            RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
            BatchProcessingChangeCompositionMaterialRow rowEntity = compositionRow.CurrentRow;
            if (rowEntity.Image != null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(rowEntity.Image));
            }

            return decoration;
        }

        /// <summary>
        /// Same as CompositionCodeDecorator, but for the replace-with cell and ReplaceWithImage.
        /// </summary>
        private NorrorelGridCellDecoration CompositionReplaceWithCodeDecorator(
            RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
            BatchProcessingChangeCompositionMaterialRow rowEntity = compositionRow.CurrentRow;
            if (rowEntity.ReplaceWithImage != null)
            {
                decoration.Icons.Add(new NorrorelGridIcon(rowEntity.ReplaceWithImage));
            }

            return decoration;
        }
        /// <summary>
        /// An empty selection asks nothing; otherwise only an OK answer removes anything. Shared
        /// typed ids are removed before the rows, then the grid selection is cleared and changes
        /// are marked pending.
        /// </summary>
        private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
        {
            if (selection.Any())
            {
                if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                        BestmixToken.MsgBox_RemoveMaterialsTitle,
                        Norrorel.Framework.Frontend.Enums.MsgBoxButton.OkCancel, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question,
                        false, defaultButton: Norrorel.Framework.Frontend.Enums.MsgBoxResult.Ok) == true)
                {
                    RemoveFromMaterialTypedIds(selection);
                    _sharedState.CompositionRows.RemoveRange(selection);
                    CompositionContext?.SelectedItems.Clear();
                    _sharedState.HasPendingChanges = HasPendingChanges = true;
                }
            }
        }

        private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
        {
            foreach (BatchProcessingChangeCompositionMaterialRow selectedMaterialRow in selection)
            {
                _sharedState.MaterialTypedIds.Remove(selectedMaterialRow.ReplaceWithMaterialTypedId);
            }
        }

        /// <summary>
        /// Adds each row's replace-with typed id to the shared MaterialTypedIds unless an equal one
        /// is present, so repeated picks create no duplicates.
        /// </summary>
        private void AddMaterialsToMaterialTypedIds(List<BatchProcessingChangeCompositionMaterialRow> selections)
        {
            foreach (BatchProcessingChangeCompositionMaterialRow selectedMaterialRow in selections)
            {
                var replaceWithMaterialTypedId =
                    NorrorelTypedId.Create(selectedMaterialRow.ReplaceByMaterialType, selectedMaterialRow.ReplaceWithMaterialId);
                if (!_sharedState.MaterialTypedIds.Any(x => x == replaceWithMaterialTypedId))
                {
                    _sharedState.MaterialTypedIds.Add(replaceWithMaterialTypedId);
                }
            }
        }

        /// <summary>
        /// The grid context is rebuilt on every activation, which also reloads the ingredient list.
        /// If this page or another left changes pending, the plus button and material data are
        /// refreshed; both flags are then reset, so later activations refresh only after new
        /// changes.
        /// </summary>
        public override async Task OnActivated()
        {
            CompositionContext = await CreateCompositionGridContext();
            if (HasPendingChanges || _sharedState.HasPendingChanges)
            {
                RefreshPlusButtonAndCompositionGridContext();
            }

            _sharedState.HasPendingChanges = HasPendingChanges = false;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the shared customer list comes first; CreatePlusButton then assigns a new one
        /// from the current selection. When the recipe selection changed, the existing rows are
        /// dropped; otherwise they are kept.
        /// </summary>
        private void RefreshPlusButtonAndCompositionGridContext()
        {
            _possibleCustomerIds.Clear();
            TakeOverAmount = true;
            if (_getPossibleMaterialsFromRecipesCompositions)
            {
                GetPossibleMaterialTypedIds();
            }

            if (!_isSelectedRecipesIdsNotChanged)
            {
                _sharedState.CompositionRows.Clear();
            }

            Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
            CompositionMaterialPlusButton = plusButton == null
                ? new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection()
                : new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection { plusButton };
        }

        /// <summary>
        /// Collects all errors rather than stopping at the first, and returns true only if none
        /// were added.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            Errors.Clear();
            if (!_sharedState.CompositionRows.Any())
            {
                Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
            }

            // Every row needs a replacement material before the page can pass.
            if (_sharedState.CompositionRows.Any((x => !x.ReplaceWithMaterialId.HasValue)))
            {
                Errors.Add(BestmixToken.UILabel_NeedsToFillInReplaceWithMaterials);
            }

            // A material may not appear both as one row's material and as any row's replacement,
            // and each row is checked against itself too. Example: rows 5→7 and 7→9 fail, as does
            // 5→5; one error is added and the loop stops.
            foreach (BatchProcessingChangeCompositionMaterialRow compositionRow in _sharedState.CompositionRows)
            {
                if (_sharedState.CompositionRows.Any(x => x.MaterialTypedId == compositionRow.ReplaceWithMaterialTypedId) 
                    || _sharedState.CompositionRows.Any(x => x.ReplaceWithMaterialTypedId == compositionRow.MaterialTypedId))
                {
                    Errors.Add(BestmixToken.UILabel_AllMaterialsAndReplaceWithMaterialsHaveToBeUnique);
                    break;
                }
            }

            // Runs even when errors were found: a changed TakeOverAmount is copied to the shared
            // state and to every row, and changes are marked pending.
            if (_sharedState.TakeOverAmountGeneral != TakeOverAmount)
            {
                _sharedState.TakeOverAmountGeneral = TakeOverAmount;
                _sharedState.HasPendingChanges = HasPendingChanges = true;
                foreach (BatchProcessingChangeCompositionMaterialRow batchProcessingChangeCompositionMaterialRow in _sharedState.CompositionRows)
                {
                    batchProcessingChangeCompositionMaterialRow.TakeOverAmount = TakeOverAmount;
                }
            }

            await Task.CompletedTask;
            return !Errors.Any();
        }
    }
}
