/*
 * Backs a wizard page where nutrient constraints (minimum, maximum, lower and upper limit, target)
 * are edited across many multiblend recipes at once. On activation it asks a shared function to
 * compute the rows and keeps them in BaseProcessingRows. Every processing grid reads those rows,
 * whichever of the three view options is chosen: per recipe, per nutrient, or both combined. A
 * navigation grid selection sets a filter that narrows the processing grid. Cell edits and the Set
 * All menu command send changed values, together with push-pull data per recipe, to a second
 * shared function, and its returned rows are copied into the matching base rows in place. Save
 * then hands the rows to the processing helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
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
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Dtos.Recipes;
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
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend;

/// <summary>
/// Wizard page view model for the nutrient constraint step. It can finish and save the wizard, and
/// it shares state with the other pages through the two injected shared-state objects.
/// </summary>
public class RecipeMultiblendChangeNutrientConstraintsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Multiblend state shared across pages. OnInitialized uses it to sync data and read the
    /// current dimension, and the row calculation sends it along as a pass-through object.
    /// </summary>
    protected readonly RecipeMultiblendSharedState _multiblendSharedState;
    private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
    private readonly MultiblendBatchProcessingNutrientConstraintsHelper _processingHelper;
    /// <summary>
    /// Holds the configuration, the chosen nutrient constraint rows and the HasPendingChanges flag
    /// that tells OnActivated whether to recalculate.
    /// </summary>
    private readonly IRecipeChangeNutrientConstraintsSharedState _nutrientConstraintSharedState;
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    /// <summary>
    /// Both navigation contexts are created once and then cached. Later calls to the Create methods
    /// return the same instance and only reload the item lists.
    /// </summary>
    private NorrorelGridContext<ListRecipe> _recipeNavigationContext;
    private NorrorelGridContext<ListNutrient> _nutrientNavigationContext;
    private readonly ApplicationSettings _applicationSettings;
    private readonly NorrorelUserSettingKey _processingUserSettingKey;
    /// <summary>
    /// Shared by OnActivated and ViewOptionChanged. While it is false, the next view change reloads
    /// the navigation lists and the next activation recalculates the rows.
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Enables Set All only when rows are selected and an editable column is current whose key is
    /// not the excluded Type key.
    /// </summary>
    private bool _canSetAllChangeCompositionProcessing => ProcessingGridContext?.SelectedItems != null && ProcessingGridContext.SelectedColumn != null &&
                                                          ProcessingGridContext.SelectedColumn.IsEditable && ProcessingGridContext.SelectedColumn.Key !=
                                                          GridFieldKeys.FormulaCompositionGridFieldKey.Type;

    /// <summary>
    /// Set by the recipe navigation selection or by PreSelectFirstRecipeInNavigation. The
    /// per-recipe processing grid reads it through its DynamicFixedFilter lambda, so the latest
    /// value always applies.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow> RecipeFilter
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(RecipeFilter));
        }
    }

    /// <summary>
    /// Counterpart of RecipeFilter for the per-nutrient grid. It filters rows on NutrientId.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow> NutrientFilter
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NutrientFilter));
        }
    }

    /// <summary>
    /// Starts as an empty list, not null. CreateRecipeNavigationGridContext therefore loads recipes
    /// only after SetNavigationGridContext(true) has reset this list to null.
    /// </summary>
    public List<ListRecipe> Recipes
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Recipes));
        }
    } = new List<ListRecipe>();

    /// <summary>
    /// Starts as an empty list. Like Recipes, it is filled from the shared constraint rows only
    /// after a refresh sets it to null.
    /// </summary>
    public List<ListNutrient> Nutrients
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Nutrients));
        }
    } = new List<ListNutrient>();

    /// <summary>
    /// When this holds entries, CreateFormContexts builds the option view form from it and its
    /// first entry becomes the view option name.
    /// </summary>
    public List<NorrorelDomainType> OptionViewDomainTypes
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(OptionViewDomainTypes));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Also raises change notifications for the two derived grid properties, because both of them
    /// depend on this flag.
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
            OnPropertyChanged(nameof(ProcessingGridWithNavigation));
            OnPropertyChanged(nameof(ProcessingGridWithoutNavigation));
            OnPropertyChanged(nameof(HasNavigationGrid));
        }
    } = true;

    /// <summary>
    /// Holds the Name of one of the three view options. Both the navigation switch and the
    /// processing grid switch compare against it, and an unknown name throws there.
    /// </summary>
    public string ViewOptionName
    {
        get;
        set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    public INorrorelFormContext OptionViewContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }

    public INorrorelFormContext CustomFieldViewContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CustomFieldViewContext));
        }
    }

    public INorrorelGridContext NavigationGridContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NavigationGridContext));
        }
    }

    /// <summary>
    /// Notifies both derived grid properties as well, so that whichever one is bound picks up the
    /// new context.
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
            OnPropertyChanged(nameof(_canSetAllChangeCompositionProcessing));
            OnPropertyChanged(nameof(ProcessingGridWithNavigation));
            OnPropertyChanged(nameof(ProcessingGridWithoutNavigation));
            OnPropertyChanged(nameof(ProcessingGridContext));
        }
    }

    /// <summary>
    /// The one row list behind all three processing grids. ExecuteCalculateBatchProcessingRows
    /// replaces it, and SetValueBatchProcessing updates its rows in place by Id.
    /// </summary>
    public List<BatchProcessingChangeNutrientConstraintsRow> BaseProcessingRows
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(BaseProcessingRows));
        }
    }

    public IControlUserSetting ProcessingUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProcessingUserSetting));
        }
    }

    /// <summary>
    /// When a context is set, exactly one of these two properties returns it. Which one depends on
    /// whether the current view has a navigation grid.
    /// </summary>
    public INorrorelGridContext ProcessingGridWithNavigation => HasNavigationGrid ? ProcessingGridContext : null;

    public INorrorelGridContext ProcessingGridWithoutNavigation => HasNavigationGrid ? null : ProcessingGridContext;

    /// <summary>
    /// Formula data for recipe formulas only, keyed by formula Id. Cell edits and Set All look up
    /// the push-pull data for each affected recipe here.
    /// </summary>
    public Dictionary<int, FormulaData> FormulaDataByRecipeId
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FormulaDataByRecipeId));
        }
    }

    /// <summary>
    /// Stores the dependencies and creates both navigation contexts up front. Because Recipes and
    /// Nutrients are still empty lists at this point, no entities are loaded yet.
    /// </summary>
    public RecipeMultiblendChangeNutrientConstraintsViewModel(RecipeMultiblendEditViewModel multiblendViewModel, MultiblendBatchProcessingNutrientConstraintsHelper processingHelper, IRecipeChangeNutrientConstraintsSharedState sharedState,
        RecipeMultiblendSharedState multiblendSharedState, NorrorelUserSettingKey processingUserSettingKey)
    {
        _multiblendViewModel = multiblendViewModel;
        _processingHelper = processingHelper;
        _nutrientConstraintSharedState = sharedState;
        _processingUserSettingKey = processingUserSettingKey;
        HasNavigationGrid = true;
        _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);
        _applicationSettings = new ApplicationSettings(ClientContext);
        _multiblendSharedState = multiblendSharedState;
        CreateNutrientNavigationGridContext();
        CreateRecipeNavigationGridContext();
    }

    public override async Task OnInitialized()
    {
        // The processing grid's user setting is loaded before anything else, using the key that
        // was injected.
        ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_processingUserSettingKey);

        // Sets ViewOptionName as a side effect. The custom field form is built last, so
        // ViewPerNutrients is the name left in place.
        CreateFormContexts();

        // The shared state must be synced before the dimension data is read. ToDictionary throws
        // if two recipe formulas share an Id.
        await _multiblendSharedState.SyncDataForOptimization();
        var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(_multiblendSharedState.CurrentDimensionId);
        FormulaDataByRecipeId = dimensionData.Formulas.Values.Where(x => x.IsRecipe)
                                             .ToDictionary(x => x.Id, x => x);
        
        await base.OnInitialized();
    }

    /// <summary>
    /// Recalculates the rows on the first activation or when another page has flagged pending
    /// changes. Either way it then rebuilds the grids for the current view. In the recalculating
    /// branch, ViewOptionChanged sees the flag still set, or _isInitialized still false, so the
    /// navigation lists reload; the flag is cleared only afterwards.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (_nutrientConstraintSharedState.HasPendingChanges || _isInitialized == false)
        {
            // The busy indicator covers only the server calculation, not the grid rebuild that
            // follows.
            using (new BusyIndicator(this, ProcessingGridContext))
            {
                await ExecuteCalculateBatchProcessingRows();
            }

            await ViewOptionChanged(ViewOptionName);
            _nutrientConstraintSharedState.HasPendingChanges = false;
            _isInitialized = true;
        }
        else
        {
            await ViewOptionChanged(ViewOptionName);
        }
    }

    /// <summary>
    /// Sends the distinct typed nutrient ids (collected into a HashSet, so duplicates collapse),
    /// the chosen source of constraints and the end-product setting to the calculation function.
    /// The multiblend shared state travels as a pass-through object. The result comes back as JSON
    /// and becomes the new BaseProcessingRows. A snapshot is then set on every row.
    /// </summary>
    public async Task ExecuteCalculateBatchProcessingRows()
    {
        FunctionArgument arg = new CalculateBatchProcessingChangeNutrientConstrainsRowArg(_nutrientConstraintSharedState.NutrientConstraintsRows.Select(x => x.NutrientTypedId).ToHashSet(), _nutrientConstraintSharedState.UseConstraintsOfNutrientId,
            _nutrientConstraintSharedState.ShowValuesOnEndProduct)
        {
            PassThroughObject = _multiblendSharedState
        };
        
        BaseProcessingRows = (await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Configuration>(SharedFunction.RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows, _nutrientConstraintSharedState.Configuration, arg)).Result.Json.FromJson<List<BatchProcessingChangeNutrientConstraintsRow>>();
        BaseProcessingRows.ForEach(x => x.SetSnapshot());
    }

    /// <summary>
    /// Order matters here. The option view form is built only when domain types exist, and the
    /// custom field form always is, so the custom form's ViewOptionName assignment wins.
    /// </summary>
    private void CreateFormContexts()
    {
        if (OptionViewDomainTypes != null && OptionViewDomainTypes.Any())
        {
            OptionViewContext = CreateOptionViewContext();
        }

        CustomFieldViewContext = CreateCustomFieldViewContext();
    }

    /// <summary>
    /// Takes its starting view name from the first domain type and binds a lookup to
    /// ViewOptionName. Picking a value in the lookup calls ViewOptionChanged.
    /// </summary>
    private INorrorelFormContext CreateOptionViewContext()
    {
        ViewOptionName = OptionViewDomainTypes.First().Name;
        var optionViewContext = new NorrorelFormContext<RecipeMultiblendChangeNutrientConstraintsViewModel>();
        optionViewContext.AddFieldEnumLookup<RecipeMultiblendChangeNutrientConstraintsViewModel, NorrorelDomainType>(BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            OptionViewDomainTypes,
            ViewOptionChanged,
            DisplayWidth.Width150,
            false);
        optionViewContext.Entity = this;
        optionViewContext.LabelWidth = 100;
        return optionViewContext;
    }

    /// <summary>
    /// Builds the "view per" lookup over all three view options, starting on ViewPerNutrients. A
    /// change routes through ViewOptionChanged.
    /// </summary>
    private INorrorelFormContext CreateCustomFieldViewContext()
    {
        ViewOptionName = BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name;
        var optionViewContext = new NorrorelFormContext<RecipeMultiblendChangeNutrientConstraintsViewModel>();
        optionViewContext.AddFieldEnumLookup<RecipeMultiblendChangeNutrientConstraintsViewModel, BatchProcessingRecipeNutrientConstraintViewOptions>(BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            BatchProcessingRecipeNutrientConstraintViewOptions.GetAll(), ViewOptionChanged,
            DisplayWidth.Width150, false);
        optionViewContext.Entity = this;
        optionViewContext.ShowLabels = true;
        optionViewContext.LabelWidth = 100;
        return optionViewContext;
    }

    /// <summary>
    /// Clears both grid contexts before assigning new ones. The navigation Create methods return
    /// cached instances, and without the null step the equality check in each setter would skip the
    /// change notification. On the first run it forces a reload of the navigation lists; after
    /// that, it reloads them only when the shared state reports pending changes. The processing
    /// grid is built next, and then the first navigation item is preselected.
    /// </summary>
    private async Task ViewOptionChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        NavigationGridContext = null;
        ProcessingGridContext = null;
        if (_isInitialized == false)
        {
            NavigationGridContext = SetNavigationGridContext(true);
            _isInitialized = true;
        }
        else
        {
            NavigationGridContext = SetNavigationGridContext(_nutrientConstraintSharedState.HasPendingChanges);
        }

        ProcessingGridContext = await SetProcessingGridContext();
        PreSelectFirstNavigationItem();
    }

    /// <summary>
    /// Resets HasNavigationGrid to true first, so that only the combined view ends up without a
    /// navigation grid. When refreshData is true, nulling both lists makes the Create methods below
    /// load them again.
    /// </summary>
    private INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        HasNavigationGrid = true;
        if (refreshData)
        {
            Recipes = null;
            Nutrients = null;
        }

        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe.Name)
        {
            return CreateRecipeNavigationGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name)
        {
            return CreateNutrientNavigationGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipeAndNutrients.Name)
        {
            HasNavigationGrid = false;
            return null;
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    private INorrorelGridContext CreateRecipeNavigationGridContext()
    {
        if (Recipes == null)
        {
            // Reads recipes from the configuration held in the shared state.
            Recipes = _nutrientConstraintSharedState?.Configuration.GetEntities<ListRecipe>(ConfigurationObjectIndex.Main);
        }

        if (_recipeNavigationContext == null)
        {
            // The grid reads the list through a lambda, so replacing Recipes later is seen without
            // rebuilding the context.
            _recipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Recipes);
            _recipeNavigationContext.SelectedItemChanged = async recipe =>
            {
                // Selecting a recipe narrows the per-recipe processing grid to rows with that
                // RecipeId.
                RecipeFilter = new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>(x => x.RecipeId, recipe.Id);
                await Task.CompletedTask;
            };
        }

        return _recipeNavigationContext;
    }

    /// <summary>
    /// The nutrient list comes from the nutrient of each shared constraint row, in row order. It is
    /// assigned only when Nutrients is null, so a cached list stays until a refresh clears it.
    /// </summary>
    private INorrorelGridContext CreateNutrientNavigationGridContext()
    {
        var allNutrients = _nutrientConstraintSharedState.NutrientConstraintsRows.Select(x => x.Nutrient).ToList();
        Nutrients ??= allNutrients;
        if (_nutrientNavigationContext == null)
        {
            _nutrientNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Nutrients);
            _nutrientNavigationContext.SelectedItemChanged = async nutrient =>
            {
                NutrientFilter = new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>(x => x.NutrientId, nutrient.Id);
                await Task.CompletedTask;
            };
        }

        return _nutrientNavigationContext;
    }

    /// <summary>
    /// Chooses one of the three processing grid layouts by view name and wraps it in a completed
    /// task. An unknown name throws.
    /// </summary>
    private Task<INorrorelGridContext> SetProcessingGridContext()
    {
        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe.Name)
        {
            return Task.FromResult(CreateRecipeProcessingGridContext());
        }

        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients.Name)
        {
            return Task.FromResult(CreateNutrientProcessingGridContext());
        }

        if (ViewOptionName == BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipeAndNutrients.Name)
        {
            return Task.FromResult(CreateRecipeAndNutrientProcessingGridContext());
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }
    
    /// <summary>
    /// Per-recipe layout. The leading columns describe the nutrient, because the recipe is fixed by
    /// RecipeFilter. The columns added before the band loop go into the first band. The constraint
    /// columns go into the second band and must be added after that loop, or they would be moved
    /// into the first band too. The Set All menu passed true limits push-pull data to the selected
    /// row's recipe.
    /// </summary>
    private INorrorelGridContext CreateRecipeProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow> { GridBands = new NorrorelObservableCollection<NorrorelGridBand>() };
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var emptyBand2 = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnit.DescriptionOrNoDescription);
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, FormulaNutrientConstraintHelper.GetAllNonConcentrate(true)).WithIsEditable(false);
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        ctx.AddBandSeparator = true;
        AddNutrientConstraintsColumns(ctx, emptyBand2);
        ctx.ShowAutoFilterRow = true;
        ctx.DynamicItems = () => BaseProcessingRows;
        ctx.EnableCustomRowColoring = true;
        ctx.DynamicFixedFilter = () => RecipeFilter;
        ctx.ContextMenuItems = CreateContextMenuButtons(true);
        return ctx;
    }

    /// <summary>
    /// Per-nutrient layout. The leading columns describe the recipe, with site, customer and a
    /// version column only when recipe versions are enabled, because the nutrient is fixed by
    /// NutrientFilter. The band order works the same as in the per-recipe layout.
    /// </summary>
    private INorrorelGridContext CreateNutrientProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow> { GridBands = new NorrorelObservableCollection<NorrorelGridBand>() };
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var emptyBand2 = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);
        if (_applicationSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnit.DescriptionOrNoDescription);
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, FormulaNutrientConstraintHelper.GetAllNonConcentrate(true)).WithIsEditable(false);
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        ctx.AddBandSeparator = true;
        AddNutrientConstraintsColumns(ctx, emptyBand2);
        ctx.ShowAutoFilterRow = true;
        ctx.DynamicItems = () => BaseProcessingRows;
        ctx.EnableCustomRowColoring = true;
        ctx.DynamicFixedFilter = () => NutrientFilter;
        ctx.ContextMenuItems = CreateContextMenuButtons(false);
        return ctx;
    }

    /// <summary>
    /// Combined layout with recipe information and nutrient columns. No fixed filter is set, so it
    /// shows all base rows and relies on the auto filter row.
    /// </summary>
    private INorrorelGridContext CreateRecipeAndNutrientProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow> { GridBands = new NorrorelObservableCollection<NorrorelGridBand>() };
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var emptyBand2 = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeNutrientConstraintResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        ctx.AddFieldLabel(BestmixToken.Field_Recipe, x => x.RecipeInformation);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnit.DescriptionOrNoDescription);
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.ConstraintType, FormulaNutrientConstraintHelper.GetAllNonConcentrate(true)).WithIsEditable(false);
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        ctx.AddBandSeparator = true;
        AddNutrientConstraintsColumns(ctx, emptyBand2);
        ctx.ShowAutoFilterRow = true;
        ctx.DynamicItems = () => BaseProcessingRows;
        ctx.EnableCustomRowColoring = true;
        // The combined view passes false, so Set All there sends push-pull data for every recipe
        // among the visible rows.
        ctx.ContextMenuItems = CreateContextMenuButtons(false);
        return ctx;
    }

    /// <summary>
    /// Adds the five constraint value columns to the given band. Each edit calls
    /// SetNutrientConstraintValue with the matching NutrientConstraint property name. The four
    /// value columns other than Target get the restrictions decorator. Each of those also receives
    /// the member list below, which holds the four visual values and the two overwritten flags.
    /// </summary>
    private void AddNutrientConstraintsColumns(NorrorelGridContext<BatchProcessingChangeNutrientConstraintsRow> ctx, NorrorelGridBand emptyBand2)
    {
        var fields = new Expression<Func<BatchProcessingChangeNutrientConstraintsRow, object>>[]
        {
            x => x.NutrientConstraint.VisualMinimum, x => x.NutrientConstraint.VisualMaximum, x => x.NutrientConstraint.VisualLowerLimit,
            x => x.NutrientConstraint.VisualUpperLimit, x => x.NutrientConstraint.VisualTarget, x => x.NutrientConstraint.IsLimitsFrameworkValueOverwritten,
            x => x.NutrientConstraint.IsMinMaxFrameworkValueOverwritten
        };

        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Min,
                x => x.NutrientConstraint.VisualMinimum,
                true,
                x => x.NumberOfDecimals,
                arg => SetNutrientConstraintValue(nameof(NutrientConstraint.VisualMinimum), arg))
            .WithBand(emptyBand2)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(NutrientConstraint.VisualMinimum)), fields);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Max,
                x => x.NutrientConstraint.VisualMaximum,
                true,
                x => x.NumberOfDecimals,
                arg => SetNutrientConstraintValue(nameof(NutrientConstraint.VisualMaximum), arg))
            .WithBand(emptyBand2)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(NutrientConstraint.VisualMaximum)), fields);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit,
                x => x.NutrientConstraint.VisualLowerLimit,
                true,
                x => x.NumberOfDecimals,
                arg => SetNutrientConstraintValue(nameof(NutrientConstraint.VisualLowerLimit), arg))
            .WithBand(emptyBand2)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(NutrientConstraint.VisualLowerLimit)), fields);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit,
                x => x.NutrientConstraint.VisualUpperLimit,
                true,
                x => x.NumberOfDecimals,
                arg => SetNutrientConstraintValue(nameof(NutrientConstraint.VisualUpperLimit), arg))
            .WithBand(emptyBand2)
            .WithDecorator(x => NutrientRestrictionsDecorator(x, nameof(NutrientConstraint.VisualUpperLimit)), fields);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Target,
                x => x.NutrientConstraint.VisualTarget,
                true,
                x => x.NumberOfDecimals,
                arg => SetNutrientConstraintValue(nameof(NutrientConstraint.VisualTarget), arg))
            .WithBand(emptyBand2);

        ctx.GridBands.Add(emptyBand2);
    }

    /// <summary>
    /// Collects the row's four visual values, its limits and min-max overwritten flags with their
    /// command ids, and whether the recipe has push-pull data. It passes all of this to the shared
    /// restrictions decorator, with no target. The flags fall back to false when the row has no
    /// constraint.
    /// </summary>
    private NorrorelGridCellDecoration NutrientRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow;
        double? minimum = row.NutrientConstraint?.VisualMinimum;
        double? maximum = row.NutrientConstraint?.VisualMaximum;
        double? lowerLimit = row.NutrientConstraint?.VisualLowerLimit;
        double? upperLimit = row.NutrientConstraint?.VisualUpperLimit;
        var isLimitsFrameworkValueOverwritten = row.NutrientConstraint?.IsLimitsFrameworkValueOverwritten ?? false;
        var limitsCommandId = row.NutrientConstraint.LimitsCommandId;
        var isMinMaxFrameworkValueOverwritten = row.NutrientConstraint?.IsMinMaxFrameworkValueOverwritten ?? false;
        var minMaxCommandId = row.NutrientConstraint.MinMaxCommandId;
        var canApplyPushPull = row.Recipe.HasPushPullData;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, lowerLimit, upperLimit, null, row, isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten, limitsCommandId: limitsCommandId,
            isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten, minMaxCommandId: minMaxCommandId, hasPushPullData: canApplyPushPull));
    }

    /// <summary>
    /// Only the per-nutrient and per-recipe views are handled here. The combined view matches
    /// neither case, so nothing is preselected and no navigation filter is set.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        switch (ViewOptionName)
        {
            case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerNutrients):
                PreSelectFirstNutrientInNavigation();
                break;
            case nameof(BatchProcessingRecipeNutrientConstraintViewOptions.ViewPerRecipe):
                PreSelectFirstRecipeInNavigation();
                break;
        }
    }

    /// <summary>
    /// Selects the first recipe and filters the grid to it. With an empty list, the selection
    /// becomes null and the filter is built without arguments.
    /// </summary>
    private void PreSelectFirstRecipeInNavigation()
    {
        ListRecipe firstEntityInNavigation = Recipes.FirstOrDefault();
        _recipeNavigationContext.CurrentItem = _recipeNavigationContext.SelectedItem = firstEntityInNavigation;
        RecipeFilter = firstEntityInNavigation == null ? new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>() : new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>(x => x.RecipeId, firstEntityInNavigation.Id);
    }

    /// <summary>
    /// The same as the recipe preselection, but for the first nutrient and NutrientFilter.
    /// </summary>
    private void PreSelectFirstNutrientInNavigation()
    {
        ListNutrient firstEntityInNavigation = Nutrients.FirstOrDefault();
        _nutrientNavigationContext.CurrentItem = _nutrientNavigationContext.SelectedItem = firstEntityInNavigation;
        NutrientFilter = firstEntityInNavigation == null ? new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>() : new NorrorelFilter<BatchProcessingChangeNutrientConstraintsRow>(x => x.NutrientId, firstEntityInNavigation.Id);
    }

    /// <summary>
    /// Runs the set-values shared function and deserializes the rows it returns. Each returned row
    /// is merged into the base row with the same Id. Returned rows whose Id is not among the base
    /// rows are ignored. ToDictionary throws if two base rows share an Id.
    /// </summary>
    private async Task SetValueBatchProcessing(FunctionArgument args)
    {
        var batchProcessings = (await ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Configuration>(SharedFunction.RecipeMultiblendBatchProcessingSetNutrientConstraintRows, _nutrientConstraintSharedState?.Configuration, args)).Result.Json.FromJson<List<BatchProcessingChangeNutrientConstraintsRow>>();
        var baseBatchProcessingsDict = BaseProcessingRows.ToDictionary(x => x.Id);
        foreach (BatchProcessingChangeNutrientConstraintsRow update in batchProcessings)
        {
            BatchProcessingChangeNutrientConstraintsRow existingBatchProcessing = baseBatchProcessingsDict.GetValueForKey(update.Id);
            existingBatchProcessing?.OverwriteFrom(update, false);
        }
    }

    /// <summary>
    /// One Set All button per grid. The flag records whether the grid is the per-recipe layout,
    /// which changes how many recipes' push-pull data Set All sends.
    /// </summary>
    private NorrorelMenuItemCollection CreateContextMenuButtons(bool isRecipeProcessingContext)
    {
        var setAllCommand = CommandBuilder.CreateAsync(() => SetAllFormulaMaterialValues(isRecipeProcessingContext), () => _canSetAllChangeCompositionProcessing);
        var contextMenu = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllCommand)
        };
        return contextMenu;
    }

    /// <summary>
    /// Copies the selected cell's value to the other visible rows. It acts only on the five
    /// constraint columns; any other column does nothing. Name and value come from the selected
    /// row.
    /// </summary>
    private async Task SetAllFormulaMaterialValues(bool isRecipeProcessingContext)
    {
        var selectedItem = (BatchProcessingChangeNutrientConstraintsRow)ProcessingGridContext.SelectedItem;
        NorrorelGridFieldKey columnName = ProcessingGridContext.SelectedColumn.Key;
        if (columnName == GridFieldKeys.FormulaAnalysisGridFieldKey.Min || columnName == GridFieldKeys.FormulaAnalysisGridFieldKey.Max || columnName == GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit ||
            columnName == GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit || columnName == GridFieldKeys.FormulaAnalysisGridFieldKey.Target)
        {
            string fieldName = null;
            double? fieldValue = null;
            switch (columnName.Name)
            {
                case nameof(GridFieldKeys.FormulaAnalysisGridFieldKey.Max):
                    fieldName = nameof(NutrientConstraint.VisualMaximum);
                    fieldValue = selectedItem.NutrientConstraint.VisualMaximum;
                    break;
                case nameof(GridFieldKeys.FormulaAnalysisGridFieldKey.Min):
                    fieldName = nameof(NutrientConstraint.VisualMinimum);
                    fieldValue = selectedItem.NutrientConstraint.VisualMinimum;
                    break;
                case nameof(GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit):
                    fieldName = nameof(NutrientConstraint.VisualUpperLimit);
                    fieldValue = selectedItem.NutrientConstraint.VisualUpperLimit;
                    break;
                case nameof(GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit):
                    fieldName = nameof(NutrientConstraint.VisualLowerLimit);
                    fieldValue = selectedItem.NutrientConstraint.VisualLowerLimit;
                    break;
                case nameof(GridFieldKeys.FormulaAnalysisGridFieldKey.Target):
                    fieldName = nameof(NutrientConstraint.VisualTarget);
                    fieldValue = selectedItem.NutrientConstraint.VisualTarget;
                    break;
                default:
                    throw new System.Exception("Unsupported fieldName");
            }

            // Rows hidden by the fixed filter or the auto filter are not affected. An empty grid
            // stops here.
            List<BatchProcessingChangeNutrientConstraintsRow> visibleRows = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeNutrientConstraintsRow>().ToList();
            if (visibleRows.IsNullOrEmpty())
            {
                return;
            }

            // Leaves out the source row itself, matching it by recipe, nutrient and constraint
            // type. A visible row with the same recipe and nutrient but a different constraint
            // type still receives the value.
            visibleRows = visibleRows.Where(x => x.RecipeId != selectedItem.RecipeId || x.NutrientId != selectedItem.NutrientId || x.ConstraintTypeName != selectedItem.ConstraintTypeName).ToList();

            // Example: in the per-recipe view with selected recipe 7, only recipe 7's formula data
            // is sent. In other views, every recipe among the remaining visible rows is sent, and
            // duplicate ids in the list do not matter because the list is only used in Contains.
            List<int> recipeIds = isRecipeProcessingContext ? [selectedItem.RecipeId] : visibleRows.Select(x => x.RecipeId).ToList();
            // Each row is flagged overwritten when a push-pull framework override applies to its
            // constraint under the restore mode derived from the field name. The per-row new value
            // stays null, because the value travels once as fieldValue in the argument.
            var restorePushPullMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode(fieldName);
            List<RecipeNutrientWithFrameworkValueOverwritten> recipeNutrients = new();
            foreach (var row in visibleRows)
            {
                if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.NutrientConstraint, isRecipe: true, restoreMode: restorePushPullMode))
                {
                    recipeNutrients.Add(new RecipeNutrientWithFrameworkValueOverwritten(row.NutrientTypedId, row.RecipeId, isFrameworkValueOverwritten: true,
                            newValue: null));
                }
                else
                {
                    recipeNutrients.Add(new RecipeNutrientWithFrameworkValueOverwritten(row.NutrientTypedId, row.RecipeId, isFrameworkValueOverwritten: false,
                            newValue: null));
                }
            }
            
            // Keeps formula data only for the chosen recipes. Each entry carries the recipe's
            // reference nutrient data, its inclusion rate and the constraints of the visible rows
            // of that recipe. A recipe missing from FormulaDataByRecipeId gets no entry.
            var pushPullDataByRecipeId = FormulaDataByRecipeId
                .Where(kv => recipeIds.Contains(kv.Key))
                .ToDictionary(
                    kv => kv.Key,
                    kv => (kv.Key, kv.Value.HasValidReferenceNutrientAndValue, kv.Value.ReferenceNutrientId, kv.Value.InclusionRate, kv.Value.PerBaseForAnalysisUnit, nutrientConstraints: visibleRows.Where(x => x.RecipeId == kv.Key).Select(x => x.NutrientConstraint).ToList()));
       
            var args = new MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg(recipeNutrients, fieldName, fieldValue, _nutrientConstraintSharedState.ShowValuesOnEndProduct, null, pushPullDataByRecipeId);
            await SetValueBatchProcessing(args);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Handles an edit of one or more cells in a single column. Finish is disabled while the change
    /// is sent. The restore mode, which comes from the field name, decides which overwritten flag
    /// counts for each row, and a mode other than limits, min-max or none throws.
    /// </summary>
    private async Task SetNutrientConstraintValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        Wizard.IsFinishEnabled = false;
        FormulaPushPullRestoreMode pushPullRestoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode(fieldName);
        var rowCellArgs = listRowCellArg.Select(x => (x, (IHasPushPullFrameworkVisualNutrientConstraint)((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).NutrientConstraint,
            IsPushPullFrameworkValueOverwritten: pushPullRestoreMode switch
            {
                FormulaPushPullRestoreMode.RestoreLimits => ((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).NutrientConstraint.IsLimitsFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.RestoreMinMax => ((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).NutrientConstraint.IsMinMaxFrameworkValueOverwritten,
                FormulaPushPullRestoreMode.None => false,
                _ => throw new System.ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
            }, IsPushPullFrameworkOverrideApplicable: FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable
            (((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).NutrientConstraint, isRecipe: true, pushPullRestoreMode))).ToList();
        // The helper receives every edited cell with its flags and may stop the edit. When it
        // returns false, nothing is sent.
        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForAnalysis(this, rowCellArgs, fieldName))
        {
            return;
        }

        List<RecipeNutrientWithFrameworkValueOverwritten> recipeNutrients = new List<RecipeNutrientWithFrameworkValueOverwritten>();
        // Each cell is awaited in turn to get framework constraint data for the new cell value.
        // The cell value goes out as the new value together with the returned constraint and
        // overwritten flag.
        foreach (var rowCellArg in listRowCellArg)
        {
            var row = (BatchProcessingChangeNutrientConstraintsRow)rowCellArg.CurrentRow;
            var canApplyPushPullData = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.NutrientConstraint, isRecipe: true,pushPullRestoreMode);
            (NutrientConstraint nutrientConstraint, bool isPushPullFrameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForAnalysis(row.NutrientConstraint, _formulaPushPullFrameworkCacheHelper,isPushPullFrameworkOverrideApplicable: canApplyPushPullData,
                cellValue: rowCellArg.CellValue,pushPullRestoreMode);
            recipeNutrients.Add(new RecipeNutrientWithFrameworkValueOverwritten(row.NutrientTypedId, row.RecipeId, isPushPullFrameworkValueOverwritten, (double?)rowCellArg.CellValue, nutrientConstraint));
        }
        
        // Sends formula data only for recipes that have edited cells. Each entry lists the
        // constraints of the edited rows of that recipe.
        var pushPullDataByRecipeId = FormulaDataByRecipeId
            .Where(kv => recipeNutrients.Any(x => x.RecipeId == kv.Key))
            .ToDictionary(
                kv => kv.Key,
                kv => (kv.Key, kv.Value.HasValidReferenceNutrientAndValue, kv.Value.ReferenceNutrientId, kv.Value.InclusionRate, kv.Value.PerBaseForAnalysisUnit, nutrientConstraints: listRowCellArg.Where(x => ((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).RecipeId == kv.Key).Select(x => ((BatchProcessingChangeNutrientConstraintsRow)x.CurrentRow).NutrientConstraint).ToList()));
       
        NutrientConstraint nutrientConstraint1 = null;
        // Unlike Set All, the field value here is null, because each value travels in its own
        // recipe-nutrient entry.
        var args = new MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg(recipeNutrients, fieldName, null, _nutrientConstraintSharedState.ShowValuesOnEndProduct, nutrientConstraint1, pushPullDataByRecipeId);
        await SetValueBatchProcessing(args);
        Wizard.IsFinishEnabled = true;
    }

    public Task<bool> OnFinish()
    {
        // Saved in separate action
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public bool FinishFast => false;
    public bool CanSave => true;

    /// <summary>
    /// Passes the current base rows, including every merged edit, to the processing helper under a
    /// wait cursor and a busy indicator. It returns true in every case.
    /// </summary>
    public Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor(false))
        {
            using (new BusyIndicator(this))
            {
                _processingHelper.ExecuteChangeNutrientConstraints(BaseProcessingRows);
            }
        }

        return Task.FromResult(true);
    }
}
