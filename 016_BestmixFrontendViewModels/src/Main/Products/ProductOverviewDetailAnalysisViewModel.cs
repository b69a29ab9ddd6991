/*
 * Backs a product's analysis panel. It loads the product's nutrient analysis from the API,
 * converts each value into the user's unit system and adds empty rows for nutrients that have no
 * data. It then shows the rows in a grid, ordered by a nutrient selection table and filtered by
 * nutrient value type. BuildAnalysisGridContext has to run before RefreshDetailPanel, because
 * refreshing, sequencing, selecting and filtering all write to AnalysisGridContext and
 * AnalysisButtons. RefreshDetailPanel records the product's animal type, which sequencing needs.
 * Later changes to the selection table or the type filter re-sequence or re-filter only the rows
 * already loaded, and both choices are stored in user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
	/// <summary>
	/// Holds the analysis rows, the selection table choice, the remembered selected nutrient and
	/// the type filter for one product detail panel.
	/// </summary>
	public class
		ProductOverviewDetailAnalysisViewModel : ViewModelBase, IHasNutrientSelectionTable
	{
		/// <summary>
		/// Working data set; only its UnitSystemId is used, stamped on every row so values and
		/// units display in the user's unit system.
		/// </summary>
		private readonly WorkingDataSet _wds;

		/// <summary>
		/// Setting key that stores the chosen nutrient selection table id as a string. The helper
		/// reads it on build, and NotifyChangedNutrientSelectionTable writes it.
		/// </summary>
		private readonly NorrorelUserSettingKey _analysisNstKey;

		/// <summary>
		/// Setting key that stores the checked value types as a JSON list of names. The constructor
		/// reads it, and OnNutrientTypeFilterFieldsEdited writes it.
		/// </summary>
		private readonly NorrorelUserSettingKey _analysisTypeFilterSettingKey;

		/// <summary>
		/// Animal type of the last product whose analysis loaded. It stays null until the first
		/// successful refresh, and ApplyNutrientSelectionTable does nothing while it is null.
		/// </summary>
		private int? _productAnimalTypeId = null;

		private NorrorelObservableCollection<ProductOverviewAnalysisRow> _analysis =
			new NorrorelObservableCollection<ProductOverviewAnalysisRow>();

		/// <summary>
		/// The same collection instance is kept and refilled in place by RefreshDetailPanel, and
		/// the grid reads it through its DynamicItems delegate.
		/// </summary>
		public NorrorelObservableCollection<ProductOverviewAnalysisRow> Analysis
		{
			get { return _analysis; }
			private set
			{
				if (Equals(_analysis, value))
				{
					return;
				}

				_analysis = value;
				OnPropertyChanged(nameof(Analysis));
			}
		}

		private NorrorelGridContext<ProductOverviewAnalysisRow> _analysisGridContext;

		public NorrorelGridContext<ProductOverviewAnalysisRow> AnalysisGridContext
		{
			get { return _analysisGridContext; }
			set
			{
				if (Equals(_analysisGridContext, value))
				{
					return;
				}

				_analysisGridContext = value;
				OnPropertyChanged(nameof(AnalysisGridContext));
			}
		}

		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

		private INorrorelFormContext _nutrientSelectionTableFormContext;

		public INorrorelFormContext NutrientSelectionTableFormContext
		{
			get { return _nutrientSelectionTableFormContext; }
			private set
			{
				if (Equals(_nutrientSelectionTableFormContext, value))
				{
					return;
				}

				_nutrientSelectionTableFormContext = value;
				OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
			}
		}

		private NutrientSelectionTableSelectionValueCollection _possibleNutrientSelectionTables;

		private NutrientSelectionTableSelectionValueCollection PossibleNutrientSelectionTables
		{
			get { return _possibleNutrientSelectionTables; }
			set
			{
				if (Equals(_possibleNutrientSelectionTables, value))
				{
					return;
				}

				_possibleNutrientSelectionTables = value;
				OnPropertyChanged(nameof(PossibleNutrientSelectionTables));
			}
		}

		private ListNutrientSelectionTable _nutrientSelectionTable;

		public ListNutrientSelectionTable NutrientSelectionTable
		{
			get { return _nutrientSelectionTable; }
			set
			{
				if (Equals(_nutrientSelectionTable, value))
				{
					return;
				}

				_nutrientSelectionTable = value;
				OnPropertyChanged(nameof(NutrientSelectionTable));
			}
		}

		private bool _mandatoryNST;

		public bool MandatoryNST
		{
			get { return _mandatoryNST; }
			set
			{
				if (_mandatoryNST == value)
				{
					return;
				}

				_mandatoryNST = value;
				OnPropertyChanged(nameof(MandatoryNST));
			}
		}

		/// <summary>
		/// Sequence id of the nutrient to keep selected, where 0 means none. It survives reloads,
		/// so the same nutrient stays selected when it is still in the new sequence.
		/// </summary>
		private int _selectedNutrientSequenceId;

		public int SelectedNutrientSequenceId
		{
			get { return _selectedNutrientSequenceId; }
			private set
			{
				if (_selectedNutrientSequenceId == value)
				{
					return;
				}

				_selectedNutrientSequenceId = value;
				OnPropertyChanged(nameof(SelectedNutrientSequenceId));
			}
		}

		/// <summary>
		/// Nutrient sequence ids in the order the active selection table (or the full sequenced
		/// list) gives; AnalysisContextSequencer is built from it.
		/// </summary>
		private List<int> _nutrientSequence;

		public List<int>
			NutrientSequence
		{
			get { return _nutrientSequence; }
			private set
			{
				if (Equals(_nutrientSequence, value))
				{
					return;
				}

				_nutrientSequence = value;
				OnPropertyChanged(nameof(NutrientSequence));
			}
		}

		private NorrorelSequencer<ProductOverviewAnalysisRow, int> _analysisContextSequencer;

		public NorrorelSequencer<ProductOverviewAnalysisRow, int>
			AnalysisContextSequencer
		{
			get { return _analysisContextSequencer; }
			private set
			{
				if (Equals(_analysisContextSequencer, value))
				{
					return;
				}

				_analysisContextSequencer = value;
				OnPropertyChanged(nameof(AnalysisContextSequencer));
			}
		}

		private NorrorelMenuItemCollection _analysisButtons;

		public NorrorelMenuItemCollection AnalysisButtons
		{
			get { return _analysisButtons; }
			private set
			{
				if (Equals(_analysisButtons, value))
				{
					return;
				}

				_analysisButtons = value;
				OnPropertyChanged(nameof(AnalysisButtons));
			}
		}

		/// <summary>
		/// Message token shown instead of the grid when IsBlocked is true.
		/// </summary>
		public NorrorelTranslateToken BlockedToken => BestmixToken.UILabel_AnalysisNotAvailableBlockedProduct;
		private bool _isBlocked;

		public bool IsBlocked
		{
			get { return _isBlocked; }
			private set
			{
				if (_isBlocked == value)
				{
					return;
				}

				_isBlocked = value;
				OnPropertyChanged(nameof(IsBlocked));
			}
		}

		/// <summary>
		/// Raw JSON read from the type filter setting; null or whitespace means no saved filter.
		/// </summary>
		private string _filterTypesName = null;

		public string FilterTypesName
		{
			get { return _filterTypesName; }
			set
			{
				if (string.Equals(_filterTypesName, value, StringComparison.Ordinal))
				{
					return;
				}

				_filterTypesName = value;
				OnPropertyChanged(nameof(FilterTypesName));
			}
		}

		private NorrorelEnum _filterNutrientValueTypeToken;

		public NorrorelEnum FilterNutrientValueTypeToken
		{
			get { return _filterNutrientValueTypeToken; }
			private set
			{
				if (Equals(_filterNutrientValueTypeToken, value))
				{
					return;
				}

				_filterNutrientValueTypeToken = value;
				OnPropertyChanged(nameof(FilterNutrientValueTypeToken));
			}
		}

		private NorrorelFilterDropdownContext _analysisFilterDropdownContext;

		public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
		{
			get => _analysisFilterDropdownContext;
			private set
			{
				if (Equals(_analysisFilterDropdownContext, value))
				{
					return;
				}

				_analysisFilterDropdownContext = value;
				OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
			}
		}

		/// <summary>
		/// Value types offered in the filter dropdown and used as its defaults: the non-absolute
		/// types minus OnRef.
		/// </summary>
		private List<BestmixFormulaNutrientValueType> _allNutrientValueTypes;

		public List<BestmixFormulaNutrientValueType> AllNutrientValueTypes
		{
			get => _allNutrientValueTypes;
			private set
			{
				if (Equals(_allNutrientValueTypes, value))
				{
					return;
				}

				_allNutrientValueTypes = value;
				OnPropertyChanged(nameof(AllNutrientValueTypes));
			}
		}

		/// <summary>
		/// Currently checked value types; ApplyAnalysisFilters turns them into the grid's fixed
		/// filter, and an empty list removes the type conditions.
		/// </summary>
		private List<BestmixFormulaNutrientValueType> _filterNutrientValueTypes;

		public List<BestmixFormulaNutrientValueType> FilterNutrientValueTypes
		{
			get => _filterNutrientValueTypes;
			private set
			{
				if (Equals(_filterNutrientValueTypes, value))
				{
					return;
				}

				_filterNutrientValueTypes = value;
				OnPropertyChanged(nameof(FilterNutrientValueTypes));
			}
		}

		/// <summary>
		/// Reads the saved filter and loads the selectable tables and value types; grid and
		/// dropdown are built later in BuildAnalysisGridContext.
		/// </summary>
		public ProductOverviewDetailAnalysisViewModel()
		{
			_wds = new WorkingDataSet(ClientContext);
			_analysisNstKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Product,
				UserSettingKey.UserSettingsProduct_OverviewDetail_AnalysisNutrientSelectionTable.Name ?? "");
			_analysisTypeFilterSettingKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Product,
				UserSettingKey.UserSettingsProduct_OverviewDetail_AnalysisTypeFilter.Name ?? "");
			FilterTypesName = UserSettingsService.Data.GetValueForKey(_analysisTypeFilterSettingKey.Name);
			MandatoryNST = false;
			PossibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables();
			AllNutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(false);
			// OnRef is dropped so it can neither be offered nor match a row through the filter.
			AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
			// With no saved filter every offered type is checked; otherwise each stored name is
			// mapped back, so a stored ["OnDM"] yields a one-element list.
			FilterNutrientValueTypes = string.IsNullOrWhiteSpace(FilterTypesName)
				? AllNutrientValueTypes
				: FilterTypesName.FromJson<List<string>>()
					.Select(x => BestmixFormulaNutrientValueType.GetByName(x))
					.ToList();
		}

		/// <summary>
		/// Sets up the selection table form, the grid (first call only) and the filter button; call
		/// it before RefreshDetailPanel.
		/// </summary>
		public async Task BuildAnalysisGridContext()
		{
			// Restores the table from the saved setting first so the form context created next
			// shows that choice.
			await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this,
				PossibleNutrientSelectionTables,
				_analysisNstKey);
			NutrientSelectionTableFormContext =
				await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this,
					PossibleNutrientSelectionTables, NotifyChangedNutrientSelectionTable, false);
			// Created once, so later calls keep the grid's columns, user settings and delegates
			// while the form and filter parts below are rebuilt.
			if (AnalysisGridContext == null)
			{
				AnalysisGridContext = CreateGridContext();
				// Delegates read the properties on each use, so replacing AnalysisContextSequencer
				// or refilling Analysis shows without touching the grid context again.
				AnalysisGridContext.DynamicItems = () => Analysis;
				AnalysisGridContext.DynamicSequencer = () => AnalysisContextSequencer;
				AnalysisGridContext.HideEntitiesBlockedBySecurity = true;
				AnalysisGridContext.SelectedItemChanged = SelectedNutrientChanged;
			}

			// Rebuilt from the current FilterNutrientValueTypes on every call, and the menu holds
			// just this one filter button.
			AnalysisFilterDropdownContext = CreateAnalysisFilterContext();
			var analysisButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
			analysisButton.Filtercontext.FilterEdited(); //required for correctly building the description
			AnalysisButtons = new NorrorelMenuItemCollection()
			{
				analysisButton,
			};
		}

		/// <summary>
		/// Loads and shows the analysis for the given product, then applies sequencing, selection
		/// and the type filter in that order.
		/// </summary>
		public async Task RefreshDetailPanel(ListProduct listProduct)
		{
			// A blocked recipe without the ignore-blocked permission returns early, leaving the
			// previously loaded rows in Analysis unchanged.
			IsBlocked = listProduct.BlockedRecipe && !Permissions.HasFunctionPermission(
				BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);
			if (IsBlocked)
			{
				return;
			}

			var nutrientConverter =
				await UnitConverterFactory.BuildUnitNutrientConverter(new
					BestmixSharedBusinessServices(SharedBusinessServices));
			// A null result leaves Analysis, the animal type and the filter as they were.
			var result = await ExecuteFunction(ApiFunction.GetProductAnalysis,
				new Product(), new FunctionArgument { Int = listProduct?.Id });

			if (result != null)
			{
				// The JSON may deserialize to null; the loop then runs over an empty list and
				// padding is skipped, leaving Analysis empty.
				var rows = result.Result.Json
					.FromJson<List<ProductOverviewAnalysisAndNutrientConstraintDto>>();
				Analysis.Clear();
				List<ProductOverviewAnalysisRow> analysisRows =
					new List<ProductOverviewAnalysisRow>();
				// Each DTO becomes one row; value, target, bounds and limits are all converted
				// from base values to the unit system's weight base for that nutrient.
				foreach (var item in rows ?? new List<ProductOverviewAnalysisAndNutrientConstraintDto>())
				{
					var analysisRow = new ProductOverviewAnalysisRow
					{
						NutrientId = item.NutrientId,
						NutrientValueType = BestmixFormulaNutrientValueType.GetByName(item.ConstraintTypeName),
						Value = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(item.Value, item.NutrientId,
							true),
						Target = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(item.Target,
							item.NutrientId, true),
						Minimum = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(item.Minimum,
							item.NutrientId, true),
						Maximum = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(item.Maximum,
							item.NutrientId, true),
						LowerLimit = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(
							item.LowerLimit, item.NutrientId, true),
						UpperLimit = nutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(
							item.UpperLimit, item.NutrientId,
							true),
						UnitSystemId = _wds.UnitSystemId,
					};
					// Decimals come from the row's own formatter, so each nutrient displays with
					// its weight-base precision.
					analysisRow.NumberOfDecimals = analysisRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
					analysisRows.Add(analysisRow);
				}

				// Pads the grid so every cached nutrient appears even without analysis data.
				if (rows != null)
				{
					// A nutrient counts as having data if any row exists for it. With rows for ids
					// 3 and 5 and cached nutrients 3, 5 and 7, nutrient 7 alone gets two empty
					// rows, OnProduct and OnDM.
					var nutrientIdsWithData = analysisRows.Select(x => x.NutrientId).ToHashSet();
					var nutrients = await ApiClient.ListObjectCache.GetList<ListNutrient>();
					var nutrientsWithoutValue = nutrients.Where(x => !nutrientIdsWithData.Contains(x.Id))
						.ToHashSet();
					foreach (var item in nutrientsWithoutValue)
					{
						var analysisRow = GetProductOverviewAnalysisRow(item.Id, BestmixFormulaNutrientValueType.OnProduct);
						analysisRows.Add(analysisRow);
						analysisRow = GetProductOverviewAnalysisRow(item.Id, BestmixFormulaNutrientValueType.OnDM);
						analysisRows.Add(analysisRow);
					}
				}
				// Sorted by nutrient code; rows sharing a code keep their insertion order because
				// OrderBy is stable.
				analysisRows = analysisRows.OrderBy(x => x.Nutrient.Code)
					.ToList();
				Analysis.AddRange(analysisRows);

				// Stored before sequencing because ApplyNutrientSelectionTable needs it to build
				// the sequence.
				_productAnimalTypeId = listProduct.AnimalTypeId;
				await ApplyNutrientSelectionTable();

				// Applied last so the new rows are filtered by the current type selection.
				ApplyAnalysisFilters();
			}
		}

		/// <summary>
		/// Builds a padding row with only nutrient, type and unit system set, leaving all numeric
		/// values unassigned.
		/// </summary>
		private ProductOverviewAnalysisRow GetProductOverviewAnalysisRow(int nutrienId, BestmixFormulaNutrientValueType nutrientValueType)
		{
			var analysisRow = new ProductOverviewAnalysisRow
			{
				NutrientId = nutrienId,
				NutrientValueType = nutrientValueType,
				UnitSystemId = _wds.UnitSystemId,
			};
			analysisRow.NumberOfDecimals = analysisRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
			return analysisRow;
		}

		/// <summary>
		/// Defines the grid columns and ties the column layout to a persisted user setting.
		/// </summary>
		private NorrorelGridContext<ProductOverviewAnalysisRow> CreateGridContext()
		{
			NorrorelGridContext<ProductOverviewAnalysisRow> analysisGridContext =
				new NorrorelGridContext<ProductOverviewAnalysisRow>();
			analysisGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);

			analysisGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
				x => x.Nutrient.DescriptionOrNoDescription);
			// Extended description column exists but starts hidden.
			analysisGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
					x => x.Nutrient.ExtendedDescriptionText)
				.WithIsVisible(false);
			analysisGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);

			analysisGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueType.DisplayValue);
			// Numeric columns format each cell with that row's NumberOfDecimals instead of a fixed
			// precision.
			analysisGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.Value, false,
				x => x.NumberOfDecimals);
			analysisGridContext.AddFieldNumeric(BestmixToken.Field_Target, x => x.Target, false,
				x => x.NumberOfDecimals);
			analysisGridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.Minimum, false,
				x => x.NumberOfDecimals);
			analysisGridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.Maximum, false,
				x => x.NumberOfDecimals);
			analysisGridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit, false,
				x => x.NumberOfDecimals);

			analysisGridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit, false,
				x => x.NumberOfDecimals);

			analysisGridContext.DragDropMode = NorrorelGridDragDropMode.None;

			NorrorelUserSettingKey userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(
				BestmixUserSettingCategory.Product,
				UserSettingKey.UserSettingsProduct_OverviewDetailAnalysisGrid.Name);
			analysisGridContext.UserSettings =
				UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
			return analysisGridContext;
		}

		/// <summary>
		/// Callback from the selection table form; it compares by Id, so re-picking the same table
		/// or null to null does nothing.
		/// </summary>
		private async Task NotifyChangedNutrientSelectionTable(
			ListNutrientSelectionTable newValue)
		{
			if (NutrientSelectionTable?.Id != newValue?.Id)
			{
				NutrientSelectionTable = newValue;
				// Stores the id as a string, or null when the table is cleared, which
				// ApplyNutrientSelectionSequence then treats as all sequenced nutrients.
				UserSettingsService.Data.SetValueForKey(_analysisNstKey.Name, newValue?.Id.ToString());
				await ApplyNutrientSelectionTable();
			}
		}

		/// <summary>
		/// Sequencing needs loaded rows and a known animal type; before the first successful
		/// refresh a table change only updates the property and setting.
		/// </summary>
		private async Task ApplyNutrientSelectionTable()
		{
			if (Analysis.Any() && _productAnimalTypeId.HasValue)
			{
				await ApplyNutrientSelectionSequence(_productAnimalTypeId.Value);
			}
		}

		/// <summary>
		/// Builds the nutrient order for the grid and makes sure the remembered nutrient is still
		/// valid and selected.
		/// </summary>
		private async Task ApplyNutrientSelectionSequence(int animalTypeId)
		{
			if (NutrientSelectionTable == null)
			{
				// Without a table, every sequenced nutrient is used in the helper's order.
				NutrientSequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds();
			}
			else
			{
				// The full table is fetched by id because its nutrient values are needed to
				// compute the sequence for this animal type.
				var nst = await
					ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
				NutrientSequence =
					nst.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(
						animalTypeId, new List<int>());
			}

			// A new sequencer replaces the old one, ordering rows by their SequenceId according to
			// NutrientSequence.
			AnalysisContextSequencer = new NorrorelSequencer<ProductOverviewAnalysisRow, int>(x => x.SequenceId,
				NutrientSequence);
			// No selection yet, or a selection missing from the new sequence, falls back to the
			// first sequence entry; an empty sequence gives 0, meaning none.
			if (SelectedNutrientSequenceId == 0)
			{
				SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault();
			}
			else
			{
				if (!NutrientSequence.Contains(SelectedNutrientSequenceId))
				{
					SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault();
				}
			}

			EnsureSelectedItem();
		}

		/// <summary>
		/// Pushes the remembered sequence id into the grid as the first row with that id, or null
		/// if no row has it.
		/// </summary>
		private void EnsureSelectedItem()
		{
			if (SelectedNutrientSequenceId != 0)
			{
				AnalysisGridContext.SelectedItem =
					Analysis.FirstOrDefault(x => x.SequenceId == SelectedNutrientSequenceId);
			}
		}

		/// <summary>
		/// A null row is ignored, so clearing the grid's selection keeps the remembered nutrient
		/// for the next reload.
		/// </summary>
		private Task SelectedNutrientChanged(ProductOverviewAnalysisRow row)
		{
			if (row != null)
			{
				SelectedNutrientSequenceId = row.SequenceId;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds a fresh dropdown whose one check-field group lists AllNutrientValueTypes,
		/// pre-checked from FilterNutrientValueTypes.
		/// </summary>
		private NorrorelFilterDropdownContext CreateAnalysisFilterContext()
		{
			NorrorelFilterDropdownContext analysisFilterDropdownContext = new NorrorelFilterDropdownContext();
			analysisFilterDropdownContext.AddEnumFilterCheckFieldsAnd(AllNutrientValueTypes,
					FilterNutrientValueTypes.ToHashSet(),
					BestmixToken.UiLabel_AnalysisFilter,
					OnNutrientTypeFilterFieldsEdited);
			// Defaults to every offered type, so resetting the dropdown checks them all.
			analysisFilterDropdownContext.DefaultFilterValues.AddRange(AllNutrientValueTypes);
			FilterNutrientValueTypeToken = BestmixToken.UiLabel_AnalysisFilter;
			// Checked names are kept under the filter label token, and
			// OnNutrientTypeFilterFieldsEdited refills this same set later.
			analysisFilterDropdownContext.SelectedFilterValues.Add(FilterNutrientValueTypeToken, new HashSet<string>());
			analysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken]
				.AddRange(FilterNutrientValueTypes.Select(x => x.Name));
			return analysisFilterDropdownContext;
		}

		/// <summary>
		/// Called when the user edits the type checkboxes: it updates the list, persists it, syncs
		/// the dropdown and reapplies the grid filter.
		/// </summary>
		private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
		{
			// Each remaining filter field name maps back to a value type; no fields means no types
			// checked.
			FilterNutrientValueTypes = arg.Any()
				? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
				: new List<BestmixFormulaNutrientValueType>();

			// Persisted as a JSON name list, the same format the constructor reads back.
			UserSettingsService.Data.SetValueForKey(_analysisTypeFilterSettingKey.Name,
				FilterNutrientValueTypes.Select(x => x.Name).ToJson(), false);

			// Cleared and refilled so the dropdown's checked set matches exactly what was
			// persisted.
			AnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].Clear();
			AnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken]
				.AddRange(FilterNutrientValueTypes.Select(x => x.Name));
			// Depends on BuildAnalysisGridContext having placed the filter button in
			// AnalysisButtons.
			var analysisFilterButton = AnalysisButtons.OfType<NorrorelMenuFilterButton>().First();
			analysisFilterButton.Filtercontext.FilterEdited(); //required for correctly building the description
			ApplyAnalysisFilters();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Turns the checked value types into the grid's fixed filter, replacing any earlier one.
		/// </summary>
		private void ApplyAnalysisFilters()
		{
			var filter1 = new NorrorelFilter<ProductOverviewAnalysisRow>();
			if (FilterNutrientValueTypes.IsNullOrEmpty())
			{
				// With nothing checked, the type conditions are replaced by a single condition
				// that NutrientId equals 0.
				filter1.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equal, 0);
			}
			else
			{
				// Conditions are ORed, so with OnProduct and OnDM checked a row passes when its
				// type name equals either.
				foreach (var valueType in FilterNutrientValueTypes)
				{
					filter1.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName,
						NorrorelFilterOperator.Equal,
						valueType.Name);
				}
			}

			// The OR group is wrapped as one AND term and set as FixedFilter, so it applies on top
			// of the grid's own filtering.
			var fixedFilter =
				new NorrorelFilter<ProductOverviewAnalysisRow>(NorrorelBooleanOperator.And, filter1);
			AnalysisGridContext.FixedFilter = fixedFilter;
		}
	}
}
