/*
 * Builds and runs the settings form for a multiblend recipe, choosing which fields appear from
 * feature permissions, application settings, the project type and the entity's current flags.
 * OnInitialized reads a template mandatory setting, builds the form context and stores the current
 * visual numeric values. OnAfterEntityRefresh reruns the visualize shared functions, rebuilds the
 * form and stores the values again. Most change handlers first call
 * DeleteSnapshotsIfUserWantsToContinue, then either push the change through an API function and
 * notify the parent edit view model, or restore the displayed value. The _previous* fields hold
 * the baseline used for those restores, and many handlers flag the solver status for rebuild
 * through the helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Domain.ApiFunctions;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters;

/// <summary>
/// Settings tab of the multiblend parameters screen; it owns no entity itself and always works on
/// the entity currently held by the view model helper.
/// </summary>
public sealed class MultiblendParametersSettingsControlViewModel : ViewModelBase, IHasEntity<RecipeMultiblend>
{
	private readonly RecipeMultiblendParametersViewModel _parentViewModel;
	private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
	private readonly ApplicationSettings _appSettings;
	private readonly WorkingDataSet _wds;

	/// <summary>
	/// Null when the template form property setting could not be read; in that case the
	/// ForecastList template setting is left as it is when the form is built for a batch project.
	/// </summary>
	private bool? _forecastListRequired;
	/// <summary>
	/// These three baselines are set by SetPreviousValues after initialization and refresh, and
	/// again after each accepted edit, so a cancelled edit returns to the last accepted value
	/// rather than to the loaded one.
	/// </summary>
	private double? _previousVisualMinimumForecast; // used to revert back the numeric field in case it's not confirmed
	private double? _previousVisualBatchWeight; // used to revert back the numeric field in case it's not confirmed
	private double? _previousVisualProductionFactor; // used to revert back the numeric field in case it's not confirmed

	#region Behind the scene private properties

	private bool _isNewlyCreatedEntity;
	private bool _isSolutionAvailable;
	private bool _hasMinimumForecast;
	private bool _compareWithProduction;
	/// <summary>
	/// Read from the UseBatchWeightFrom template setting at the end of each form build; assigning
	/// it raises no notification, so IsBatchWeightFieldVisible is reevaluated only when the form is
	/// rebuilt or the source changes.
	/// </summary>
	public bool _isBatchWeightFieldVisibleInTemplate;
	private NorrorelFormContext<RecipeMultiblend> _parametersSettingsFormContext;

	#endregion

	public MultiblendParametersSettingsControlViewModel(RecipeMultiblendParametersViewModel parentViewModel, RecipeMultiblendViewModelHelper viewModelHelper, ApplicationSettings appSettings, WorkingDataSet wds)
	{
		_parentViewModel = parentViewModel;
		_viewModelHelper = viewModelHelper;
		_wds = wds;
		_appSettings = appSettings;
	}

	/// <summary>
	/// Resolved on every access with an `as` cast, so it is null if the parent's parent is any
	/// other type; handlers call its members directly, so this view model must sit under a
	/// RecipeMultiblendEditViewModel.
	/// </summary>
	private RecipeMultiblendEditViewModel EditViewModel => _parentViewModel.ParentViewModel as RecipeMultiblendEditViewModel;
	
	/// <summary>
	/// Read through the helper on every access, so the form always binds to whatever entity the
	/// helper holds at that moment.
	/// </summary>
	public RecipeMultiblend Entity => _viewModelHelper.Entity;
	IDomainObject IHasEntity.Entity => Entity;

	public bool IsNewlyCreatedEntity
	{
		get => _isNewlyCreatedEntity;
		set
		{
			if (_isNewlyCreatedEntity == value) return;
			_isNewlyCreatedEntity = value;
			OnPropertyChanged(nameof(IsNewlyCreatedEntity));
		}
	}

	public override NorrorelTranslateToken? DisplayToken => BestmixToken.Navigation_Settings;

	/// <summary>
	/// Compares enum names as strings; with a null Entity the left side is null, so lists count as
	/// not determined by dimension.
	/// </summary>
	public bool ListsAreDeterminedByDimension => Entity?.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name;
	public bool AreListsReadOnly => ListsAreDeterminedByDimension;
	/// <summary>
	/// Stock lists are required only while stock or contract stock is calculated and the lists are
	/// editable; for example, CalculateWithStock true with lists from the dimension gives false,
	/// because the dimension supplies them.
	/// </summary>
	public bool AreStockListsRequired
		=> (Entity?.CalculateWithStock == true || Entity?.CalculateWithContractStock == true) && !AreListsReadOnly;

	public bool IsSolutionAvailable
	{
		get => _isSolutionAvailable;
		set
		{
			if (_isSolutionAvailable == value) return;
			_isSolutionAvailable = value;
			// IsDimensionReadonly depends on this flag, so it is notified here as well or the
			// dimension lookup would keep its old read-only state.
			OnPropertyChanged(nameof(IsDimensionReadonly));
			OnPropertyChanged(nameof(IsSolutionAvailable));
			
		}
	}

	/// <summary>
	/// No solution always gives false. With a solution, the field is read-only when
	/// OnlySaveDimensionChanges is false or a dimension is already set; for example,
	/// OnlySaveDimensionChanges true and no dimension gives false, so the user can still pick one.
	/// </summary>
	public bool IsDimensionReadonly => IsSolutionAvailable ? Entity?.OnlySaveDimensionChanges == false || Entity?.Dimension != null: false;

	/// <summary>
	/// Drives the visibility of the minimum forecast action field; it is synced from the entity
	/// when the form is built or refreshed, and from the entered value in SetMinimumForecast.
	/// </summary>
	public bool HasMinimumForecast
	{
		get => _hasMinimumForecast;
		private set
		{
			if (_hasMinimumForecast == value) return;
			_hasMinimumForecast = value;
			OnPropertyChanged(nameof(HasMinimumForecast));
		}
	}

	/// <summary>
	/// Mirrors the entity flag so the CompareAnalysis field can bind its visibility to a property
	/// that raises change notification here.
	/// </summary>
	public bool CompareWithProduction
	{
		get => _compareWithProduction;
		private set
		{
			if (_compareWithProduction == value) return;
			_compareWithProduction = value;
			OnPropertyChanged(nameof(CompareWithProduction));
		}
	}

	/// <summary>
	/// Both conditions must hold: the batch weight must come from the multiblend and the template
	/// must make the field available.
	/// </summary>
	public bool IsBatchWeightFieldVisible => Entity?.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name && _isBatchWeightFieldVisibleInTemplate;

	public NorrorelFormContext<RecipeMultiblend> ParametersSettingsFormContext
	{
		get => _parametersSettingsFormContext;
		set
		{
			// Assigning the same context again raises no notification, so the view re-renders only
			// when a new context is assigned.
			if (Equals(_parametersSettingsFormContext, value))
			{
				return;
			}
			_parametersSettingsFormContext = value;
			OnPropertyChanged(nameof(ParametersSettingsFormContext));
		}
	}

	/// <summary>
	/// The template setting is fetched first because the form build reads _forecastListRequired for
	/// batch projects; the baseline values are stored last so they match what the new form shows.
	/// </summary>
	public override async Task OnInitialized()
	{
		_forecastListRequired = await TryGetUserMandatorySetting(Entity.TemplateId, FormFieldKeys.FormulaProjectFormFieldKey.ForecastList.Name);

		await base.OnInitialized();

		await CreateAndSetParametersSettingsFormContext();

		SetPreviousValues(Entity);
	}

	internal async Task OnAfterEntityRefresh()
	{
		// Before initialization the form does not exist yet, so a refresh does nothing.
		if (IsInitialized)
		{
			// The visualize functions run before the form is rebuilt and the baseline is stored,
			// so both read the entity as it stands after those calls.
			await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.VisualizeMinimumForecast, Entity);
			HasMinimumForecast = Entity.HasMinimumForecast;
			await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendVisualizeProductionFactor, Entity);
			// Minimum bin allocation is visualized under the same silver and non-batch conditions
			// under which its field is added.
			if (Permissions.HasFeature(BestmixFeature.MultiblendSilver) && !BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName))
			{
				await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.VisualizeMinimumBinAllocation, Entity);
			}

			await CreateAndSetParametersSettingsFormContext();

			// Template settings are fetched again from the edit view model and applied to the new
			// context a second time.
			ParametersSettingsFormContext?.ApplyTemplateSettings(EditViewModel.GetFormFieldTemplateSettings());

			SetPreviousValues(Entity);

			// A refresh clears the solution flag, so the lists source and dimension fields become
			// editable until OnAfterSolutionChanged sets it again.
			IsSolutionAvailable = false;
		}
	}

	private void SetPreviousValues(RecipeMultiblend entity)
	{
		_previousVisualMinimumForecast = entity.VisualMinimumForecast;
		_previousVisualBatchWeight = entity.VisualBatchWeight;
		_previousVisualProductionFactor = entity.VisualProductionFactor;
	}

	/// <summary>
	/// A fresh context is filled completely and assigned only at the end, so the bound
	/// ParametersSettingsFormContext changes once; fields appear in the order they are added below.
	/// </summary>
	private async Task CreateAndSetParametersSettingsFormContext()
	{
		var context = new NorrorelFormContext<RecipeMultiblend>();

		var allSites = await ApiClient.GetListObjects<ListSite>();

		// Sites must be readable and must not have Id -1; both parts are joined with AND.
		var siteFilter = new NorrorelFilter<ListSite>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
		siteFilter.AddFilterField(NorrorelBooleanOperator.AND, x => x.Id, NorrorelFilterOperator.NotEqual, -1);

		var allIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
		// One customer filter for ingredient pricelists, built from the entity, is shared by the
		// main, transfer, stock and contract stock pricelist lookups.
		var customerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity);

		// Multidimension projects only show the lists source as read-only text; otherwise the
		// editable lists source and dimension lookups need the dimension feature, the
		// UseDimensions setting and at least one of the silver, gold or platinum tiers; in all
		// other cases neither field is added.
		if (_viewModelHelper.IsMultiDimensionType)
		{
			context.AddFieldText(
				BestmixToken.Field_UseListsFrom,
				x => x.MultiDimensionListSorceName,
				DisplayWidth.W300)
				.WithIsOneWayBinding(true)
				.WithKey(FormulaProjectFormFieldKey.UseListsFrom)
				.WithIsReadOnly(true);
		}
		else if ( Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions && (Permissions.HasFeature(BestmixFeature.MultiblendSilver) || Permissions.HasFeature(BestmixFeature.MultiblendGold) || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum)))
		{
			// The lists source lookup turns read-only as soon as a solution is available.
			context.AddFieldEnumLookup(this,
					BestmixToken.Field_UseListsFrom,
					x => x.ListsSourceName,
					NorrorelEnum.GetAll<BestmixMultiblendListsSource>(),
					NorrorelApiFunction.Nothing,
					async x => await OnListsSourceChanged(x))
				.WithKey(FormulaProjectFormFieldKey.UseListsFrom)
				.WithDynamicIsReadOnly(() => IsSolutionAvailable);

			var dimensions = await ApiClient.GetListObjects<ListDimension>();

			context.AddFieldForeignKeyLookup(
					this,
					this,
					BestmixToken.Field_Dimension,
					x => x.Dimension,
					dimensions,
					null,
					NorrorelApiFunction.Nothing,
					async x => await OnDimensionChanged(x))
				.WithKey(FormulaProjectFormFieldKey.Dimension)
				.WithDynamicIsReadOnly(() => IsDimensionReadonly);
		}

		// Because && binds tighter than ||, this reads as multidimension OR (dimension feature AND
		// UseDimensions AND any tier), so the checkbox appears exactly when one of the two
		// branches above ran.
		if(_viewModelHelper.IsMultiDimensionType || Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions && (Permissions.HasFeature(BestmixFeature.MultiblendSilver) || Permissions.HasFeature(BestmixFeature.MultiblendGold) || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum)))
		{
			context.AddFieldCheckBox(BestmixToken.Field_OnlySaveDimensionChanges, x => x.OnlySaveDimensionChanges)
				.WithKey(FormulaProjectFormFieldKey.OnlySaveDimensionChanges)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
					BestmixImage.RecipeProjectTemplate,
					BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_OnlySaveDimensionChanges),
					BestmixToken.Field_OnlySaveDimensionChangesInfo,
					this));
		}

		// Site list and filter are passed as lambdas over values already fetched, so the lookup
		// reads them without further API calls.
		context.AddFieldForeignKeyLookup(this, this,
			BestmixToken.Field_AnalysisSite,
			x => x.AnalysisSite,
			() => allSites,
			() => siteFilter,
			NorrorelApiFunction.Nothing,
			async x => await OnAnalysisSiteSelected(x))
				.WithKey(FormulaProjectFormFieldKey.AnalysisSite);

		#region pricelist input (PLANTS)

		// Pricelist and forecast list are set directly on the entity only outside multidimension
		// projects, and are locked while lists come from the dimension.
		if (!_viewModelHelper.IsMultiDimensionType)
		{
			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_Pricelist,
				x => x.IngredientPricelist,
				allIngredientPricelists,
				customerPricelistFilter,
				NorrorelApiFunction.Nothing,
				async x => await OnIngredientPricelistSelected(x))
					.WithDisplayWidth(DisplayWidth.W600)
					.WithKey(FormulaProjectFormFieldKey.Pricelist)
					.WithDynamicIsReadOnly(() => AreListsReadOnly);

			// Forecast lists are fetched with a server filter on HasReadPermission and then
			// narrowed by the customer filter built from the entity.
			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_ForecastList,
				x => x.ForecastList,
				await ApiClient.GetListObjects<ListForecastList>(new ApiFilter { { nameof(ListForecastList.HasReadPermission), "True" } }),
				CommonFilters.CreateBaseAndSpecificCustomerFilter<ListForecastList>(Entity),
				NorrorelApiFunction.Nothing,
				async x => await OnForecastListSelected(x))
				.WithDisplayWidth(DisplayWidth.W600)
				.WithKey(FormulaProjectFormFieldKey.ForecastList)
				.WithDynamicIsReadOnly(() => AreListsReadOnly);

		}

		#endregion

		#region Production factor and minimum forecast input (PLANTS)

		// The "%" postfix is assigned at the end of the fluent chain, on the field object it
		// returns.
		context.AddFieldNumeric(
				BestmixToken.Field_ProductionFactor,
				x => x.VisualProductionFactor,
				DisplayWidth.W150,
				async x => await SetProductionFactor(x))
			.WithKey(FormulaProjectFormFieldKey.ProductionFactor)
			.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
				BestmixImage.RecipeMultiblend,
				BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ProductionFactor),
				BestmixToken.Field_ProductionFactorInfo,
				this))
			.PostfixToken = NorrorelTranslateToken.FromText("%");

		// Synced before the action field is added, because that field's visibility reads this
		// property.
		HasMinimumForecast = Entity.HasMinimumForecast;

		// The unit is read null-conditionally, so the postfix text is null when the working data
		// set has no consumption weight unit.
		string consumptionWeightCodeDescription = _wds.ConsumptionWeightUnit?.DescriptionOrNoDescription;
		var minimumForecastUnit = context.AddFieldNumeric(
				BestmixToken.Field_MinimumForecast,
				x => x.VisualMinimumForecast,
				DisplayWidth.W150,
				async x => await SetMinimumForecast(x))
			.WithKey(FormulaProjectFormFieldKey.MinimumForecast);
		minimumForecastUnit.PostfixToken = NorrorelTranslateToken.FromText(consumptionWeightCodeDescription);
		// The minimum forecast field shows four decimals, whereas batch weight and minimum bin
		// allocation show two.
		minimumForecastUnit.NumberOfDecimals = 4;

		// The action field shares the MinimumForecast key, so template settings for that key apply
		// to both fields; its options depend on the project type, and the validator runs before
		// the change handler.
		context.AddFieldEnumLookup(
				BestmixToken.Field_MinimumForecastAction,
				x => x.MinimumForecastAction.Name,
				BestmixMinimumForecastActionType.GetForProjectType(Entity.ProjectTypeName),
				async x => await OnMinimumForecastActionNameChanged(x),
				DisplayWidth.W300)
			.WithKey(FormulaProjectFormFieldKey.MinimumForecast)
			.WithDynamicIsVisible(() => HasMinimumForecast)
			.WithIndentation(25)
			.WithCheckIsNewValueValid(ValidateMinimumForecastAction)
			.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
				BestmixImage.RecipeMultiblend,
				BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MinimumForecastAction),
				BestmixToken.Field_MinimumForecastActionInfo,
				this));

		// Only asks the user: it returns false when snapshots exist and the dialog is cancelled or
		// closed without a result (null), which blocks the new value; snapshots are deleted later
		// in the change handler.
		bool ValidateMinimumForecastAction(object arg1, object arg2)
		{
			if (_viewModelHelper.GetSnapshotContexts().Any())
			{
				bool? dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted, BestmixToken.MsgBox_DeleteSnapshotsTitle, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
				if (dialogResult != true)
				{
					return false;
				}
			}

			return true;
		}

		// Runs after the validator accepted the value; it checks for snapshots again before
		// removing them, then stores the name and lets the edit view model react.
		async Task OnMinimumForecastActionNameChanged(string arg)
		{
			if (_viewModelHelper.GetSnapshotContexts().Any())
			{
				RemoveAllSnapshots();
			}

			Entity.MinimumForecastActionName = arg;
			await EditViewModel.OnMinimumForecastSettingsChanged();
		}

		#endregion

		// Transfer fields are built only for multidimension entities, and the transfer pricelist
		// only when transfer is already on when the form is built; a later change to the flag
		// shows up only after a rebuild.
		if (Entity.IsMultiDimension)
		{
			context.AddFieldCheckBox(BestmixToken.Field_CalculateWithTransfer, x => x.CalculateWithTransfer)
				.WithKey(FormulaProjectFormFieldKey.CalculateWithTransfer)
				.WithIsReadOnly(true);

			if (Entity.CalculateWithTransfer)
			{
				context.AddFieldForeignKeyLookup(this, this,
					BestmixToken.Field_TransferPricelist,
					x => x.TransferPricelist,
					() => allIngredientPricelists,
					() => customerPricelistFilter,
					null,
					async x => await OnTransferPricelistChanged(x))
						.WithKey(FormulaProjectFormFieldKey.CalculateWithTransfer)
						.WithIndentation(25)
						.WithDisplayWidth(DisplayWidth.W600);
			}
		}

		#region Stock/contract/priority rule input (GOLD)

		// Gold and platinum add stock, contract stock, contract and priority rule fields.
		if (Permissions.HasFeature(BestmixFeature.MultiblendGold) || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum))
		{
			IList<ListStocklist> allStocklists = null;
			NorrorelFilter<ListStocklist> customerStocklistFilter = null;
			// Stock lists are fetched only when a stock mode is on; otherwise null is passed,
			// which the helpers below read only when the matching stock flag is set, so the null
			// lists are never used.
			if (Entity.CalculateWithStock || Entity.CalculateWithContractStock)
			{
				allStocklists = await ApiClient.GetListObjects<ListStocklist>();
				customerStocklistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListStocklist>(Entity);
			}

			AddStockFields(context, allStocklists, allIngredientPricelists, customerStocklistFilter, customerPricelistFilter);
			AddContractStockFields(context, allStocklists, allIngredientPricelists, customerStocklistFilter, customerPricelistFilter);

			AddContractFields(context);

			AddPriorityRule(context, _viewModelHelper.IsMultiDimensionType);
		}

		#endregion

		#region batch weight + single blend Input (SILVER)

		// UnitSystem is read null-conditionally, but CompositionUnit is not, so a unit system
		// without a composition unit is not handled here.
		string compositionUnit = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

		context.AddFieldEnumLookup(
			BestmixToken.Field_UseBatchWeightFrom,
			x => x.BatchWeightSourceName,
			BestmixBatchWeightSource.GetAll(),
			async f => await OnBatchWeightSourceNameChanged(f),
			DisplayWidth.W300).WithKey(FormulaProjectFormFieldKey.UseBatchWeightFrom);

		// After the source changes, the current visual batch weight is sent again through
		// SetBatchWeight, which can prompt about snapshots and restore the old weight if the user
		// cancels.
		async Task OnBatchWeightSourceNameChanged(string f)
		{
			Entity.BatchWeightSourceName = f;
			NotifyOfPropertyChange(nameof(IsBatchWeightFieldVisible));
			await SetBatchWeight(Entity.VisualBatchWeight);
		}

		// Batch weight is visible and required under the same condition, so it is never required
		// while hidden.
		var batchWeight = context.AddFieldNumeric(BestmixToken.Field_BatchWeight, x=>x.VisualBatchWeight, DisplayWidth.W150, async x=> await SetBatchWeight(x))
			.WithKey(FormulaProjectFormFieldKey.BatchWeight)
			.WithDynamicIsVisible(() => IsBatchWeightFieldVisible)
			.WithIndentation(25)
			.WithDynamicIsRequired(() => IsBatchWeightFieldVisible);

		batchWeight.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);
		batchWeight.NumberOfDecimals = 2;

		// Compare-with-production fields need the UseProducts feature; each checkbox is read-only
		// unless the project template flag is true (false or null both lock it).
		if (Permissions.HasFeature(BestmixFeature.UseProducts))
		{
			CompareWithProduction = Entity.CompareWithProduction;
			context.AddFieldCheckBox(BestmixToken.Field_CompareWithProduction, x => x.CompareWithProduction, OnCompareWithProductionChanged)
				.WithKey(FormulaProjectFormFieldKey.CompareWithProduction)
				.WithIsReadOnly(_viewModelHelper.ProjectTemplate.CompareWithProduction != true);


			// Uses the same key as CompareWithProduction, so template settings for that key apply
			// to both fields; it is visible only while comparing with production.
			context.AddFieldCheckBox(BestmixToken.Field_CompareAnalysis, x => x.CompareAnalysis, OnCompareAnalysisWithProductionChanged)
				.WithKey(FormulaProjectFormFieldKey.CompareWithProduction)
				.WithDynamicIsVisible(() => CompareWithProduction)
				.WithIndentation(25)
				.WithIsReadOnly(_viewModelHelper.ProjectTemplate.CompareAnalysis != true)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
					BestmixImage.RecipeMultiblend,
					BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompareAnalysis),
					BestmixToken.Field_CompareAnalysisInfo,
					this));
		}

		if (Permissions.HasFeature(BestmixFeature.MultiblendSilver))
		{
			context.AddFieldCheckBox(BestmixToken.Field_UseLocalIntegerRestrictions, x => x.UseLocalIntegerRestrictions, OnUseLocalIntegerRestrictionsChanged)
				.WithKey(FormulaProjectFormFieldKey.UseLocalIntegerRestrictions);

			context.AddFieldCheckBox(BestmixToken.Field_UseLocalLowerUpperLimits, x => x.UseLocalLowerUpperLimits, OnUseLocalLowerUpperLimitsChanged)
				.WithKey(FormulaProjectFormFieldKey.UseLocalLowerUpperLimits);

			// Single-blend optimization and sensitivity are offered only outside batch projects.
			if (!_viewModelHelper.IsBatchProjectType)
			{
				context.AddFieldCheckBox(BestmixToken.Field_ExecuteSingleblendOptimization, x => x.ExecuteSingleBlendOptimization, OnExecuteSingleBlendOptimization)
					.WithKey(FormulaProjectFormFieldKey.ExecuteSingleBlend)
					.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
						BestmixImage.RecipeMultiblend,
						BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ExecuteSingleblendOptimization),
						BestmixToken.Field_ExecuteSingleblendOptimizationInfo,
						this));

				context.AddFieldCheckBox(BestmixToken.Field_CalculateSensitivity, x => x.CalculateSensitivity)
					.WithKey(FormulaProjectFormFieldKey.CalculateSensitivity)
					.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
						BestmixImage.RecipeMultiblend,
						BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalculateSensitivity),
						BestmixToken.Field_CalculateSensitivityInfo,
						this));
			}

			// The checkbox is editable only when the project template allows comparison with the
			// previous solution.
			context.AddFieldCheckBox(BestmixToken.Field_CompareWithPreviousSolution, x => x.CompareWithPreviousSolution, OnCompareWithPreviousSolutionChanged)
				.WithKey(FormulaProjectFormFieldKey.CompareWithPreviousSolution)
				.WithIsReadOnly(_viewModelHelper.ProjectTemplate.CompareWithPreviousSolution != true)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
					BestmixImage.RecipeMultiblend,
					BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_PreviousSolution),
					BestmixToken.Field_CompareWithPreviousSolutionInfo,
					this));
		}

		#endregion

		#region bin allocation, swingconstraints and auto-load constraints input (SILVER)

		if (Permissions.HasFeature(BestmixFeature.MultiblendSilver))
		{
			if (!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName)) //NB: Bin Allocations are not available on Batch Projects
			{
				context.AddFieldCheckBox(BestmixToken.Field_CalculateWithBinAllocation, x => x.CalculateWithBinAllocation)
					.WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation)
					.WithIsReadOnly(true);

				// The minimum amount field is always required once bin allocation is enabled on
				// the entity when the form is built.
				if (Entity.CalculateWithBinAllocation)
				{
					var minimumAmount = context.AddFieldNumeric(BestmixToken.Field_MinimumAmountForBinAllocation, x => x.VisualMinimumAmountForBinAllocation, DisplayWidth.W150,
							async x => await SetMinimumBinAllocation(x))
						.WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation)
						.WithIndentation(25)
						.WithDynamicIsRequired(() => true);

					minimumAmount.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);
					minimumAmount.NumberOfDecimals = 2;

					context.AddFieldCheckBox(BestmixToken.Field_ShowAlternativeSolutions, x => x.ShowAlternativeSolutions, OnShowAlternativeSolutionsChanged)
						.WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation)
						.WithIndentation(25)
						.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
							BestmixImage.RecipeMultiblend,
							BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ShowAlternativeSolutions),
							BestmixToken.Field_ShowAlternativeSolutionsInfo,
							this));
				}
			}

			// NB: must be visible for all project types
			if (_wds.SwingEnabled())
			{
				// Editable only when the template's own swing setting applies swing constraints.
				context.AddFieldEnumLookup(
						BestmixToken.Field_ApplySwingConstraints,
						x => x.ApplySwingConstraintsSettingName,
						BestmixApplySwingConstraintsSetting.GetAll(),
						async x => await OnApplySwingConstraintsSettingChanged(x),
						DisplayWidth.W300)
					.WithKey(FormulaProjectFormFieldKey.CalculateWithSwingConstraints)
					.WithIsReadOnly(!BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName));
			}

			// Auto-load constraints is shown read-only, only for projects that are neither batch
			// nor multidimension.
			if(!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName) && !BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
			{
				context.AddFieldCheckBox(BestmixToken.Field_AutoLoadConstraintsBeforeOptimization, x => x.AutoLoadConstraintsBeforeOptimization)
					.WithKey(FormulaProjectFormFieldKey.AutoLoadConstraintsBeforeOptimization)
					.WithIsReadOnly(true);
			}
		}

		#endregion

		// The enforce-saving flag is shown read-only for every project type except multidimension.
		if (!BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
		{
			context.AddFieldCheckBox(BestmixToken.Field_EnforceSavingBeforePostProcessing, x => x.EnforceSavingBeforePostProcessing)
				.WithKey(FormulaProjectFormFieldKey.EnforceSavingBeforePostProcessing)
				.WithIsReadOnly(true);
		}

		// Entity is supplied as a lambda, so the context always reads the helper's current entity
		// instead of keeping the one from build time.
		context.DynamicEntity = () => Entity;

		var formFieldTemplateSettings = EditViewModel.GetFormFieldTemplateSettings().ToList();

		// First throws if no template setting has the UseBatchWeightFrom key, so the template
		// settings must always contain it.
		_isBatchWeightFieldVisibleInTemplate = formFieldTemplateSettings.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.UseBatchWeightFrom.Name).IsAvailable;

		// For batch projects the user mandatory setting overrides IsMandatory on the ForecastList
		// template entry, but only when both the entry and the setting exist.
		if(Entity.IsBatchProject)
		{
			var forcastListMandatorySetting = formFieldTemplateSettings.FirstOrDefault(x => x.FieldKeyName == FormulaProjectFormFieldKey.ForecastList.Name);

			if (forcastListMandatorySetting is not null && _forecastListRequired.HasValue)
			{
				forcastListMandatorySetting.IsMandatory = _forecastListRequired.Value;
			}
		}

		// Template settings are applied after every field exists, so they reach fields from all
		// branches above.
		context.ApplyTemplateSettings(formFieldTemplateSettings);
		ParametersSettingsFormContext = context;
	}

	/// <summary>
	/// The stock checkbox is always shown read-only; the stocklist and stock pricelist lookups are
	/// added only for non-multidimension entities with stock calculation on.
	/// </summary>
	private void AddStockFields(NorrorelFormContext<RecipeMultiblend> context, IList<ListStocklist> allStocklists, IList<ListIngredientPricelist> allIngredientPricelists, NorrorelFilter<ListStocklist> customerStocklistFilter, NorrorelFilter<ListIngredientPricelist> customerPricelistFilter)
	{
		context.AddFieldCheckBox(BestmixToken.Field_CalculateWithStock, x => x.CalculateWithStock)
			.WithKey(FormulaProjectFormFieldKey.CalculateWithStock)
			.WithIsReadOnly(true);

		if (!Entity.IsMultiDimension && Entity.CalculateWithStock)
		{
			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_StockList,
				x => x.Stocklist,
				() => allStocklists,
				() => customerStocklistFilter,
				null,
				async x => await OnStocklistSelected(x))
					.WithKey(FormulaProjectFormFieldKey.CalculateWithStock)
					.WithIndentation(25)
					.WithDynamicIsRequired(() => AreStockListsRequired)
					.WithDisplayWidth(DisplayWidth.W600)
					.WithDynamicIsReadOnly(() => AreListsReadOnly);

			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_StockPricelist,
				x => x.StockPricelist,
				() => allIngredientPricelists,
				() => customerPricelistFilter,
				null,
				async x => await OnStockPricelistSelected(x))
					.WithKey(FormulaProjectFormFieldKey.CalculateWithStock)
					.WithIndentation(25)
					.WithDynamicIsRequired(() => AreStockListsRequired)
					.WithDisplayWidth(DisplayWidth.W600)
					.WithDynamicIsReadOnly(() => AreListsReadOnly);
		}
	}

	/// <summary>
	/// Contract stock fields are added only for multi-site, non-batch projects; the two lookups
	/// additionally need a non-multidimension entity with contract stock on.
	/// </summary>
	private void AddContractStockFields(NorrorelFormContext<RecipeMultiblend> context, IList<ListStocklist> allStocklists, IList<ListIngredientPricelist> allIngredientPricelists, NorrorelFilter<ListStocklist> customerStocklistFilter, NorrorelFilter<ListIngredientPricelist> customerPricelistFilter)
	{
		if (!Entity.IsMultiSite || Entity.IsBatchProject)
		{
			return;
		}

		context.AddFieldCheckBox(BestmixToken.Field_CalculateWithContractStock, x => x.CalculateWithContractStock)
			.WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock)
			.WithIsReadOnly(true);

		if (!Entity.IsMultiDimension && Entity.CalculateWithContractStock)
		{
			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_ContractStockList,
				x => x.ContractStocklist,
				() => allStocklists,
				() => customerStocklistFilter,
				null,
				async x => await OnContractStocklistSelected(x))
					.WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock)
					.WithIndentation(25)
					.WithDynamicIsRequired(() => AreStockListsRequired)
					.WithDisplayWidth(DisplayWidth.W600)
					.WithDynamicIsReadOnly(() => AreListsReadOnly);

			context.AddFieldForeignKeyLookup(this, this,
				BestmixToken.Field_ContractStockPricelist,
				x => x.ContractStockPricelist,
				() => allIngredientPricelists,
				() => customerPricelistFilter,
				null,
				async x => await OnContractStockPricelistSelected(x))
					.WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock)
					.WithIndentation(25)
					.WithDynamicIsRequired(() => AreStockListsRequired)
					.WithDisplayWidth(DisplayWidth.W600)
					.WithDynamicIsReadOnly(() => AreListsReadOnly);
		}
	}

	/// <summary>
	/// The contract checkbox is shown read-only, only for projects that are neither multidimension
	/// nor batch.
	/// </summary>
	private void AddContractFields(NorrorelFormContext<RecipeMultiblend> context)
	{
		if (Entity.IsMultiDimension || Entity.IsBatchProject)
		{
			return;
		}

		context.AddFieldCheckBox(BestmixToken.Field_CalculateWithContract, x => x.CalculateWithContract)
			.WithKey(FormulaProjectFormFieldKey.CalculateWithContract)
			.WithIsReadOnly(true);
	}

	/// <summary>
	/// The priority rule is shown when at least one of stock, contract stock or contract
	/// calculation is on; for example, only CalculateWithContract true still adds the checkbox.
	/// </summary>
	private void AddPriorityRule(NorrorelFormContext<RecipeMultiblend> context, bool isMultiDimension)
	{
		if (!Entity.CalculateWithStock && !Entity.CalculateWithContractStock && !Entity.CalculateWithContract)
		{
			return;
		}

		context.AddFieldCheckBox(BestmixToken.Field_UsePriorityRule, x => x.UsePriorityRule, OnUsePriorityRuleChanged)
			.WithKey(FormulaProjectFormFieldKey.UsePriorityRule)
			.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
				NorrorelImage.BestmixLogo,
				BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UsePriorityRule),
				BestmixToken.Field_UsePriorityRuleInfo,
				this));
	}

	/// <summary>
	/// The snapshot prompt appears only when lists follow the dimension; otherwise the new
	/// dimension is applied without asking.
	/// </summary>
	private async Task OnDimensionChanged(ListDimension listDimension)
	{
		if (ListsAreDeterminedByDimension && !DeleteSnapshotsIfUserWantsToContinue())
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.Dimension));
			return;
		}

		// The id is stored before ApplyDimensionToEntity runs; clearing the lookup passes null,
		// which that method replaces with the working data set's dimension.
		Entity.DimensionId = listDimension?.Id;
		await ApplyDimensionToEntity(listDimension?.Id);
		await EditViewModel.OnDimensionChanged();
	}

	/// <summary>
	/// Both dependent properties are notified because they derive from ListsSourceName; switching
	/// away from Dimension only unlocks the list fields and loads nothing.
	/// </summary>
	private async Task OnListsSourceChanged(BestmixMultiblendListsSource listsSource)
	{
		Entity.ListsSourceName = listsSource.Name;
		NotifyOfPropertyChange(nameof(AreListsReadOnly));
		NotifyOfPropertyChange(nameof(AreStockListsRequired));
		
		if (Entity.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name)
		{
			await ApplyDimensionToEntity(Entity.DimensionId);
			_viewModelHelper.EnsureSolverStatusRebuild();
		}
	}

	/// <summary>
	/// Runs the after-dimension-change API function with the selected id, or with _wds.DimensionId
	/// when none is given; when lists follow the dimension it then passes each list the entity now
	/// holds through its selection handler, so each goes through the usual foreign key and parent
	/// update path.
	/// </summary>
	private async Task ApplyDimensionToEntity(int? selectedDimensionId)
	{
		await ExecuteFunction(ApiFunction.RecipeMultiblendAfterDimensionChange, Entity, new FunctionArgument().WithInt(selectedDimensionId ?? _wds.DimensionId));

		if (Entity.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name)
		{

			await OnIngredientPricelistSelected(Entity.IngredientPricelist);
			await OnForecastListSelected(Entity.ForecastList);

			// Stock and contract stock lists are pushed only for the modes that are on, matching
			// when their lookups exist.
			if (Entity.CalculateWithStock)
			{
				await OnStocklistSelected(Entity.Stocklist);
				await OnStockPricelistSelected(Entity.StockPricelist);
			}

			if (Entity.CalculateWithContractStock)
			{
				await OnContractStocklistSelected(Entity.ContractStocklist);
				await OnContractStockPricelistSelected(Entity.ContractStockPricelist);
			}
		}
	}

	/// <summary>
	/// Negative input is clamped to 0 (for example -5 becomes 0), while null passes through
	/// unchanged because null &lt; 0 is false; HasMinimumForecast follows whether any value was
	/// entered.
	/// </summary>
	private async Task SetMinimumForecast(double? arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			HasMinimumForecast = arg.HasValue;
			await ExecuteFunction(ApiFunction.RecipeMultiblendSetMinimumForecast, Entity, new FunctionArgument().WithDouble(arg < 0 ? 0 : arg));
			
			await EditViewModel.OnMinimumForecastSettingsChanged();
			// The baseline is taken from the entity after the API call, so any value the call
			// stores becomes the new restore point.
			_previousVisualMinimumForecast = Entity.VisualMinimumForecast;
		}
		else
		{
			// On cancel the visual value is set back to the last accepted one, so the field does
			// not keep the rejected input.
			Entity.VisualMinimumForecast = _previousVisualMinimumForecast;
		}
	}

	private async Task OnAnalysisSiteSelected(ListSite arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			// Sets the foreign key by property name; a cleared lookup sends a null id.
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.AnalysisSiteId)));
			await EditViewModel.OnAfterAnalysisSiteChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.AnalysisSite));
		}
	}

	private async Task OnIngredientPricelistSelected(ListIngredientPricelist arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.IngredientPricelistId)));
			await EditViewModel.OnAfterIngredientPricelistChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.IngredientPricelist));
		}
	}

	private async Task OnForecastListSelected(ListForecastList arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.ForecastListId)));
			await EditViewModel.OnAfterForecastListChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.ForecastList));
		}
	}

	/// <summary>
	/// The transfer pricelist change does not prompt about snapshots; it only notifies the parent
	/// and flags the solver for rebuild.
	/// </summary>
	private Task OnTransferPricelistChanged(ListIngredientPricelist priceList)
	{
		EditViewModel.NotifyAndRefreshOnStocksChanges();
		return SetSolverStatusToRebuildTask();
	}

	private async Task OnStocklistSelected(ListStocklist arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.StocklistId)));
			await EditViewModel.OnAfterStocklistChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.Stocklist));
		}
	}

	private async Task OnStockPricelistSelected(ListIngredientPricelist arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.StockPricelistId)));
			await EditViewModel.OnAfterStockPricelistChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.StockPricelist));
		}
	}

	private async Task OnContractStocklistSelected(ListStocklist arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.ContractStocklistId)));
			await EditViewModel.OnAfterContractStocklistChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.ContractStocklist));
		}
	}

	private async Task OnContractStockPricelistSelected(ListIngredientPricelist arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(arg?.Id).WithString(nameof(RecipeMultiblend.ContractStockPricelistId)));
			await EditViewModel.OnAfterContractStockPricelistChanged();
		}
		else
		{
			// revert navigation property
			Entity.NotifyOfPropertyChange(nameof(Entity.ContractStockPricelist));
		}
	}

	/// <summary>
	/// Batch weight goes through the helper's shared-state function; the solver is flagged for
	/// rebuild only when local integer restrictions are in use.
	/// </summary>
	private async Task SetBatchWeight(double? arg)
	{
		if (DeleteSnapshotsIfUserWantsToContinue())
		{
			await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetBatchWeight, new FunctionArgument().WithDouble(arg));
			EditViewModel.OnAfterBatchWeightChanged();
			_previousVisualBatchWeight = Entity.VisualBatchWeight;
			if (Entity.UseLocalIntegerRestrictions)
			{
				await SetSolverStatusToRebuildTask();
			}
		}
		else
		{
			Entity.VisualBatchWeight = _previousVisualBatchWeight;
		}
	}

	/// <summary>
	/// Turning comparison off also clears CompareAnalysis on the entity, and updating
	/// CompareWithProduction hides that field.
	/// </summary>
	private Task OnCompareWithProductionChanged(bool compareWithProduction)
	{
		Entity.CompareWithProduction = compareWithProduction;
		EditViewModel.OnAfterCompareWithProductionChanged(compareWithProduction);
		CompareWithProduction = compareWithProduction;
		if (!compareWithProduction)
		{
			Entity.CompareAnalysis = false;
		}
		return Task.CompletedTask;
	}

	private Task OnCompareAnalysisWithProductionChanged(bool compareAnalysis)
	{
		Entity.CompareAnalysis = compareAnalysis;
		EditViewModel.OnAfterCompareAnalysisWithProductionChanged(compareAnalysis);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Either value of the checkbox flags the solver for rebuild.
	/// </summary>
	private Task OnUseLocalIntegerRestrictionsChanged(bool useLocalIntegerRestrictions)
	{
		return SetSolverStatusToRebuildTask();
	}

	private Task OnUseLocalLowerUpperLimitsChanged(bool useLocalLowerUpperLimits)
	{
		return SetSolverStatusToRebuildTask();
	}

	private async Task OnApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
	{
		Entity.ApplySwingConstraintsSettingName = applySwingConstraintsSettingName;
		// The boolean flag is derived from the chosen setting name, so the two entity fields
		// always change together here.
		Entity.CalculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
		await EditViewModel.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
		await SetSolverStatusToRebuildTask();
	}

	/// <summary>
	/// Only turning single-blend optimization on flags a rebuild; turning it off does not.
	/// </summary>
	private Task OnExecuteSingleBlendOptimization(bool executeSingleBlend)
	{
		if (executeSingleBlend)
		{
			SetSolverStatusToRebuild();
		}
		return Task.CompletedTask;
	}

	private Task OnUsePriorityRuleChanged(bool newValue)
	{
		SetSolverStatusToRebuild();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Wraps the synchronous rebuild flag in a completed Task so it can be used as an async field
	/// handler.
	/// </summary>
	private Task SetSolverStatusToRebuildTask()
	{
		SetSolverStatusToRebuild();
		return Task.CompletedTask;
	}

	private void SetSolverStatusToRebuild()
	{
		_viewModelHelper.EnsureSolverStatusRebuild();
	}

	/// <summary>
	/// Marks a solution as available, which locks the lists source field and, per
	/// IsDimensionReadonly, possibly the dimension.
	/// </summary>
	public Task OnAfterSolutionChanged()
	{
		IsSolutionAvailable = true;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Returns true without a dialog when there are no snapshots; otherwise OK deletes all
	/// snapshots and returns true, while Cancel or a dismissed dialog (null) keeps them and returns
	/// false.
	/// </summary>
	private bool DeleteSnapshotsIfUserWantsToContinue()
	{
		bool answer = true;
		if (_viewModelHelper.GetSnapshotContexts().Any())
		{
			bool? dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted, BestmixToken.MsgBox_DeleteSnapshotsTitle, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
			if (dialogResult == true)
			{
				RemoveAllSnapshots();
			}
			else
			{
				answer = false;
			}
		}
		return answer;
	}

	private void RemoveAllSnapshots()
	{
		_viewModelHelper.OnRemoveSnapshots();
	}

	private Task OnShowAlternativeSolutionsChanged(bool useShowAlternativeSolutions)
	{
		SetSolverStatusToRebuild();
		return Task.CompletedTask;
	}

	/// <summary>
	/// A cleared field is sent as 0; unlike the other numeric setters, this one does not prompt
	/// about snapshots.
	/// </summary>
	private async Task SetMinimumBinAllocation(double? arg)
	{
		var incomingValue = arg ?? 0;
		await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.SetMinimumBinAllocation, Entity, new FunctionArgument().WithDouble(incomingValue));
		SetSolverStatusToRebuild();
	}

	private Task OnCompareWithPreviousSolutionChanged(bool compareWithPreviousSolution)
	{
		// NB: option is not persisted to entity
		return Task.CompletedTask;
	}

	/// <summary>
	/// After an accepted production factor the parent is notified through the same hook used for
	/// forecast list changes, and the baseline is then read back from the entity.
	/// </summary>
	private async Task SetProductionFactor(double? arg)
	{
		if(DeleteSnapshotsIfUserWantsToContinue())
		{
			await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetProductionFactor, Entity, new FunctionArgument().WithDouble(arg));
			await EditViewModel.OnAfterForecastListChanged();
			_previousVisualProductionFactor = Entity.VisualProductionFactor;
		}
		else
		{ 
			Entity.VisualProductionFactor = _previousVisualProductionFactor;
		}
	}

	/// <summary>
	/// Returns null when the function result, its Result, its Json or the parsed setting is null;
	/// otherwise returns the setting's IsUserMandatory value.
	/// </summary>
	private async Task<bool?> TryGetUserMandatorySetting(int templateId, string keyName)
	{
		var result = await ExecuteFunction(ApiFunction.RecipeMultiblendGetTemplateFormPropertySetting, Entity, new FunctionArgument().WithInt(templateId).WithString(keyName));
		FormPropertySetting formPropertySetting = result?.Result?.Json?.FromJson<FormPropertySetting>();

		return formPropertySetting?.IsUserMandatory;
	}
}
