/*
 * Backs a dialog for editing nutrient conditions (a minimum and maximum per nutrient) for one
 * query definition type. The caller loads an existing value through LoadNutrientConditionsValue
 * and reads the edited one back through GetNutrientConditionsValue; both convert between
 * conditions and grid rows with shared functions. OnInitialized builds the folder navigation,
 * operator form, filter dropdown, selection table lookup and grid in a fixed order. The grid's
 * fixed filter is rebuilt from three shared pieces whenever one of them changes: the folder
 * filter, the view choice and the selected nutrient value types. The chosen nutrient selection
 * table supplies the sequencer that orders the grid rows.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using DialogLogicalOperator = Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.DialogLogicalOperator;
using NutrientRequirement = Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums.NutrientRequirement;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs
{
	public class QueryDefinitionSetNutrientConditionsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// Set once in the constructor; decides whether the selection table lookup also offers the
		/// user's own private tables when permissions are restricted.
		/// </summary>
		private readonly bool _addOwnNutrients;
		private readonly NorrorelUserSettingKey _nutrientConditionsGridUserSettingKey;
		/// <summary>
		/// Controls whether the Requirement column starts visible; the column exists only for
		/// non-ration query types.
		/// </summary>
		private bool _showRequirementsColumn;
		/// <summary>
		/// Backing list for NutrientConditionsRows; the grid reads it lazily through DynamicItems,
		/// so replacing the list is enough to change what it shows.
		/// </summary>
		private List<NutrientConditionsRow> nutrientConditionsRows = new();
		private readonly BestmixQueryDefinitionType _queryDefinitionType;
		private ApplicationSettings _applicationSettings;

		public NorrorelGridContext<NutrientConditionsRow>? NutrientConditionsContext
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsContext));
			}
		}

		public List<NutrientConditionsRow> NutrientConditionsRows
		{
			get => nutrientConditionsRows;
			set
			{
				if (Equals(nutrientConditionsRows, value)) return;
				nutrientConditionsRows = value;
				OnPropertyChanged(nameof(NutrientConditionsRows));
			}
		}

		public NorrorelSequencer<NutrientConditionsRow, int>? NutrientConditionsContextSequencer
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsContextSequencer));
			}
		}

		public FolderNavigationViewModel<ListNutrient>? NutrientFolderNavigation
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientFolderNavigation));
			}
		}

		public IList<ListNutrient>? Nutrients
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(Nutrients));
			}
		}

		public string SelectedOperatorName
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal)) return;
				field = value;
				OnPropertyChanged(nameof(SelectedOperatorName));
			}
		}

		public List<DialogLogicalOperator> OperatorValues { get; }

		public NorrorelFormContext<QueryDefinitionSetNutrientConditionsDialogViewModel>? LogicalOperatorFormContext
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(LogicalOperatorFormContext));
			}
		}

		public INorrorelFormContext? NutrientSelectionTableFormContext
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
			}
		}

		public ListNutrientSelectionTable? NutrientSelectionTable
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientSelectionTable));
			}
		}

		public NorrorelMenuItemCollection? NutrientConditionsButtons
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsButtons));
			}
		}

		public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_NutrientConditions;

		public override NorrorelImage Image => BestmixImage.Nutrient;

		public string NutrientConditionsViewName
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsViewName));
			}
		} = NorrorelEnum.GetByName<BestmixNutrientConditionsViewFilter>(BestmixNutrientConditionsViewFilter.All.Name)!.Name;

		public List<BestmixFormulaNutrientValueType> SelectedNutrientTypeValues
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(SelectedNutrientTypeValues));
			}
		} = [];

		private List<BestmixFormulaNutrientValueType> NutrientTypeValues => BestmixFormulaNutrientValueType.GetAll();

		/// <summary>
		/// Used as a key in the dropdown's SelectedFilterValues; the edit handler looks the entry
		/// up with this same instance.
		/// </summary>
		public NorrorelEnum? NutrientConditionsViewNameToken
		{
			get;
			private set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsViewNameToken));
			}
		}

		public NorrorelEnum? NutrientTypeToken
		{
			get;
			private set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientTypeToken));
			}
		}

		public NorrorelFilterDropdownContext? NutrientConditionsFilterDropdownContext
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsFilterDropdownContext));
			}
		}

		/// <summary>
		/// The combined view and value type filter; it is kept apart so a folder change can be
		/// joined with it without rebuilding it.
		/// </summary>
		private NorrorelFilter<NutrientConditionsRow>? NutrientConditionsFilter
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(NutrientConditionsFilter));
			}
		}

		/// <summary>
		/// Folder part of the grid's fixed filter, replaced on every folder change.
		/// </summary>
		private NorrorelFilter<NutrientConditionsRow>? FolderFilter
		{
			get;
			set
			{
				if (Equals(field, value)) return;
				field = value;
				OnPropertyChanged(nameof(FolderFilter));
			}
		}

		public QueryDefinitionSetNutrientConditionsDialogViewModel(
			Func<bool> isQueryDefinitionPrivate,
			bool showRequirementsColumn,
			BestmixQueryDefinitionType queryDefinitionType,
			NorrorelUserSettingKey nutrientConditionsGridUserSettingKey,
			NorrorelUserSettingKey nutrientConditionsWindowUserSettingKey)
		{
			var queryDefinitionTypeIsPrivate = BestmixQueryDefinitionType.GetAllPossiblePrivateQueryTypes().Contains(queryDefinitionType);
			// True for any non-private query type, and for a private type only when the query
			// itself is private; e.g. a private type with isQueryDefinitionPrivate returning false
			// gives false.
			_addOwnNutrients = isQueryDefinitionPrivate() && queryDefinitionTypeIsPrivate || !queryDefinitionTypeIsPrivate;
			_showRequirementsColumn = showRequirementsColumn;
			_queryDefinitionType = queryDefinitionType;
			_nutrientConditionsGridUserSettingKey = nutrientConditionsGridUserSettingKey;
			_applicationSettings = new ApplicationSettings(ClientContext);
			OperatorValues = NorrorelEnum.GetAll<DialogLogicalOperator>().ToList();
			UseModernStyle = false;
			// Window size and position settings are read from the key the caller passes in.
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(nutrientConditionsWindowUserSettingKey);

			var workingDataSet = new WorkingDataSet(ClientContext);
			// Preselects the nutrient selection table of the working data set, if it has one, so
			// ApplyNutrientSelectionTable can sequence by it during initialization.
			if (workingDataSet.NutrientSelectionTableId != null)
				NutrientSelectionTable = workingDataSet.NutrientSelectionTable;
		}

		public override async Task OnInitialized()
		{
			// The stored type selection lives under a layout key shared by every instance of this
			// dialog, not under the grid's own setting key.
			var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.LayoutComponent_Edit_Conditions_NutrientType);
			var userSetting = UserSettingsService.Data.GetValueForKey(userSettingKey?.Name);

			// With no stored value, the type selection falls back to all types allowed for the
			// query type and the user's permissions.
			if (string.IsNullOrWhiteSpace(userSetting))
				SelectedNutrientTypeValues = FormulaNutrientConstraintHelper.GetQueryDefinitionTypes(Permissions, _queryDefinitionType);
			else
			{
				// The setting holds a JSON array of type names, written by
				// OnNutrientTypeFilterEdited, which is turned back into type objects by name.
				var userSettingValues = userSetting.FromJson<List<string>>();
				SelectedNutrientTypeValues = userSettingValues.Select(BestmixFormulaNutrientValueType.GetByName).ToList()!;
			}

			// Order matters: the type selection must be set before the filter context copies it,
			// and the grid context must exist before the filter is applied, because
			// ApplyNutrientViewAndNutrientTypeFilter does nothing while the context is null.
			await CreateNutrientFolderNavigation();
			CreateLogicalOperatorFromContext();
			await CreateNutrientConditionsButtons();
			await CreateNutrientSelectionTableContext();
			await ApplyNutrientSelectionTable();
			CreateNutrientConditionsContext();

			ApplyNutrientViewAndNutrientTypeFilter();
			await base.OnInitialized();
		}

		public async Task LoadNutrientConditionsValue(AnalysisValueViewModel value)
		{
			// Without an incoming value, or without an operator in it, the logical operator falls
			// back to Or.
			SelectedOperatorName = value?.SelectedOperatorName ?? NorrorelEnum.GetByName<DialogLogicalOperator>(DialogLogicalOperator.Or.Name)!.Name;
			// A shared function expands the stored conditions into grid rows; a null value sends
			// an empty condition list.
			NutrientConditionsRows = (await ExecuteSharedFunction<QueryDefinition>(SharedFunction.CalculateNutrientConditionsRows,
				new(), new FunctionArgument().WithJsonObject(value?.NutrientConditions ?? []))).Result.Json.FromJson<List<NutrientConditionsRow>>();
		}

		public async Task<AnalysisValueViewModel> GetNutrientConditionsValue()
		{
			// Only rows that have conditions are sent back, and the shared function turns them
			// into conditions again, paired with the chosen operator.
			var conditions = (await ExecuteSharedFunction<QueryDefinition>(SharedFunction.CalculateBackNutrientConditionsRows, new(),
				new FunctionArgument().WithJsonObject(GetNutrientConditionsRowsWithFilledConditions()))).Result.Json.FromJson<List<NutrientCondition>>();
			return new(SelectedOperatorName, conditions);
		}

		private async Task CreateNutrientFolderNavigation()
		{
			Nutrients = await ApiClient.GetListObjects<ListNutrient>();
			NutrientFolderNavigation = new(Nutrients, NutrientFolderChanged);
		}

		/// <summary>
		/// Folder changes take effect only once the grid context exists; before that the call does
		/// nothing.
		/// </summary>
		private void NutrientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
		{
			if (NutrientConditionsContext != null)
			{
				// A real folder filters rows on that folder's id; no folder, or the folder with
				// HierarchicalId -1, filters on all folder ids passed in.
				FolderFilter = folder != null && folder.HierarchicalId != -1 ? new(x => x.Nutrient.FolderId, folder.Id) : new(x => x.Nutrient.FolderId, allFoldersIds);
				// Rejoins the folder filter with the current view and type filter, so neither
				// change drops the other.
				NutrientConditionsContext.FixedFilter = new(NorrorelBooleanOperator.And, FolderFilter, NutrientConditionsFilter);
			}
		}

		private void CreateLogicalOperatorFromContext()
		{
			var fromFormContext = new NorrorelFormContext<QueryDefinitionSetNutrientConditionsDialogViewModel>();
			// The dropdown offers every DialogLogicalOperator and writes the choice back through
			// LogicalOperatorChanged.
			fromFormContext.AddFieldEnumLookup(BestmixToken.UILabel_LogicalOperator, x => x.SelectedOperatorName,
				OperatorValues, LogicalOperatorChanged, DisplayWidth._1to5);
			// The form reads and binds its field values on this view model itself.
			fromFormContext.DynamicEntity = () => this;
			LogicalOperatorFormContext = fromFormContext;
		}

		private Task LogicalOperatorChanged(string logicalOperatorName)
		{
			SelectedOperatorName = logicalOperatorName;
			return Task.CompletedTask;
		}

		private async Task CreateNutrientConditionsButtons()
		{
			// The filter dropdown context must exist before the button that wraps it is built.
			await CreateNutrientConditionsFilterContext();

			var filterButton = new NorrorelMenuFilterButton(NutrientConditionsFilterDropdownContext!);
			// FilterEdited is called on the new button's context here and again after each handler
			// below changes SelectedFilterValues.
			filterButton.Filtercontext.FilterEdited();
			NutrientConditionsButtons = [filterButton];
		}

		private Task CreateNutrientConditionsFilterContext()
		{
			var nutrientConditionsFilterContext = new NorrorelFilterDropdownContext();
			// View filter with one of the BestmixNutrientConditionsViewFilter values, starting
			// from the current NutrientConditionsViewName.
			nutrientConditionsFilterContext.AddEnumFilterCheckFieldsOr(BestmixNutrientConditionsViewFilter.GetAll(),
				BestmixNutrientConditionsViewFilter.GetByName(NutrientConditionsViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
				OnNutrientViewFilterEdited);

			// Types allowed by permissions and query type form the choices and the defaults; the
			// current selection is passed as a new list, so the dropdown does not share
			// SelectedNutrientTypeValues.
			var fixedNutrientTypeFilters = FormulaNutrientConstraintHelper.GetQueryDefinitionTypes(Permissions, _queryDefinitionType);
			nutrientConditionsFilterContext.AddEnumFilterCheckFieldsAnd(fixedNutrientTypeFilters, new(SelectedNutrientTypeValues),
				BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterEdited);

			// Defaults are the All view plus every allowed type, the state the dropdown resets to.
			nutrientConditionsFilterContext.DefaultFilterValues.Add(BestmixNutrientConditionsViewFilter.All);
			nutrientConditionsFilterContext.DefaultFilterValues.AddRange(fixedNutrientTypeFilters);
			NutrientConditionsViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
			NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;

			// One selected value list per filter group, keyed by the two tokens stored just above;
			// the handlers below clear and refill these lists.
			nutrientConditionsFilterContext.SelectedFilterValues.Add(NutrientConditionsViewNameToken, []);
			nutrientConditionsFilterContext.SelectedFilterValues.Add(NutrientTypeToken, []);
			nutrientConditionsFilterContext.SelectedFilterValues[NutrientConditionsViewNameToken].Add(NutrientConditionsViewName);
			nutrientConditionsFilterContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

			NutrientConditionsFilterDropdownContext = nutrientConditionsFilterContext;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs when the user picks a view; the filter is applied first, then the dropdown's
		/// selected view is replaced by the new name.
		/// </summary>
		private Task OnNutrientViewFilterEdited(FilterArgs arg)
		{
			NutrientConditionsViewName = arg.FilterFieldName;
			ApplyNutrientViewAndNutrientTypeFilter();

			NutrientConditionsFilterDropdownContext!.SelectedFilterValues[NutrientConditionsViewNameToken].Clear();
			NutrientConditionsFilterDropdownContext!.SelectedFilterValues[NutrientConditionsViewNameToken].Add(NutrientConditionsViewName);

			NutrientConditionsButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			return Task.CompletedTask;
		}

		private Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
		{
			// Clears the current list in place and refills it from the checked entries before the
			// filter is rebuilt.
			SelectedNutrientTypeValues.Clear();
			arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixFormulaNutrientValueType.GetByName(x.FilterFieldName)!));
			ApplyNutrientViewAndNutrientTypeFilter();

			NutrientConditionsFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken].Clear();
			// The list is then replaced with a new one built from the same entries, or an empty
			// list when nothing is checked.
			SelectedNutrientTypeValues = arg.Any() ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)!).ToList() : [];
			var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.LayoutComponent_Edit_Conditions_NutrientType);
			// Saves the selection as a JSON array of names under the shared layout key, which
			// OnInitialized reads on the next opening.
			UserSettingsService.Data.SetValueForKey(userSettingKey.Name, SelectedNutrientTypeValues == null ? "" : SelectedNutrientTypeValues.Select(x => x.Name).ToJson());
			// With nothing checked, the dropdown shows all ingredient types as selected; otherwise
			// the checked names are used.
			NutrientConditionsFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.IsNullOrEmpty()
				? FormulaNutrientConstraintHelper.GetIngredientTypes().Select(x => x.Name) : SelectedNutrientTypeValues.Select(x => x.Name));
			NutrientConditionsFilterDropdownContext!.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

			NutrientConditionsButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds the view and type filter and joins it with FolderFilter; does nothing before the
		/// grid context exists.
		/// </summary>
		private void ApplyNutrientViewAndNutrientTypeFilter()
		{
			if (NutrientConditionsContext != null)
			{
				var nutrientViewTypeFilter = new NorrorelFilter<NutrientConditionsRow>();

				// The WithConditions view keeps rows with a minimum or a maximum; any other view
				// leaves this part empty.
				if (NutrientConditionsViewName == BestmixNutrientConditionsViewFilter.WithConditions.Name)
				{
					nutrientViewTypeFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMinimum, NorrorelFilterOperator.IsNotNull, true);
					nutrientViewTypeFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximum, NorrorelFilterOperator.IsNotNull, true);
				}

				var nutrientsForProductTypeFilter = new NorrorelFilter<NutrientConditionsRow>();

				// Each selected type is OR'd in. Example: view WithConditions and types A and B
				// give (Minimum not null or Maximum not null) and (type A or type B), then joined
				// with the folder filter.
				if (!SelectedNutrientTypeValues.IsNullOrEmpty())
				{
					foreach (var nutrientValueType in SelectedNutrientTypeValues)
					{
						nutrientsForProductTypeFilter.AddFilterField(NorrorelBooleanOperator.Or,
							x => x.NutrientValueTypeName, NorrorelFilterOperator.Equal, nutrientValueType.Name);
					}
				}

				NutrientConditionsFilter = new NorrorelFilter<NutrientConditionsRow>(NorrorelBooleanOperator.And,
					nutrientViewTypeFilter, nutrientsForProductTypeFilter);
				NutrientConditionsContext.FixedFilter = new(NorrorelBooleanOperator.And, FolderFilter, NutrientConditionsFilter);
			}
		}

		private async Task CreateNutrientSelectionTableContext()
		{
			NutrientSelectionTableFormContext = new NorrorelFormContext<QueryDefinitionSetNutrientConditionsDialogViewModel>(this);
			// Only tables the user can read are fetched for the lookup.
			var apiFilter = new ApiFilter { { nameof(ISecurityItem.HasReadPermission), true.ToString() } };
			var nutrientGridContext = GridContextBuilder.CreateLookupEditContext(await ApiClient.GetListObjects<ListNutrientSelectionTable>(apiFilter));
			// Set as a delegate, so the visibility filter is built when the lookup asks for it
			// rather than here.
			nutrientGridContext.DynamicFixedFilter = () => GetNutrientSelectionTableFilter();

			((NorrorelFormContext<QueryDefinitionSetNutrientConditionsDialogViewModel>)NutrientSelectionTableFormContext).AddFieldLookupedit(NorrorelTranslateToken.Empty,
				x => x.NutrientSelectionTable, nutrientGridContext, DisplayWidth._1to5, SelectNutrientSelectionTable).WithWatermarkToken(BestmixToken.Field_NutrientSelectionTable);
			((NorrorelFormContext<QueryDefinitionSetNutrientConditionsDialogViewModel>)NutrientSelectionTableFormContext).ShowLabels = false;
		}

		/// <summary>
		/// Users with both full data and full function permission get an empty filter; otherwise
		/// public tables are shown, plus their own private ones when _addOwnNutrients is set.
		/// </summary>
		private NorrorelFilter<NutrientSelectionTable>? GetNutrientSelectionTableFilter()
		{
			var nutrientSelectionTablesFilter = new NorrorelFilter<NutrientSelectionTable>();

			// Determine which ones the user may see
			if (!Permissions.HasFullDataPermission || !Permissions.HasFullFunctionPermission)
			{
				AddSeePublicNutrientSelectionTablesFilter(nutrientSelectionTablesFilter);

				if (_addOwnNutrients)
					AddSeeOwnPrivateNutrientSelectionTablesFilter(nutrientSelectionTablesFilter);
			}

			return nutrientSelectionTablesFilter;
		}

		private void AddSeeOwnPrivateNutrientSelectionTablesFilter(NorrorelFilter<NutrientSelectionTable> nutrientSelectionTablesFilter)
		{
			// While impersonating, LoggedInAsUserId is matched instead of LoggedInUserId.
			var userId = ClientContext.Session.IsRunningInImpersonationMode ? ClientContext.Session.LoggedInAsUserId : ClientContext.Session.LoggedInUserId;
			// OR'd with the public filter, so a table passes if it is public or belongs to this
			// user.
			nutrientSelectionTablesFilter!.AddFilterField(NorrorelBooleanOperator.Or, x => x.UserId, NorrorelFilterOperator.Equal, userId);
		}

		private void AddSeePublicNutrientSelectionTablesFilter(NorrorelFilter<NutrientSelectionTable> nutrientSelectionTablesFilter)
		{
			nutrientSelectionTablesFilter!.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsPublic, NorrorelFilterOperator.Equal, true);
		}

		/// <summary>
		/// Runs when a table is picked in the lookup; user sorting is cleared so the row order from
		/// the new table's sequencer shows.
		/// </summary>
		private Task SelectNutrientSelectionTable(ListNutrientSelectionTable? nutrientSelectionTable)
		{
			NutrientSelectionTable = nutrientSelectionTable;
			NutrientConditionsContext?.ClearUserSorting?.Invoke();
			return ApplyNutrientSelectionTable();
		}

		/// <summary>
		/// Builds the sequencer that orders grid rows by SequenceId.
		/// </summary>
		private async Task ApplyNutrientSelectionTable()
		{
			// Sequence ids of rows that have conditions are passed to the table lookup below.
			var nutrientsWithConditionsSequence = GetNutrientConditionsRowsWithFilledConditions().Select(nc => nc.SequenceId);
			IList<int> selectedNutrientSequenceIds;

			// No chosen table means every sequenced nutrient is used.
			if (NutrientSelectionTable == null)
				selectedNutrientSequenceIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(false);
			else
			{
				// The full table is loaded by the id of the chosen list object, and its selection
				// values give the id order for animal type -1.
				var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id, false);
				selectedNutrientSequenceIds = nutrientSelectionTable.NutrientSelectionValues?
					.GetNutrientSequenceForAnimalTypeWithType(-1, nutrientsWithConditionsSequence);
			}

			// The grid reads this through DynamicSequencer, so assigning a new sequencer is enough
			// for the grid to use the new order.
			NutrientConditionsContextSequencer = new(c => c.SequenceId, selectedNutrientSequenceIds);
		}

		/// <summary>
		/// Rows whose HasConditions is false are left out; this feeds both the sequencing and the
		/// value handed back to the caller.
		/// </summary>
		private IEnumerable<NutrientConditionsRow> GetNutrientConditionsRowsWithFilledConditions()
		{
			return NutrientConditionsRows.Where(x => x.HasConditions);
		}

		private void CreateNutrientConditionsContext()
		{
			// Recreates the folder navigation on the already loaded nutrients, again calling
			// NutrientFolderChanged on folder changes.
			NutrientFolderNavigation = new(Nutrients, NutrientFolderChanged);
			var nutrientConditionsContext = new NorrorelGridContext<NutrientConditionsRow>();
			nutrientConditionsContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
			nutrientConditionsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
			// The extended description column is defined but hidden at first.
			nutrientConditionsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
			nutrientConditionsContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
			nutrientConditionsContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
			nutrientConditionsContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueType.DisplayValue);

			// Requirement choices depend on the query type: product gets all, compliance and
			// ration their own sets, any other type the recipe and ingredient set.
			var queryDefinitionTypeRequirements =
				_queryDefinitionType == BestmixQueryDefinitionType.ProductQueryDefinition
					? NutrientRequirement.GetAll()
					: _queryDefinitionType == BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition
						? NutrientRequirement.GetAllForCompliance()
						: _queryDefinitionType == BestmixQueryDefinitionType.RationQueryDefinition
							? NutrientRequirement.GetAllForRation()
							: NutrientRequirement.GetAllForRecipeAndIngredient();
			
			// Without the premix application setting, requirements from the end product set are
			// removed from the choices.
			if (!_applicationSettings.UsePremix)
			{
				queryDefinitionTypeRequirements = queryDefinitionTypeRequirements
					.Except(NutrientRequirement.GetAllOnEndProduct())
					.ToList();
			}

			// Ration query definitions have no Requirement column; for the others it accepts null,
			// and its visibility comes from the constructor argument.
			if (_queryDefinitionType != BestmixQueryDefinitionType.RationQueryDefinition)
			{
				nutrientConditionsContext.AddFieldEnumLookup(BestmixToken.Field_Requirement, row => row.Requirement,
						queryDefinitionTypeRequirements, null, false)
					.WithAllowNullInput(true)
					.WithIsVisible(_showRequirementsColumn);
			}
			
			// Minimum and maximum are editable numeric fields whose decimals follow each row's
			// display formatter.
			nutrientConditionsContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
			nutrientConditionsContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
			// Delegates, so the grid always sees the current row list and sequencer even after
			// those properties are replaced.
			nutrientConditionsContext.DynamicItems = () => NutrientConditionsRows;
			nutrientConditionsContext.DynamicSequencer = () => NutrientConditionsContextSequencer;
			nutrientConditionsContext.HideEntitiesBlockedBySecurity = true;
			// Grid layout is stored under the key passed to the constructor.
			nutrientConditionsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_nutrientConditionsGridUserSettingKey);
			NutrientConditionsContext = nutrientConditionsContext;
		}

		/// <summary>
		/// Maps a key to the key of the same name in the LayoutComponent category; a null name
		/// gives an empty name.
		/// </summary>
		public static NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
		{
			return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.LayoutComponent, userSettingKey.Name ?? "");
		}
	}
}
