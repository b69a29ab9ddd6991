/*
 * Base view model for a multiblend grid that lists one material-detail row per recipe. It builds
 * the grid's columns, shows the rows, and routes cell edits to subclass hooks and formula edits to
 * the controller. The constructor reads the working data set and user settings once. OnInitialized
 * then builds the grid context. InitializeDetail later creates the translated-enum helper, stamps
 * its token on each row, publishes the rows and sets Initialized. The grid reads rows, the site
 * filter, constraint-type choices and percentage headers through lambdas, so values that change
 * after the context is built still reach it. Clear and OnDeactivated undo that state.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Newtonsoft.Json;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

/// <summary>
/// Subclasses supply constraint editing through SetFormulaMaterialConstraintValue,
/// MaterialConstraintTypeChanged and OnMaterialConstraintTypeChanged. They can also override the
/// token, registration, constraint-type and grid-building hooks.
/// </summary>
public abstract class MultiblendMaterialsDetailPerRecipeViewModelBase<TRow, TCollection, TEnum> : ViewModelBase, IMultiblendMaterialsDetailPerRecipeViewModelBase<TRow, TCollection, TEnum>
	where TRow : class, IMaterialsDetailPerRecipeRow<TEnum>, new()
	where TCollection : NorrorelObservableCollection<TRow>
	where TEnum : NorrorelEnum, IHasTranslateToken, IHasFilterCharacters
{
	/// <summary>
	/// Decimal counts for composition and consumption columns, read from user settings in the
	/// constructor, with 4 used when no value is stored.
	/// </summary>
	private readonly int _compositionDecimals;
	private readonly int _consumptionDecimals;
	/// <summary>
	/// Supplies the external constraint, the optimization type, the formula type, edit permissions
	/// and the main-formula edit action used by this view model.
	/// </summary>
	private readonly IMaterialDetailPerRecipeController<TRow, TCollection, TEnum> _controller;
	private readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;
	/// <summary>
	/// Column switches fixed at construction; each one adds or omits columns in
	/// CreateMaterialDetailsContext.
	/// </summary>
	private readonly bool _showCompareWithProductionColumns;
	private readonly bool _showCompareWithPreviousSolutionColumns;
	private readonly bool _showSwingMinConstraintColumn;
	private readonly bool _showSwingMaxConstraintColumn;
	private readonly bool _showSwingActiveColumn;
	private readonly bool _showStandardizedCostPerUnitColumn;
	/// <summary>
	/// Protected so subclasses can read whether root min/max columns are shown and whether they are
	/// editable.
	/// </summary>
	protected readonly bool _showRootMinMaxColumns;
	protected readonly bool _rootMinMaxEditable;
	/// <summary>
	/// True when the working data set displays composition on batch weight; passed to every
	/// FormulaTranslatedEnumHelper created here.
	/// </summary>
	private readonly bool _toBatchWeight;
	/// <summary>
	/// Header tokens for weight columns; the ones filled with the unit description get it as a
	/// parameter when the columns are added.
	/// </summary>
	private readonly NorrorelTranslateToken _weightToken;
	private readonly NorrorelTranslateToken _previousSolutionWeightToken;
	private readonly NorrorelTranslateToken _weightTokenForLinkedProduct;
	private readonly NorrorelTranslateToken _weightTokenForLinkedProductDiff;
	private readonly NorrorelTranslateToken _weightTokenForPreviousSolutionDiff;
	/// <summary>
	/// Composition unit description from the working data set, or an empty string when the unit
	/// system or its composition unit is null.
	/// </summary>
	private readonly string _unitDescription;
	/// <summary>
	/// Not readonly because OnAfterApplySwingConstraintsSettingChanged replaces it; read by
	/// MaterialRestrictionsDecorator on every decoration.
	/// </summary>
	private bool _calculateWithSwingConstraints;
	private bool _initialized;
	/// <summary>
	/// Selected site and dimension ids, where -1 stands for no selection.
	/// </summary>
	private int _formulaSiteIdForFilter;
	private int _dimensionIdForFilter;
	private TCollection? _materialsDetailRows;
	private INorrorelGridContext? _materialsDetailContext;
	/// <summary>
	/// Fixed filter the grid reads through DynamicFixedFilter; rebuilt on each site selection.
	/// </summary>
	private NorrorelFilter<TRow> _formulaSiteFilter;
	private NorrorelGridField? _typeGridField;
	private IEnumerable<TEnum>? _typeGridFieldItems;
	/// <summary>
	/// Current helper for translated constraint enums. It is replaced on every InitializeDetail and
	/// unregistered before replacement and on close.
	/// </summary>
	private FormulaTranslatedEnumHelper? _formulaTranslatedEnumHelper;
	private string? _compositionDisplayTypeName;
	/// <summary>
	/// Percentage-or-batch header tokens copied from the current helper. The grid reads them
	/// through DynamicToken lambdas.
	/// </summary>
	private NorrorelTranslateToken _fieldPercOrBatchToken;
	private NorrorelTranslateToken _fieldDiffPercOrBatchToken;
	private NorrorelTranslateToken _fieldPercOrBatchInSubRecipeToken;

	/// <summary>
	/// Shorter overload: swing calculation, the swing active/min/max columns and the standardized
	/// cost column are all switched off.
	/// </summary>
	public MultiblendMaterialsDetailPerRecipeViewModelBase(
		IMaterialDetailPerRecipeController<TRow, TCollection, TEnum> materialDetailController,
		NorrorelUserSettingKey materialsDetailGridSettingKey,
		bool showCompareWithProductionColumns,
		bool showCompareWithPreviousSolutionColumns,
		bool showRootMinMaxColumns,
		bool rootMinMaxEditable)
		: this(materialDetailController, materialsDetailGridSettingKey, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns,
			false, false, false, false, false, showRootMinMaxColumns, rootMinMaxEditable)
	{
	}

	public MultiblendMaterialsDetailPerRecipeViewModelBase(
		IMaterialDetailPerRecipeController<TRow, TCollection, TEnum> materialDetailController,
		NorrorelUserSettingKey materialsDetailGridSettingKey,
		bool showCompareWithProductionColumns,
		bool showCompareWithPreviousSolutionColumns,
		bool calculateWithSwingConstraints,
		bool showSwingActiveColumn,
		bool showCompositionSwingMinConstraintColumn,
		bool showCompositionSwingMaxConstraintColumn,
		bool showStandardizedCostPerUnitColumn,
		bool showRootMinMaxColumns,
		bool rootMinMaxEditable)
	{
		// Flags and settings are stored once here; no later code except the swing-setting handler
		// changes them.
		_controller = materialDetailController;
		_materialsDetailGridSettingKey = materialsDetailGridSettingKey;
		_showCompareWithProductionColumns = showCompareWithProductionColumns;
		_showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
		_showSwingMinConstraintColumn = showCompositionSwingMinConstraintColumn;
		_showSwingMaxConstraintColumn = showCompositionSwingMaxConstraintColumn;
		_showStandardizedCostPerUnitColumn = showStandardizedCostPerUnitColumn;
		_showSwingActiveColumn = showSwingActiveColumn;
		_calculateWithSwingConstraints = calculateWithSwingConstraints;
		_showRootMinMaxColumns = showRootMinMaxColumns;
		_rootMinMaxEditable = rootMinMaxEditable;
		// Both filters start at -1, meaning nothing is selected yet.
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;

		var workingDataSet = new WorkingDataSet(ClientContext);
		// Compares by name, so only the OnBatchWeight display type gives batch-weight tokens; any
		// other name, or null, gives false.
		_toBatchWeight = workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;
		//Weight
		_weightToken = BestmixToken.Field_IngoingWeight_Unit;
		_previousSolutionWeightToken = BestmixToken.Field_IW_Unit;
		_weightTokenForLinkedProduct = BestmixToken.Field_ProductIW;
		_weightTokenForLinkedProductDiff = BestmixToken.Field_DiffProductIW;
		_weightTokenForPreviousSolutionDiff = BestmixToken.Field_Diff_IngoingWeight_Unit;

		_unitDescription = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

		string? s;
		// A stored setting is JSON, so a saved value of 6 parses to 6 decimals; a missing key
		// leaves the default of 4.
		s = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
		_compositionDecimals = s == null ? 4 : s.FromJson<int>();
		s = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
		_consumptionDecimals = s == null ? 4 : s.FromJson<int>();
	}

	#region Base implementation by user interaction

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_DetailPerRecipe;

	/// <summary>
	/// Set to true at the end of InitializeDetail and to false by Clear; Clear uses it to know
	/// MaterialsDetailRows is not null.
	/// </summary>
	public bool Initialized
	{
		get => _initialized;
		private set
		{
			if (_initialized == value)
			{
				return;
			}

			_initialized = value;
			OnPropertyChanged();
		}
	}

	public int FormulaSiteIdForFilter
	{
		get => _formulaSiteIdForFilter;
		set
		{
			if (_formulaSiteIdForFilter == value)
			{
				return;
			}

			_formulaSiteIdForFilter = value;
			OnPropertyChanged();
		}
	}

	public int DimensionIdForFilter
	{
		get => _dimensionIdForFilter;
		set
		{
			if (_dimensionIdForFilter == value)
			{
				return;
			}

			_dimensionIdForFilter = value;
			OnPropertyChanged();
		}
	}

	public TCollection? MaterialsDetailRows
	{
		get => _materialsDetailRows;
		private set
		{
			// Change notification is raised only when the new value differs, so reassigning the
			// same collection does not refresh bindings.
			if (Equals(_materialsDetailRows, value))
			{
				return;
			}

			_materialsDetailRows = value;
			OnPropertyChanged();
		}
	}

	public INorrorelGridContext? MaterialsDetailContext
	{
		get => _materialsDetailContext;
		private set
		{
			if (Equals(_materialsDetailContext, value))
			{
				return;
			}

			_materialsDetailContext = value;
			OnPropertyChanged();
		}
	}

	public NorrorelFilter<TRow> FormulaSiteFilter
	{
		get => _formulaSiteFilter;
		set
		{
			if (Equals(_formulaSiteFilter, value))
			{
				return;
			}

			_formulaSiteFilter = value;
			OnPropertyChanged();
		}
	}

	public NorrorelGridField? TypeGridField
	{
		get => _typeGridField;
		private set
		{
			if (Equals(_typeGridField, value))
			{
				return;
			}

			_typeGridField = value;
			OnPropertyChanged();
		}
	}

	public IEnumerable<TEnum>? TypeGridFieldItems
	{
		get => _typeGridFieldItems;
		private set
		{
			if (Equals(_typeGridFieldItems, value))
			{
				return;
			}

			_typeGridFieldItems = value;
			OnPropertyChanged();
		}
	}

	private FormulaTranslatedEnumHelper? FormulaTranslatedEnumHelper
	{
		get => _formulaTranslatedEnumHelper;
		set
		{
			if (Equals(_formulaTranslatedEnumHelper, value))
			{
				return;
			}

			_formulaTranslatedEnumHelper = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Receives the edited column's property name (or "Use" for the checkbox) and the edited cell.
	/// The decorator compares some of these names with nameof values, so they must keep matching
	/// the row properties.
	/// </summary>
	protected abstract Task SetFormulaMaterialConstraintValue(
		string fieldName,
		RowCellValue arg);

	/// <summary>
	/// Runs before any InitializeDetail call, so the percentage tokens are still unset here.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// Sets the tokens to the null token only when they are still null, so that column headers
		// are built with a non-null token; the DynamicToken lambdas pick up the real tokens later.
		FieldPercOrBatchToken ??= NorrorelTranslateToken.NullToken;
		FieldDiffPercOrBatchToken ??= NorrorelTranslateToken.NullToken;
		FieldPercOrBatchInSubRecipeToken ??= NorrorelTranslateToken.NullToken;

		MaterialsDetailContext = CreateMaterialDetailsContext(
			_consumptionDecimals,
			_compositionDecimals,
			_showSwingActiveColumn,
			_showSwingMinConstraintColumn,
			_showSwingMaxConstraintColumn,
			_showStandardizedCostPerUnitColumn,
			_weightToken,
			_unitDescription,
			_materialsDetailGridSettingKey,
			_previousSolutionWeightToken);
	}

	/// <summary>
	/// The helper is unregistered only on close; a plain deactivation keeps the translated enums
	/// registered for when the view returns.
	/// </summary>
	public override Task OnDeactivated(bool close)
	{
		if (close)
		{
			FormulaTranslatedEnumHelper?.UnRegister();
		}

		return base.OnDeactivated(close);
	}

	/// <summary>
	/// Rows are cleared only when initialized, because before InitializeDetail MaterialsDetailRows
	/// is null and the null-forgiving access would throw.
	/// </summary>
	public void Clear()
	{
		if (Initialized)
		{
			// Clears the same collection instance that InitializeDetail received, so the caller's
			// collection is emptied too.
			MaterialsDetailRows!.Clear();
		}

		Initialized = false;
	}

	/// <summary>
	/// Must run after OnInitialized, since the grid context it feeds is created there.
	/// </summary>
	public async Task InitializeDetail(TCollection detailRows)
	{
		// Comes first because it creates FormulaTranslatedEnumHelper; the next line dereferences
		// it with the null-forgiving operator.
		await SetTokensToPercentageOrBatch();

		// Every row gets the current helper's token as its translated-enum key before the rows
		// become visible to the grid.
		detailRows.ForEach(r => { r.TranslatedEnumKey = FormulaTranslatedEnumHelper!.Token; });

		// The grid's DynamicItems lambda reads this property, so assigning it is enough for the
		// grid to see the new rows.
		MaterialsDetailRows = detailRows;

		Initialized = true;
	}

	/// <inheritdoc />
	public Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		// Stores the id first, because the filter below compares against this property's value.
		FormulaSiteIdForFilter = selectedSiteId;

		var norrorelFilter = new NorrorelFilter<TRow>();

		// With -1 no condition is added, so the empty filter lets rows from every site through.
		// Any other id keeps only rows whose SiteId equals it.
		if (selectedSiteId != -1)
		{
			norrorelFilter.AddFilterField(NorrorelBooleanOperator.And,
				x => x.SiteId,
				NorrorelFilterOperator.EqualTo,
				FormulaSiteIdForFilter);
		}

		FormulaSiteFilter = norrorelFilter;

		return Task.CompletedTask;
	}

	/// <summary>
	/// Only records the dimension id and raises change notification; no filter is built from it
	/// here.
	/// </summary>
	public Task OnAfterDimensionFilterSelected(int selectedDimensionId)
	{
		DimensionIdForFilter = selectedDimensionId;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Converts the setting name to a flag. Only later decorations see the change, because the flag
	/// is read each time a cell is decorated.
	/// </summary>
	public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
	{
		_calculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
	}

	public string? CompositionDisplayTypeName
	{
		get => _compositionDisplayTypeName;
		private set
		{
			if (string.Equals(_compositionDisplayTypeName, value, StringComparison.Ordinal))
			{
				return;
			}

			_compositionDisplayTypeName = value;
			OnPropertyChanged();
		}
	}

	public NorrorelTranslateToken FieldPercOrBatchToken
	{
		get => _fieldPercOrBatchToken;
		private set
		{
			if (Equals(_fieldPercOrBatchToken, value))
			{
				return;
			}

			_fieldPercOrBatchToken = value;
			OnPropertyChanged();
		}
	}

	public NorrorelTranslateToken FieldDiffPercOrBatchToken
	{
		get => _fieldDiffPercOrBatchToken;
		private set
		{
			if (Equals(_fieldDiffPercOrBatchToken, value))
			{
				return;
			}

			_fieldDiffPercOrBatchToken = value;
			OnPropertyChanged();
		}
	}

	public NorrorelTranslateToken FieldPercOrBatchInSubRecipeToken
	{
		get => _fieldPercOrBatchInSubRecipeToken;
		private set
		{
			if (Equals(_fieldPercOrBatchInSubRecipeToken, value))
			{
				return;
			}

			_fieldPercOrBatchInSubRecipeToken = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Rebuilds the helper on every InitializeDetail so tokens follow the current external
	/// constraint and batch-weight mode.
	/// </summary>
	private async Task SetTokensToPercentageOrBatch()
	{
		var referenceExternalConstraintDescription = string.Empty;
		// The external constraint is fetched only when the controller reports one; otherwise the
		// helper gets an empty description.
		if (_controller.HasReferenceExternalConstraint)
		{
			var externalConstraint = await _controller.GetExternalConstraint();
			referenceExternalConstraintDescription = externalConstraint.DescriptionOrNoDescription;
		}

		// The previous helper is unregistered before being replaced, so repeated InitializeDetail
		// calls leave only one registered.
		FormulaTranslatedEnumHelper?.UnRegister();

		FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(_toBatchWeight, _unitDescription, referenceExternalConstraintDescription, true);
		RegisterFormulaTranslatedEnumHelper(FormulaTranslatedEnumHelper);

		// Fills the constraint-type lookup; the grid field created with an empty list reads these
		// items through its DynamicItems lambda.
		TypeGridFieldItems = GetConstraintTypes(FormulaTranslatedEnumHelper.Token);

		FieldPercOrBatchToken = FormulaTranslatedEnumHelper.FieldPercOrBatchToken;
		FieldDiffPercOrBatchToken = FormulaTranslatedEnumHelper.FieldDiffPercOrBatchToken;
		FieldPercOrBatchInSubRecipeToken = FormulaTranslatedEnumHelper.FieldPercOrBatchInSubRecipeToken;

		// Runs last, so overrides can rely on the new helper and the three tokens above already
		// being set.
		await SetOtherTokensToPercentageOrBatch();
	}

	protected virtual Task SetOtherTokensToPercentageOrBatch()
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// Lets subclasses read a token from the current helper; it assumes
	/// SetTokensToPercentageOrBatch has already created one.
	/// </summary>
	protected NorrorelTranslateToken GetTranslatedToken(Func<FormulaTranslatedEnumHelper, NorrorelTranslateToken> lambda)
	{
		return lambda(FormulaTranslatedEnumHelper!);
	}

	/// <summary>
	/// Default registration uses the multiblend constraint enums; subclasses may register a
	/// different set.
	/// </summary>
	protected virtual void RegisterFormulaTranslatedEnumHelper(FormulaTranslatedEnumHelper formulaTranslatedEnumHelper)
	{
		formulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnumsForMultiblend();
	}

	/// <summary>
	/// Orders the translated constraint types by DisplaySequence; Cast throws if an element is not
	/// a TEnum.
	/// </summary>
	protected virtual IEnumerable<TEnum> GetConstraintTypes(string token)
	{
		return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(token)
										  .OrderBy(x => x.DisplaySequence)
										  .Cast<TEnum>();
	}

	#endregion

	#region Base implementation by hardcoded decisions

	/// <summary>
	/// Applies a new constraint type to one row; called by the type lookup column and once per row
	/// by the replace dialog.
	/// </summary>
	protected abstract Task MaterialConstraintTypeChanged(TRow row, TEnum constraintType);

	public abstract void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);

	#endregion

	#region Grid context creation

	/// <summary>
	/// Builds the detail grid. Optional columns depend on the passed flags, the instance flags and
	/// feature permissions. Editable constraint columns send their property name to
	/// SetFormulaMaterialConstraintValue.
	/// </summary>
	protected virtual NorrorelGridContext<TRow> CreateMaterialDetailsContext(
		int consumptionDecimals,
		int compositionDecimals,
		bool showSwingActiveColumn,
		bool showSwingMinConstraintColumn,
		bool showSwingMaxConstraintColumn,
		bool showStandardizedCostPerUnitColumn,
		NorrorelTranslateToken weightToken,
		string unitDescription,
		NorrorelUserSettingKey gridSettingKey,
		NorrorelTranslateToken previousSolutionWeightToken = null)
	{
		var ctx = new NorrorelGridContext<TRow>();
		// Application settings decide below whether the hidden status column is added.
		var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

		// The Use checkbox is read-only per row through row.IsReadonly; edits are sent with the
		// name "Use".
		ctx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetFormulaMaterialConstraintValue("Use", arg))
		   .WithDynamicIsReadonly((TRow row) => row.IsReadonly);
		ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
		ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
		ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
		ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

		if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
		{
			ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
		}

		// The same array goes with every restriction decorator below; the decorator reads these
		// row values when it decides a cell's decoration.
		var restrictionsDecoratedFields = new Expression<Func<TRow, object>>[]
		{
			x => x.VisualMinimum,
			x => x.VisualMaximum,
			x => x.VisualLowerLimit,
			x => x.VisualUpperLimit,
			x => x.VisualRootMinimum,
			x => x.VisualRootMaximum,
			x => x.VisualAmountOnType,
			x => x.VisualProductionMinimum,
			x => x.VisualCapacity,
			x => x.VisualStepValue
		};

		ctx.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.VisualForecastValue, isEditable: true, numberOfDecimals: consumptionDecimals);
		ctx.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.Consumption, isEditable: true, numberOfDecimals: consumptionDecimals);
		// Previous-solution comparison columns carry the PreviousSolution header image to set them
		// apart from current values.
		if (_showCompareWithPreviousSolutionColumns)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.PreviousSolutionConsumption, isEditable: true, numberOfDecimals: consumptionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution);
			ctx.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.ConsumptionDiff, isEditable: true, numberOfDecimals: consumptionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution);
		}

		// Product comparison columns need both the UseProducts feature and the constructor flag.
		if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.LinkedProductConsumption, isEditable: true, numberOfDecimals: consumptionDecimals);
			ctx.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.LinkedProductConsumptionDiff, isEditable: true, numberOfDecimals: consumptionDecimals);
		}

		// Each editable limit column passes its own property name as a string, and each has a
		// per-row read-only flag.
		ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualMinimum", arg), numberOfDecimals: compositionDecimals)
		   .WithDynamicIsReadonly((TRow row) => row.IsMinimumReadonly)
		   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum"), restrictionsDecoratedFields);

		ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualMaximum", arg), numberOfDecimals: compositionDecimals)
		   .WithDynamicIsReadonly((TRow row) => row.IsMaximumReadonly)
		   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum"), restrictionsDecoratedFields);

		ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualLowerLimit", arg), numberOfDecimals: compositionDecimals)
		   .WithDynamicIsReadonly((TRow row) => row.IsLowerLimitReadonly)
		   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit"), restrictionsDecoratedFields);

		ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualUpperLimit", arg), numberOfDecimals: compositionDecimals)
		   .WithDynamicIsReadonly((TRow row) => row.IsUpperLimitReadonly)
		   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit"), restrictionsDecoratedFields);

		// The swing active checkbox hands edits to SetMaterialSwingActiveValue, which does nothing
		// unless a subclass overrides it.
		if (showSwingActiveColumn)
		{
			ctx.AddFieldCheckBox(BestmixToken.Field_SwingActive, x => x.SwingActive, true, SetMaterialSwingActiveValue)
			   .WithDynamicIsReadonly((TRow row) => row.IsSwingActiveReadonly);
		}

		// Swing min/max columns are display only. The decorator passes swing values only when
		// swing calculation is on and the row's swing is active.
		if (showSwingMinConstraintColumn)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, numberOfDecimals: compositionDecimals)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualSwingMinimum"), restrictionsDecoratedFields);
		}

		if (showSwingMaxConstraintColumn)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, numberOfDecimals: compositionDecimals)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualSwingMaximum"), restrictionsDecoratedFields);
		}

		// Root columns use _rootMinMaxEditable for the column, while the per-row read-only flag
		// can still block a cell.
		if (_showRootMinMaxColumns)
		{
			ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum, isEditable: _rootMinMaxEditable, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualRootMinimum", arg), numberOfDecimals: compositionDecimals)
			   .WithDynamicIsReadonly((TRow row) => row.IsRootMinimumReadonly)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualRootMinimum"), restrictionsDecoratedFields);

			ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum, isEditable: _rootMinMaxEditable, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualRootMaximum", arg), numberOfDecimals: compositionDecimals)
			   .WithDynamicIsReadonly((TRow row) => row.IsRootMaximumReadonly)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualRootMaximum"), restrictionsDecoratedFields);
		}

		// Threshold, capacity and rounding-factor columns exist only with the IntegerOptimization
		// feature. The decorator may give them the production-parameters icon.
		if (Permissions.HasFeature(BestmixFeature.IntegerOptimization))
		{
			ctx.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.VisualProductionMinimum, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualProductionMinimum", arg), numberOfDecimals: compositionDecimals)
			   .WithDynamicIsReadonly((TRow row) => row.IsProductionMinimumReadonly)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum"), restrictionsDecoratedFields);

			ctx.AddFieldNumeric(BestmixToken.Field_Capacity, x => x.VisualCapacity, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualCapacity", arg), numberOfDecimals: compositionDecimals)
			   .WithDynamicIsReadonly((TRow row) => row.IsCapacityReadonly)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualCapacity"), restrictionsDecoratedFields);

			ctx.AddFieldNumeric(BestmixToken.Field_RoundingFactor, x => x.VisualStepValue, isEditable: true, onGridCellUserEdited: arg => SetFormulaMaterialConstraintValue("VisualStepValue", arg), numberOfDecimals: compositionDecimals)
			   .WithDynamicIsReadonly((TRow row) => row.IsStepValueReadonly)
			   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualStepValue"), restrictionsDecoratedFields);
		}

		// Dependencies for the amount-base decorator, which reads AmountBaseName alongside the two
		// amount values.
		var amountVisualNames = new Expression<Func<TRow, object>>[]
		{
			x => x.AmountBaseName,
			x => x.VisualAmountAbsolute,
			x => x.VisualAmountPercentage
		};
		// The weight header token gets the unit description as its parameter; with an empty
		// description it is filled with an empty string.
		ctx.AddFieldNumeric(weightToken.WithParams(unitDescription), x => x.VisualAmountAbsolute, numberOfDecimals: compositionDecimals)
		   .WithDecorator(x => AmountBaseDecorator(x, "VisualAmountAbsolute"), amountVisualNames);

		if (_showCompareWithPreviousSolutionColumns)
		{
			ctx.AddFieldNumeric(previousSolutionWeightToken.WithParams(unitDescription), x => x.VisualPreviousSolutionAmountAbsolute, numberOfDecimals: compositionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution);
			ctx.AddFieldNumeric(_weightTokenForPreviousSolutionDiff.WithParams(unitDescription), x => x.VisualAmountAbsoluteDiff, numberOfDecimals: compositionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution);
		}

		if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
		{
			ctx.AddFieldNumeric(_weightTokenForLinkedProduct, x => x.LinkedProductVisualAmountAbsolute, numberOfDecimals: compositionDecimals);
			ctx.AddFieldNumeric(_weightTokenForLinkedProductDiff, x => x.LinkedProductVisualAmountAbsoluteDiff, numberOfDecimals: compositionDecimals);
		}

		// DynamicToken re-reads the property each time, so the header follows the token set in
		// InitializeDetail rather than the null token present now.
		ctx.AddFieldNumeric(FieldPercOrBatchToken, x => x.VisualAmountPercentage, numberOfDecimals: compositionDecimals)
		   .WithDecorator(x => AmountBaseDecorator(x, "VisualAmountPercentage"), amountVisualNames)
		   .DynamicToken = () => FieldPercOrBatchToken;

		if (_showCompareWithPreviousSolutionColumns)
		{
			ctx.AddFieldNumeric(FieldPercOrBatchToken, x => x.VisualPreviousSolutionAmountPercentage, numberOfDecimals: compositionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution)
			   .DynamicToken = () => FieldPercOrBatchToken;
			ctx.AddFieldNumeric(FieldDiffPercOrBatchToken, x => x.VisualAmountPercentageDiff, numberOfDecimals: compositionDecimals)
			   .WithHeaderImage(BestmixImage.PreviousSolution)
			   .DynamicToken = () => FieldDiffPercOrBatchToken;
		}

		if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
		{
			ctx.AddFieldNumeric(BestmixToken.Field_Product, x => x.LinkedProductVisualAmountPercentage, numberOfDecimals: compositionDecimals);
			ctx.AddFieldNumeric(BestmixToken.Field_DiffProductAbs, x => x.LinkedProductVisualAmountPercentageDiff, numberOfDecimals: compositionDecimals);
		}

		ctx.AddFieldNumeric(BestmixToken.Field_Batch, x => x.VisualRoundedWeight, numberOfDecimals: compositionDecimals)
		   .WithHeaderImage(BestmixImage.Round)
		   .WithIsSortable(false);

		// Type lookup filter that matches constraint types by their FilterCharacters with a
		// Contains comparison.
		var typeFilter = new NorrorelFilter<TEnum>(x => x.FilterCharacters, NorrorelFilterOperator.Contains);
		InitializeTypeGridField(ctx, typeFilter);

		ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, numberOfDecimals: compositionDecimals)
		   .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), restrictionsDecoratedFields);

		// Price decimals come from the general user setting, defaulting to 2 when none is stored.
		var defaultDecimalPlacesForPrices = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
																					  ?.FromJson<int>() ?? 2;
		ctx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, numberOfDecimals: defaultDecimalPlacesForPrices);
		if (_showStandardizedCostPerUnitColumn)
		{
			var defaultDecimalPlacesForStandardizedPrices = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
																						  ?.FromJson<int>() ?? 2;
			ctx.AddFieldNumeric(GridFieldKeys.FormulaProjectCompositionGridFieldKey.StdCostPerUnit.TranslateToken, x => x.VisualStdCostPerUnit, numberOfDecimals: defaultDecimalPlacesForStandardizedPrices);

		}

		ctx.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, numberOfDecimals: compositionDecimals);
		ctx.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, numberOfDecimals: compositionDecimals);

		// Both lambdas read the properties at call time, so later row assignments and site filters
		// apply without rebuilding the context.
		ctx.DynamicItems = () => MaterialsDetailRows!;
		ctx.DynamicFixedFilter = () => FormulaSiteFilter;

		// Double-clicking a row opens its main formula through the controller, just like the
		// context-menu edit button.
		ctx.RowDoubleClicked += EditMainFormula;

		ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
		ctx.EnableCustomRowColoring = true;
		ctx.ShowAutoFilterRow = true;

		// The edit button's caption embeds the lower-cased formula type name. The command is
		// enabled only when the controller allows editing the selected item, and the button is
		// also gated by read access.
		ctx.ContextMenuItems = new NorrorelMenuItemCollection
		{
			new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(_controller.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
								NorrorelImage.Edit,
								CommandBuilder.CreateAsync(() => EditMainFormula(ctx.SelectedItem), () => _controller.CanEditMainFormula(ctx.SelectedItem)),
								() => _controller.HasAccessRead)
			{
				AutomationTokenParams = [_controller.ForFormulaType.TranslateToken]
			}
		};

		return ctx;
	}

	/// <summary>
	/// Default ignores swing active checkbox edits; subclasses that show that column override it.
	/// </summary>
	protected virtual Task SetMaterialSwingActiveValue(RowCellValue arg)
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// Stores the created field in TypeGridField so later code can reach its grid context and
	/// replace handler.
	/// </summary>
	protected void InitializeTypeGridField(NorrorelGridContext<TRow> ctx, NorrorelFilter<TEnum> filter)
	{
		TypeGridField = ctx.AddFieldEnumLookup(
							   BestmixToken.Field_ConstraintType,
							   x => x.TranslatedConstraintType,
							   new List<TEnum>(),
							   filter,
							   x => x.PossibleConstraintTypesFilterValue,
							   true,
							   MaterialConstraintTypeChanged)
						   .WithIsSortable(false);

		// The replace handler receives the context's current selection each time it runs, not the
		// selection at creation.
		TypeGridField.OnColumnReplaceValues = async x => await ConstraintTypeReplace(x, ctx.SelectedItems);

		// The field is created with an empty list; its items come from TypeGridFieldItems, which
		// SetTokensToPercentageOrBatch fills.
		TypeGridField.GridContext.DynamicItems = () => TypeGridFieldItems;
	}

	/// <summary>
	/// Opens the replace dialog only when at least one row is passed in; with null or an empty list
	/// nothing happens.
	/// </summary>
	private Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<TRow> selectedRows)
	{
		if (rows is { Count: > 0 })
		{
			var visibleRows = rows.Cast<TRow>();

			var techRows = GetConstraintTypes(FormulaTranslatedEnumHelper.Token).Cast<TEnum>();

			// "From" choices are the constraint types allowed for every visible row. A type
			// appears only if its FilterCharacters contain each row's
			// PossibleConstraintTypesFilterValue.
			var selectFromTech = techRows.Where(constraintType =>
											   visibleRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
										 .ToList();

			// "To" choices use the same test over the selected rows only.
			var selectToTech = techRows.Where(constraintType => selectedRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
									   .ToList();

			var replaceConstraintTypeDialog = new ReplaceCompositionTypeDialogViewModel<TEnum>(
				GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
				async (inputFields) =>
				{
					var newConstraintType = inputFields.NewValue as TEnum;
					// Unless the user chose selected rows, all visible rows whose type differs
					// from the new one are candidates. Selected rows are taken as they are.
					var rowsToReplace = inputFields.NorrorelReplaceRowSelection != NorrorelReplaceRowSelection.SelectedRows
											? visibleRows.Where(r => r.TranslatedConstraintType.Name != newConstraintType.Name)
											: selectedRows;

					// Read-only rows are never changed, whichever row selection was chosen.
					rowsToReplace = rowsToReplace.Where(x => !x.IsReadonly);

					// With the "replace value with" option, only rows currently holding the chosen
					// old type are changed.
					if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
					{
						var oldConstraintType = inputFields.OldValue as TEnum;

						rowsToReplace = rowsToReplace.Where(r => r.TranslatedConstraintType.Name == oldConstraintType.Name);
					}

					// The query filters on each row's current type, and
					// MaterialConstraintTypeChanged changes that type. ToList fixes the row set
					// before the loop, so updates do not alter which rows are visited.
					rowsToReplace = rowsToReplace.ToList();
					// Rows are updated one at a time, and each change is awaited before the next
					// starts.
					foreach (var row in rowsToReplace)
					{
						await MaterialConstraintTypeChanged(row, newConstraintType);
					}
				},
				selectFromTech,
				selectToTech,
				false,
				selectedRows.Count,
				true);

			return DialogProvider.ShowDialog(replaceConstraintTypeDialog);
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Builds the standard restriction decoration from the row's limits and the solver optimization
	/// type. For non-root optimizations it can add a production-parameters icon to one of three
	/// columns.
	/// </summary>
	protected NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
	{
		var row = (TRow)x.CurrentRow;

		// Swing limits count only when swing calculation is on and the row's swing is active.
		// Otherwise null is passed for both.
		var isSwingActive = _calculateWithSwingConstraints && row.SwingActive;
		var minimum = row.VisualMinimum;
		var maximum = row.VisualMaximum;
		var lowerLimit = row.VisualLowerLimit;
		var upperLimit = row.VisualUpperLimit;
		var rootMin = row.VisualRootMinimum;
		var rootMax = row.VisualRootMaximum;
		var amountOnType = row.VisualAmountOnType;
		var swingMinimum = isSwingActive ? row.VisualSwingMinimum : null;
		var swingMaximum = isSwingActive ? row.VisualSwingMaximum : null;
		var amountPercentage = row.VisualAmountPercentage;
		var optimizationType = _controller.GetSolverModelOptimizationType();
		var cd = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, lowerLimit, upperLimit, amountOnType, row, rootMinimum: rootMin, rootMaximum: rootMax, optimizationType: optimizationType, swingMinimum: swingMinimum, swingMaximum: swingMaximum, valueForSwing: amountPercentage));

		// The icon checks below are skipped for root optimization types. At most one icon is
		// added, because each branch matches a different field name.
		if (!optimizationType.IsRoot())
		{
			// The icon appears when the value exists and comes from production parameters or not
			// from material info. For the rounding factor it must also not come from the loading
			// sheet.
			if (fieldName == nameof(row.VisualProductionMinimum) && row.VisualProductionMinimum is not null && (!row.ProductionMinimumFromMaterialInfo || row.ProductionMinimumFromProductionParameters))
			{
				cd.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters, BestmixToken.ErrMsg_FromProductionParameters, null));
			}
			else if (fieldName == nameof(row.VisualCapacity) && row.VisualCapacity is not null && (!row.CapacityFromMaterialInfo || row.CapacityFromProductionParameters))
			{
				cd.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters, BestmixToken.ErrMsg_FromProductionParameters, null));
			}
			else if (fieldName == nameof(row.VisualStepValue) && row.VisualStepValue is not null && (!row.StepValueFromMaterialInfo || row.StepValueFromProductionParameters) && !row.StepValueFromLoadingSheet)
			{
				cd.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters, BestmixToken.ErrMsg_FromProductionParameters, null));
			}
		}

		return cd;
	}


	/// <summary>
	/// Static because it uses only the row and field name. Rows of the AmountExternalSum constraint
	/// type get an empty decoration.
	/// </summary>
	protected static NorrorelGridCellDecoration AmountBaseDecorator(RowCellValue x, string fieldName)
	{
		var row = (TRow)x.CurrentRow;

		var cd = new NorrorelGridCellDecoration();

		if (row.ConstraintType != BestmixFormulaMaterialConstraintType.AmountExternalSum)
		{
			CommonGridCellDecorators.AmountBaseDecorator(cd, fieldName, row.AmountBaseName);
		}

		return cd;
	}

	/// <summary>
	/// Removes the sensitivity shown on every row; nothing happens before the detail is initialized.
	/// </summary>
	public void ClearAllSensitivity()
	{
		MaterialsDetailRows?.ForEach(ClearSensitivity);
	}

	/// <summary>
	/// Removes the previous solution shown on every row (before solving again).
	/// </summary>
	public void ClearPreviousSolution()
	{
		// Uses the null-conditional operator, so calling this before InitializeDetail does
		// nothing.
		MaterialsDetailRows?.ForEach(ClearPeviousSolution);
	}

	protected static void ClearSensitivity(TRow row)
	{
	}

	private void ClearPeviousSolution(TRow row)
	{
		// The chained assignment sets previous-solution consumption, absolute amount and
		// percentage to null in one statement.
		row.PreviousSolutionConsumption = row.VisualPreviousSolutionAmountAbsolute = row.VisualPreviousSolutionAmountPercentage = null;
	}

	#endregion

	#region Formula Edit

	/// <summary>
	/// The cast throws an InvalidCastException if the row type does not implement
	/// IMultiblendRecipeRow. The controller receives this view model and the grid context.
	/// </summary>
	private async Task EditMainFormula(TRow recipeRow)
	{
		await _controller.EditMainFormula(this, MaterialsDetailContext!, (IMultiblendRecipeRow)recipeRow);
	}

	#endregion

}
