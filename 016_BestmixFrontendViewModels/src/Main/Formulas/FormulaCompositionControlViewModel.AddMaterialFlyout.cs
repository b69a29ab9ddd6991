/*
 * Builds the composition toolbar for a formula editor and handles materials picked from the
 * add-material flyouts. BuildCompositionFormContexts chooses which add button to show from how the
 * formula was opened and whether it is a concentrate. It then creates or reuses the filter
 * dropdown, applies the stored material-view and availability filters, and adds the filter and
 * actions buttons. Selection handlers check the picked recipes or product masters against the
 * current composition. Accepted ids go into the shared _materialsToAdd list, and
 * ProcessMaterialsToAdd drains that list, with each run waiting for the previous one to finish.
 */
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Business;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Formulas;
using static Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel,
    IHasEntity, IHandle<SwingConstraintsChanged>, IHandle<SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    private async Task BuildCompositionFormContexts()
    {
        var compositionButtons = new NorrorelMenuItemCollection();
        // Formulas opened from a project usage, a product, or sub-recipe creation or merging get
        // no add button at all, though they still get the filter and actions buttons below.
        if (_formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.UsageInProject, FormulaOpenedFrom.Product, FormulaOpenedFrom.CreateSubRecipe, FormulaOpenedFrom.MergeSubRecipe))
        {
            var useProducts = Permissions.HasFeature((NorrorelFeature)BestmixFeature.UseProducts);
            var openedFromCreateProduct = _formulaOpenedFrom == FormulaOpenedFrom.CreateProduct;
            // A sub-product opened while creating a product is in post-processing, and no material
            // flyouts are built for it.
            var isPostProcessingSubProduct = openedFromCreateProduct && Formula is Product p && p.IsSubProduct;
            ISelectModelsFromSearchableFlyoutViewModel[] itemViewModels = null;
            if (!isPostProcessingSubProduct)
            {
                itemViewModels = await CreateSearchableMaterialsFlyoutViewModels(openedFromCreateProduct);
            }

            // Since isPostProcessingSubProduct already requires openedFromCreateProduct, this
            // branch covers post-processing sub-products and multiblend sub-recipes, and both show
            // no add button.
            if (openedFromCreateProduct && isPostProcessingSubProduct || _formulaOpenedFrom == FormulaOpenedFrom.Multiblend_SubRecipe)
            {
                _addMaterialButton = null;
            }
            else if (openedFromCreateProduct && !isPostProcessingSubProduct)
            {
                // When creating a product, the add button opens the extra-ingredients dialog
                // instead of a material flyout, and only with the add-ingredient function
                // permission.
                if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient))
                {
                    compositionButtons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Add_Ingredient, NorrorelImage.Plus, CommandBuilder.CreateAsync(ShowExtraIngredientsDialog), () => true));
                }
            }
            else if (!_isConcentrate && itemViewModels != null && itemViewModels.Length > 0)
            {
                // The tooltip mentions active products only when the UseProducts feature is on.
                var tooltip = useProducts
                    ? (NorrorelTranslateToken)BestmixToken.Tooltip_Add_Ingredient_Recipe_ActiveProduct_Insert
                    : BestmixToken.Tooltip_Add_Ingredient_Recipe_Insert;
                _addMaterialButton = NorrorelPlusButtonBuilder.Create(tooltip, itemViewModels);
            }
            else if (_isConcentrate && itemViewModels != null && itemViewModels.Length > 0)
            {
                // Concentrates use a tabbed flyout bound to Shift+Insert, and the first view
                // model's ExtraCommand is passed to it as the flyout's extra command.
                var shiftInsertKeyGesture = new KeyGesture(Key.Insert, ModifierKeys.Shift);
                var tooltip = useProducts
                    ? (NorrorelTranslateToken)BestmixToken.Tooltip_Add_Ingredient_Recipe_ActiveProduct_ShiftInsert
                    : BestmixToken.Tooltip_Add_Ingredient_Recipe_ShiftInsert;
                _addMaterialButton = NorrorelPlusButtonBuilder.CreateTabbedFlyout(shiftInsertKeyGesture, tooltip, itemViewModels, itemViewModels[0].ExtraCommand);
            }

            // Any branch that leaves _addMaterialButton null adds no add button to the toolbar.
            if (_addMaterialButton != null)
            {
                compositionButtons.Add(_addMaterialButton);
            }
        }

        // The filter context must exist before ApplyFiltering, because the edit handlers read its
        // SelectedFilterValues by token.
        await CreateCompositionFilterContext();
        await ApplyFiltering();

        var filterButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext);
        // Notifies the filter context once after the new filter button wraps it, so the dropdown
        // reflects the preselected values.
        filterButton.Filtercontext.FilterEdited();
        compositionButtons.Add(filterButton);
        // The actions button has no command and only shows the composition context menu items, or
        // none if CompositionContext is null.
        compositionButtons.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true)
        {
            Items = CompositionContext?.ContextMenuItems
        });
        CompositionButtons = compositionButtons;
    }

    /// <summary>
    /// Replays the current view and availability names through the edit handlers. The names match
    /// the stored ones, so the change branches are skipped and only the user setting and
    /// ApplyCompositionFilters run, and only once Initialized is true.
    /// </summary>
    private async Task ApplyFiltering()
    {
        await OnMaterialViewFilterFieldEdited(new FilterArgs(MaterialViewName));
        await OnAvailabilityFilterFieldEdited(new FilterArgs(MaterialAvailabilityName));
    }

    private async Task ShowExtraIngredientsDialog()
    {
        // The formula is passed as a Product, so a formula that is not a Product arrives as null.
        var arg = new ExtraIngredientsViewModel<TFormula>(Formula as Product, GetDefaultConstraintTypeName(), this);
        await DialogProvider.ShowDialog(arg, this);
    }

    private Task CreateCompositionFilterContext()
    {
        // The existing context is reused across rebuilds, so the user's selected filter values
        // carry over.
        CompositionFilterDropdownContext ??= CreateFilterContext();
        return Task.CompletedTask;

        NorrorelFilterDropdownContext CreateFilterContext()
        {
            var compositionFilterDropdownContext = new NorrorelFilterDropdownContext();
            // Each group is an OR check-field filter, preselected with the current name and wired
            // to its edit handler.
            compositionFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixRecipeFilterMaterials.GetAll(),
                BestmixRecipeFilterMaterials.GetByName(MaterialViewName),
                BestmixToken.UiLabel_FormulaMaterialView, OnMaterialViewFilterFieldEdited);
            compositionFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixFormulaViewAvailability.GetAll(),
                BestmixFormulaViewAvailability.GetByName(MaterialAvailabilityName),
                BestmixToken.UiLabel_FormulaAvailabilityView, OnAvailabilityFilterFieldEdited);
            // Both groups default to All, which the dropdown treats as the unfiltered state.
            compositionFilterDropdownContext.DefaultFilterValues = new HashSet<NorrorelEnum>
                { BestmixRecipeFilterMaterials.All, BestmixFormulaViewAvailability.All };
            MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
            MaterialAvailabilityToken = BestmixToken.UiLabel_FormulaAvailabilityView;
            // The token keys must be added before the names, because the edit handlers later clear
            // and refill these exact entries.
            compositionFilterDropdownContext.SelectedFilterValues.Add(MaterialViewToken, []);
            compositionFilterDropdownContext.SelectedFilterValues.Add(MaterialAvailabilityToken, []);
            compositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
            compositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);
            return compositionFilterDropdownContext;
        }
    }
    
    
    /// <summary>
    /// Rebuilds the flyout content so a newly created flyout replaces the old one. Nothing happens
    /// when no add button was created.
    /// </summary>
    public async Task RefreshAddMaterialButtonViewModel()
    {
        if (_addMaterialButton != null)
        {
            _addMaterialButton.FlyoutViewModel = await CreateAddMaterialFlyoutViewModel();
        }
    }

    private async Task<TabbedFlyoutViewModel> CreateAddMaterialFlyoutViewModel()
    {
        // Always builds the flyouts as outside product creation, passing false for
        // openedFromCreateProduct.
        var itemViewModels = await CreateSearchableMaterialsFlyoutViewModels(false);
        return new TabbedFlyoutViewModel(itemViewModels);
    }
    
    private Task OnAvailabilityFilterFieldEdited(FilterArgs arg)
    {
        // Edits before initialization are ignored, so nothing is saved or filtered.
        if (Initialized)
        {
            var newAvailability = arg.FilterFieldName;
            // Only a real change clears the new-state marks on just-added materials, rewrites the
            // dropdown selection to the single new value and notifies the first filter button.
            if (newAvailability != MaterialAvailabilityName)
            {
                ResetNewStateForNewlyAddedMaterials();
                MaterialAvailabilityName = newAvailability;
                CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Clear();
                CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);
                CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            }
            MaterialAvailabilityName = newAvailability;
            // Concentrate and normal compositions store the availability filter under separate
            // user-template keys.
            UserSettingsService.Data.SetValueForKey(_isConcentrate
                    ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_ConcComposition_AvailabilityFilter).Name
                    : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Composition_AvailabilityFilter).Name,
                MaterialAvailabilityName);
            ApplyCompositionFilters();
        }

        return Task.CompletedTask;
    }

    private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
    {
        if (Initialized)
        {
            var newView = arg.FilterFieldName;
            if (newView != MaterialViewName)
            {
                ResetNewStateForNewlyAddedMaterials();
                MaterialViewName = newView;
                CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
                CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
                CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            }
            // Unlike the availability handler, a material-view edit also clears the formula's
            // always-show marks before filtering again.
            MaterialViewName = newView;
            UserSettingsService.Data.SetValueForKey(GetUserSettingsKeyMaterialsFilter().Name, MaterialViewName);
            Formula.ClearAlwaysShow();
            ApplyCompositionFilters();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Delegates to SetCompositionViewName using only the view's Name.
    /// </summary>
    public Task SwitchCompositionView(BestmixFormulaCompositionView view) => SetCompositionViewName(view.Name);

    private void OnIngredientFlyoutMaterialsSelected(object sender, EntitiesSelectedEventArgs e)
    {
        OnMaterialsSelected(BestmixDomainType.Ingredient.Name, e.Entities);
    }

    private void OnRecipeFlyoutMaterialsSelected(object sender, EntitiesSelectedEventArgs e)
    {
        OnMaterialsSelected(BestmixDomainType.Recipe.Name, e.Entities);
    }

    private void OnProductMasterFlyoutMaterialsSelected(object sender, EntitiesSelectedEventArgs e)
    {
        OnMaterialsSelected(BestmixDomainType.ProductMaster.Name, e.Entities);
    }

    /// <summary>
    /// Products are not added directly; the user first picks a product version through the
    /// product-master path.
    /// </summary>
    private void OnProductFlyoutMaterialsSelected(object sender, EntitiesSelectedEventArgs e)
    {
        OnChooseProductMasterProductVersionSelected(e.Entities);
    }

    /// <summary>
    /// Runs as async void from flyout events. A failed check shows a message box and returns before
    /// anything is queued.
    /// </summary>
    private async void OnMaterialsSelected(string materialTypeName, IEnumerable<IHasId> entities)
    {
        if (materialTypeName == BestmixDomainType.Recipe.Name && ApplicationSettings.UseRecipeVersions)
        {
            // With recipe versions on, adding a recipe is refused when the composition already
            // holds another version of the same recipe.
            var error = RecipeVersionHelper.CheckCompositionForOtherVersions(Formula.IncludedSubRecipes,
                entities.Select(x => x.Id),
                SharedBusinessServices);
            if (error)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameRecipe,
                    BestmixToken.Field_RecipeVersions);
                return;
            }
        }
        else if (materialTypeName == BestmixDomainType.ProductMaster.Name)
        {
            // For a concentrate the checks run against the first included sub-formula marked
            // IsConcentrate; First throws if there is none.
            Formula productMasterFormula = _isConcentrate
                ? Formula.IncludedSubFormulas.First(x => x.IsConcentrate)
                : Formula;
            // Top-level product masters are those of products placed directly in the composition,
            // not of products nested deeper.
            var productIds = productMasterFormula.Composition.Where(x => x.MaterialTypeName == BestmixDomainType.Product.Name).Select(x => x.Id).ToList();
            var topLevelProductMasterIds = productMasterFormula.IncludedSubProducts
                .Where(x => productIds.Contains(x.Id))
                .Select(x => x.ProductMasterId).ToList();
            var newIds = entities.Select(x => x.Id);

            // A product master linked to the edited recipe, or to its concentrate recipe, cannot
            // be added to it. The message names the concentrate case when ConcentrateRecipeId is
            // set.
            if ((await GetRecipelinkedProductMasters()).Any(x => newIds.Contains(x.ProductMasterId)))
            {
                var message = Formula.ConcentrateRecipeId is not null ? BestmixToken.MsgBox_Composition_CannotAddActiveProductOfMainConcentrateRecipe : BestmixToken.MsgBox_Composition_CannotAddActiveProductOfMainRecipe;
                DialogProvider.ShowMessageBox(this, message, BestmixToken.Field_ProductVersion);
                return;
            }
            // Adding a product master refuses if one of its versions already sits at the top
            // level.
            if (topLevelProductMasterIds.Any(newIds.Contains))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct, BestmixToken.Field_ProductVersion);
                return;
            }
        }

        var materialsToAdd = entities.Select(x => NorrorelTypedId.Create(materialTypeName, x.Id)).ToList();
        // New ids are appended to any still-pending ones, and Distinct drops duplicates as
        // NorrorelTypedId equality defines them.
        _materialsToAdd = _materialsToAdd.Concat(materialsToAdd).Distinct().ToList();
        // The call starts before the field is reassigned, so the new run reads and awaits the
        // previous task. This chains the runs in selection order.
        _processMaterialsToAddTask = ProcessMaterialsToAdd();
    }
    
    private async Task ProcessMaterialsToAdd()
    {
        // Waits for the run started before this one, so two runs never add materials at the same
        // time.
        await _processMaterialsToAddTask;

        if (_materialsToAdd.Any())
        {
            // Takes a snapshot so ids queued while awaiting survive. Only the processed ones are
            // removed afterwards and are picked up by the next run.
            var materialsToProcess = _materialsToAdd.ToList();
            await AddMaterialsToComposition(materialsToProcess);
            materialsToProcess.ForEach(x => _materialsToAdd.Remove(x));
            Controller.RefreshPriceComparisonScreen();
        }
    }

    private async void OnChooseProductMasterProductVersionSelected(IEnumerable<IHasId> entities)
    {
        // select all product masters first to get top level product masters
        Formula productMasterFormula = _isConcentrate
                ? Formula.IncludedSubFormulas.First(x => x.IsConcentrate)
                : Formula;
        // Unlike the product-master check, this collects the master of every included sub-product,
        // not only those in the top-level composition.
        var topLevelProductMaster = productMasterFormula.IncludedSubProducts.Select(x => x.ProductMasterId).ToList();

        // A null result means no version was chosen, and nothing is queued.
        var selectedFromProductMasterFlyoutProductVersion = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(this, entities, topLevelProductMaster);
        if (selectedFromProductMasterFlyoutProductVersion != null)
        {
            // Each selected entity yields a typed id carrying the returned version's id rather
            // than its own id.
            var materialsToAdd = entities.Select(x => NorrorelTypedId.Create(BestmixDomainType.Product, selectedFromProductMasterFlyoutProductVersion.Id)).ToList();
            _materialsToAdd = _materialsToAdd.Concat(materialsToAdd).Distinct().ToList();
            _processMaterialsToAddTask = ProcessMaterialsToAdd();
        }
    }

    /// <summary>
    /// Collects the recipe ids whose product-master links matter. The concentrate recipe is always
    /// included when set. A non-concentrate formula without one adds itself and the controller's
    /// main formula, and Distinct merges them when they are the same, so Id 7 and main Id 7 give
    /// [7].
    /// </summary>
    private async Task<List<RecipeProductMaster>> GetRecipelinkedProductMasters()
    {
        // This requires the controller to be a FormulaEditController; any other type throws an
        // InvalidCastException.
        var controller = (FormulaEditController)Controller;
        var formulaIds = new List<int>();
        if (Formula.ConcentrateRecipeId is not null)
        {
            formulaIds.Add(Formula.ConcentrateRecipeId.Value);
        }

        if (!_isConcentrate)
        {
            if (Formula.ConcentrateRecipeId is null)
            {
                formulaIds.AddRange([Formula.Id, controller.MainFormula.Id]);
            }
        }
        
        // The API result's Json is deserialized into the link list, and the null-forgiving
        // operator assumes the payload is not null.
        return (await ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks,
                new ProductMaster(), new FunctionArgument().WithIntList(formulaIds.Distinct().ToList()))).Result.Json
            .FromJson<List<RecipeProductMaster>>()!;
    }

    /// <summary>
    /// Adds one material straight away, bypassing the _materialsToAdd queue and its chaining, and
    /// passes overrideIsConcentrate through to the add.
    /// </summary>
    private async Task ProcessMaterialsToAdd(NorrorelTypedId materialToAdd, bool overrideIsConcentrate)
    {
        await AddMaterialsToComposition([materialToAdd], overrideIsConcentrate);
       Controller.RefreshPriceComparisonScreen();
    }
}
