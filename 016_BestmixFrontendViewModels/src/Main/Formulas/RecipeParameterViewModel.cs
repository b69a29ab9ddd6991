/*
 * Builds the recipe-specific part of the formula parameter editor by adding form fields for
 * density, scrap, evaporation, swing, composition states, inclusion and feeding rates, the
 * save-as-ingredient link and a reference recipe to the form context. The base class calls the two
 * SetGeneralParametersForConcreteType methods to add these fields, and each field's change handler
 * either writes the Recipe directly or runs a shared function against it. After such a change, the
 * handler refreshes dependent visibility properties and the parent edit view model, then marks the
 * formula's Information changes dirty. The recipe template decides which sub tabs exist and which
 * one opens first, and permissions and features decide which fields appear or can be edited.
 * OnInitialized must run before the production-parameters checkbox is used, because it creates the
 * helper that checkbox relies on.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings;
using Bestmix.Business;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Reuses the generic formula parameter view, so this class only supplies recipe-specific
/// permissions, visibility rules and form fields. Each permission check passes
/// throwExceptionIfNoPermission false, so a missing permission yields false instead of an
/// exception.
/// </summary>
[UseViewFrom(typeof(FormulaParameterViewModel<>))]
public class RecipeParameterViewModel : FormulaParameterViewModel<Recipe>
{
	protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices, throwExceptionIfNoPermission: false);

	protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterValues, throwExceptionIfNoPermission: false);

	protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterTargets, throwExceptionIfNoPermission: false);

	protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax, throwExceptionIfNoPermission: false);

	/// <summary>
	/// True only when the recipe's pricelist source name equals the Dimension source name. A null
	/// entity gives a null name, which does not match, so the result is false.
	/// </summary>
	public override bool IsPriceReadOnly => base.Entity?.PricelistSourceName == BestmixPricelistSource.Dimension.Name;

	/// <summary>
	/// The three tab-visibility properties read the recipe template's sub tab settings. If the
	/// template or any settings level is null, the ?? false hides the tab.
	/// </summary>
	public override bool IsInputParameterTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InputParameters.Name) ?? false;

	public override bool IsResultParameterTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ResultParameters.Name) ?? false;

	public override bool IsSettingsTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ParameterSettings.Name) ?? false;

	/// <summary>
	/// The swing period field is shown only when the working data set has swing period enabled and
	/// the recipe uses swing constraints. The swing constraints checkbox handler raises a change
	/// notification for this property so the dynamic visibility is re-evaluated.
	/// </summary>
	public bool ShowSwingPeriod
	{
		get
		{
			if (_workingDataSet.SwingPeriodEnabled())
			{
				return base.Entity?.SwingUseConstraints ?? false;
			}
			return false;
		}
	}

	/// <summary>
	/// ShowEvaporation and ShowEvaporationTill are mutually exclusive because each compares
	/// EvaporationMethodName against a different method name. The evaporation-method handler
	/// notifies both after a change so the matching numeric field appears.
	/// </summary>
	public bool ShowEvaporation => base.Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name;

	public bool ShowEvaporationTill => base.Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;

	/// <summary>
	/// The "apply ingredient price" checkbox only makes sense once a save-as ingredient is linked.
	/// SaveAsIngredientChanged raises this notification after it sets the id.
	/// </summary>
	public bool ShowApplyIngredientPriceWhenIncluded => base.Entity?.SaveAsIngredient != null;

	/// <summary>
	/// The pricelist-source dropdown needs all three conditions: the Dimension feature, dimensions
	/// enabled in the application settings, and a formula opened from the overview or from the copy
	/// wizard without saving. Any other opening path hides the field.
	/// </summary>
	public bool UsePricelistFrom
	{
		get
		{
			if (base.Permissions.HasFeature(BestmixFeature.Dimension, throwExceptionIfNoPermission: false) && _appSettings.UseDimensions)
			{
				return base.FormulaEditViewModel.FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Overview, FormulaOpenedFrom.CopyWizardWithoutSaving);
			}
			return false;
		}
	}

	private BestmixSharedBusinessServices _bxSharedBusinessServices { get; }

	private ApplicationSettings _appSettings { get; set; }

	private WorkingDataSet _workingDataSet { get; set; }

	private RecipeSwingHelper _recipeSwingHelper { get; }

	private RecipeTemplate _recipeTemplate { get; }

	private FormulaCalculateProductionPropertiesHelper _calculateProductionPropertiesHelper { get; set; }

	/// <summary>
	/// Pulls the application settings and working data set out of the shared services once, and
	/// takes the recipe template from the edit view model. The template is kept read-only for the
	/// lifetime of this view model.
	/// </summary>
	public RecipeParameterViewModel(FormulaEditController controller, RecipeEditViewModel recipeEditViewModel, RecipeSwingHelper recipeSwingHelper, bool showSwingFields, BestmixSharedBusinessServices bxSharedBusinessServices)
		: base(controller, recipeEditViewModel, showSwingFields)
	{
		_bxSharedBusinessServices = bxSharedBusinessServices;
		_appSettings = bxSharedBusinessServices.ApplicationSettings;
		_workingDataSet = bxSharedBusinessServices.WorkingDataSet;
		_recipeSwingHelper = recipeSwingHelper;
		_recipeTemplate = recipeEditViewModel.RecipeTemplate;
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// A recipe without its own swing period shows the working data set's period. For example,
		// SwingPeriod null with a data set period of 14 gives VisualSwingPeriod 14, while an own
		// value of 7 stays 7.
		base.Entity.VisualSwingPeriod = base.Entity.SwingPeriod ?? _workingDataSet.SwingPeriod;
		// Created here, after base initialization, so the entity exists. The
		// ApplyProductionParameters checkbox handler calls this helper and would fail on a null
		// reference if that handler ran before initialization.
		_calculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_bxSharedBusinessServices, base.Entity, base.Entity) ;
	}

	protected override void ActivateDefaultTab()
	{
		// Maps the template's default sub tab name for the Parameters tab to a tab index: input 0,
		// result 1, settings 2. A null template or any unrecognised name falls through to the
		// default branch and selects 0.
		string defaultSubTabName = _recipeTemplate?.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(TabKeys.FormulaTabKey.Parameters.Name);
		switch (defaultSubTabName)
		{
		case "InputParameters":
			SelectedSubTabIndex = 0;
			break;
		case "ResultParameters":
			SelectedSubTabIndex = 1;
			break;
		case "ParameterSettings":
			SelectedSubTabIndex = 2;
			break;
		default:
			SelectedSubTabIndex = 0;
			break;
		}
	}

	protected override void AddPricelistSourceToFormContext(NorrorelFormContext<Recipe> ctx)
	{
		// Adds the pricelist-source lookup only when UsePricelistFrom holds. Otherwise the form
		// context gets no field for it at all.
		if (UsePricelistFrom)
		{
			ctx.AddFieldEnumLookup(this, BestmixToken.Field_UsePricelistFrom, (Recipe x) => x.PricelistSourceName, NorrorelEnum.GetAll<BestmixPricelistSource>(), NorrorelApiFunction.Nothing, async delegate(BestmixPricelistSource x)
			{
				// Runs the shared function with the chosen source and the current
				// automatic-financial-equation flag. IsPriceReadOnly is notified next because it
				// is derived from the new PricelistSourceName. The edit view model then reacts to
				// the pricelist edit and reloads extra information before the Information changes
				// are marked dirty.
				await ExecuteSharedFunction<Recipe>(SharedFunction.RecipeSetPricelistSource, base.Entity, new FunctionArgument().WithEnum(x).WithBool(base.AutomaticRunFinancialEquation));
				NotifyOfPropertyChange("IsPriceReadOnly");
				await base.FormulaEditViewModel.OnAfterPricelistEdited();
				await base.FormulaEditViewModel.InitializeExtraInformation();
				base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
			}).WithKey(FormFieldKeys.FormulaFormFieldKey.UsePriceListFrom);
		}
	}

	internal override async Task SetGeneralParametersForConcreteType1(NorrorelFormContext<Recipe> ctx)
	{
		await Task.FromResult(result: true);
		// The density field exists only for liquid recipes. Its suffix is the density unit
		// description from the working data set's unit system, and the value is shown with two
		// decimals.
		if (base.Entity.LiquidRecipe)
		{
			string postfixToken = _workingDataSet.UnitSystem?.DensityUnit?.DescriptionOrNoDescription;
			ctx.AddFieldNumeric(BestmixToken.Field_Density, (Recipe x) => x.VisualDensity, DisplayWidth.Width125, async delegate(double? a)
			{
				base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
			}).WithNumberOfDecimals(2)
				.WithPostfixToken(postfixToken.AsToken())
				.WithKey(FormFieldKeys.FormulaFormFieldKey.Density);
		}
		// Scrap is entered as a percentage with two decimals. Editing it only marks the
		// Information changes dirty, with no recalculation here.
		ctx.AddFieldNumeric(BestmixToken.Field_Scrap, (Recipe x) => x.VisualScrap, DisplayWidth.Width125, async delegate(double? a)
		{
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithNumberOfDecimals(2)
			.WithPostfixToken("%".AsToken())
			.WithKey(FormFieldKeys.FormulaFormFieldKey.Scrap);
		// The whole evaporation group needs the Evaporation feature. Its two numeric fields share
		// one dropdown, and each field is shown only while its matching method is selected.
		if (base.Permissions.HasFeature(BestmixFeature.Evaporation, throwExceptionIfNoPermission: false))
		{
			List<BestmixFormulaEvaporationMethod> allForDropdown = BestmixFormulaEvaporationMethod.GetAllForDropdown();
			ctx.AddFieldEnumLookup(this, BestmixToken.Field_EvaporationMethod, (Recipe x) => x.EvaporationMethodName, allForDropdown, NorrorelApiFunction.Nothing, async delegate(BestmixFormulaEvaporationMethod key)
			{
				// Sets the method first so the entity's EvaporationMethodName is updated before
				// the Show properties are re-read by the notifications below.
				await SetEvaporationMethod(key);
				NotifyOfPropertyChange("ShowEvaporation");
				NotifyOfPropertyChange("ShowEvaporationTill");
			}).WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod)
				.WithIsReadOnly(IsReadOnly);
			ctx.AddFieldNumeric(BestmixToken.Field_Evaporation, (Recipe x) => x.VisualEvaporation, DisplayWidth.Width125, async delegate(double? arg)
			{
				await SetEvaporation(arg);
			}).WithIndentation(25.0)
				.WithNumberOfDecimals(2)
				.WithDynamicIsVisible(() => ShowEvaporation)
				.WithPostfixToken("%".AsToken())
				.WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod)
				.WithIsReadOnly(IsReadOnly);
			ctx.AddFieldNumeric(BestmixToken.Field_EvaporationTill, (Recipe x) => x.VisualEvaporationTill, DisplayWidth.Width125, async delegate(double? arg)
			{
				await SetEvaporationTill(arg);
			}).WithIndentation(25.0)
				.WithNumberOfDecimals(2)
				.WithDynamicIsVisible(() => ShowEvaporationTill)
				.WithPostfixToken(BestmixToken.Field_PercentageDM)
				.WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod)
				.WithIsReadOnly(IsReadOnly);
		}
		// This checkbox has no change handler, so toggling it only updates the bound property. It
		// does not mark the formula dirty here.
		ctx.AddFieldCheckBox(BestmixToken.Field_IgnoreIngredientRehydrationFactor, (Recipe x) => x.IgnoreIngredientRehydrationFactor).WithKey(FormFieldKeys.FormulaFormFieldKey.IgnoreIngredientRehydrationFactor)
			.WithIsReadOnly(IsReadOnly);
		// SetAllowManualAnalysis may ask for confirmation and revert, so the checkbox value is not
		// taken as final by this handler.
		ctx.AddFieldCheckBox(BestmixToken.Field_AllowManualAnalysis, (Recipe x) => x.AllowManualAnalysis, async delegate(bool arg)
		{
			await SetAllowManualAnalysis(arg);
		}).WithKey(FormFieldKeys.FormulaFormFieldKey.AllowManualAnalysis)
			.WithIsReadOnly(IsReadOnly);
	}

	internal override async Task SetGeneralParametersForConcreteType2(NorrorelFormContext<Recipe> ctx)
	{
		// Recalculates rounded weights with the new flag before marking the changes dirty, with
		// product rounding off. This depends on the helper created in OnInitialized.
		ctx.AddFieldCheckBox(BestmixToken.Field_ApplyProductionParameters, (Recipe x) => x.ApplyProductionParameters, async delegate(bool x)
		{
			await _calculateProductionPropertiesHelper.CalculateRoundedWeights(x, roundProduct: false);
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(base.DomainType.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ApplyProductionParameters), BestmixToken.Field_ApplyProductionParametersInfo, this))
			.WithKey(FormFieldKeys.FormulaFormFieldKey.ApplyProductionParameters)
			.WithIsReadOnly(IsReadOnly);
		// Blocking a recipe needs its own permission. The field is read-only when that permission
		// is missing or when the whole view is read-only.
		ctx.AddFieldCheckBox(BestmixToken.Field_BlockedRecipe, (Recipe x) => x.BlockedRecipe, async delegate(bool x)
		{
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithIsReadOnly(!base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageBlockedRecipe, throwExceptionIfNoPermission: false) || IsReadOnly)
			.WithKey(FormFieldKeys.FormulaFormFieldKey.BlockedRecipe);
		// The three flags each combine the single-level and multilevel permission for a target
		// composition type: optimizable, manual and fixed. They filter which composition states
		// are offered in the dropdowns below.
		bool flag = base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe, throwExceptionIfNoPermission: false);
		bool flag2 = base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe, throwExceptionIfNoPermission: false);
		bool flag3 = base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe, throwExceptionIfNoPermission: false);
		// Swing fields are added only when the working data set has swing enabled.
		if (_workingDataSet.SwingEnabled())
		{
			ctx.AddFieldCheckBox(BestmixToken.Field_UseSwingConstraints, (Recipe x) => x.SwingUseConstraints, async delegate(bool x)
			{
				// Writes the value onto the entity before notifying, because ShowSwingPeriod reads
				// SwingUseConstraints. Other listeners learn of the change through the swing
				// helper's publish call.
				base.Entity.SwingUseConstraints = x;
				NotifyOfPropertyChange("ShowSwingPeriod");
				_recipeSwingHelper.PublishSwingUseConstraintsChanged();
				base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
			}).WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
				.WithIsReadOnly(IsReadOnly);
			ctx.AddFieldNumericInt(BestmixToken.Field_SwingPeriod, (Recipe x) => x.VisualSwingPeriod, DisplayWidth.Width125, async delegate(double? x)
			{
				double? num = x;
				// The integer field delivers a double, which is truncated toward zero, so 30.7
				// becomes 30. A cleared field stays null, and SetSwingPeriod then falls back to
				// the data set period.
				int? swingPeriodInDays = ((!num.HasValue) ? ((int?)null) : new int?((int)num.GetValueOrDefault()));
				SetSwingPeriod(swingPeriodInDays);
			}).WithIndentation(25.0)
				.WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
				.WithDynamicIsVisible(() => ShowSwingPeriod)
				.WithPostfixToken(BestmixToken.UiLabel_Days_Suffix)
				.WithIsReadOnly(IsReadOnly);
		}
		// When a composition state field is read-only, it gets the full main or inc list. When it
		// is editable, the list is limited by the three permission flags.
		List<BestmixFormulaCompositionState> compositionStates = (IsRecipeCompositionStateReadOnly() ? BestmixFormulaCompositionState.GetAllMain() : BestmixFormulaCompositionState.GetAllMainWithPermissions(flag, flag2, flag3));
		List<BestmixFormulaCompositionState> compositionStatesInc = (IsRecipeCompositionStateIncReadOnly() ? BestmixFormulaCompositionState.GetAllInc() : BestmixFormulaCompositionState.GetAllIncWithPermissions(flag, flag2, flag3));
		ctx.AddFieldEnumLookup(this, BestmixToken.Field_CompositionState, (Recipe x) => x.CompositionStateName, compositionStates, NorrorelApiFunction.Nothing, async delegate(BestmixFormulaCompositionState norrorelEnum)
		{
			// The new main composition state is applied through a shared function rather than by
			// setting CompositionStateName directly.
			await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetCompositionState, base.Entity, new FunctionArgument().WithEnum(norrorelEnum));
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompositionState), BestmixToken.Field_CompositionStateInfo, this))
			.WithKey(FormFieldKeys.FormulaFormFieldKey.CompositionState)
			.WithIsReadOnly(IsRecipeCompositionStateReadOnly());
		// The handler returns SetCompositionStateInc's task directly instead of wrapping it in an
		// async lambda.
		ctx.AddFieldEnumLookup(this, BestmixToken.Field_CompositionStateInc, (Recipe x) => x.CompositionStateIncName, compositionStatesInc, null, (BestmixFormulaCompositionState arg) => SetCompositionStateInc(arg)).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompositionStateInc), BestmixToken.Field_CompositionStateIncInfo, this))
			.WithKey(FormFieldKeys.FormulaFormFieldKey.CompositionStateInc)
			.WithIsReadOnly(IsRecipeCompositionStateIncReadOnly());
		// The help text for the "allow update as sub recipe" checkbox depends on whether recipe
		// versions are used.
		NorrorelTranslateToken text = (_appSettings.UseRecipeVersions ? BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopyingVersionInfo : BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopyingInfo);
		ctx.AddFieldCheckBox(BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopying, (Recipe x) => x.AllowUpdateAsSubDuringCopy).WithKey(FormFieldKeys.FormulaFormFieldKey.AllowUpdateAsSubDuringCopy)
			.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopying), text, this));
		// SetWhenUsedInMultiblend skips the shared function when the selected type equals the
		// current one.
		ctx.AddFieldEnumLookup(this, BestmixToken.Field_TypeWhenUsedInMultiblend, (Recipe x) => x.WhenUsedInMultiblendName, BestmixMultiblendOptimizationType.GetAll(), null, async (BestmixMultiblendOptimizationType x) => await SetWhenUsedInMultiblend(x), BestmixToken.UiLabel_ManageInMultiblend).WithKey(FormFieldKeys.FormulaFormFieldKey.WhenUsedInMultiblend)
			.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_TypeWhenUsedInMultiblend), BestmixToken.Field_TypeWhenUsedInMultiblendInfo, this))
			.WithIsReadOnly(IsReadOnly);
		// Inclusion rate is entered with four decimals. The dry-matter inclusion rate below is
		// always read-only.
		ctx.AddFieldNumeric(BestmixToken.Field_InclusionRate, (Recipe x) => x.VisualInclusionRate, DisplayWidth.Width125, async delegate(double? arg)
		{
			await SetInclusionRate(arg);
		}).WithPostfixToken("%".AsToken())
			.WithNumberOfDecimals(4)
			.WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRate)
			.WithIsReadOnly(IsReadOnly);
		ctx.AddFieldNumeric(BestmixToken.Field_InclusionRateDM, (Recipe x) => x.VisualInclusionRateDM, DisplayWidth.Width125, async delegate(double? a)
		{
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithPostfixToken("%".AsToken())
			.WithNumberOfDecimals(2)
			.WithIsReadOnly(true)
			.WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRateDM);
		// Both feeding-rate fields use the composition unit as their suffix and the controller's
		// composition decimals. They differ only in the feeding-rate type passed to
		// SetVisualFeedingRate.
		string unitSymbol = _workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
		ctx.AddFieldNumeric(BestmixToken.Field_FeedingRate, (Recipe x) => x.VisualFeedingRate, DisplayWidth.Width125, async delegate(double? x)
		{
			await SetVisualFeedingRate(BestmixFormulaFeedingRateType.Weight, x);
		}).WithNumberOfDecimals(Controller.CompositionDecimals)
			.WithPostfixToken(unitSymbol.AsToken())
			.WithKey(FormFieldKeys.FormulaFormFieldKey.FeedingRate)
			.WithIsReadOnly(IsReadOnly);
		ctx.AddFieldNumeric(BestmixToken.Field_FeedingRateDM, (Recipe x) => x.VisualFeedingRateDM, DisplayWidth.Width125, async delegate(double? x)
		{
			await SetVisualFeedingRate(BestmixFormulaFeedingRateType.DM, x);
		}).WithNumberOfDecimals(Controller.CompositionDecimals)
			.WithPostfixToken(unitSymbol.AsToken())
			.WithKey(FormFieldKeys.FormulaFormFieldKey.FeedingRateDM)
			.WithIsReadOnly(IsReadOnly);
		// Loads every ingredient list object, then narrows the lookup with one OR filter. An
		// ingredient is offered if it matches the recipe's customer filter, or has read
		// permission, or has both update permission and CustomerId equal to -1, or matches the
		// ingredient site filters.
		IList<ListIngredient> list = await base.ApiClient.GetListObjects<ListIngredient>();
		NorrorelFilter<ListIngredient> filter = new NorrorelFilter<ListIngredient>((ListIngredient x) => x.HasReadPermission, NorrorelFilterOperator.Equal, value: true);
		NorrorelFilter<ListIngredient> norrorelFilter = CommonFilters.CreateCustomerFilter<ListIngredient>(base.Entity);
		NorrorelBooleanOperator norrorelBooleanOperator = NorrorelBooleanOperator.And;
		INorrorelFilter[] obj = new INorrorelFilter[2]
		{
			new NorrorelFilter<ListIngredient>((ListIngredient x) => x.HasUpdatePermission, NorrorelFilterOperator.Equal, value: true),
			new NorrorelFilter<ListIngredient>((ListIngredient x) => x.CustomerId, NorrorelFilterOperator.Equal, value: -1)
		};
		NorrorelFilter<ListIngredient> norrorelFilter2 = new NorrorelFilter<ListIngredient>(norrorelBooleanOperator, obj);
		NorrorelFilter<ListIngredient> ingredientSiteFilters = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
		NorrorelFilter<ListIngredient> filter2 = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, norrorelFilter, filter, norrorelFilter2, ingredientSiteFilters);
		// Selecting or clearing an ingredient goes through SaveAsIngredientChanged, which updates
		// the id and the dependent checkbox visibility.
		ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_SaveRecipeAsIngredient, (Recipe x) => x.SaveAsIngredient, list, filter2, NorrorelApiFunction.Nothing, async delegate(ListIngredient arg)
		{
			await SaveAsIngredientChanged(arg);
		}).WithDisplayWidth(DisplayWidth.Width600)
			.WithKey(FormFieldKeys.FormulaFormFieldKey.SaveRecipeAsIngredient)
			.WithCustomHandler(new SiteChangedHelper(base.EventAggregator, delegate
			{
				base.Entity.SaveAsIngredientId = 0;
			}, () => base.Entity.SaveAsIngredient))
			.WithIsReadOnly(IsReadOnly);
		ctx.AddFieldCheckBox(BestmixToken.Field_ApplyIngredientPriceWhenIncluded, (Recipe x) => x.ApplyIngredientPriceWhenIncluded, async delegate(bool x)
		{
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithKey(FormFieldKeys.FormulaFormFieldKey.ApplyIngredientPriceWhenIncluded)
			.WithIsReadOnly(IsReadOnly)
			.WithIndentation(25.0)
			.WithDynamicIsVisible(() => ShowApplyIngredientPriceWhenIncluded);
		// Loads all recipe list objects and removes the recipe being edited, so a recipe cannot
		// pick itself as its reference recipe.
		IList<ListRecipe> list2 = await base.ApiClient.GetListObjects<ListRecipe>();
		list2 = list2.Where((ListRecipe x) => x.Id != base.Entity.Id).ToList();
		NorrorelFilter<ListRecipe> filter3 = new NorrorelFilter<ListRecipe>((ListRecipe x) => x.HasReadPermission, NorrorelFilterOperator.Equal, value: true);
		ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReferenceRecipe, (Recipe x) => x.ReferenceRecipe, list2, filter3, null, async delegate(ListRecipe x)
		{
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}).WithDisplayWidth(DisplayWidth.Width600)
			.WithKey(FormFieldKeys.FormulaFormFieldKey.ReferenceRecipe)
			.WithIsReadOnly(IsReadOnly);
	}

	/// <summary>
	/// Editable only with the SetCompositionState permission plus either the change-to-manual or
	/// the change-to-optimizable permission. In that case the view's IsReadOnly decides, and
	/// otherwise the field is read-only. For example, SetCompositionState with only the
	/// change-to-fixed permission still gives true.
	/// </summary>
	private bool IsRecipeCompositionStateReadOnly()
	{
		if (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionState, throwExceptionIfNoPermission: false)
			&& (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe, throwExceptionIfNoPermission: false)))
		{
			return IsReadOnly;
		}
		return true;
	}

	/// <summary>
	/// Works like the main variant but accepts any of the six change-to permissions, covering the
	/// single and multilevel forms of manual, optimizable and fixed.
	/// </summary>
	private bool IsRecipeCompositionStateIncReadOnly()
	{
		if (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionStateInc, throwExceptionIfNoPermission: false)
			&& (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe, throwExceptionIfNoPermission: false) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe, throwExceptionIfNoPermission: false)))
		{
			return IsReadOnly;
		}
		return true;
	}

	private async Task SaveAsIngredientChanged(ListIngredient arg)
	{
		// A null selection clears the id through the null-conditional operator. The visibility
		// notification and the edit view model's handling follow, so both see the new id.
		base.Entity.SaveAsIngredientId = arg?.Id;
		NotifyOfPropertyChange("ShowApplyIngredientPriceWhenIncluded");
		await base.FormulaEditViewModel.HandleSaveAsIngredientChanged(arg);
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
	}

	private async Task SetCompositionStateInc(BestmixFormulaCompositionState compositionState)
	{
		// The inc state function takes an explicit typed-id list that holds only this recipe,
		// along with the chosen state.
		await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetCompositionStateInc, base.Entity, new FunctionArgument().WithTypedIdList([base.Entity.GetTypedId()]).WithEnum(compositionState));
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
	}

	/// <summary>
	/// Stores the user's value as entered, so null is stored as null. If it is null, only the
	/// displayed value falls back to the data set period. The swing helper is then told about the
	/// entity so it can apply the new period.
	/// </summary>
	private void SetSwingPeriod(int? swingPeriodInDays)
	{
		base.Entity.SwingPeriod = swingPeriodInDays;
		if (!swingPeriodInDays.HasValue)
		{
			base.Entity.VisualSwingPeriod = _workingDataSet.SwingPeriod;
		}
		_recipeSwingHelper.SetSwingPeriod(base.Entity);
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
	}

	public async Task SetInclusionRate(double? arg)
	{
		// The change is marked dirty before the shared function runs, so the Information flag is
		// set even if the call throws.
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetInclusionRate, base.Entity, new FunctionArgument().WithDouble(arg));
	}

	/// <summary>
	/// Returns the shared function's task without awaiting it. The dirty flag is set synchronously
	/// before the call.
	/// </summary>
	private Task SetVisualFeedingRate(BestmixFormulaFeedingRateType type, double? value)
	{
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		return ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetFeedingRate, base.Entity, new FormulaSetFeedingRateArgs(type, value));
	}

	private async Task SetEvaporationMethod(BestmixFormulaEvaporationMethod evaporationMethod)
	{
		// Both automatic flags come from user settings stored as JSON. The recipe keys are used
		// when an entity is present. A missing or null setting defaults to true, so calculation
		// runs unless the user turned it off.
		bool automaticRunEvaluationEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
		bool automaticRunFinancialEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
		// The shared function returns its result as JSON, which is deserialized and handed to the
		// edit view model. Extra information and the top composition and analysis are then
		// refreshed, without rebuilding the composition grid.
		FunctionArgument result = (await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetEvaporationMethod, base.Entity, new FormulaSetEvaporationMethodArg(evaporationMethod.Name, automaticRunEvaluationEquation, automaticRunFinancialEquation, calculate: true))).Result;
		ExecutedFormulaFunctionResult btfsResult = result.Json.FromJson<ExecutedFormulaFunctionResult>();
		await base.FormulaEditViewModel.OnAfterExecutedFormulaFunction(btfsResult);
		await base.FormulaEditViewModel.InitializeExtraInformation();
		await base.FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(rebuildCompositionGrid: false);
		base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
	}

	public async Task SetEvaporation(double? arg)
	{
		// The running update is stored in SetValueTask before it is awaited, so anything reading
		// that property sees the update in progress.
		SetValueTask = ApplyEvaporation();
		await SetValueTask;

		async Task ApplyEvaporation()
		{
			bool automaticRunEvaluationEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
			bool automaticRunFinancialEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
			// setEntityEvaporation true asks the shared function to write the evaporation value
			// onto the entity as well as calculating. The follow-up refresh sequence matches
			// SetEvaporationMethod.
			FunctionArgument result = (await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetEvaporation, base.Entity, new FormulaSetEvaporationArg(arg, automaticRunEvaluationEquation, automaticRunFinancialEquation, calculate: true, setEntityEvaporation: true))).Result;
			ExecutedFormulaFunctionResult btfsResult = result.Json.FromJson<ExecutedFormulaFunctionResult>();
			await base.FormulaEditViewModel.OnAfterExecutedFormulaFunction(btfsResult);
			await base.FormulaEditViewModel.InitializeExtraInformation();
			await base.FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(rebuildCompositionGrid: false);
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}
	}

	public async Task SetEvaporationTill(double? arg)
	{
		SetValueTask = ApplyEvaporationTill();
		await SetValueTask;

		async Task ApplyEvaporationTill()
		{
			bool automaticRunEvaluationEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
			bool automaticRunFinancialEquation = base.UserSettingsService.Data.GetValueForKey((base.Entity != null) ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
			// Uses the same argument type and flags as SetEvaporation, but calls the "till" shared
			// function. That value is entered against a dry-matter percentage suffix.
			FunctionArgument result = (await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetEvaporationTill, base.Entity, new FormulaSetEvaporationArg(arg, automaticRunEvaluationEquation, automaticRunFinancialEquation, calculate: true, setEntityEvaporation: true))).Result;
			ExecutedFormulaFunctionResult btfsResult = result.Json.FromJson<ExecutedFormulaFunctionResult>();
			await base.FormulaEditViewModel.OnAfterExecutedFormulaFunction(btfsResult);
			await base.FormulaEditViewModel.InitializeExtraInformation();
			await base.FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(rebuildCompositionGrid: false);
			base.Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Information);
		}
	}

	public async Task SetAllowManualAnalysis(bool arg)
	{
		// Nothing happens when the value is unchanged. Turning the option on runs immediately,
		// while turning it off needs the user to confirm with OK.
		if (base.Entity.AllowManualAnalysis != arg)
		{
			if (arg || DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllowManualAnalysisInputMessage, BestmixToken.MsgBox_AllowManualAnalysisInputTitle, MsgBoxButton.OKCancel, MsgBoxImage.Question, showAsPopup: false, disableOwner: false) == true)
			{
				await ExecuteSharedFunction<Recipe>(SharedFunction.RecipeSetAllowManualAnalysis, base.Entity, new FunctionArgument().WithBool(arg));
				await base.FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(rebuildCompositionGrid: false);
			}
			else
			{
				// On cancel the shared function is skipped and the entity keeps its old value.
				// Raising the property change makes the bound checkbox read that old value again.
				base.Entity.NotifyOfPropertyChange("AllowManualAnalysis");
			}
		}
	}

	public async Task SetWhenUsedInMultiblend(BestmixMultiblendOptimizationType arg)
	{
		// Skips the shared function when the selected type equals the current one, which avoids a
		// server round trip for a no-op selection.
		if (base.Entity.WhenUsedInMultiblend != arg)
		{
			await ExecuteSharedFunction<Recipe>(SharedFunction.RecipeSetWhenUsedInMultiblend, base.Entity, new FunctionArgument().WithEnum(arg));
		}
	}

	public override List<string> GetFieldsForValidation()
	{
		// Extends the base list with five recipe-specific property names, so they are validated
		// alongside the common formula fields.
		List<string> fieldsForValidation = base.GetFieldsForValidation();
		fieldsForValidation.Add("SaveAsIngredientId");
		fieldsForValidation.Add("VisualInclusionRate");
		fieldsForValidation.Add("VisualFeedingRate");
		fieldsForValidation.Add("VisualFeedingRateDM");
		fieldsForValidation.Add("Scrap");
		return fieldsForValidation;
	}
}
