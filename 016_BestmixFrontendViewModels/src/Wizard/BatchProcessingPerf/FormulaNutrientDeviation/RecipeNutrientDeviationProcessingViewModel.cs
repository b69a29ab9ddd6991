/*
 * Shows and edits nutrient deviation rows for a set of recipes as a wizard page, offering three
 * grid layouts over one shared list of rows. On activation, if the shared state reports pending
 * changes, it reloads the selected recipes and distinct nutrients from that state and fetches
 * fresh rows through the helper. It then selects the first navigation item for the current view
 * option, and that sets the filter the matching grid reads through a delegate. Edits in the
 * deviation columns go to the helper while the wizard's finish button is disabled. Save hands
 * every row to the helper under a wait cursor and busy indicator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Runtime.CompilerServices;
using DomainObjects = Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation;

/// <summary>
/// Save does the persisting work for the wizard; OnFinish itself only returns true.
/// </summary>
public class RecipeNutrientDeviationProcessingViewModel : WizardPageViewModelBase, ICanSave, IWizardFinisher
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Resolved once in the constructor from the settings key passed in. Like every setter here, it
    /// skips the change notification when the new value equals the old one.
    /// </summary>
    public IControlUserSetting NavigationGridUserSetting
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public INorrorelFormContext ViewOptionContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Compared ordinally. PreSelectFirstNavigationItem matches it against the nameof of two
    /// options, so any other value leaves both navigation selections and filters as they were. It
    /// starts as the per-nutrient option.
    /// </summary>
    public string ViewOptionName
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public RecipeNutrientDeviationDataViewModel WrapperViewModel
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reads ProcessingRows filtered by RecipeFilter; the per-nutrient context uses NutrientFilter,
    /// and the combined context has no fixed filter.
    /// </summary>
    public NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        ViewPerRecipeGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        ViewPerNutrientGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        ViewPerRecipeAndNutrientGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The single item source for all three data grids, which read it through a delegate.
    /// GetBatchProcessingRows replaces the whole list. Equals on a list compares references, so
    /// each new list raises a notification even when its contents match.
    /// </summary>
    public List<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>> ProcessingRows
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    } = new();

    public NorrorelGridContext<ListNutrient> NutrientNavigationGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<ListRecipe> RecipeNavigationGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The nutrient navigation grid reads this through a delegate. It is replaced only in
    /// OnActivated, with one entry per nutrient Id.
    /// </summary>
    public List<ListNutrient> SelectedNutrients
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    } = new();

    public List<ListRecipe> SelectedRecipes
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    } = new();

    /// <summary>
    /// Limits the per-nutrient grid to rows whose NutrientId equals the navigated nutrient's Id.
    /// When there is no nutrient it is a filter built without arguments.
    /// </summary>
    public NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        NutrientFilter
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        RecipeFilter
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read in OnActivated for HasPendingChanges, the configured recipes and the nutrient
    /// selection. The same instance is also handed to the helper, so both work on one state.
    /// </summary>
    private readonly IFormulaNutrientDeviationSharedState<DomainObjects.Formulas.Recipe, ListRecipe>
        _nutrientDeviationSharedState;

    private readonly BatchProcessingRecipeNutrientDeviationHelper _batchProcessingRecipeNutrientDeviationHelper;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// The helper and application settings are created first because CreateDataGridContexts reads
    /// _applicationSettings. The version and status columns are therefore decided once, for the
    /// life of this page.
    /// </summary>
    public RecipeNutrientDeviationProcessingViewModel(
        IFormulaNutrientDeviationSharedState<DomainObjects.Formulas.Recipe, ListRecipe>
            nutrientDeviationSharedState, NorrorelUserSettingKey navigationGridSettingsKey
        )
    {
        _batchProcessingRecipeNutrientDeviationHelper = new BatchProcessingRecipeNutrientDeviationHelper(nutrientDeviationSharedState, SharedBusinessServices);
        _nutrientDeviationSharedState = nutrientDeviationSharedState;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        WrapperViewModel = new RecipeNutrientDeviationDataViewModel(this);
        NavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(navigationGridSettingsKey);
        // Set before CreateViewOptionContext so the lookup bound to it starts on the per-nutrient
        // view.
        ViewOptionName = BatchProcessingRecipeNutrientDeviationViewOptions.ViewPerNutrients.Name;

        CreateViewOptionContext();
        CreateNutrientNavigationGridContext();
        CreateRecipeNavigationGridContext();
        CreateDataGridContexts();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Without pending changes, the earlier rows and selections stay as they were and only the
        // navigation selection is reset below.
        if (_nutrientDeviationSharedState.HasPendingChanges)
        {
            SelectedRecipes = _nutrientDeviationSharedState.Configuration.GetEntities<ListRecipe>();
            // The nutrient selection can list a nutrient more than once, and DistinctBy keeps the
            // first entry for each Id. Example: entries with Ids 7, 7, 9 give two nutrients, 7 and
            // 9.
            SelectedNutrients = _nutrientDeviationSharedState.NutrientSelection
                .Select(x => x.Nutrient)
                .DistinctBy(x => x.Id)
                .ToList();
            // Rows are fetched after both selection lists are set, and before the first navigation
            // item is chosen.
            await GetBatchProcessingRows();
        }
        // Runs on every activation, so returning to this page always moves the navigation back to
        // the first item of the current view.
        PreSelectFirstNavigationItem();
    }

    private async Task GetBatchProcessingRows()
    {
        ProcessingRows = await _batchProcessingRecipeNutrientDeviationHelper.GetRecipeNutrientDeviationRows();
    }

    private void CreateViewOptionContext()
    {
        var context = new NorrorelFormContext2<RecipeNutrientDeviationProcessingViewModel>(this);
        // The lookup writes ViewOptionName through the x => x.ViewOptionName binding and calls
        // ViewOptionChanged with the chosen name.
        context.AddFieldEnumLookup(
                BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName,
                BatchProcessingRecipeNutrientDeviationViewOptions.GetAll(),
                ViewOptionChanged,
                DisplayWidth.Xxxxx
            );
        context.LabelWidth = 100;
        ViewOptionContext = context;
    }

    private Task ViewOptionChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        // Switching views resets the selection, so the grid that is now visible gets a filter for
        // its first navigation item.
        PreSelectFirstNavigationItem();
        return Task.CompletedTask;
    }

    private void CreateNutrientNavigationGridContext()
    {
        NutrientNavigationGridContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(
            () => SelectedNutrients);

        // Each selection change builds a new filter on NutrientId. The per-nutrient grid picks it
        // up through its DynamicFixedFilter delegate.
        NutrientNavigationGridContext.SelectedItemChanged = nutrient =>
        {
            NutrientFilter = new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>(x => x.NutrientId, nutrient.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstNutrientInNavigation()
    {
        var currentNutrient = SelectedNutrients.FirstOrDefault();
        // Sets SelectedItem and then CurrentItem to the same value. The filter is then set
        // explicitly below rather than left to SelectedItemChanged.
        NutrientNavigationGridContext.CurrentItem =
            NutrientNavigationGridContext.SelectedItem = currentNutrient;

        // currentNutrient is null when SelectedNutrients is empty. The filter is then built
        // without arguments instead of reading an Id.
        NutrientFilter = currentNutrient == null
            ? new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>()
            : new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>(
                x => x.NutrientId, currentNutrient.Id);
    }

    private void CreateRecipeNavigationGridContext()
    {
        RecipeNavigationGridContext =
            CommonGridContexts.CreateEntityNavigationGridContext(
                () => SelectedRecipes);

        // Mirrors the nutrient navigation, but filters on FormulaId with the recipe's Id for the
        // per-recipe grid.
        RecipeNavigationGridContext.SelectedItemChanged = recipe =>
        {
            RecipeFilter = new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>(x => x.FormulaId, recipe.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstRecipeInNavigation()
    {
        var currentRecipe = SelectedRecipes.FirstOrDefault();
        RecipeNavigationGridContext.CurrentItem = RecipeNavigationGridContext.SelectedItem = currentRecipe;

        // With no recipes selected, the filter is built without arguments.
        RecipeFilter = currentRecipe == null
            ? new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>()
            : new NorrorelFilter<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>(
                x => x.FormulaId, currentRecipe.Id);
    }

    private void PreSelectFirstNavigationItem()
    {
        // Only the per-nutrient and per-recipe views have a navigation grid. Any other name
        // matches neither case and does nothing, which leaves the combined grid unfiltered.
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRecipeNutrientDeviationViewOptions.ViewPerNutrients):
                PreSelectFirstNutrientInNavigation();
                break;
            case nameof(BatchProcessingRecipeNutrientDeviationViewOptions.ViewPerRecipe):
                PreSelectFirstRecipeInNavigation();
                break;
        }
    }

    /// <summary>
    /// Each call builds a separate context with its own two bands, so changes to one grid's layout
    /// do not reach the others.
    /// </summary>
    private void CreateDataGridContexts()
    {
        ViewPerNutrientGridContext = CreateViewPerNutrientGridContext();
        ViewPerRecipeGridContext = CreateViewPerRecipeGridContext();
        ViewPerRecipeAndNutrientGridContext = CreateViewPerRecipeAndNutrientGridContext();
    }

    /// <summary>
    /// The four constraint columns pass false and no change callback, unlike the deviation columns.
    /// Each row's NumberOfDecimals sets its decimal count.
    /// </summary>
    private void AddConstraintColumns(NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>> ctx, NorrorelGridBand gridBand)
    {
        ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, false, x => x.NumberOfDecimals).WithBand(gridBand);
        ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, false, x => x.NumberOfDecimals).WithBand(gridBand);
        ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, false, x => x.NumberOfDecimals).WithBand(gridBand);
        ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, false, x => x.NumberOfDecimals).WithBand(gridBand);
    }

    private void AddDeviationColumns(NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>> ctx, NorrorelGridBand gridBand)
    {
        // A change of deviation type goes to OnNutrientDeviationTypeChanged with the edited row
        // and the new type.
        ctx.AddFieldEnumLookup(
                BestmixToken.Field_DeviationType,
                x => x.DeviationType,
                BestmixNutrientDeviationType.GetAll(),
                OnNutrientDeviationTypeChanged)
            .WithBand(gridBand);

        // Both deviation bounds pass true and share OnNutrientDeviationValueChanged as their
        // callback.
        ctx.AddFieldNumeric(BestmixToken.Field_DeviationMinimum,
                x => x.VisualDeviationMinimum,
                true,
                x => x.NumberOfDecimals,
                OnNutrientDeviationValueChanged)
            .WithBand(gridBand);

        ctx.AddFieldNumeric(BestmixToken.Field_DeviationMaximum,
                x => x.VisualDeviationMaximum,
                true,
                x => x.NumberOfDecimals,
                OnNutrientDeviationValueChanged)
            .WithBand(gridBand);
    }

    /// <summary>
    /// Receives the cell values of one edit, which can span several rows. The helper call is
    /// synchronous, and the finish button is disabled only for its duration.
    /// </summary>
    private async Task OnNutrientDeviationValueChanged(List<RowCellValue> rowCallValues)
    {

        Wizard.IsFinishEnabled = false;

        // Cells whose CurrentRow is not a deviation row are dropped, and rows are not
        // deduplicated. Example: three cells, one of them on another row type, give a list of two.
        var rows = rowCallValues.Select(x => x.CurrentRow as BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>).Where(x => x != null).ToList();
        _batchProcessingRecipeNutrientDeviationHelper.OnNutrientDeviationValueChanged(rows);

        Wizard.IsFinishEnabled = true;
    }

    private async Task OnNutrientDeviationTypeChanged(BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe> row, BestmixNutrientDeviationType type)
    {
        Wizard.IsFinishEnabled = false;

        // The finish button stays disabled until the helper's awaited work on this row is done.
        await _batchProcessingRecipeNutrientDeviationHelper.OnNutrientDeviationTypeChanged(row, type);

        Wizard.IsFinishEnabled = true;
    }

    private NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        CreateViewPerRecipeGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>();

        // The first band holds the descriptive columns and the second holds the constraint and
        // deviation columns. Neither band can be moved.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientDeviationResult.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);
        // Runs before the constraint and deviation columns are added, so only the descriptive
        // columns land in the first band.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        AddConstraintColumns(ctx, constraintsBand);
        AddDeviationColumns(ctx, constraintsBand);

        ctx.GridBands.Add(constraintsBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        // The delegate reads RecipeFilter each time it is called. Replacing that property changes
        // the visible rows without rebuilding the context.
        ctx.DynamicFixedFilter = () => RecipeFilter;
        ctx.DynamicItems = () => ProcessingRows;

        return ctx;
    }

    private NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        CreateViewPerNutrientGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>();

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientDeviationResult.DisplayValue);
        // The nutrient is fixed by NutrientFilter here, so the descriptive columns describe each
        // row's formula instead.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);
        // The version column exists only when the application uses recipe versions. The status
        // column that follows needs recipe statuses and starts hidden.
        if (_applicationSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version);
        }

        if (_applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Formula.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);

        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        AddConstraintColumns(ctx, constraintsBand);
        AddDeviationColumns(ctx, constraintsBand);

        ctx.GridBands.Add(constraintsBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        // The delegate reads NutrientFilter each time it is called, so a new filter from the
        // navigation takes effect without rebuilding the context.
        ctx.DynamicFixedFilter = () => NutrientFilter;
        ctx.DynamicItems = () => ProcessingRows;

        return ctx;
    }

    private NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>
        CreateViewPerRecipeAndNutrientGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingFormulaNutrientDeviationRow<DomainObjects.Formulas.Recipe, ListRecipe>>();

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var constraintsBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientDeviationResult.DisplayValue);
        // With no fixed filter, this grid shows every row, so a recipe column tells the rows
        // apart.
        ctx.AddFieldLabel(BestmixToken.Field_Recipe, x => x.Formula.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);

        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        AddConstraintColumns(ctx, constraintsBand);
        AddDeviationColumns(ctx, constraintsBand);

        ctx.GridBands.Add(constraintsBand);

        ctx.AddBandSeparator = true;
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        // No DynamicFixedFilter is set, so every row in ProcessingRows is shown.
        ctx.DynamicItems = () => ProcessingRows;

        return ctx;
    }

    /// <summary>
    /// Returns whatever the helper reports for saving the whole row list. The wait cursor and busy
    /// indicator are disposed when the await completes.
    /// </summary>
    public async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
           return await _batchProcessingRecipeNutrientDeviationHelper.SaveChanges(ProcessingRows);
        }
    }

    /// <summary>
    /// Saving is offered whenever the wizard asks.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Returns true without doing any work of its own.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        return true;
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

    /// <summary>
    /// Returns false in every case.
    /// </summary>
    public bool FinishFast => false;
}
