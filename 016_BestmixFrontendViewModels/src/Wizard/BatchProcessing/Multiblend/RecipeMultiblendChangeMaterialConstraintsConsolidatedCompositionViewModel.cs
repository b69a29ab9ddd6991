/*
 * Drives a batch-processing page where the user edits consolidated material constraints (minimum,
 * maximum, lower and upper limit, constraint type) across many recipes at once, and then saves
 * them. On activation a shared function computes BaseProcessingRows, with one row per recipe and
 * material. Two derived lists, one per material and one per recipe-and-material, are built from
 * those rows. A view option picks which list the processing grid shows, and whether a recipe or
 * material navigation grid filters it. Edits go through the processing helper against
 * BaseProcessingRows and are then mirrored into the derived lists; Save hands BaseProcessingRows
 * to the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Newtonsoft.Json;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend;

/// <summary>
/// Acts as the finishing and saving page: OnFinish and CanSave both report true unconditionally,
/// and Save does the actual write.
/// </summary>
public class RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel
    : WizardPageViewModelBase, IWizardFinisher, ICanSave, IWizardDynamicFinisher
{
    private readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
    private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    private readonly int _compositionDecimals;
    /// <summary>
    /// Maps recipe id to whether that recipe has push/pull data. It is rebuilt on every navigation
    /// rebuild and handed to each processing grid builder.
    /// </summary>
    private readonly Dictionary<int, bool> _hasPushPullDataForRecipeDict = [];
    /// <summary>
    /// Both navigation contexts are built once, on first need, and then reused. Their item lambdas
    /// read Recipes and Materials, so reloaded lists still show.
    /// </summary>
    private NorrorelGridContext<ListRecipe> _recipeNavigationContext;
    private NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionMaterialRow> _materialNavigationContext;
    /// <summary>
    /// Translated constraint types, fetched on the first processing-grid build and cached for later
    /// view switches.
    /// </summary>
    private List<BestmixFormulaConsolidatedMaterialConstraintType> _constraintTypes;
    /// <summary>
    /// Stays false until the first full row calculation, and also decides whether ViewOptionChanged
    /// forces a reload of the navigation lists.
    /// </summary>
    private bool _isInitialized;
    private readonly NorrorelUserSettingKey _processingUserSettingKey;
    private readonly RecipeChangeCompositionSharedState _changeCompositionSharedState;

    private readonly ApplicationSettings _applicationSettings;

    public RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel(
        RecipeMultiblendEditViewModel multiblendViewModel,
        MultiblendBatchProcessingChangeCompositionHelper processingHelper,
        RecipeChangeCompositionSharedState changeCompositionSharedState,
        RecipeMultiblendSharedState multiblendSharedState,
        NorrorelUserSettingKey processingUserSettingKey)
    {
        this._multiblendSharedState = multiblendSharedState;
        this._processingHelper = processingHelper;
        this._multiblendViewModel = multiblendViewModel;
        this._formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(this.SharedBusinessServices);
        this._applicationSettings = new ApplicationSettings(this.ClientContext);

        // Falls back to 4 decimals when the user setting is absent; otherwise the stored JSON is
        // read as an int, for example "2" gives 2.
        var compositionDecimals = this.UserSettingsService.Data.GetValueForKey(
            UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        this._compositionDecimals = compositionDecimals == null ? 4 : compositionDecimals.FromJson<int>();

        this._changeCompositionSharedState = changeCompositionSharedState;
        this._processingUserSettingKey = processingUserSettingKey;
        this.HasNavigationGrid = true;
        // Building both navigation contexts here sets the cached fields before any selection or
        // preselect uses them. It also loads Materials from the shared consolidated rows and
        // Recipes from the configuration.
        this.CreateMaterialNavigationGridContext();
        this.CreateRecipeNavigationGridContext();
    }

    /// <summary>
    /// Guards the Set all command: it needs a selection and an editable selected column. The Type
    /// column is excluded, since SetAllFormulaMaterialValues maps only the Max, Min, UpperLimit and
    /// LowerLimit keys.
    /// </summary>
    private bool CanSetAllChangeCompositionProcessing =>
        this.ProcessingGridContext?.SelectedItems != null && this.ProcessingGridContext.SelectedColumn != null &&
        this.ProcessingGridContext.SelectedColumn.IsEditable &&
        this.ProcessingGridContext.SelectedColumn.Key !=
        GridFieldKeys.FormulaCompositionGridFieldKey.Type;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Set by the recipe navigation selection and read lazily by the per-recipe processing grid as
    /// its fixed filter.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> RecipeFilter
    {
        get;
        set => this.SetField(ref field, value, nameof(RecipeFilter));
    }

    /// <summary>
    /// Filters the per-material grid by the MaterialId and MaterialTypeName pair of the selected
    /// navigation material.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> MaterialFilter
    {
        get;
        set => this.SetField(ref field, value, nameof(MaterialFilter));
    }

    /// <summary>
    /// Filled in place with Clear and Add, so those changes raise no property notification; the
    /// grid reads the list through its DynamicItems lambda.
    /// </summary>
    public List<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> MaterialProcessingRows
    {
        get;
        set => this.SetField(ref field, value, nameof(MaterialProcessingRows));
    } = [];

    public List<BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow> RecipeAndMaterialProcessingRows
    {
        get;
        set => this.SetField(ref field, value, nameof(RecipeAndMaterialProcessingRows));
    } = [];

    /// <summary>
    /// Loaded from the configuration's ListRecipe entities when null; SetNavigationGridContext
    /// nulls it to force a reload.
    /// </summary>
    public List<ListRecipe> Recipes
    {
        get;
        set => this.SetField(ref field, value, nameof(Recipes));
    }

    /// <summary>
    /// Taken from the shared state's ConsolidatedCompositionRows when null, and reset the same way
    /// as Recipes.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow> Materials
    {
        get;
        set => this.SetField(ref field, value, nameof(Materials));
    }

    /// <summary>
    /// Besides itself, notifies the two placement properties and the Set all guard, because all
    /// three read this value.
    /// </summary>
    public INorrorelGridContext ProcessingGridContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(nameof(this.CanSetAllChangeCompositionProcessing));
            this.OnPropertyChanged(nameof(this.ProcessingGridWithNavigation));
            this.OnPropertyChanged(nameof(this.ProcessingGridWithoutNavigation));
            this.OnPropertyChanged(nameof(this.ProcessingGridContext));
        }
    }

    /// <summary>
    /// The rows the per-recipe grid edits directly and that Save writes; the per-material and
    /// recipe-and-material lists are built from them.
    /// </summary>
    public List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>
        BaseProcessingRows
    {
        get;
        set => this.SetField(ref field, value, nameof(BaseProcessingRows));
    }

    /// <summary>
    /// Compared ordinally, so only a real change raises a notification.
    /// </summary>
    public string ViewOptionName
    {
        get;
        set
        {
            if (string.Equals(field, value,
                    StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(nameof(this.ViewOptionName));
        }
    }

    /// <summary>
    /// Starts as true; only the recipe-and-material view sets it to false.
    /// </summary>
    public bool HasNavigationGrid
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            this.OnPropertyChanged(nameof(this.ProcessingGridWithNavigation));
            this.OnPropertyChanged(nameof(this.ProcessingGridWithoutNavigation));
            this.OnPropertyChanged(nameof(this.HasNavigationGrid));
        }
    } = true;

    public INorrorelGridContext NavigationGridContext
    {
        get;
        set => this.SetField(ref field, value, nameof(NavigationGridContext));
    }

    /// <summary>
    /// At most one of these two returns the processing context and the other is null, so a view can
    /// host the grid in a layout with or without a navigation pane.
    /// </summary>
    public INorrorelGridContext ProcessingGridWithNavigation => this.HasNavigationGrid ? this.ProcessingGridContext : null;

    public INorrorelGridContext ProcessingGridWithoutNavigation =>
        this.HasNavigationGrid ? null : this.ProcessingGridContext;

    public IControlUserSetting ProcessingUserSetting
    {
        get;
        set
        {
            this.SetField(ref field, value, nameof(ProcessingUserSetting));
        }
    }

    public List<NorrorelDomainType> OptionViewDomainTypes
    {
        get;
        set => this.SetField(ref field, value, nameof(OptionViewDomainTypes));
    }

    public INorrorelFormContext OptionViewContext
    {
        get;
        set => this.SetField(ref field, value, nameof(OptionViewContext));
    }

    /// <summary>
    /// Recipe formulas of the current dimension keyed by formula Id, set in OnInitialized.
    /// </summary>
    public Dictionary<int, FormulaData> FormulaDataByRecipeId
    {
        get;
        set => this.SetField(ref field, value, nameof(FormulaDataByRecipeId));
    }

    public INorrorelFormContext CustomFieldViewContext
    {
        get;
        set => this.SetField(ref field, value, nameof(CustomFieldViewContext));
    }

    public override async Task OnInitialized()
    {
        // Fetched, or created when absent, for the processing user setting key passed to the
        // constructor.
        this.ProcessingUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._processingUserSettingKey);

        // Built before any async work; the last form sets ViewOptionName to the per-material view,
        // which is what the first activation shows.
        this.CreateFormContexts();

        // Shared data is synced first, then the current dimension's data is read from the shared
        // state.
        await this._multiblendSharedState.SyncDataForOptimization();

        var dimensionData =
            await this._multiblendSharedState.Dimensions.GetDimensionData(this._multiblendSharedState.CurrentDimensionId);

        // Only recipe formulas are kept; ToDictionary throws if two of them share an Id.
        this.FormulaDataByRecipeId = dimensionData.Formulas.Values
            .Where(x => x.IsRecipe)
            .ToDictionary(x => x.Id, x => x);

        await base.OnInitialized();
    }

    public bool IsSwitchingFinisher
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(nameof(IsSwitchingFinisher));
        }
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Rows are calculated on the first activation and whenever the shared state flags pending
        // changes; otherwise the existing rows are only shown again.
        if (this._changeCompositionSharedState.HasPendingChanges || !this._isInitialized)
        {
            using (new BusyIndicator(this, this.ProcessingGridContext))
            {
                await this.ExecuteCalculateBatchProcessingRows();

            }

            // ViewOptionChanged runs while HasPendingChanges is still true, so an already
            // initialized page reloads its navigation lists. Clearing the flag first would keep
            // the old Recipes and Materials.
            await this.ViewOptionChanged(this.ViewOptionName);
            this._changeCompositionSharedState.HasPendingChanges = false;
            this._isInitialized = true;
        }
        else
        {
            // No recalculation happens here. HasPendingChanges is false and the page is
            // initialized, so the navigation lists are kept as they are.
            await this.ViewOptionChanged(this.ViewOptionName);
        }
    }

    /// <summary>
    /// Asks the shared function to compute one row per recipe and material for the shared
    /// consolidated materials, then stores them as BaseProcessingRows.
    /// </summary>
    private async Task ExecuteCalculateBatchProcessingRows()
    {
        // The token comes from FormulaTranslatedEnumHelper, which this class creates only later in
        // GetTranslatedMaterialConstraintTypes. On the first run it is therefore null unless the
        // shared state already holds a helper.
        var functionArguments = new CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg(
            this._changeCompositionSharedState.ConsolidatedCompositionRows
                .Select(x => x.MaterialTypedId).ToList(),
            this._changeCompositionSharedState.UseConstraintsOfIngredientId,
            this._changeCompositionSharedState.FormulaTranslatedEnumHelper?.Token)
        {
            PassThroughObject = this._multiblendSharedState
        };

        var result = await this.ExecuteSharedFunction<Configuration>(
            SharedFunction.RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows,
            this._changeCompositionSharedState.Configuration, functionArguments);

        // The result comes back as JSON and is deserialized into the per-recipe row list.
        this.BaseProcessingRows = result.Result.Json.FromJson<
            List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>>();
        
        // SetSnapshot is called through the base row type on every freshly loaded row, before any
        // edit can reach them.
        this.BaseProcessingRows.ForEach(x => ((BatchProcessingRowBase)x).SetSnapshot(false));
    }

    private void CreateFormContexts()
    {
        // The option-view form is skipped when OptionViewDomainTypes is null or empty.
        if (this.OptionViewDomainTypes != null && this.OptionViewDomainTypes.Any())
        {
            this.OptionViewContext = this.CreateOptionViewContext();
        }

        // Built last, so its per-material default overwrites any name the option view set.
        this.CustomFieldViewContext = this.CreateCustomFieldViewContext();
    }

    private INorrorelFormContext CreateOptionViewContext()
    {
        // Defaults the view name to the first domain type; CreateFormContexts replaces it right
        // after.
        this.ViewOptionName = this.OptionViewDomainTypes.First().Name;

        var optionViewContext = new NorrorelFormContext<
            RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel>();
        // Widens the lookup to 300 when either production-property domain type is offered,
        // otherwise to 150.
        var displayWidth = this.OptionViewDomainTypes.Any(x =>
            x == BestmixDomainType.RecipeProductionProperty
                || x == BestmixDomainType.IngredientProductionProperty)
            ? DisplayWidth.Width300
            : DisplayWidth.Width150;

        // Picking a value calls ViewOptionChanged, which rebuilds both grids.
        optionViewContext.AddFieldEnumLookup(
            BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            this.OptionViewDomainTypes,
            this.ViewOptionChanged,
            displayWidth);

        optionViewContext.Entity = this;
        optionViewContext.LabelWidth = 100;

        return optionViewContext;
    }

    private INorrorelFormContext CreateCustomFieldViewContext()
    {
        // Every page starts on the per-material view.
        this.ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        var optionViewContext = new NorrorelFormContext<
            RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionViewModel>();

        // The lookup offers every view option from
        // BatchProcessingRecipeChangeCompositionViewOptions.GetAll; a change calls
        // ViewOptionChanged.
        optionViewContext.AddFieldEnumLookup(
            BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            BatchProcessingRecipeChangeCompositionViewOptions.GetAll(),
            this.ViewOptionChanged, DisplayWidth.Auto);

        optionViewContext.Entity = this;
        optionViewContext.ShowLabels = true;
        optionViewContext.LabelWidth = 100;

        return optionViewContext;
    }

    /// <summary>
    /// Rebuilds the navigation and processing grids for the chosen view, then preselects the first
    /// navigation entry.
    /// </summary>
    private async Task ViewOptionChanged(string viewOptionName)
    {
        this.ViewOptionName = viewOptionName;

        // Both contexts are cleared first, so bound views drop the old grids before the new ones
        // arrive.
        this.NavigationGridContext = null;
        this.ProcessingGridContext = null;

        // The first call forces the navigation lists to reload; later calls reload only while the
        // shared state reports pending changes.
        if (!this._isInitialized)
        {
            this.NavigationGridContext = this.SetNavigationGridContext(true);
            this._isInitialized = true;
        }
        else
        {
            this.NavigationGridContext = this.SetNavigationGridContext(this._changeCompositionSharedState.HasPendingChanges);
        }

        // Navigation must be built first, because it refills the push/pull dictionary that the
        // processing grid builders receive.
        this.ProcessingGridContext = await this.SetProcessingGridContext();
        // Runs last: it sets the filters the processing grid reads and selects items in the cached
        // navigation contexts.
        this.PreSelectFirstNavigationItem();
    }

    private void PreSelectFirstNavigationItem()
    {
        // The cases use nameof, while the rest of the class compares against .Name, so they match
        // only while each option's Name equals its member name. The recipe-and-material view has
        // no case and gets no preselection.
        switch (this.ViewOptionName)
        {
            case nameof(BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials):
                this.PreSelectFirstMaterialInNavigation();
                break;
            case nameof(BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe):
                this.PreSelectFirstRecipeInNavigation();
                break;
        }
    }

    private void PreSelectFirstRecipeInNavigation()
    {
        // With no recipes the selection is null and the filter carries no condition.
        var firstRecipe = this.Recipes.FirstOrDefault();
        this._recipeNavigationContext.CurrentItem = this._recipeNavigationContext.SelectedItem = firstRecipe;
        this.RecipeFilter = firstRecipe == null
            ? new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>()
            : new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>(x => x.RecipeId,
                firstRecipe.Id);
    }

    private void PreSelectFirstMaterialInNavigation()
    {
        // Works like the recipe version, but the filter ANDs MaterialId with MaterialTypeName,
        // matching what a navigation click sets.
        var firstMaterial = this.Materials.FirstOrDefault();
        this._materialNavigationContext.CurrentItem = this._materialNavigationContext.SelectedItem = firstMaterial;
        this.MaterialFilter = firstMaterial is null
            ? new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>()
            : new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(
                NorrorelBooleanOperator.And,
                new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(x => x.MaterialId,
                    firstMaterial.MaterialId),
                new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(x => x.MaterialTypeName,
                    firstMaterial.MaterialTypeName));
    }

    /// <summary>
    /// Returns the navigation context for the current view, or null for the combined view, and
    /// refreshes the push/pull lookup on every call.
    /// </summary>
    private INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        // Reset to true on every call, so leaving the combined view brings the navigation pane
        // back.
        this.HasNavigationGrid = true;

        if (refreshData)
        {
            // Nulling both lists makes the ??= in the create methods reload them.
            this.Recipes = null;
            this.Materials = null;
        }

        this._hasPushPullDataForRecipeDict.Clear();

        // DistinctBy keeps the first row per recipe, so Add never sees a duplicate key: rows for
        // recipes 5, 5 and 7 give two entries, 5 and 7.
        foreach (var recipeRow in this.BaseProcessingRows.DistinctBy(x => x.RecipeId))
        {
            this._hasPushPullDataForRecipeDict.Add(recipeRow.RecipeId, recipeRow.Recipe.HasPushPullData);
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return this.CreateRecipeNavigationGridContext();
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return this.CreateMaterialNavigationGridContext();
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            // The combined view has no navigation, so turning this off moves the processing grid
            // to the placement without navigation.
            this.HasNavigationGrid = false;

            return null;
        }

        // Any other view name is rejected.
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    private INorrorelGridContext CreateRecipeNavigationGridContext()
    {
        // Reloads only when the list is null, which means on first use or after
        // SetNavigationGridContext cleared it.
        this.Recipes ??= this._changeCompositionSharedState.Configuration.GetEntities<ListRecipe>();

        if (this._recipeNavigationContext == null)
        {
            // Items come through a lambda, so a reloaded Recipes list appears without recreating
            // the context.
            this._recipeNavigationContext =
                CommonGridContexts.CreateEntityNavigationGridContext(() => this.Recipes);

            // Selecting a recipe narrows the per-recipe grid to that recipe's rows. The handler
            // does synchronous work and awaits a completed task only to fit the async delegate.
            this._recipeNavigationContext.SelectedItemChanged = async recipe =>
            {
                this.RecipeFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>(
                    x => x.RecipeId, recipe.Id);

                await Task.CompletedTask;
            };
        }

        return this._recipeNavigationContext;
    }

    private INorrorelGridContext CreateMaterialNavigationGridContext()
    {
        // Reloaded from the shared consolidated rows only when null.
        this.Materials ??= this._changeCompositionSharedState.ConsolidatedCompositionRows;

        if (this._materialNavigationContext == null)
        {
            // Built once as a single-column, single-select list that shows each material's display
            // value with the consolidated composition decorator. Grid lines, indicator, filter
            // row, footer and row striping are turned off.
            this._materialNavigationContext = new NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionMaterialRow>();
            this._materialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials,
                x => x.Material.DisplayValue).WithDecorator<BatchProcessingChangeConsolidatedCompositionMaterialRow>(ConsolidatedCompositionGridContextBuilder.ConsolidatedCompositionCodeDecorator).WithWidthInStars(1);
            this._materialNavigationContext.ShowGridLines = false;
            this._materialNavigationContext.ShowIndicator = false;
            this._materialNavigationContext.ShowAutoFilterRow = false;
            this._materialNavigationContext.AlternateRowColor = NorrorelColor.None;
            this._materialNavigationContext.IsMultiSelect = false;
            this._materialNavigationContext.ShowFooter = false;
            this._materialNavigationContext.ShowTotalOnFooter = false;
            // Read through a lambda, so a reloaded Materials collection is picked up.
            this._materialNavigationContext.DynamicItems = () => this.Materials;

            // Selecting a material filters the per-material grid on both MaterialId and
            // MaterialTypeName.
            this._materialNavigationContext.SelectedItemChanged = async material =>
            {
                var materialIdFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(
                    x => x.MaterialId, material.MaterialId);
                var materialTypeNameFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(
                    x => x.MaterialTypeName, material.MaterialTypeName);

                this.MaterialFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(
                    NorrorelBooleanOperator.And,
                    materialIdFilter, materialTypeNameFilter);
                await Task.CompletedTask;
            };
        }

        return this._materialNavigationContext;
    }

    /// <summary>
    /// Rebuilds the derived row lists from BaseProcessingRows, then returns the processing grid for
    /// the current view.
    /// </summary>
    private async Task<INorrorelGridContext> SetProcessingGridContext()
    {
        // Because both lists are cleared here, the empty checks below always pass, and the lists
        // are rebuilt whenever base rows exist.
        this.MaterialProcessingRows.Clear();
        this.RecipeAndMaterialProcessingRows.Clear();

        // Must run before the row calculations, because it also creates
        // FormulaTranslatedEnumHelper, whose Token they read directly. It runs only once; later
        // calls reuse the cached list and that helper.
        this._constraintTypes ??= await this.GetTranslatedMaterialConstraintTypes();

        if (this.MaterialProcessingRows.IsNullOrEmpty() && !this.BaseProcessingRows.IsNullOrEmpty())
        {
            this.CalculateMaterialProcessingRows();
        }

        if (this.RecipeAndMaterialProcessingRows.IsNullOrEmpty() && !this.BaseProcessingRows.IsNullOrEmpty())
        {
            this.CalculateRecipeAndMaterialProcessingRows();
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return this.CreateRecipeProcessingGridContext();
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return this.CreateMaterialProcessingGridContext();
        }

        if (this.ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            return this.CreateRecipeAndMaterialProcessingGridContext();
        }

        // Same rejection as for the navigation grid.
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    /// <summary>
    /// Builds the translated constraint types from the working data set's unit, its display type
    /// and the reference external constraint, and stores the helper in the shared state.
    /// </summary>
    private async Task<List<BestmixFormulaConsolidatedMaterialConstraintType>> GetTranslatedMaterialConstraintTypes()
    {
        var recipes = this.BaseProcessingRows.Select(x => x.Recipe);
        var workingDataSet = new WorkingDataSet(this.ClientContext);

        // A missing unit system, composition unit or description falls back to an empty string.
        var unitConstraint = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // True only when the composition display type is on batch weight.
        var isOnBatchWeight = workingDataSet.CompositionDisplayTypeName ==
                              BestmixCompositionDisplayType.OnBatchWeight.Name;

        string referenceExternalConstraint = null;

        // Looked up through the API only when a reference external constraint id is configured; an
        // empty result leaves it null, and it then becomes empty.
        var referenceExternalConstraintId =
            new ApplicationSettings(this.ClientContext).ReferenceExternalConstraintId;
        if (referenceExternalConstraintId != null)
        {
            var referenceExternalConstraints = await this.ApiClient.GetListObjects<ListExternalConstraint>(
                ApiFilter.ForField("Id", referenceExternalConstraintId.Value));
            referenceExternalConstraint = referenceExternalConstraints?.FirstOrDefault()?.DescriptionOrNoDescription;
        }

        referenceExternalConstraint ??= string.Empty;

        // Replaces any helper already in the shared state; later argument tokens and row keys come
        // from this instance.
        this._changeCompositionSharedState.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(isOnBatchWeight,
            unitConstraint, referenceExternalConstraint, true);
        // Registers each recipe's absolute-composition and reference-nutrient flags. The recipes
        // sequence is lazy over BaseProcessingRows, so a recipe with several rows is registered
        // once per row.
        foreach (var recipe in recipes)
        {
            this._changeCompositionSharedState.FormulaTranslatedEnumHelper.RegisterTranslatedConsolidatedCompositionEnums(
                recipe.HasAbsoluteComposition, recipe.HasValidReferenceNutrientAndValue);
        }

        // The types are read from a static tracker, keyed by the new helper's token.
        var translatedMaterialConstraintTypes =
            FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(
                this._changeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);

        return translatedMaterialConstraintTypes;
    }

    /// <summary>
    /// Adds one per-material row for each base row, carrying the result name, recipe, material
    /// identity, constraint and translation key.
    /// </summary>
    private void CalculateMaterialProcessingRows()
    {
        foreach (var baseRow in this.BaseProcessingRows)
        {
            // The token is stamped on the base row first, so the new row gets the same key.
            baseRow.TranslatedEnumKey = this._changeCompositionSharedState.FormulaTranslatedEnumHelper.Token;
            this.MaterialProcessingRows.Add(new BatchProcessingChangeConsolidatedCompositionPerMaterialRow
            {
                ChangeCompositionResultName = baseRow.ChangeCompositionResultName,
                RecipeId = baseRow.RecipeId,
                MaterialTypeName = baseRow.MaterialTypeName,
                MaterialId = baseRow.MaterialId,
                ConsolidatedMaterialConstraint = baseRow.ConsolidatedMaterialConstraint,
                TranslatedEnumKey = baseRow.TranslatedEnumKey,
            });
        }
    }

    /// <summary>
    /// Works like CalculateMaterialProcessingRows, and also puts the application's
    /// UseRecipeVersions flag on every row.
    /// </summary>
    private void CalculateRecipeAndMaterialProcessingRows()
    {
        var useVersions = this._applicationSettings.UseRecipeVersions;

        foreach (var baseRow in this.BaseProcessingRows)
        {
            baseRow.TranslatedEnumKey = this._changeCompositionSharedState.FormulaTranslatedEnumHelper.Token;
            this.RecipeAndMaterialProcessingRows.Add(new BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow
            {
                ChangeCompositionResultName = baseRow.ChangeCompositionResultName,
                RecipeId = baseRow.RecipeId,
                MaterialTypeName = baseRow.MaterialTypeName,
                MaterialId = baseRow.MaterialId,
                ConsolidatedMaterialConstraint = baseRow.ConsolidatedMaterialConstraint,
                TranslatedEnumKey = baseRow.TranslatedEnumKey,
                UseVersions = useVersions
            });
        }
    }

    /// <summary>
    /// The per-recipe grid edits BaseProcessingRows directly, filtered by RecipeFilter. Cell edits
    /// call SetFormulaMaterialValue and type changes call ConstraintTypeChanged.
    /// </summary>
    private INorrorelGridContext CreateRecipeProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateRecipeProcessingGridContext(
            this._constraintTypes,
            this.SetFormulaMaterialValue,
            this.ConstraintTypeChanged,
            this._compositionDecimals,
            this.Permissions.HasFunctionPermission(BestmixFunctionPermission
                .RecipeFunction_ManageLowerAndUpperLimits),
            this._hasPushPullDataForRecipeDict,
            true);

        gridContext.DynamicItems = () => this.BaseProcessingRows;
        gridContext.DynamicFixedFilter = () => this.RecipeFilter;
        // Passing true makes Set all use the recipe-context mapping: the distinct recipes of the
        // visible rows, with each visible row's material.
        gridContext.ContextMenuItems = this.CreateContextMenuButtons(true);

        return gridContext;
    }

    /// <summary>
    /// The per-material grid shows MaterialProcessingRows under MaterialFilter, and it also
    /// receives the application settings.
    /// </summary>
    private INorrorelGridContext CreateMaterialProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateMaterialProcessingGridContext(
                this._constraintTypes,
                this.SetFormulaMaterialValue,
                this.ConstraintTypeChanged,
                this._compositionDecimals,
                this.Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits), this._hasPushPullDataForRecipeDict,
                _applicationSettings,
                true);

        gridContext.DynamicItems = () => this.MaterialProcessingRows;
        gridContext.DynamicFixedFilter = () => this.MaterialFilter;
        // Passing false makes Set all target only the selected row's material, across the recipes
        // of the visible rows.
        gridContext.ContextMenuItems = this.CreateContextMenuButtons(false);

        return gridContext;
    }

    /// <summary>
    /// The combined grid has no fixed filter, so it shows every recipe-and-material row.
    /// </summary>
    private INorrorelGridContext CreateRecipeAndMaterialProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateRecipeAndMaterialProcessingGridContext(
            this._constraintTypes,
            this.SetFormulaMaterialValue,
            this.ConstraintTypeChanged,
            this._compositionDecimals,
            this.Permissions.HasFunctionPermission(BestmixFunctionPermission
                .RecipeFunction_ManageLowerAndUpperLimits),
            this._hasPushPullDataForRecipeDict,
            true);

        gridContext.DynamicItems = () => this.RecipeAndMaterialProcessingRows;
        // Uses the recipe-context Set all mapping.
        gridContext.ContextMenuItems = this.CreateContextMenuButtons(true);

        return gridContext;
    }

    /// <summary>
    /// Finishing does no extra work and always succeeds; the write happens in Save.
    /// </summary>
    public Task<bool> OnFinish()
    {
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public bool FinishFast => false;

    public bool CanSave => true;

    /// <summary>
    /// Writes BaseProcessingRows through the processing helper under a wait cursor and a busy
    /// indicator. Any exception from the helper propagates, so true is returned only after the
    /// write completes.
    /// </summary>
    public async Task<bool> Save()
    {
        using (this.WaitCursor.CreateWaitCursor(false))
        {
            using (new BusyIndicator(this))
            {
                await this._processingHelper.ExecuteChangeConsolidatedMaterialConstraints(this
                    .BaseProcessingRows);
            }
        }

        return true;
    }

    /// <summary>
    /// Creates one Set all button, whose command runs SetAllFormulaMaterialValues and is enabled
    /// only while CanSetAllChangeCompositionProcessing holds.
    /// </summary>
    private NorrorelMenuItemCollection CreateContextMenuButtons(bool recipeProcessingContext)
    {
        var applyAllCommand = this.CommandBuilder.CreateAsync(() => this.SetAllFormulaMaterialValues(recipeProcessingContext),
            () => this.CanSetAllChangeCompositionProcessing);

        var addContextMenuItemCollection = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, applyAllCommand)
        };

        return addContextMenuItemCollection;
    }

    /// <summary>
    /// Copies the selected cell's value into the same column of every visible row, then mirrors the
    /// result into the derived lists.
    /// </summary>
    private async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
    {
        var selectedRow = (BatchProcessingChangeConsolidatedCompositionMaterialRow)this.ProcessingGridContext.SelectedItem;
        var fieldKey = this.ProcessingGridContext.SelectedColumn.Key;

        // nameof on a member access yields only the last identifier, so the Max key maps to
        // "VisualMaximum"; any unmapped key throws.
        double? valueForAllItems = null;var fieldName = fieldKey.Name switch
        {
            nameof(GridFieldKeys.FormulaCompositionGridFieldKey.Max) => nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum),
            nameof(GridFieldKeys.FormulaCompositionGridFieldKey.Min) => nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum),
            nameof(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit) => nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit),
            nameof(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit) => nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit),
            _ => throw new Exception(@"Unsupported fieldName")
        };

        // A null value on the selected row is passed on as null.
        switch (fieldName)
        {
            case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum):
                valueForAllItems = selectedRow.ConsolidatedMaterialConstraint.VisualMaximum;
                break;
            case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum):
                valueForAllItems = selectedRow.ConsolidatedMaterialConstraint.VisualMinimum;
                break;
            case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit):
                valueForAllItems = selectedRow.ConsolidatedMaterialConstraint.VisualUpperLimit;
                break;
            case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit):
                valueForAllItems = selectedRow.ConsolidatedMaterialConstraint.VisualLowerLimit;
                break;
        }

        // Visible rows are those left after the grid's filters; when there are none, nothing
        // changes.
        var listRowCellArg = this.ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeConsolidatedCompositionMaterialRow>().ToList();

        if (listRowCellArg.IsNullOrEmpty()) { return; }

        List<int> recipeIds;
        List<NorrorelTypedId> materialTypedIds;

        // In the per-material context every visible row's recipe id is kept; in the recipe context
        // the ids are made distinct.
        if (!recipeProcessingContext)
        {
            recipeIds = listRowCellArg.Select(x => x.RecipeId).ToList();
        }
        else
        {
            recipeIds = listRowCellArg.Select(x => x.RecipeId).Distinct().ToList();
        }

        // Example: in the per-material view, with three visible rows for recipes 1, 2 and 3 and a
        // selected Max of 10, the value 10 goes to all three rows. The recipe ids are [1, 2, 3]
        // and the material list holds only the selected row's material.
        if (!recipeProcessingContext)
        {
            materialTypedIds = new List<NorrorelTypedId>
            {
                selectedRow.MaterialTypedId
            };
        }
        else
        {
            materialTypedIds = listRowCellArg.Select(x => x.MaterialTypedId).ToList();
        }

        var restoreMode = fieldName.DetermineRestoreMode();

        // The helper receives the visible rows, the value and BaseProcessingRows; the two Update
        // calls then copy the base values into the derived lists.
        await this._processingHelper.SetValueBatchProcessing(this, listRowCellArg, restoreMode, fieldName, valueForAllItems,
            this._changeCompositionSharedState.FormulaTranslatedEnumHelper?.Token,
            this.BaseProcessingRows, this._changeCompositionSharedState.Configuration);

        this.UpdateMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);

        this.UpdateRecipeAndMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
    }

    /// <summary>
    /// Grid edit callback: the helper applies the edited cells against BaseProcessingRows using the
    /// push/pull cache helper. The derived lists are then refreshed for the edited materials and
    /// recipes.
    /// </summary>
    private async Task SetFormulaMaterialValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        await this._processingHelper.SetMaterialConstraintValues(this, listRowCellArg, fieldName,
            this._changeCompositionSharedState.FormulaTranslatedEnumHelper?.Token,
            this._formulaPushPullFrameworkCacheHelper,
            this.BaseProcessingRows, this._changeCompositionSharedState.Configuration);

        // Each cell's CurrentRow supplies the material typed id and recipe id used to pick the
        // rows to refresh.
        this.UpdateMaterialProcessingRows(
            listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow)
                .MaterialTypedId).ToList(),
            listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).RecipeId)
                .ToList(), fieldName);

        this.UpdateRecipeAndMaterialProcessingRows(
            listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow)
                .MaterialTypedId).ToList(),
            listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).RecipeId)
                .ToList(), fieldName);
    }

    /// <summary>
    /// Copies one field's values from the matching base rows into MaterialProcessingRows, together
    /// with the result name.
    /// </summary>
    private void UpdateMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
    {
        // Update the material processing rows with the new constraint values.
        foreach (var materialProcessingRowToUpdate in this.MaterialProcessingRows.Where(x =>
                     norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(((BatchProcessingChangeConsolidatedCompositionMaterialRow)x).RecipeId)))
        {
            // Material and recipe ids are matched independently, so ids [A, B] with recipes [1, 2]
            // select any existing rows for A1, A2, B1 and B2. Each selected row then reads the
            // base row with the same recipe and material.
            var baseRow = this.BaseProcessingRows.FirstOrDefault(x => x.RecipeId == materialProcessingRowToUpdate.RecipeId && x.MaterialTypedId == materialProcessingRowToUpdate.MaterialTypedId);
            var constraint = baseRow.ConsolidatedMaterialConstraint;

            // For the four limits, both the visual value and the stored value are copied; for
            // ConstraintTypeName only the name is copied. Any other field name throws.
            switch (fieldName)
            {
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMinimum =
                        constraint.VisualMinimum;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Minimum = constraint.Minimum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMaximum =
                        constraint.VisualMaximum;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Maximum = constraint.Maximum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualLowerLimit =
                        constraint.VisualLowerLimit;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.LowerLimit =
                        constraint.LowerLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualUpperLimit =
                        constraint.VisualUpperLimit;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.UpperLimit =
                        constraint.UpperLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.ConstraintTypeName =
                        constraint.ConstraintTypeName;
                    break;
                default:
                    throw new Exception(@"Unsupported fieldName");
            }

            // The result name follows the base row, so a status change shows in this view too.
            materialProcessingRowToUpdate.ChangeCompositionResultName = baseRow.ChangeCompositionResultName;
        }
    }

    /// <summary>
    /// Does the same as UpdateMaterialProcessingRows, but for RecipeAndMaterialProcessingRows.
    /// </summary>
    private void UpdateRecipeAndMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
    {
        // Update the recipe and material contexts with the new constraint values.
        foreach (var RecipeAndMaterialProcessingRowToUpdate in this.RecipeAndMaterialProcessingRows.Where(x =>
                     norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
        {
            // Uses the same independent id matching and base row lookup as the per-material
            // update.
            var baseRow = this.BaseProcessingRows.FirstOrDefault(x => x.RecipeId == RecipeAndMaterialProcessingRowToUpdate.RecipeId && x.MaterialTypedId == RecipeAndMaterialProcessingRowToUpdate.MaterialTypedId);
            var constraint = baseRow.ConsolidatedMaterialConstraint;

            switch (fieldName)
            {
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMinimum =
                        constraint.VisualMinimum;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Minimum = constraint.Minimum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMaximum =
                        constraint.VisualMaximum;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Maximum = constraint.Maximum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualLowerLimit =
                        constraint.VisualLowerLimit;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.LowerLimit =
                        constraint.LowerLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualUpperLimit =
                        constraint.VisualUpperLimit;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.UpperLimit =
                        constraint.UpperLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.ConstraintTypeName =
                        constraint.ConstraintTypeName;
                    break;
                default:
                    throw new Exception(@"Unsupported fieldName");
            }

            RecipeAndMaterialProcessingRowToUpdate.ChangeCompositionResultName = baseRow.ChangeCompositionResultName;
        }
    }

    /// <summary>
    /// Called when a grid row's constraint type changes; the helper recomputes that row's
    /// constraint values for the new type.
    /// </summary>
    private async Task ConstraintTypeChanged(BatchProcessingChangeConsolidatedCompositionMaterialRow row,
        BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        // The new type is set on the row before the helper recomputes its values.
        row.ConstraintType = constraintType;

        await this._processingHelper.SetMaterialConstraintValues(row, constraintType);

        // A row with no pending action becomes an update. Rows that already carry another result
        // keep it. The base row is updated too, so the mirroring below carries the status.
        var baseRow = this.BaseProcessingRows.FirstOrDefault(x => x.RecipeId == row.RecipeId && x.MaterialTypedId == row.MaterialTypedId);
        if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        // In the per-recipe grid the edited row is itself in BaseProcessingRows, so both checks
        // hit the same row. For a row from a derived list, the row and its base row are updated
        // separately.
        if (baseRow != null && baseRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            baseRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        // Mirrors the constraint type name and the result name of this one recipe-and-material
        // pair into both derived lists.
        this.UpdateMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName));
        this.UpdateRecipeAndMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName));
    }
}
