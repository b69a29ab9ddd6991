/*
 * Builds the processing page of a batch wizard that applies material cost constraints to recipes,
 * showing the computed rows in one of three switchable grid views and saving them when the wizard
 * finishes. The constructor builds every grid and form context once, and the grids read their rows
 * and filters through lambdas, so later changes to ProcessingRows, SelectedRecipes,
 * SelectedMaterials or the filter properties show up without rebuilding anything. Inputs come from
 * a shared state object that earlier wizard pages fill. OnActivated reloads rows from the helper
 * only when that state reports pending changes. Selecting an item in a navigation grid, or
 * switching view, replaces the fixed filter of the matching data grid. Save hands the current rows
 * back to the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints;

/// <summary>
/// Implements IWizardFinisher and ICanSave, so the wizard can call Save and OnFinish and read the
/// finish button texts from this page.
/// </summary>
public class RecipeMaterialCostConstraintsProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// State shared with the other wizard pages; this page reads its Configuration and
    /// SelectedMaterials and clears its HasPendingChanges flag once rows are loaded.
    /// </summary>
    private readonly RecipeChangeMaterialCostConstraintsSharedState _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Loads the constraint rows from the shared state and writes them back in Save; built from the
    /// same shared state instance held in _sharedState.
    /// </summary>
    private readonly BatchProcessingRecipeMaterialCostConstraintsHelper _batchProcessingRecipeMaterialCostConstraintsHelper;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    private string _viewOptionName;

    /// <summary>
    /// Name of the active view option, bound to the lookup in ViewOptionsContext; the three ViewPer
    /// flags are derived from it.
    /// </summary>
    public string ViewOptionName
    {
        get => _viewOptionName;
        set
        {
            // An ordinal comparison means only an exact, case-sensitive change raises
            // PropertyChanged.
            if (string.Equals(_viewOptionName, value, StringComparison.Ordinal))
                return;

            _viewOptionName = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    private bool _viewPerRecipe;

    /// <summary>
    /// At most one of the three ViewPer flags is true, because each is set by comparing the same
    /// ViewOptionName against a different option name.
    /// </summary>
    public bool ViewPerRecipe
    {
        get => _viewPerRecipe;
        set
        {
            if (_viewPerRecipe == value) return;
            _viewPerRecipe = value;
            OnPropertyChanged(nameof(ViewPerRecipe));
        }
    }

    private bool _viewPerMaterial;

    public bool ViewPerMaterial
    {
        get => _viewPerMaterial;
        set
        {
            if (_viewPerMaterial == value) return;
            _viewPerMaterial = value;
            OnPropertyChanged(nameof(ViewPerMaterial));
        }
    }

    private bool _viewPerRecipeAndMaterial;

    public bool ViewPerRecipeAndMaterial
    {
        get => _viewPerRecipeAndMaterial;
        set
        {
            if (_viewPerRecipeAndMaterial == value) return;
            _viewPerRecipeAndMaterial = value;
            OnPropertyChanged(nameof(ViewPerRecipeAndMaterial));
        }
    }

    /// <summary>
    /// Form holding the single view-option lookup; its field reads ViewOptionName from this view
    /// model and calls ViewChanged on edit.
    /// </summary>
    private NorrorelFormContext2<RecipeMaterialCostConstraintsProcessingViewModel> _viewOptionsContext;

    public NorrorelFormContext2<RecipeMaterialCostConstraintsProcessingViewModel> ViewOptionsContext
    {
        get => _viewOptionsContext;
        set
        {
            if (Equals(_viewOptionsContext, value)) return;
            _viewOptionsContext = value;
            OnPropertyChanged(nameof(ViewOptionsContext));
        }
    }

    /// <summary>
    /// Persisted layout setting for the recipe navigation grid, fetched or created once in the
    /// constructor.
    /// </summary>
    private IControlUserSetting _recipeNavigationGridUserSetting;

    public IControlUserSetting RecipeNavigationGridUserSetting
    {
        get => _recipeNavigationGridUserSetting;
        set
        {
            if (Equals(_recipeNavigationGridUserSetting, value)) return;
            _recipeNavigationGridUserSetting = value;
            OnPropertyChanged(nameof(RecipeNavigationGridUserSetting));
        }
    }

    /// <summary>
    /// Single-select list of the materials in SelectedMaterials, which drives
    /// ViewPerMaterialFilter.
    /// </summary>
    private NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> _materialNavigationGridContext;

    public NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> MaterialNavigationGridContext
    {
        get => _materialNavigationGridContext;
        set
        {
            if (Equals(_materialNavigationGridContext, value)) return;
            _materialNavigationGridContext = value;
            OnPropertyChanged(nameof(MaterialNavigationGridContext));
        }
    }

    /// <summary>
    /// Replaced by the shared state's collection instance in OnActivated, so the material
    /// navigation grid then lists exactly the materials the earlier pages chose.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> _selectedMaterials = new();

    public NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> SelectedMaterials
    {
        get => _selectedMaterials;
        set
        {
            // Equals on these collection and context setters means assigning the same instance
            // again raises no notification.
            if (Equals(_selectedMaterials, value)) return;
            _selectedMaterials = value;
            OnPropertyChanged(nameof(SelectedMaterials));
        }
    }

    private NorrorelGridContext<ListRecipe> _recipeNavigationGridContext;

    public NorrorelGridContext<ListRecipe> RecipeNavigationGridContext
    {
        get => _recipeNavigationGridContext;
        set
        {
            if (Equals(_recipeNavigationGridContext, value)) return;
            _recipeNavigationGridContext = value;
            OnPropertyChanged(nameof(RecipeNavigationGridContext));
        }
    }

    /// <summary>
    /// Recipes taken from the Main configuration index of the shared state; they feed the recipe
    /// navigation grid and its preselection.
    /// </summary>
    private List<ListRecipe> _selectedRecipes = new();

    public List<ListRecipe> SelectedRecipes
    {
        get => _selectedRecipes;
        set
        {
            if (Equals(_selectedRecipes, value)) return;
            _selectedRecipes = value;
            OnPropertyChanged(nameof(SelectedRecipes));
        }
    }

    private NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> _viewPerRecipeGridContext;

    public NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> ViewPerRecipeGridContext
    {
        get => _viewPerRecipeGridContext;
        set
        {
            if (Equals(_viewPerRecipeGridContext, value)) return;
            _viewPerRecipeGridContext = value;
            OnPropertyChanged(nameof(ViewPerRecipeGridContext));
        }
    }

    /// <summary>
    /// Fixed filter of the per-recipe grid, rebuilt on every recipe selection; a filter built with
    /// no condition is used when no recipe is selected.
    /// </summary>
    private NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow> _viewPerRecipeFilter;

    public NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow> ViewPerRecipeFilter
    {
        get => _viewPerRecipeFilter;
        set
        {
            if (Equals(_viewPerRecipeFilter, value)) return;
            _viewPerRecipeFilter = value;
            OnPropertyChanged(nameof(ViewPerRecipeFilter));
        }
    }

    private NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> _viewPerMaterialGridContext;

    public NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> ViewPerMaterialGridContext
    {
        get => _viewPerMaterialGridContext;
        set
        {
            if (Equals(_viewPerMaterialGridContext, value)) return;
            _viewPerMaterialGridContext = value;
            OnPropertyChanged(nameof(ViewPerMaterialGridContext));
        }
    }

    /// <summary>
    /// Fixed filter of the per-material grid, combining material id and material type name with
    /// AND.
    /// </summary>
    private NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow> _viewPerMaterialFilter;

    public NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow> ViewPerMaterialFilter
    {
        get => _viewPerMaterialFilter;
        set
        {
            if (Equals(_viewPerMaterialFilter, value)) return;
            _viewPerMaterialFilter = value;
            OnPropertyChanged(nameof(ViewPerMaterialFilter));
        }
    }

    private NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> _viewPerRecipeAndMaterialGridContext;

    public NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> ViewPerRecipeAndMaterialGridContext
    {
        get => _viewPerRecipeAndMaterialGridContext;
        set
        {
            if (Equals(_viewPerRecipeAndMaterialGridContext, value)) return;
            _viewPerRecipeAndMaterialGridContext = value;
            OnPropertyChanged(nameof(ViewPerRecipeAndMaterialGridContext));
        }
    }

    /// <summary>
    /// Single source of rows for all three data grids; it is cleared and refilled in place rather
    /// than replaced.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> _processingRows = new();

    public NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> ProcessingRows
    {
        get => _processingRows;
        set
        {
            if (Equals(_processingRows, value)) return;
            _processingRows = value;
            OnPropertyChanged(nameof(ProcessingRows));
        }
    }

    /// <summary>
    /// The order matters: the view options are set before the grids so ViewOptionName already holds
    /// the per-material default, and the decimals are read once here and baked into the grid
    /// columns.
    /// </summary>
    public RecipeMaterialCostConstraintsProcessingViewModel(RecipeChangeMaterialCostConstraintsSharedState sharedState)
    {
        // The helper gets the same shared state as this page, so the rows it computes reflect the
        // choices made on earlier pages.
        _batchProcessingRecipeMaterialCostConstraintsHelper = new BatchProcessingRecipeMaterialCostConstraintsHelper(SharedBusinessServices, sharedState);
        _sharedState = sharedState;
        _applicationSettings = new ApplicationSettings(ClientContext);
        RecipeNavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, BestmixDomainType.Recipe.Name, null, null));
        CreateViewOptionsContext();
        CreateRecipeNavigationGridContext();
        CreateMaterialNavigationGridContext();
        CreateDataGridContexts();
    }

    /// <summary>
    /// Reloads rows only when the shared state flags pending changes, so returning to this page
    /// without upstream edits keeps the rows already shown.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (_sharedState.HasPendingChanges)
        {
            // SelectedRecipes and SelectedMaterials are refreshed before the rows are fetched, so
            // navigation and rows come from the same upstream state.
            SelectedRecipes = _sharedState.Configuration.GetEntities<ListRecipe>(Bestmix.Domain.Enums.ConfigurationObjectIndex.Main);
            SelectedMaterials = _sharedState.SelectedMaterials;
            await GetBatchProcessingRows();
            // The flag is cleared only after the await completes; if loading throws, it stays set
            // and the next activation tries again.
            _sharedState.HasPendingChanges = false;
        }
        // Runs on every activation, even without a reload, so the active navigation grid always
        // starts with its first item selected.
        PreSelectFirstNavigationItem();
    }

    /// <summary>
    /// Clearing before adding prevents rows from a previous load from piling up; AddRange fills the
    /// same collection the grids read through DynamicItems.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        ProcessingRows.Clear();
        var productsToChange = await _batchProcessingRecipeMaterialCostConstraintsHelper.GetRecipeCostConstraintRows();
        ProcessingRows.AddRange(productsToChange);
    }

    /// <summary>
    /// Sets the per-material view as the starting view; with that name, ViewPerMaterial becomes
    /// true and the other two flags false.
    /// </summary>
    private void CreateViewOptionsContext()
    {
        ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        ViewPerRecipe = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name;
        ViewPerMaterial = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        ViewPerRecipeAndMaterial = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name;

        var viewOptionsContext = new NorrorelFormContext2<RecipeMaterialCostConstraintsProcessingViewModel>(this);
        // The lookup offers every option from GetAll and routes edits through ViewChanged, which
        // keeps the flags and the navigation selection in step.
        viewOptionsContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, viewModel => viewModel.ViewOptionName, BatchProcessingRecipeChangeCompositionViewOptions.GetAll(), ViewChanged, DisplayWidth.QuarterFillForm);
        viewOptionsContext.LabelWidth = 100;

        ViewOptionsContext = viewOptionsContext;
    }

    /// <summary>
    /// Recomputes the three flags from the new name, then preselects the first navigation item of
    /// the new view so its grid is not left unfiltered from an old selection.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        ViewPerRecipe = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name;
        ViewPerMaterial = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        ViewPerRecipeAndMaterial = ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name;
        PreSelectFirstNavigationItem();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The recipe navigation grid lists SelectedRecipes through a lambda, so a later replacement of
    /// that list is picked up.
    /// </summary>
    private void CreateRecipeNavigationGridContext()
    {
        RecipeNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext<ListRecipe>(() => SelectedRecipes);
        RecipeNavigationGridContext.SelectedItemChanged = recipe =>
        {
            // Selecting recipe 12, for example, gives a filter on RecipeId equal to 12; clearing
            // the selection gives a filter with no condition.
            ViewPerRecipeFilter = recipe is null ? new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>() : new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.RecipeId, recipe.Id);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Lists one row per selected material, shown by its material display value with the material
    /// icon and no grid chrome, footer or auto-filter.
    /// </summary>
    private void CreateMaterialNavigationGridContext()
    {
        var materialNavigationGridContext = new NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow>();

        materialNavigationGridContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
            .WithWidthInStars(1)
            .WithDecorator<BatchProcessingRecipeMaterialCostConstraintRow>(MaterialCodeDecorator);

        materialNavigationGridContext.ShowGridLines = false;
        materialNavigationGridContext.ShowIndicator = false;
        materialNavigationGridContext.ShowAutoFilterRow = false;
        materialNavigationGridContext.AlternateRowColor = NorrorelColor.None;
        // Single selection is needed because the handler below builds a filter from exactly one
        // material.
        materialNavigationGridContext.IsMultiSelect = false;
        materialNavigationGridContext.ShowFooter = false;
        materialNavigationGridContext.ShowTotalOnFooter = false;

        materialNavigationGridContext.DynamicItems = () => SelectedMaterials;
        materialNavigationGridContext.SelectedItemChanged = material =>
        {
            if (material is null)
            {
                ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>();
                return Task.CompletedTask;
            }

            // Both the material id and the material type name must match, so two rows with the
            // same MaterialId but different MaterialTypeName values are shown separately.
            var materialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.MaterialId, material.MaterialId);
            var materialTypeFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.MaterialTypeName, material.MaterialTypeName);
            ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(NorrorelBooleanOperator.AND, materialFilter, materialTypeFilter);
            return Task.CompletedTask;
        };

        MaterialNavigationGridContext = materialNavigationGridContext;
    }

    /// <summary>
    /// Adds an icon from the row's Image when there is one; otherwise the cell gets an empty
    /// decoration. Used by the material navigation grid and by the material code columns.
    /// </summary>
    private NorrorelGridCellDecoration MaterialCodeDecorator(RowCellValue<BatchProcessingRecipeMaterialCostConstraintRow> constraintRow)
    {
        var decorator = new NorrorelGridCellDecoration();

        var row = constraintRow.CurrentRow;

        if (row.Image is not null)
            decorator.Icons.Add(new NorrorelGridIcon(row.Image));

        return decorator;
    }

    /// <summary>
    /// Matches ViewOptionName against the member names of the view options; any other value,
    /// including the recipe-and-material view, leaves navigation and filters as they are.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe):
                PreSelectFirstRecipeInNavigation();
                break;
            case nameof(BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials):
                PreSelectFirstMaterialInNavigation();
                break;
        }
    }

    private void PreSelectFirstRecipeInNavigation()
    {
        // Programmatically select the first recipe in the navigation grid
        var firstItem = SelectedRecipes.FirstOrDefault();
        // Sets both CurrentItem and SelectedItem, then builds the filter here with the same rule
        // as the SelectedItemChanged handler, so the grid is filtered whether or not that handler
        // runs for a programmatic assignment.
        RecipeNavigationGridContext.CurrentItem = RecipeNavigationGridContext.SelectedItem = firstItem;
        ViewPerRecipeFilter = firstItem is null ? new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>() : new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.RecipeId, firstItem.Id);
    }

    private void PreSelectFirstMaterialInNavigation()
    {
        // Programmatically select the first material in the navigation grid
        var firstItem = SelectedMaterials.FirstOrDefault();
        // With no materials, both items become null and the filter below has no condition.
        MaterialNavigationGridContext.CurrentItem = MaterialNavigationGridContext.SelectedItem = firstItem;
        if (firstItem is null)
        {
            ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>();
            return;
        }

        // Same id-and-type rule as the navigation handler, so a preselected material filters
        // exactly like a clicked one.
        var materialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.MaterialId, firstItem.MaterialId);
        var materialTypeFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(x => x.MaterialTypeName, firstItem.MaterialTypeName);
        ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRecipeMaterialCostConstraintRow>(NorrorelBooleanOperator.AND, materialFilter, materialTypeFilter);
    }

    /// <summary>
    /// Stored user settings give the decimal places; when a key has no value, the null-conditional
    /// call falls back to 4 composition decimals and 2 price decimals.
    /// </summary>
    private void CreateDataGridContexts()
    {
        var compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        
        CreateViewPerMaterialGridContext(compositionDecimals, priceValuesDecimals);
        CreateViewPerRecipeGridContext(compositionDecimals, priceValuesDecimals);
        CreateViewPerRecipeAndMaterialGridContext(compositionDecimals, priceValuesDecimals);
    }

    /// <summary>
    /// Rows here are already narrowed to one material by ViewPerMaterialFilter, so the descriptive
    /// columns show recipe data instead of material data.
    /// </summary>
    private void CreateViewPerMaterialGridContext(int compositionDecimals, int priceValuesDecimals)
    {
        var viewPerMaterialGridContext = new NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow>();
        // Two unlabeled, fixed bands: descriptive and material constraint columns go in the first,
        // cost constraint columns in the second.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        viewPerMaterialGridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand> { emptyBand, constraintsBand };

        viewPerMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
        viewPerMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code).WithDecorator<BatchProcessingRecipeMaterialCostConstraintRow>(RecipeCodeDecorator);
        viewPerMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        viewPerMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
        viewPerMaterialGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        viewPerMaterialGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);

        // The version column is added only when recipe versions are in use; the status column
        // needs recipe statuses and is hidden by default.
        if (_applicationSettings.UseRecipeVersions)
            viewPerMaterialGridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);

        if (_applicationSettings.UseRecipeStatuses)
            viewPerMaterialGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription).WithIsVisible(false);

        // Assigns the first band to every field added so far; fields added afterwards get their
        // band through WithBand instead.
        viewPerMaterialGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        AddMaterialConstraintFields(viewPerMaterialGridContext, emptyBand, compositionDecimals);
        AddCostConstraintFields(viewPerMaterialGridContext, constraintsBand, compositionDecimals, priceValuesDecimals);

        // The filter is read through a lambda, so each new ViewPerMaterialFilter assignment
        // applies without touching the grid.
        viewPerMaterialGridContext.DynamicFixedFilter = () => ViewPerMaterialFilter;
        viewPerMaterialGridContext.DynamicItems = () => ProcessingRows;

        ViewPerMaterialGridContext = viewPerMaterialGridContext;
    }
    
    /// <summary>
    /// Mirrors the per-material grid, but rows are narrowed to one recipe, so the columns describe
    /// the material, and site, customer, version and status come from the row itself.
    /// </summary>
    private void CreateViewPerRecipeGridContext(int compositionDecimals, int priceValuesDecimals)
    {
        var viewPerRecipeGridContext = new NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        viewPerRecipeGridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand> { emptyBand, constraintsBand };

        viewPerRecipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
        viewPerRecipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingRecipeMaterialCostConstraintRow>(MaterialCodeDecorator);
        viewPerRecipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        viewPerRecipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        viewPerRecipeGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        viewPerRecipeGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        // Unlike the other two grids, the version column is always added here.
        viewPerRecipeGridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

        // Status is shown when either recipe statuses or general statuses are in use.
        if (_applicationSettings.UseRecipeStatuses
            || _applicationSettings.UseStatuses)
            viewPerRecipeGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);

        viewPerRecipeGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        AddMaterialConstraintFields(viewPerRecipeGridContext, emptyBand, compositionDecimals);
        AddCostConstraintFields(viewPerRecipeGridContext, constraintsBand, compositionDecimals, priceValuesDecimals);

        viewPerRecipeGridContext.DynamicFixedFilter = () => ViewPerRecipeFilter;
        viewPerRecipeGridContext.DynamicItems = () => ProcessingRows;

        ViewPerRecipeGridContext = viewPerRecipeGridContext;
    }

    /// <summary>
    /// Has no fixed filter, so it shows every row in ProcessingRows, with a recipe information
    /// column identifying the recipe of each material row.
    /// </summary>
    private void CreateViewPerRecipeAndMaterialGridContext(int compositionDecimals, int priceValuesDecimals)
    {
        var viewPerRecipeAndMaterialGridContext = new NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        viewPerRecipeAndMaterialGridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand> { emptyBand, constraintsBand };

        viewPerRecipeAndMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCostConstraintResult.DisplayValue);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(BestmixToken.Field_Recipe, x => x.RecipeInformation);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingRecipeMaterialCostConstraintRow>(MaterialCodeDecorator);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        viewPerRecipeAndMaterialGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        if (_applicationSettings.UseRecipeVersions)
            viewPerRecipeAndMaterialGridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

        if (_applicationSettings.UseRecipeStatuses
            || _applicationSettings.UseStatuses)
            viewPerRecipeAndMaterialGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);

        viewPerRecipeAndMaterialGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        
        AddMaterialConstraintFields(viewPerRecipeAndMaterialGridContext, emptyBand, compositionDecimals);
        AddCostConstraintFields(viewPerRecipeAndMaterialGridContext, constraintsBand, compositionDecimals, priceValuesDecimals);

        viewPerRecipeAndMaterialGridContext.DynamicItems = () => ProcessingRows;

        ViewPerRecipeAndMaterialGridContext = viewPerRecipeAndMaterialGridContext;
    }

    /// <summary>
    /// Decorates recipe code cells; the null check is on the row's Image, while the icon itself
    /// comes from the recipe's Image.
    /// </summary>
    private NorrorelGridCellDecoration RecipeCodeDecorator(RowCellValue<BatchProcessingRecipeMaterialCostConstraintRow> constraintRow)
    {
        var decorator = new NorrorelGridCellDecoration();

        var row = constraintRow.CurrentRow;

        if (row.Image is not null)
            decorator.Icons.Add(new NorrorelGridIcon(row.Recipe.Image));

        return decorator;
    }

    /// <summary>
    /// Adds the minimum, maximum, lower limit and upper limit of the material constraint to the
    /// first band, all with composition decimals; the third argument is false for these columns.
    /// </summary>
    private void AddMaterialConstraintFields(NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> ctx, NorrorelGridBand emptyBand, int compositionDecimals)
    {
        ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.MaterialConstraint.VisualMinimum, false, compositionDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.MaterialConstraint.VisualMaximum, false, compositionDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.MaterialConstraint.VisualLowerLimit, false, compositionDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.MaterialConstraint.VisualUpperLimit, false, compositionDecimals).WithBand(emptyBand);
    }

    /// <summary>
    /// Callers pass the constraints band as emptyBand, so these columns go in the second band.
    /// </summary>
    private void AddCostConstraintFields(NorrorelGridContext<BatchProcessingRecipeMaterialCostConstraintRow> ctx
        , NorrorelGridBand emptyBand
        , int compositionDecimals
        , int priceValuesDecimals)
    {
        // Deviation columns use composition decimals and cost columns use price decimals; the
        // third argument is true here, unlike the material constraint columns.
        ctx.AddFieldNumeric(BestmixToken.Field_DeviationMinimum, x => x.VisualDeviationMinimum, true, compositionDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DeviationMaximum, x => x.VisualDeviationMaximum, true, compositionDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_MaxCostForMin, x => x.VisualMaximalCostMinimum, true, priceValuesDecimals).WithBand(emptyBand);
        ctx.AddFieldNumeric(BestmixToken.Field_MaxCostForMax, x => x.VisualMaximalCostMaximum, true, priceValuesDecimals).WithBand(emptyBand);
        // The Use checkbox is keyed by the formula composition grid key instead of a translate
        // token.
        ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, x => x.Use, true).WithBand(emptyBand);
    }

    /// <summary>
    /// Passes a List snapshot of the current rows to the helper and returns its result unchanged.
    /// </summary>
    public async Task<bool> Save()
    {
        return await _batchProcessingRecipeMaterialCostConstraintsHelper.SaveChanges(ProcessingRows.ToList());
    }

    /// <summary>
    /// Saving is always offered, even before any rows have been loaded.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Returns true immediately with no work; the persisting happens in Save.
    /// </summary>
    public Task<bool> OnFinish()
    {
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

    public bool FinishFast => false;
}
