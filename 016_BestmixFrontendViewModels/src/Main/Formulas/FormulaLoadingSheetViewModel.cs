/*
 * Backs the loading-sheet part of a formula editor: a form of three print options and a
 * composition grid bound to the entity's LoadingSheetComposition rows. OnInitialized builds the
 * working data set, user settings, dry matter formatter and both contexts, then runs the shared
 * calculation with a full build and stores a JSON snapshot of the entity. Later activations and
 * optimize runs recalculate only when the entity's JSON no longer matches that snapshot, and
 * BuildFullComposition decides whether that run is a full build. Grid edits and option changes
 * become shared functions, mostly keyed by the row's material typed id and concentrate flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Subclasses decide which tabs are visible and which tab is selected by default; this base holds
/// the shared loading-sheet state and handlers.
/// </summary>
public abstract class FormulaLoadingSheetViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula> where TFormula : Formula
{
	/// <summary>
	/// Supplies the user template keys, the composition decimals fallback, the related template
	/// used for recipes, and the follow-up handling after the floater function runs.
	/// </summary>
	private readonly FormulaEditController _controller;
	
	// Properties
	private string? _entityJson;
	private WorkingDataSet? _workingDataSet;
	private IControlUserSetting?             _layoutUserSetting;
	private IControlUserSetting?             _compositionGridUserSetting;
	private NutrientDisplayFormatter?        _dryMatterSystemNutrientDisplayFormatter;
	/// <summary>
	/// Records that a full composition build is owed at the next recalculation, for example after
	/// an optimize or a refresh that happened while this part was inactive.
	/// </summary>
	private bool                             _buildFullComposition;
	private bool                         _isUseFeedingRateOptionVisible;
	private int                          _selectedTabIndex;
	
	/// <summary>
	/// Tab positions matching SelectedTabIndex, for use by subclasses in ActivateDefaultTab.
	/// </summary>
	protected        const int TabIndexOptions     = 0;
	protected        const int TabIndexComposition = 1;
	
	public FormulaLoadingSheetViewModel(FormulaEditController controller)
	{
		_controller = controller;
	}
	
	public abstract bool IsOptionsTabVisible { get; }
	public abstract bool IsCompositionTabVisible { get; }
	
	protected abstract void ActivateDefaultTab();
	
	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_LoadingSheet;
	
	/// <summary>
	/// Snapshot of the entity as JSON, taken after each calculation.
	/// RecalculateLoadingSheetComposition compares it with the current JSON and skips the shared
	/// function when they match; the setter raises a change only for an ordinally different string.
	/// </summary>
	protected string? EntityJson
	{
	    get => _entityJson;
	    private set
	    {
		    if (string.Equals(_entityJson, value, StringComparison.Ordinal))
		    {
			    return;
		    }
		    
            _entityJson = value;
            OnPropertyChanged();
	    }
	}
	
	/// <summary>
	/// Makes the radio group name unique per entity; with no entity the null concatenates as empty,
	/// giving just "|CompositionBy".
	/// </summary>
	public string OptionsGroupName => Entity?.DomainKey + "|CompositionBy";
	
	public WorkingDataSet? WorkingDataSet
	{
		get => _workingDataSet;
		set
		{
			if (Equals(_workingDataSet, value))
			{
				return;
			}
			
			_workingDataSet = value;
			OnPropertyChanged();
		}
	}

    /// <summary>
    /// Resolved through the controller on every read; OnInitialized asserts it is non-null when
    /// fetching the setting.
    /// </summary>
    public NorrorelUserSettingKey? LayoutUserSettingKey => _controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_LoadingSheet_LayoutControl);
    
    public IControlUserSetting? LayoutUserSetting
    {
        get => _layoutUserSetting;
        set
        { 
	        if (Equals(_layoutUserSetting, value))
	        {
		        return;
	        }
	        
            _layoutUserSetting = value;
            OnPropertyChanged();
        }
    }
	
    public NorrorelUserSettingKey? CompositionGridSettingKey => _controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_LoadingSheetCompositionGrid);
    
    public IControlUserSetting? CompositionGridUserSetting
    {
        get => _compositionGridUserSetting;
        set
        { 
	        if (Equals(_compositionGridUserSetting, value))
	        {
		        return;
	        }
	        
            _compositionGridUserSetting = value;
            OnPropertyChanged();
        }
    }
	
    public NutrientDisplayFormatter? DryMatterSystemNutrientDisplayFormatter
    {
        get => _dryMatterSystemNutrientDisplayFormatter;
        set
        { 
	        if (Equals(_dryMatterSystemNutrientDisplayFormatter, value))
	        {
		        return;
	        }
	        
            _dryMatterSystemNutrientDisplayFormatter = value;
            OnPropertyChanged();
        }
    }
	
    /// <summary>
    /// Passed as the bool argument of the calculation in RecalculateLoadingSheetComposition and
    /// cleared right after it, so only the first recalculation after the flag is set is a full
    /// build.
    /// </summary>
    protected bool BuildFullComposition
    {
        get => _buildFullComposition;
        set
        { 
	        if (_buildFullComposition == value)
	        {
		        return;
	        }
	        
            _buildFullComposition = value;
            OnPropertyChanged();
        }
    }
	
	/// <summary>
	/// Null for any formula that is not a Recipe; IsEntityRecipe then chooses the total-weight
	/// columns instead of the feeding-rate columns.
	/// </summary>
	public Recipe? Recipe => Entity as Recipe;
	public bool IsEntityRecipe => Recipe is not null;
	
    /// <summary>
    /// Set only during OnInitialized and only for recipes, so for other formulas it stays false; it
    /// is read once when the grid columns are built.
    /// </summary>
    public bool IsUseFeedingRateOptionVisible
    {
        get => _isUseFeedingRateOptionVisible;
        private set
        { 
	        if (_isUseFeedingRateOptionVisible == value)
	        {
		        return;
	        }
	        
            _isUseFeedingRateOptionVisible = value;
            OnPropertyChanged();
        }
    }
	
    /// <summary>
    /// Computed from the entity on each read, so they need a loaded entity and CompositionByChanged
    /// must raise their change notifications by hand.
    /// </summary>
    public bool IsNumberOfAnimalsSelected => Entity!.LoadingSheetCompositionBy == BestmixLoadingSheetCompositionBy.NumberOfAnimals;
    public bool IsBatchWeightSelected     => Entity!.LoadingSheetCompositionBy == BestmixLoadingSheetCompositionBy.BatchWeight;
	
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        { 
	        if (_selectedTabIndex == value)
	        {
		        return;
	        }
	        
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }
	
	/// <summary>
	/// Order matters here: the working data set must exist before its UnitSystem gives the
	/// formatter, the grid user setting before CreateCompositionContext assigns it, and the
	/// feeding-rate visibility and formatter before the columns read them.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		WorkingDataSet         = new WorkingDataSet(ClientContext);
		LayoutUserSetting      = UserSettingsService.Controls.GetOrCreateUserSetting(LayoutUserSettingKey!);
		
		ActivateDefaultTab();
		
		CompositionGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(CompositionGridSettingKey!);
		
		ApplicationSettings applicationSettings = new(ClientContext);
		
		if (IsEntityRecipe)
		{
			// The cast expects the controller's related template to be a RecipeTemplate whenever
			// the entity is a recipe. The option counts as visible if either FeedingRate or
			// FeedingRateDM is editable on the intermediate screen.
			FormPropertySettingCollection settings = ((RecipeTemplate)_controller.FormulaRelatedTemplate!).TemplateSettings.IntermediateScreenSettings;
			IsUseFeedingRateOptionVisible = settings.IsPropertyVisibleForEdit(FormulaFormFieldKey.FeedingRate  , BestmixDomainType.Recipe) ||
			                                settings.IsPropertyVisibleForEdit(FormulaFormFieldKey.FeedingRateDM, BestmixDomainType.Recipe);
		}
		
		// Supplies the decimals later used by the dry matter value, range and step columns.
		DryMatterSystemNutrientDisplayFormatter = WorkingDataSet.UnitSystem.GetFormatter(applicationSettings.SystemNutrientDryMatterId);
		
		await CreateReportOptionsContext();
		await CreateCompositionContext();
		
		// Initial build is always full (true). Decimals come from the user setting parsed as int,
		// falling back to the controller: a stored 3 gives 3, a missing setting gives
		// CompositionDecimals.
		await ExecuteSharedFunction(SharedFunction.FormulaCalculateLoadingSheetComposition, Entity!, new FunctionArgument().WithBool(true).WithInt( UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? _controller.CompositionDecimals ));
		// After every calculation in this class each row gets the entity as its TopLevelFormula.
		Entity!.LoadingSheetComposition.ForEach(c => c.TopLevelFormula = Entity);
		
		// Snapshot after the calculation so the calculated composition is part of the comparison;
		// an activation with no further edits then skips recalculating.
		UpdateForPossibleFormulaPendingChanges();
	}
	
	/// <summary>
	/// Recalculates only if the entity changed since the last snapshot, then refreshes the
	/// snapshot.
	/// </summary>
	public override async Task OnActivated()
	{
		await base.OnActivated();
		
		await RecalculateLoadingSheetComposition();
		UpdateForPossibleFormulaPendingChanges();
	}
	
	/// <summary>
	/// When active, the refreshed entity is rebuilt in full at once with the controller's decimals
	/// and the default tab is reselected. When inactive, the full build is only flagged, and only
	/// if this part was already initialized, because OnInitialized does a full build anyway.
	/// </summary>
	protected override async Task OnAfterEntityRefresh()
	{
		await base.OnAfterEntityRefresh();
		
		if (IsActive)
		{
			await ExecuteSharedFunction(SharedFunction.FormulaCalculateLoadingSheetComposition, Entity!, new FunctionArgument().WithBool(true).WithInt(_controller.CompositionDecimals));
			Entity!.LoadingSheetComposition.ForEach(c => c.TopLevelFormula = Entity);
			
			UpdateForPossibleFormulaPendingChanges();
			ActivateDefaultTab();
		}
		else
		{
			BuildFullComposition = IsInitialized;
		}
	}
	
	/// <summary>
	/// The flag is always set; if inactive, the full build waits for the next OnActivated, which
	/// runs it only when the entity JSON differs from the snapshot, otherwise the flag stays set.
	/// </summary>
	public override async Task OnAfterOptimize()
	{
		BuildFullComposition = true;
		
		if (IsActive)
		{
			await RecalculateLoadingSheetComposition();
			UpdateForPossibleFormulaPendingChanges();
		}
	}

    /// <summary>
    /// Only flags a full build for the next recalculation; nothing is calculated here.
    /// </summary>
    public Task OnAfterOptimizeMinPricePerRefNutrEdited()
    {
	    BuildFullComposition = IsInitialized;
	    return Task.CompletedTask;
    }

    /// <summary>
    /// Ignored before initialization. Always a full build with the controller's decimals, and the
    /// snapshot is not refreshed, so the next activation compares against the older snapshot.
    /// </summary>
    public async Task OnAfterIncludedMaterialEdited()
    {
	    if (!IsInitialized)
	    {
		    return;
	    }
	    
		await ExecuteSharedFunction(SharedFunction.FormulaCalculateLoadingSheetComposition, Entity!, new FunctionArgument().WithBool(true).WithInt(_controller.CompositionDecimals));
		Entity!.LoadingSheetComposition.ForEach(c => c.TopLevelFormula = Entity);
    }
    
	/// <summary>
	/// A null snapshot never equals the JSON, so a first call always calculates. Example:
	/// BuildFullComposition true, JSON changed: full build runs, flag becomes false, and a later
	/// change gives a partial build.
	/// </summary>
	private async Task RecalculateLoadingSheetComposition()
	{
		if (EntityJson != Entity!.ToJson())
		{
			await ExecuteSharedFunction(SharedFunction.FormulaCalculateLoadingSheetComposition, Entity!, new FunctionArgument().WithBool(BuildFullComposition).WithInt(_controller.CompositionDecimals));
			BuildFullComposition = false;
			Entity!.LoadingSheetComposition.ForEach(c => c.TopLevelFormula = Entity);
		}
	}
	
	/// <summary>
	/// Called after each calculation path except OnAfterIncludedMaterialEdited.
	/// </summary>
	private void UpdateForPossibleFormulaPendingChanges()
	{
		EntityJson = Entity!.ToJson();
	}
	
	/// <summary>
	/// Radio option headers come from the translated tokens of the two composition-by values.
	/// </summary>
	public string? OptionHeaderNumberOfAnimals => BestmixLoadingSheetCompositionBy.NumberOfAnimals.TranslateToken.TokenTranslatedValue;
	public string? OptionHeaderBatchWeight     => BestmixLoadingSheetCompositionBy.BatchWeight.TranslateToken.TokenTranslatedValue;
	
	/// <summary>
	/// Skips a null formula and a selection whose name already matches. The change is applied
	/// through a shared function on Entity, not on the formula argument, and the floater column's
	/// visibility follows IsBatchWeightSelected.
	/// </summary>
	public async Task CompositionByChanged(BestmixLoadingSheetCompositionBy compositionBy, TFormula? formula)
	{
		if (formula is null || compositionBy.Name == formula!.LoadingSheetCompositionByName)
		{
			return;
		}
		
		await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetCompositionBy, Entity!, new FunctionArgument().WithEnum(compositionBy));
		
		NotifyOfPropertyChange(() => IsNumberOfAnimalsSelected);
		NotifyOfPropertyChange(() => IsBatchWeightSelected);
	}

	/// <summary>
	/// Recomputes the composition weights from the current number-of-animals value; the function
	/// takes no argument.
	/// </summary>
	public async Task LoadingSheetOptionNumberOfAnimalsValueChanged()
	{
		await ExecuteSharedFunction(SharedFunction.FormulaCalculateLoadingSheetCompositionWeights, Entity!, null);
	}
	
	/// <summary>
	/// The batch weight itself has its own function; any other property is treated as a range
	/// property and sent together with its enum value.
	/// </summary>
	public async Task LoadingSheetOptionBatchWeightValueChanged(BestmixLoadingSheetProperty loadingSheetProperty, double? value)
	{
		if (loadingSheetProperty.Name == BestmixLoadingSheetProperty.BatchWeightProperty.Name)
		{
			await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetBatchWeight, Entity!, new FunctionArgument().WithDouble(value));
		}
		else
		{
			await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetBatchWeightRangeProperty, Entity!, new FunctionArgument().WithEnum(loadingSheetProperty).WithDouble(value));
		}
	}
	
	// Report Options
	private NorrorelFormContext<TFormula>? _reportOptionsContext;
	
	/// <summary>
	/// Form context for the print options, created once during initialization.
	/// </summary>
	public NorrorelFormContext<TFormula>? ReportOptionsContext
	{
	    get => _reportOptionsContext;
		set
		{
			if (Equals(_reportOptionsContext, value))
			{
				return;
			}
			
			_reportOptionsContext = value;
			OnPropertyChanged();
		}
	}
	
	/// <summary>
	/// Binds three checkboxes to the entity's print flags. DynamicEntity reads Entity lazily, so
	/// the form follows the current entity after refreshes. Runs synchronously and returns a
	/// completed task.
	/// </summary>
	private Task CreateReportOptionsContext()
	{
		NorrorelFormContext<TFormula> ctx = new();
		
		ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintAmounts,            f => f.LoadingSheetPrintAmounts);
		ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintAccAmounts,         f => f.LoadingSheetPrintAccumulatedAmounts);
		ctx.AddFieldCheckBox(BestmixToken.Field_LoadingSheetPrintTotals,             f => f.LoadingSheetPrintTotals);
		
		ctx.DynamicEntity = () => Entity!;
		
		ReportOptionsContext = ctx;
		
		return Task.CompletedTask;
	}
	
	// Composition
	private NorrorelGridContext<LoadingSheetCompositionRow>? _compositionContext;
	
	public NorrorelGridContext<LoadingSheetCompositionRow>? CompositionContext
	{
	    get => _compositionContext;
		set
		{
			if (Equals(_compositionContext, value))
			{
				return;
			}
			
			_compositionContext = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Columns appear in the order added. Optional columns are decided once, here: status when
	/// either status setting is on, concentrate when the entity formulates as concentrate, customer
	/// rounding factor when a customer is set.
	/// </summary>
	private Task CreateCompositionContext()
	{
	    NorrorelGridContext<LoadingSheetCompositionRow> ctx = new() { ShowAutoFilterRow = false };
		
   	    ApplicationSettings applicationSettings  = new(ClientContext);
   	    
		ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code,                 x => x.Material.Code,                    x => x.Image);
		ctx.AddFieldLabel(     NorrorelTranslateToken.Field_Description,          x => x.MaterialDescription);
		ctx.AddFieldLabel(     NorrorelTranslateToken.Field_ExtendedDescription,  x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
		ctx.AddFieldLabel(     BestmixToken.Field_Site,                        x => x.Site.DescriptionOrNoDescription);
		ctx.AddFieldLabel(     BestmixToken.Field_Customer,                    x => x.Customer.DescriptionOrNoDescription);
		ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version,              x => x.Version, isEditable: false);
		
		// Status column is added but hidden by default.
		if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
		{
			ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
		}
		
		if (Entity!.FormulateAsConcentrate)
		{
		    ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, isEditable: false);
		}
		
		// Recipes get absolute weight, optional feeding rate and loading weight; other formulas
		// get absolute weight and an editable weight.
		if (IsEntityRecipe)
		{
		    IncludeFeedingRateWeightColumns(ctx);
		}
		else
		{
			IncludeTotalWeightColumns(ctx);
		}
		
		// Floater column visibility is re-evaluated on demand and shown only while batch weight is
		// the selected composition mode.
		ctx.AddFieldCheckBox(BestmixToken.Field_Floater, x => x.IsFloater, onGridCellUserEdited: OnLoadingSheetFloaterEdited).DynamicIsVisible = () => IsBatchWeightSelected;
		
		// -1 is taken as no customer; since this is read at creation, a later customer change does
		// not add or remove the column.
		if (Entity!.CustomerId != -1)
		{
		    // Customer rounding factor is read-only on product rows and editable elsewhere, with
		    // the calculation input mask.
		    ctx.AddFieldText(BestmixToken.Field_CustomerRoundingFactor, x => x.VisualCustomerRoundingFactor, onGridCellUserEdited: OnLoadingSheetCustomerRoundingFactorEdited).WithDynamicIsReadonly<LoadingSheetCompositionRow>(x => x.IsProduct).RegexMask = RegexMasks.CALC_MASK;
		}
        // Header text depends on whether the entity is a recipe or another formula.
        NorrorelTranslateToken roundingFactorToken = IsEntityRecipe
            ? BestmixToken.Field_RecipeRoundingFactor
            : BestmixToken.Field_RationRoundingFactor;
		ctx.AddFieldText(roundingFactorToken,     x => x.VisualFormulaRoundingFactor,                 onGridCellUserEdited: OnLoadingSheetFormulaRoundingFactorEdited).RegexMask  = RegexMasks.CALC_MASK;
		// Resulting rounding factor is display-only and bound one way.
		ctx.AddFieldText(   BestmixToken.Field_RoundingFactor, x => x.VisualRoundingFactor,        isEditable: false).WithIsOneWayBinding(true).RegexMask = RegexMasks.CALC_MASK;
		// Dry matter value and the editable range and step use the dry matter formatter's weight
		// decimals.
		ctx.AddFieldNumeric(BestmixToken.Field_DryMatterValue, x => x.VisualDryMatterValue,        isEditable: false).NumberOfDecimals = DryMatterSystemNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
		ctx.AddFieldNumeric(BestmixToken.Field_DryMatterRange, x => x.VisualDryMatterRange,        isEditable: true, numberOfDecimals: null, onGridCellUserEdited: OnLoadingSheetDryMatterRangeEdited).NumberOfDecimals = DryMatterSystemNutrientDisplayFormatter.WeightBaseNumberOfDecimals;
		ctx.AddFieldNumeric(BestmixToken.Field_DryMatterStep,  x => x.VisualDryMatterStep,          isEditable: true, numberOfDecimals: null, onGridCellUserEdited: OnLoadingSheetDryMatterStepEdited).NumberOfDecimals  = DryMatterSystemNutrientDisplayFormatter.WeightBaseNumberOfDecimals;
		ctx.AddFieldCheckBox(BestmixToken.Field_Print,         x => x.Print,                        onGridCellUserEdited: OnLoadingSheetPrintEdited);
		// Sequence is editable and sorted by a custom sequence handler rather than the plain
		// value.
		ctx.AddFieldNumericInt(    NorrorelTranslateToken.Field_Sequence,                 x => x.DisplaySequence, isEditable: true, onGridCellUserEdited: OnSequenceEdited).WithCustomSortHandler(new BestmixCustomSortBySequenceHandler());
		
		// Rows are read from the entity on demand, so recalculated compositions show without
		// rebuilding the context.
		ctx.DynamicItems = () => Entity!.LoadingSheetComposition;
		ctx.UserSettings = CompositionGridUserSetting;
		
 		// Empty states use the default configuration with the non-entity grid callback to pick the
 		// current state.
 		ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
 		    determineCurrentStateCallback: (ctx2, gridFiltersActive) => NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive)));   
		
		CompositionContext = ctx;
		
        return Task.CompletedTask;
	}
	
    /// <summary>
    /// The feeding rate column depends on the option visibility and composition mode at creation
    /// time; switching mode later does not add or remove it. Decimals come from the controller.
    /// </summary>
    private void IncludeFeedingRateWeightColumns(NorrorelGridContext<LoadingSheetCompositionRow> ctx)
    {
	    ctx.AddFieldNumeric(BestmixToken.Field_Weight,        x => x.VisualWeightAbsolute,    isEditable: false,                  numberOfDecimals: _controller.CompositionDecimals);
		
		if (IsUseFeedingRateOptionVisible && IsNumberOfAnimalsSelected)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_FeedingRate, x => x.VisualFeedingRate, isEditable: false, numberOfDecimals: _controller.CompositionDecimals);
		}
		
	    ctx.AddFieldNumeric(BestmixToken.Field_LoadingWeight, x => x.VisualWeightCalculated, isEditable: true, onGridCellUserEdited: OnWeightEdited, numberOfDecimals: _controller.CompositionDecimals);
    }
	
    /// <summary>
    /// Non-recipe columns: read-only absolute weight and an editable calculated weight, both using
    /// the controller's decimals.
    /// </summary>
    private void IncludeTotalWeightColumns(NorrorelGridContext<LoadingSheetCompositionRow> ctx)
    {
	    ctx.AddFieldNumeric(BestmixToken.Field_WeightAbsolute, x => x.VisualWeightAbsolute, isEditable: false, numberOfDecimals: _controller.CompositionDecimals);
	    ctx.AddFieldNumeric(BestmixToken.Field_Weight,         x => x.VisualWeightCalculated, isEditable: true, onGridCellUserEdited: OnWeightEdited, numberOfDecimals: _controller.CompositionDecimals);
    }
	
    /// <summary>
    /// The sequence is normally set on the row's parent. For a concentrate row whose parent is this
    /// entity, when the entity formulates as concentrate without a ConcentrateRecipeId, the parent
    /// becomes the included sub-recipe marked as concentrate; Single requires exactly one such
    /// sub-recipe.
    /// </summary>
    private async Task OnSequenceEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row      = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    int?                       sequence = (int?)arg.CellValue;
	    
	    NorrorelTypedId parentTypedId = row.ParentTypedId;
	    
	    if (row.IsConcentrate && row.ParentTypedId == Entity!.GetTypedId() && Entity.FormulateAsConcentrate)
	    {
		    if (Entity.ConcentrateRecipeId is null)
		    {
			    parentTypedId = Entity.IncludedSubRecipes.Single(r => r.IsConcentrate).GetTypedId();
		    }
	    }
	    
	    await ExecuteSharedFunction(SharedFunction.FormulaSetCompositionSequence, Entity!, new FunctionArgument()
	                                                                                         .WithTypedId(parentTypedId)
	                                                                                         .WithString(row.DomainKey)
	                                                                                         .WithInt(sequence));
    }
	
    /// <summary>
    /// Sends the row's rounding factor text together with decimals taken from the user setting,
    /// falling back to the controller's value.
    /// </summary>
    private async Task OnLoadingSheetCustomerRoundingFactorEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row  = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetCompositionCustomerRoundingFactor, Entity!, new FunctionArgument()
	                                                                                                                .WithTypedId(row.MaterialTypedId)
	                                                                                                                .WithBool(row.IsConcentrate)
	                                                                                                                .WithString(row.VisualCustomerRoundingFactor)
	                                                                                                                .WithInt(UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? _controller.CompositionDecimals)
	                                                                                                                );
    }
	
    /// <summary>
    /// An emptied cell comes through as null and is passed on as a null step.
    /// </summary>
    private async Task OnLoadingSheetDryMatterStepEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row  = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    double?                    step = (double?)arg.CellValue;
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetDryMatterStep, Entity!, new FunctionArgument()
	                                                                                            .WithTypedId(row.MaterialTypedId)
	                                                                                            .WithBool(row.IsConcentrate)
	                                                                                            .WithDouble(step));
    }

    /// <summary>
    /// Same shape as the step handler: material typed id, concentrate flag and a nullable range
    /// value.
    /// </summary>
    private async Task OnLoadingSheetDryMatterRangeEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row         = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    double?                    dryMatterRange = (double?)arg.CellValue;
	    
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetDryMatterRange, Entity!, new FunctionArgument()
	                                                                                             .WithTypedId(row.MaterialTypedId)
	                                                                                             .WithBool(row.IsConcentrate)
	                                                                                             .WithDouble(dryMatterRange));
    }
    
    /// <summary>
    /// Uses a dedicated argument carrying the row's domain key, the edited property name, its text
    /// and the decimals with the same fallback.
    /// </summary>
    private async Task OnLoadingSheetFormulaRoundingFactorEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetCompositionFormulaRoundingFactor, Entity!, new SetFormulaLoadingSheetRoundingFactorDecimals(row.DomainKey, nameof(LoadingSheetCompositionRow.VisualFormulaRoundingFactor), row.VisualFormulaRoundingFactor, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? _controller.CompositionDecimals));
    }
	
    /// <summary>
    /// Print is sent as an int: true gives 1, false or null gives 0.
    /// </summary>
    private async Task OnLoadingSheetPrintEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row  = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetCompositionPrint, Entity!, new FunctionArgument()
	                                                                                            .WithTypedId(row.MaterialTypedId)
	                                                                                            .WithBool(row.IsConcentrate)
	                                                                                            .WithInt(row.Print == true ? 1 : 0));
    }
    
    /// <summary>
    /// Keeps one floater at most. Other rows lose the flag locally first; a check sends the
    /// material id, an uncheck sends null. The returned JSON result goes to the controller, then
    /// every row's flag is reset from the entity's floater type, id and concentrate fields, so only
    /// the row matching all three stays checked.
    /// </summary>
    private async Task OnLoadingSheetFloaterEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow currentRow = (LoadingSheetCompositionRow)arg.CurrentRow!;
		NorrorelTypedId?              typedId    = currentRow.MaterialTypedId;
		bool                       isConc     = currentRow.IsConcentrate;
		bool                       isFloater  = (bool)arg.CellValue!;
		
		Entity!.LoadingSheetComposition.Where(c => c.IsFloater && c.DomainKey != currentRow.DomainKey).ForEach(c => c.IsFloater = false);
		FormulaSetFloaterArg funArg = new(Entity!.GetTypedId(), isFloater ? typedId : null, isConc);
		
		ExecutedFormulaFunctionResult execRes = (await ExecuteSharedFunction(SharedFunction.FormulaSetFloater, Entity!, funArg)).Result!.Json!.FromJson<ExecutedFormulaFunctionResult>()!;
		
		await _controller.OnAfterExecutedFormulaFunction(execRes);
		Entity!.LoadingSheetComposition.ForEach(c => c.IsFloater = c.MaterialTypeName == Entity.FloaterTypeName && c.Id == Entity.FloaterId && c.IsConcentrate == Entity.FloaterIsConcentrate);
    }
    
    /// <summary>
    /// Sends the edited loading weight, null when cleared, for the row's material and concentrate
    /// flag.
    /// </summary>
    private async Task OnWeightEdited(RowCellValue arg)
    {
	    LoadingSheetCompositionRow row  = (LoadingSheetCompositionRow)arg.CurrentRow!;
	    double?                    newWeight = (double?)arg.CellValue;
	    await ExecuteSharedFunction(SharedFunction.FormulaSetLoadingSheetCompositionWeight, Entity!, new FunctionArgument()
	                                                                                            .WithTypedId(row.MaterialTypedId)
	                                                                                            .WithBool(row.IsConcentrate)
	                                                                                            .WithDouble(newWeight));
    }
}
