/*
 * Backs the analysis tab of a production order, a grid of nutrient rows with value, constraint and
 * limit columns, together with a filter dropdown for view and value type and a nutrient selection
 * table picker that sets the row order. The constructor takes fixed data and permissions from the
 * shared state helper. InitializeAnalysis must run before the grid is used: it sets Entity, the
 * product, the stored view and type choices and the rows, and it builds the grid, filter menu and
 * table form only on its first call, guarded by Initialized. Filter edits are stored in
 * per-template user settings and rebuild one combined filter on the grid. Edits to constraint and
 * limit cells go through the analysis controller, addressed to the main production order.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using System.Collections;
using System.Linq.Expressions;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

public sealed class ProductionOrderAnalysisControlViewModel : ViewModelBase, IProductionOrderAnalysisControl, IHasEntity, IHasNutrientSelectionTable
{
	// ── Private fields ──────────────────────────────────────────────────────

	private readonly int _dryMatterId;
	/// <summary>
	/// Cell edits are sent against this id rather than Entity's id, so an edit made while a
	/// non-main order is shown still targets the main order.
	/// </summary>
	private readonly int _mainProductionOrderId;
	private readonly ProductionOrderTemplate _template;
	/// <summary>
	/// Read once from the template's analysis grid settings for the Total grid type, and applied to
	/// the grid in CreateAnalysisContext.
	/// </summary>
	private readonly List<NorrorelGridTemplateSetting> _gridTemplateSettings;
	/// <summary>
	/// Both permissions are read only at construction and only decide column editability when the
	/// grid is built: this one gates minimum, maximum and target, and the next one gates lower and
	/// upper limits.
	/// </summary>
	private readonly bool _hasPermissionManageNutrientConstraints;
	private readonly bool _hasPermissionManageLowerAndUpperLimits;

	/// <summary>
	/// Every nutrient value type except OnRef when the product has an invalid reference nutrient
	/// and value; these are the choices offered by the type filter and its default values.
	/// </summary>
	private List<BestmixProductionOrderNutrientValueType> _nutrientConstraintTypes;
	/// <summary>
	/// Selected value types. When nothing is stored this is the same list instance as
	/// _nutrientConstraintTypes, and an empty list leaves the type group with only the dry matter
	/// condition.
	/// </summary>
	private List<BestmixProductionOrderNutrientValueType> _filtersAnalysis;
	/// <summary>
	/// Set by InitializeAnalysis; its AnimalTypeId picks the nutrient sequence when a selection
	/// table is applied.
	/// </summary>
	private Product _product;

	// ── Constructor ─────────────────────────────────────────────────────────

	public ProductionOrderAnalysisControlViewModel(ProductionOrderStateHelper stateHelper, bool isViewMode)
	{
		IsViewMode = isViewMode;

		_dryMatterId = stateHelper.DryMatterId;
		_mainProductionOrderId = stateHelper.MainProductionOrder.Id;
		_template = stateHelper.Template;

		_gridTemplateSettings =
			TemplateSettingsHelper.GetAnalysisGridSettings<ProductionOrderAnalysisGridFieldKey>(
				_template.TemplateSettings.AnalysisGridSettings,
				TemplateSettingsHelper.AnalysisGridType.Total);

		_hasPermissionManageNutrientConstraints =
			Permissions.HasFunctionPermission(
				BestmixFunctionPermission.ProductionOrderFunction_ManageNutrientConstraints, false);

		_hasPermissionManageLowerAndUpperLimits =
			Permissions.HasFunctionPermission(
				BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits, false);

		MandatoryNST = _template.MandatoryNST;
		// The controller is built from the same state helper, so it works on the same shared
		// production order state as this view model.
		ProductionOrderAnalysisController = new ProductionOrderAnalysisController(stateHelper);
	}

	// ── Public Properties ───────────────────────────────────────────────────

	public bool Initialized
	{
		get;
		private set
		{
			// Initialized is set to true only by InitializeAnalysis and never reset here, so every
			// later call skips building the grid and filter controls.
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(Initialized));
		}
	}

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

	public NorrorelMenuItemCollection AnalysisButtons
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(AnalysisButtons));
		}
	}

	public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
		}
	}

	public NorrorelFilter<ProductionOrderAnalysisRow> AnalysisFilter
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(AnalysisFilter));
		}
	}

	public string NutrientViewName
	{
		get;
		private set
		{
			if (string.Equals(field, value, StringComparison.Ordinal))
				return;

			field = value;
			OnPropertyChanged(nameof(NutrientViewName));
		}
	}

	public NorrorelEnum NutrientViewToken
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(NutrientViewToken));
		}
	}

	public NorrorelEnum NutrientTypeToken
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(NutrientTypeToken));
		}
	}

	public ListNutrientSelectionTable NutrientSelectionTable
	{
		get;
		set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(NutrientSelectionTable));
		}
	}

	public bool MandatoryNST
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(MandatoryNST));
		}
	}

	public INorrorelFormContext NutrientSelectionTableFormContext
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
		}
	}

	public ProductionOrder Entity
	{
		get;
		set
		{
			if (Equals(field, value))
				return;

			field = value;
			// A change notification for ExpirationDays is raised along with Entity, so bindings on
			// that name refresh whenever the order is replaced.
			OnPropertyChanged("ExpirationDays");
			OnPropertyChanged(nameof(Entity));
		}
	}

	/// <summary>
	/// Exposes the typed order through IHasEntity as a plain domain object.
	/// </summary>
	IDomainObject IHasEntity.Entity => Entity;

	public bool IsNewlyCreatedEntity
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(IsNewlyCreatedEntity));
		}
	}

	public bool IsViewMode
	{
		get;
		set
		{
			if (field == value)
				return;

			field = value;
			OnPropertyChanged(nameof(IsViewMode));
		}
	}

	public ProductionOrderAnalysisRowCollection Analysis
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(Analysis));
		}
	}

	public NorrorelSequencer<ProductionOrderAnalysisRow, int> AnalysisContextSequencer
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(AnalysisContextSequencer));
		}
	}

	public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
	{
		get;
		private set
		{
			if (Equals(field, value))
				return;

			field = value;
			OnPropertyChanged(nameof(AnalysisContext));
		}
	}

	public IProductionOrderAnalysisController ProductionOrderAnalysisController { get; }

	public void OnGridControlGotFocus(object obj)
	{
		ProductionOrderAnalysisController.OnAnalysisGridSet(EFocusedScreenSection.FormulaAnalysis);
	}

	// ── Public Init From Shared State ────────────────────────────────────────

	public async Task InitializeAnalysis(
		ProductionOrder productionOrder, Product product, ProductionOrderAnalysisRowCollection analysis)
	{
		// Entity is assigned first; the product and row checks after it throw
		// ArgumentNullException on null.
		Entity = productionOrder;
		_product = product ?? throw new ArgumentNullException(nameof(product));

		ArgumentNullException.ThrowIfNull(analysis);

		_nutrientConstraintTypes = BestmixProductionOrderNutrientValueType.GetAll();
		// Removing OnRef here keeps it out of the filter choices, the default values and the
		// fallback selection built below.
		if (_product.HasInvalidReferenceNutrientAndValue)
			_nutrientConstraintTypes.Remove(BestmixProductionOrderNutrientValueType.OnRef);

		NorrorelUserSettingKey analysisViewUserKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_AnalysisView, _template.Id);

		string? storedNutrientViewName =
			((IDataUserSettingsVault)UserSettingsService.Data).GetValueForKey(analysisViewUserKey.Name);

		// Falls back to the All view when no view name is stored for this template.
		NutrientViewName = storedNutrientViewName ?? BestmixProductionOrderViewAnalysis.All.Name;

		NorrorelUserSettingKey analysisFilterUserKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_AnalysisFilter, _template.Id);

		string? storedFiltersAnalysis =
			((IDataUserSettingsVault)UserSettingsService.Data).GetValueForKey(analysisFilterUserKey?.Name);

		// A blank setting selects all offered types. Otherwise the setting is a JSON array of type
		// names mapped back through GetByName, so a stored array of two names gives a two-item
		// selection.
		_filtersAnalysis = string.IsNullOrWhiteSpace(storedFiltersAnalysis)
			? _nutrientConstraintTypes
			: storedFiltersAnalysis.FromJson<List<string>>()!
				.Select(BestmixProductionOrderNutrientValueType.GetByName).ToList();

		// The grid reads rows through DynamicItems, so a new collection shows without rebuilding
		// the grid.
		Analysis = analysis;

		// Order matters: the grid context must exist before SetAnalysisViewAndFilter writes its
		// FixedFilter, and the filter context reads NutrientViewName and _filtersAnalysis set
		// above. On later calls those fields are reloaded but the filter is not rebuilt.
		if (!Initialized)
		{
			AnalysisContext = CreateAnalysisContext();

			await InitializeAnalysisShellControls();
			SetAnalysisViewAndFilter();

			Initialized = true;
		}

		// Table selection runs on every call, but SetNutrientSelectionTable acts only when the
		// selected table id differs from the current one.
		NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables =
			NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_template);

		NorrorelUserSettingKey productionOrderNstKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_NutrientSelectionTable, _template.Id);

		ListNutrientSelectionTable? selectedNst =
			await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(
				this, possibleNutrientSelectionTables, productionOrderNstKey);

		await SetNutrientSelectionTable(selectedNst, productionOrderNstKey, _product);
	}

	private async Task SetNutrientSelectionTable(
		ListNutrientSelectionTable? nutrientSelectionTable,
		NorrorelUserSettingKey productionOrderNstKey,
		Product product)
	{
		// Ids are compared with null propagation: null against null counts as equal and does
		// nothing, while moving from no table to table 5 compares null with 5 and applies the
		// change.
		if (NutrientSelectionTable?.Id != nutrientSelectionTable?.Id)
		{
			NutrientSelectionTable = nutrientSelectionTable;

			((IDataUserSettingsVault)UserSettingsService.Data).SetValueForKey(
				productionOrderNstKey.Name, nutrientSelectionTable?.Id.ToString(), false);

			// User sorting is cleared so the new sequence decides the row order; the sequence is
			// built only when there are rows.
			AnalysisContext.ClearUserSorting?.Invoke();
			if (Analysis.Any())
				await ApplyNutrientSelectionSequence(product.AnimalTypeId);
		}
	}

	private async Task ApplyNutrientSelectionSequence(int animalTypeId)
	{
		// Sequence ids of rows that carry a constraint, handed to the table's sequencing together
		// with the animal type.
		List<int> nutrientWithConstraintsSequence = GetNutrientsWithConstraintsSequence(Analysis);

		List<int>? nutrientSelectionTableSequence;

		if (NutrientSelectionTable == null)
		{
			// With no table selected, the order comes from all sequenced nutrient sequence ids.
			nutrientSelectionTableSequence =
				await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds();
		}
		else
		{
			// The list object carries only the id used here; the full table with its selection
			// values is loaded through the API client.
			NutrientSelectionTable nutrientSelectionTable =
				await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);

			nutrientSelectionTableSequence =
				nutrientSelectionTable.NutrientSelectionValues
					.GetNutrientSequenceForAnimalTypeWithType(animalTypeId, nutrientWithConstraintsSequence);
		}

		// Orders rows by their SequenceId against the list; the grid reads this through
		// DynamicSequencer, so a reassignment takes effect without a rebuild.
		AnalysisContextSequencer =
			new NorrorelSequencer<ProductionOrderAnalysisRow, int>(
				x => x.SequenceId, nutrientSelectionTableSequence);
	}

	private static List<int> GetNutrientsWithConstraintsSequence(
		ProductionOrderAnalysisRowCollection analysis)
		=> analysis.Where(x => x.HasConstraint).Select(x => x.SequenceId).ToList();

	// ── Analysis initialization ──────────────────────────────────────────────

	private async Task InitializeAnalysisShellControls()
	{
		// Builds the view and type filter dropdown, wraps it in a single menu filter button, and
		// calls FilterEdited once, as both edit handlers do after changing selections.
		AnalysisFilterDropdownContext = CreateAnalysisFilterContext();
		NorrorelMenuFilterButton elementFilterButton =
			new(AnalysisFilterDropdownContext, null, true);
		elementFilterButton.Filtercontext.FilterEdited();

		AnalysisButtons = new NorrorelMenuItemCollection { elementFilterButton };

		NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTables =
			NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_template);

		// The table picker form calls OnNutrientSelectionTableSelected when the user picks a
		// table.
		NutrientSelectionTableFormContext =
			await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(
				this,
				possibleNutrientSelectionTables,
				OnNutrientSelectionTableSelected,
				false);
	}

	private NorrorelFilterDropdownContext CreateAnalysisFilterContext()
	{
		NorrorelFilterDropdownContext bestmixFilterContext = new() { };

		// View group: one entry per production order view, with the current NutrientViewName
		// preselected.
		bestmixFilterContext.AddEnumFilterCheckFieldsOr(
			BestmixProductionOrderViewAnalysis.GetAll(),
			BestmixProductionOrderViewAnalysis.GetByName(NutrientViewName),
			BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
			OnNutrientViewFilterEdited);

		// Type group: one entry per offered value type, with the entries in _filtersAnalysis
		// preselected.
		bestmixFilterContext.AddEnumFilterCheckFieldsAnd(
			_nutrientConstraintTypes,
			new HashSet<BestmixProductionOrderNutrientValueType>(_filtersAnalysis),
			BestmixToken.UiLabel_AnalysisFilter,
			OnNutrientTypeFilterFieldsEdited);

		// Default values are the All view plus every offered type, matching the state used when
		// nothing is stored.
		bestmixFilterContext.DefaultFilterValues.Add(BestmixProductionOrderViewAnalysis.All);
		bestmixFilterContext.DefaultFilterValues.AddRange(_nutrientConstraintTypes);

		// Both tokens are kept in properties because the edit handlers use them as keys into
		// SelectedFilterValues.
		NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
		NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

		bestmixFilterContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
		bestmixFilterContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
		bestmixFilterContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
		bestmixFilterContext.SelectedFilterValues[NutrientTypeToken]
			.AddRange(_filtersAnalysis.Select(x => x.Name));

		return bestmixFilterContext;
	}

	private Task OnNutrientViewFilterEdited(FilterArgs arg)
	{
		// The chosen view is stored per template, then the dropdown selection is replaced with
		// that single name and the grid filter is rebuilt.
		NutrientViewName = arg.FilterFieldName;

		NorrorelUserSettingKey analysisViewUserKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_AnalysisView, _template.Id);

		((IDataUserSettingsVault)UserSettingsService.Data).SetValueForKey(
			analysisViewUserKey.Name, NutrientViewName, false);

		AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
		AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
		AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
		SetAnalysisViewAndFilter();

		return Task.CompletedTask;
	}

	private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
	{
		// No checked fields gives an empty list, which leaves the type group with only the dry
		// matter condition.
		_filtersAnalysis = arg.Any()
			? arg.Select(f => BestmixProductionOrderNutrientValueType.GetByName(f.FilterFieldName)).ToList()
			: [];

		// Stored as a JSON array of type names, the format InitializeAnalysis reads back.
		NorrorelUserSettingKey analysisFilterUserKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_AnalysisFilter, _template.Id);

		((IDataUserSettingsVault)UserSettingsService.Data).SetValueForKey(analysisFilterUserKey.Name,
			_filtersAnalysis == null ? "" : _filtersAnalysis.Select(x => x.Name).ToJson(), false);

		// Mirrors the new selection into the dropdown before the grid filter is rebuilt.
		AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
		AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken]
			.AddRange(_filtersAnalysis.Select(x => x.Name));
		AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
		SetAnalysisViewAndFilter();

		return Task.CompletedTask;
	}

	private void SetAnalysisViewAndFilter()
	{
		// View group: WithValues keeps rows with a value or a constraint, WithConstraints keeps
		// rows with a constraint, and any other view adds no condition. The names compared are
		// those of BestmixRecipeViewAnalysis.
		NorrorelFilter<ProductionOrderAnalysisRow> analysisViewFilter = new();

		if (NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
		{
			analysisViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.IsEqualTo, true);
			analysisViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.IsEqualTo, true);
		}
		else if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
		{
			analysisViewFilter.AddFilterField(
				NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.IsEqualTo, true);
		}

		// Dry matter is added only when the view group already has a condition, so the All view
		// leaves this group with no fields.
		if (analysisViewFilter.FilterFields.Any())
			analysisViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.IsEqualTo, _dryMatterId);

		NorrorelFilter<ProductionOrderAnalysisRow> analysisFilterFieldsOr = new();

		// Type group: one OR field per selected type name, plus dry matter. With types A and B
		// under WithConstraints, a row passes when (HasConstraint or dry matter) and (type name A
		// or B or dry matter).
		if (!_filtersAnalysis.IsNullOrEmpty())
			foreach (BestmixProductionOrderNutrientValueType filter in _filtersAnalysis)
				analysisFilterFieldsOr.AddFilterField(
					NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName, NorrorelFilterOperator.IsEqualTo, filter.Name);

		analysisFilterFieldsOr.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.IsEqualTo, _dryMatterId);

		NorrorelFilter<ProductionOrderAnalysisRow> analysisFilter = new(
			NorrorelBooleanOperator.And,
			analysisViewFilter,
			analysisFilterFieldsOr);

		// The same filter is set on the grid and exposed as AnalysisFilter; this needs
		// AnalysisContext, so it can run only after CreateAnalysisContext.
		AnalysisContext.FixedFilter = analysisFilter;
		AnalysisFilter = analysisFilter;
	}

	private async Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable arg)
	{
		// Rebuilds the per-template key and delegates, so picking the table already selected
		// changes nothing.
		NorrorelUserSettingKey productionOrderNstKey =
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.UserSettingsProductionOrder_NutrientSelectionTable, _template.Id);

		await SetNutrientSelectionTable(arg, productionOrderNstKey, _product);
	}

	// ── Grid context ─────────────────────────────────────────────────────────

	private NorrorelGridContext<ProductionOrderAnalysisRow> CreateAnalysisContext()
	{
		// The auto filter row starts off and is switched on further down, after the columns are
		// added.
		NorrorelGridContext<ProductionOrderAnalysisRow> grid = new() { ShowAutoFilterRow = false };

		grid.AddFieldLabel(ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
		grid.AddFieldLabel(ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
		grid.AddFieldLabel(ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText)
			.WithIsVisible(false);
		grid.AddFieldLabel(ProductionOrderAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
		grid.AddFieldLabel(ProductionOrderAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
		grid.AddFieldCheckBox(ProductionOrderAnalysisGridFieldKey.Use, x => x.Use);

		// Row members the restrictions decoration depends on, passed along with each decorated
		// column.
		Expression<Func<ProductionOrderAnalysisRow, object>>[] productionOrderAnalysisExtraInformation =
		[
			x => x.VisualMinimum,
			x => x.VisualMaximum,
			x => x.VisualLowerLimit,
			x => x.VisualUpperLimit,
			x => x.VisualTarget,
			x => x.DisplayValueOnType,
			x => x.CalculatedDisplayValueOnType,
			x => x.MinimumFromEquation,
			x => x.MaximumFromEquation,
			x => x.LowerLimitFromEquation,
			x => x.UpperLimitFromEquation,
			x => x.TargetFromEquation,
			x => x.SupplyFromEquation,
		];

		// The star value column and the calculated value column are both decorated by comparing
		// the calculated value with the row's bounds, each under its own field name.
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.POValueStar, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.DisplayValueOnType)), productionOrderAnalysisExtraInformation);

		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.CalculatedDisplayValueOnType)), productionOrderAnalysisExtraInformation);

		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, false, x => x.NumberOfDecimals)
			.WithDecorator(ProductCalculatedDisplayValueDecorator);

		// The previous value column exists only for a main order, so Entity must be set before
		// this runs, as InitializeAnalysis does.
		if (Entity.IsMain)
			grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.PreviousPOValue, x => x.PreviousDisplayValueOnType,
				false, x => x.NumberOfDecimals);

		// Each row can be locked through IsReadonly. Column editability is fixed here from
		// IsViewMode and the matching permission, so a later change of IsViewMode does not alter
		// the built grid. Edits pass the row property name to SetProductionOrderNutrientValue.
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.Minimum, x => x.VisualMinimum,
				x => x.IsReadonly, x => x.NumberOfDecimals, arg => SetProductionOrderNutrientValue(nameof(ProductionOrderAnalysisRow.VisualMinimum), arg))
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.VisualMinimum)), productionOrderAnalysisExtraInformation)
			.WithIsEditable(!IsViewMode && _hasPermissionManageNutrientConstraints);
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.Maximum, x => x.VisualMaximum,
				x => x.IsReadonly, x => x.NumberOfDecimals, arg => SetProductionOrderNutrientValue(nameof(ProductionOrderAnalysisRow.VisualMaximum), arg))
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.VisualMaximum)), productionOrderAnalysisExtraInformation)
			.WithIsEditable(!IsViewMode && _hasPermissionManageNutrientConstraints);
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.LowerLimit, x => x.VisualLowerLimit,
				x => x.IsReadonly, x => x.NumberOfDecimals, arg => SetProductionOrderNutrientValue(nameof(ProductionOrderAnalysisRow.VisualLowerLimit), arg))
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.VisualLowerLimit)), productionOrderAnalysisExtraInformation)
			.WithIsEditable(!IsViewMode && _hasPermissionManageLowerAndUpperLimits);
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.UpperLimit, x => x.VisualUpperLimit,
				x => x.IsReadonly, x => x.NumberOfDecimals, arg => SetProductionOrderNutrientValue(nameof(ProductionOrderAnalysisRow.VisualUpperLimit), arg))
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.VisualUpperLimit)), productionOrderAnalysisExtraInformation)
			.WithIsEditable(!IsViewMode && _hasPermissionManageLowerAndUpperLimits);
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.Target, x => x.VisualTarget,
				x => x.IsReadonly, x => x.NumberOfDecimals, arg => SetProductionOrderNutrientValue(nameof(ProductionOrderAnalysisRow.VisualTarget), arg))
			.WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.VisualTarget)), productionOrderAnalysisExtraInformation)
			.WithIsEditable(!IsViewMode && _hasPermissionManageNutrientConstraints);

		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.DifferenceAbs, x => x.VisualDifferenceAbsolute, false, x => x.NumberOfDecimals);
		// The percentage difference always shows two decimals, while other numeric columns use the
		// row's NumberOfDecimals.
		grid.AddFieldNumeric(ProductionOrderAnalysisGridFieldKey.DifferencePercentage, x => x.VisualDifferencePercentage, false, 2);

		// Lambdas read the current Analysis and sequencer on each use, which is why those
		// properties can be reassigned after the grid is built.
		grid.DynamicItems = () => Analysis;
		grid.DynamicSequencer = () => AnalysisContextSequencer;
		grid.HideEntitiesBlockedBySecurity = true;
		grid.EnableCustomRowColoring = true;

		grid.ShowAutoFilterRow = true;
		// Grid user settings are kept per template; the template's grid settings are then applied
		// to the same grid.
		grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
			ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
				UserSettingKey.ProductionOrder_Analysis_Grid, _template.Id));
		grid.ApplyTemplateSettings(_gridTemplateSettings);
		grid.WithEmptyStatesManager(
			NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
				DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));

		return grid;
	}

	public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
	{
		// An unchecked boolean checkbox field in the dropdown means some value type is filtered
		// out. The query is only evaluated at Any(), after the HoldCurrentState check.
		IEnumerable<NorrorelFilterDropdownField> analysisFilterByNutrientTypes =
			AnalysisFilterDropdownContext.FilterFields.Where(x => x.FieldType == NorrorelFilterDropdownFieldType.BooleanCheckbox
				&& x.IsSelected == false);

		if (ctx.EmptyStatesManager.HoldCurrentState)
			return;

		// Anything that narrows the rows gives NoResults. With the All view, no table, every type
		// checked and no grid filters, the grid shows Empty instead.
		if (gridFiltersActive
			|| NutrientViewName != BestmixProductionOrderViewAnalysis.All.Name
			|| NutrientSelectionTable != null
			|| analysisFilterByNutrientTypes.Any())
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
			return;
		}

		ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
	}

	// ── Grid decorators ───────────────────────────────────────────────────────

	private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(
		RowCellValue x, string fieldName)
	{
		// CurrentRow is cast directly, so every item in this grid must be a
		// ProductionOrderAnalysisRow.
		ProductionOrderAnalysisRow? currentRow = (ProductionOrderAnalysisRow)x.CurrentRow;

		// The calculated value is what gets compared with minimum, maximum and limits for every
		// column this decorator serves, and it is passed both as the display value and as
		// calculatedValue.
		double? displayValueOnType = currentRow.CalculatedDisplayValueOnType;
		double? visualMinimum = currentRow.VisualMinimum;
		double? visualMaximum = currentRow.VisualMaximum;
		double? visualLowerLimit = currentRow.VisualLowerLimit;
		double? visualUpperLimit = currentRow.VisualUpperLimit;

		return CommonGridCellDecorators.RestrictionsDecorator(
			new RestrictionsDecoratorArg(
				fieldName,
				visualMinimum,
				visualMaximum,
				visualLowerLimit,
				visualUpperLimit,
				displayValueOnType,
				currentRow,
				minimumFromEquation: currentRow.MinimumFromEquation,
				maximumFromEquation: currentRow.MaximumFromEquation,
				lowerLimitFromEquation: currentRow.LowerLimitFromEquation,
				upperLimitFromEquation: currentRow.UpperLimitFromEquation,
				targetFromEquation: currentRow.TargetFromEquation,
				supplyFromEquation: currentRow.SupplyFromEquation,
				calculatedValue: currentRow.CalculatedDisplayValueOnType));
	}

	private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
	{
		NorrorelGridCellDecoration decoration = new();

		// Comparing with true treats a null flag like false, so only rows whose product value
		// comes from an equation get the equation icon.
		if (((ProductionOrderAnalysisRow)x.CurrentRow).ProductCalculatedDisplayValueOnType == true)
			decoration.Icons.Add(
				new NorrorelGridIcon(
					BestmixImage.Equation,
					BestmixToken.ErrMsg_CalculatedByEquation));
		return decoration;
	}

	private async Task SetProductionOrderNutrientValue(string fieldName, RowCellValue arg)
	{
		// Cells whose row is not an analysis row are ignored.
		if (arg.CurrentRow is ProductionOrderAnalysisRow row)
		{
			// Carries the main order's typed id, the nutrient, the edited property name, the value
			// type name and the new cell value.
			ProductionOrderSetNutrientValueArg arg2 =
				new(
					NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, _mainProductionOrderId),
					row.NutrientId,
					fieldName,
					row.NutrientValueTypeName,
					arg.CellValue);

			// The equation icon is updated only after the controller has handled the edit, so it
			// reflects the value the edit produced.
			await ProductionOrderAnalysisController.OnNutrientConstraintValueEdited(Entity, arg2);

			ProductionOrderHelper.UpdateEquationIcon(row, fieldName);
		}
	}
}
