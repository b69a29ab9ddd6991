/*
 * Holds the detail pane for the formula chosen in a multiblend recipe, with three tabs:
 * composition, consolidated composition and analysis. The constructor builds one child view model
 * per tab, and all three share a single detail controller that turns the recipe's values into grid
 * rows. Recipe selection, tab changes and activation all lead to RebuildDetail. RebuildDetail
 * fills only the selected tab, and only when that tab's control reports it is not initialized.
 * While the view is inactive, refreshes are put off through the _refreshFormulaDetail flag and
 * carried out on the next activation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
	public class MultiblendFormulaDetailViewModel : ViewModelBase
	{
		#region constants

		/// <summary>
		/// Tab indices that match the order in which the constructor adds the children to Items.
		/// SelectedDetailTab holds one of them, and RebuildDetail switches on it.
		/// </summary>
		private const int TabComposition = 0;
		private const int TabConsolidatedComposition = 1;
		private const int TabAnalysis = 2;

		#endregion

		#region fields

		private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
		private readonly MultiblendFormulaCompositionControlViewModel _formulaCompositionControl;
		private readonly MultiblendFormulaConsolidatedCompositionControlViewModel _formulaConsolidatedCompositionControl;
		private readonly MultiblendFormulaAnalysisControlViewModel _formulaAnalysisControl;

		/// <summary>
		/// True while a refresh is owed. It starts true, so the first activation with a solution
		/// available loads the detail. OnActivated resets it only after that refresh completes.
		/// </summary>
		private bool _refreshFormulaDetail;

		#endregion

		#region constructors

		/// <summary>
		/// Throws InvalidOperationException when no dry matter nutrient is configured. Swing
		/// columns appear only when the working data set has swing enabled and the project
		/// template's setting applies swing constraints. Swing constraints are shown exactly when
		/// the swing columns are.
		/// </summary>
		public MultiblendFormulaDetailViewModel(RecipeMultiblendViewModelHelper viewModelHelper,
			bool showCompareWithProductionColumns, bool showCompareAnalysisWithProductionColumns, bool showCompareWithPreviousSolutionColumns,
			bool showRootMinMaxColumns, bool rootMinMaxEditable)
		{
			_viewModelHelper = viewModelHelper;
			_refreshFormulaDetail = true;

			var applicationSettings = new ApplicationSettings(ClientContext);
			var workingDataSet = new WorkingDataSet(ClientContext);

			int dryMatterNutrientId = applicationSettings.SystemNutrientDryMatterId ?? throw new InvalidOperationException("Dry matter nutrient not set");
			int? referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

			bool showSwingColumns = workingDataSet.SwingEnabled() && Domain.NorrorelEnums.BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName);
			bool showSwingConstraints = showSwingColumns;
			bool calculateWithSwingConstraints = _viewModelHelper.Entity.CalculateWithSwingConstraints;

			// This one controller is handed to all three children and exposed as DetailController,
			// so every tab builds its rows through the same instance.
			DetailController = new MultiblendFormulaDetailController(this, viewModelHelper, referenceExternalConstraintId);

			// The cast throws InvalidCastException if the helper's template is not a
			// FormulaProjectTemplate.
			var projectTemplate = (FormulaProjectTemplate)_viewModelHelper.ProjectTemplate;

			_formulaCompositionControl = new MultiblendFormulaCompositionControlViewModel(
				DetailController,
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_CompositionGrid),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_CompositionMaterialsFilter),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_CompositionAvailabilityFilter),
				Helpers.TemplateSettingsHelper.GetCompositionGridSettings<FormulaProjectCompositionGridFieldKey>(projectTemplate.TemplateSettings.FormulaCompositionGridSettings),
				showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, showSwingColumns, showSwingConstraints, calculateWithSwingConstraints, showRootMinMaxColumns, rootMinMaxEditable);
			// The consolidated tab reuses the formula composition grid settings and takes no swing
			// flags.
			_formulaConsolidatedCompositionControl = new MultiblendFormulaConsolidatedCompositionControlViewModel(
				DetailController,
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_ConsolidatedCompositionGrid),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_ConsolidatedCompositionMaterialsFilter),
				Helpers.TemplateSettingsHelper.GetCompositionGridSettings<FormulaProjectCompositionGridFieldKey>(projectTemplate.TemplateSettings.FormulaCompositionGridSettings),
				showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, showRootMinMaxColumns, rootMinMaxEditable);
			_formulaAnalysisControl = new MultiblendFormulaAnalysisControlViewModel(
				DetailController, dryMatterNutrientId,
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_AnalysisGrid),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_AnalysisViewFilter),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_Edit_Formulas_AnalysisTypeFilter),
				_viewModelHelper.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Multiblend_AnalysisNutrientSelectionTable),
				Helpers.TemplateSettingsHelper.GetCompositionGridSettings<FormulaProjectAnalysisGridFieldKey>(projectTemplate.TemplateSettings.FormulaAnalysisGridSettings),
				showSwingColumns, showSwingConstraints, calculateWithSwingConstraints,
				showCompareAnalysisWithProductionColumns, showCompareWithPreviousSolutionColumns, showRootMinMaxColumns, rootMinMaxEditable);

			// Items are added in the same order as the tab constants, composition first at index
			// 0.
			Items.Add(_formulaCompositionControl);
			Items.Add(_formulaConsolidatedCompositionControl);
			Items.Add(_formulaAnalysisControl);

			ActiveItem = _formulaCompositionControl;
			FormulaCompositionControl = _formulaCompositionControl;
			FormulaConsolidatedCompositionControl = _formulaConsolidatedCompositionControl;
			FormulaAnalysisControl = _formulaAnalysisControl;

			// The field already defaults to 0, so this assignment to TabComposition raises no
			// change notification.
			SelectedDetailTab = TabComposition;
		}

		#endregion

		#region properties

		private bool _solutionAvailable;

		public bool SolutionAvailable
		{
			get => _solutionAvailable;
			private set
			{
				// Equal values return early, so bindings are notified only on a real change. The
				// other setters follow the same pattern.
				if (_solutionAvailable == value) return;
				_solutionAvailable = value;
				OnPropertyChanged(nameof(SolutionAvailable));
			}
		}

		public IMultiblendFormulaDetailController DetailController { get; }

		public IMultiblendFormulaCompositionControlViewModel FormulaCompositionControl { get; }

		public IMultiblendFormulaConsolidatedCompositionControlViewModel FormulaConsolidatedCompositionControl { get; }

		public IMultiblendFormulaAnalysisControlViewModel FormulaAnalysisControl { get; }

		private int _selectedDimensionId;
		public int SelectedDimensionId
		{
			get => _selectedDimensionId;
			set
			{
				if (_selectedDimensionId == value) return;
				_selectedDimensionId = value;
				OnPropertyChanged(nameof(SelectedDimensionId));
			}
		}

		private int _selectedDetailTab;

		public int SelectedDetailTab
		{
			get => _selectedDetailTab;
			set
			{
				if (_selectedDetailTab == value) return;
				_selectedDetailTab = value;
				OnPropertyChanged(nameof(SelectedDetailTab));
			}
		}

		private int _mainRecipeId;
		public int MainRecipeId
		{
			get => _mainRecipeId;
			private set
			{
				if (_mainRecipeId == value) return;
				_mainRecipeId = value;
				OnPropertyChanged(nameof(MainRecipeId));
			}
		}

		private FormulaData? _mainFormula;
		public FormulaData? MainFormula
		{
			get => _mainFormula;
			private set
			{
				// The static Equals also handles null on either side.
				if (Equals(_mainFormula, value)) return;
				_mainFormula = value;
				OnPropertyChanged(nameof(MainFormula));
			}
		}

		private bool _canEditMainFormula;
		public bool CanEditMainFormula
		{
			get => _canEditMainFormula;
			private set
			{
				if (_canEditMainFormula == value) return;
				_canEditMainFormula = value;
				OnPropertyChanged(nameof(CanEditMainFormula));
			}
		}

		private RecipeMultiblendFormulaDetailCompositionRowCollection? _formulaDetailCompositionRows;
		public RecipeMultiblendFormulaDetailCompositionRowCollection? FormulaDetailCompositionRows
		{
			get => _formulaDetailCompositionRows;
			set
			{
				if (Equals(_formulaDetailCompositionRows, value)) return;
				_formulaDetailCompositionRows = value;
				OnPropertyChanged(nameof(FormulaDetailCompositionRows));
			}
		}

		private RecipeMultiblendConsolidatedMaterialCompositionRowCollection? _formulaDetailConsolidatedCompositionRows;
		public RecipeMultiblendConsolidatedMaterialCompositionRowCollection? FormulaDetailConsolidatedCompositionRows
		{
			get => _formulaDetailConsolidatedCompositionRows;
			set
			{
				if (Equals(_formulaDetailConsolidatedCompositionRows, value)) return;
				_formulaDetailConsolidatedCompositionRows = value;
				OnPropertyChanged(nameof(FormulaDetailConsolidatedCompositionRows));
			}
		}

		private RecipeMultiblendFormulaDetailAnalysisRowCollection? _formulaDetailAnalysisRows;
		public RecipeMultiblendFormulaDetailAnalysisRowCollection? FormulaDetailAnalysisRows
		{
			get => _formulaDetailAnalysisRows;
			set
			{
				if (Equals(_formulaDetailAnalysisRows, value)) return;
				_formulaDetailAnalysisRows = value;
				OnPropertyChanged(nameof(FormulaDetailAnalysisRows));
			}
		}

		#endregion

		#region methods

		public override async Task OnActivated()
		{
			await base.OnActivated();

			// A refresh runs only when a solution is available and one is owed. If
			// RefreshFormulaDetail throws, the flag stays true and the next activation tries
			// again.
			if (SolutionAvailable && _refreshFormulaDetail)
			{
				Clear();
				await RefreshFormulaDetail();
				_refreshFormulaDetail = false;
			}
		}

		/// <summary>
		/// The selection is stored even before initialization. After initialization, the detail
		/// refreshes at once when the view is active, and otherwise on its next activation.
		/// </summary>
		public async Task SelectedRecipeChanged(int recipeId, FormulaData? formula, bool canEditFormula)
		{
			MainRecipeId= recipeId;
			MainFormula = formula;
			CanEditMainFormula = canEditFormula;

			if (IsInitialized)
			{
				await RefreshInstantlyOrDelayed();
			}
		}

		public void SolutionAvailabilityChanged(bool available)
		{
			SolutionAvailable = available;
		}

		/// <summary>
		/// Nothing is refreshed here. A dimension id of -1 drops the main recipe and formula, so a
		/// later RebuildDetail skips every tab because MainFormula is null.
		/// </summary>
		public Task OnAfterDimensionFilterSelected(int dimensionId)
		{
			SelectedDimensionId = dimensionId;

			if (SelectedDimensionId == -1)
			{
				MainRecipeId = 0;
				MainFormula = null;
			}

			return Task.CompletedTask;
		}

		public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
		{
			// The recipe is marked CannotSave before any early return, so the change is recorded
			// even when the rows are not patched.
			_viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(eventArgs.MainFormulaTypedId.Id, Domain.Enums.FormulaChanges.CannotSave);

			// When the view is inactive and a refresh is already owed, the rows will be rebuilt
			// anyway. If the view is inactive with no refresh pending, the rows are still patched
			// in place.
			if (!IsActive && _refreshFormulaDetail) return;

			// Only a recipe formula whose typed id matches the event's main formula is patched.
			if (MainFormula != null && MainFormula.IsRecipe && MainFormula.Model.TypedId == eventArgs.MainFormulaTypedId)
			{
				foreach (var nodeIdWithVisualAmountMain in eventArgs.SetMaterialConstraintTypeResult.NodeIdsWithVisualAmountsMain)
				{
					// The first row with the node's recipe node id is taken. It is updated only if
					// its material typed id also matches the event.
					var material = FormulaDetailCompositionRows!.FirstOrDefault(material =>
						material.RecipeNodeId == nodeIdWithVisualAmountMain.NodeId);

					if (material != null && material.MaterialTypedId == eventArgs.MaterialTypedId)
					{
						// The row's own main-level flag, constraint-type filter and availability
						// are passed back unchanged. Only the composition value, the visual
						// amounts and the two constraints come from the event.
						material.SetCompositionValueWithConstraint(eventArgs.SetMaterialConstraintTypeResult.CompositionValue,
							nodeIdWithVisualAmountMain.VisualAmountsMainNodeData, material.IsMainLevel,
							eventArgs.SetMaterialConstraintTypeResult.MaterialConstraint,
							eventArgs.SetMaterialConstraintTypeResult.MainMaterialConstraint,
							material.PossibleConstraintTypesFilterValue, material.ActualAvailable);
					}
				}
			}
		}

		public Task OnAfterNutrientSelectionTableSelected(Domain.ListObjects.ListNutrientSelectionTable? nutrientSelectionTable)
		{
			return FormulaAnalysisControl.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
		}

		public void OnAfterApplySwingConstraintsSettingChanged(string? applySwingConstraintsSettingName)
		{
			_formulaCompositionControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
			// The consolidated control has no swing columns, so only these two children are told
			// of the change.
			_formulaAnalysisControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);

			RefreshOnNextActivate();
		}

		public Task SelectedFormulaTabChanged()
		{
			// Switching tabs builds only the newly selected tab; a tab whose control is already
			// initialized keeps its current rows.
			return RebuildDetail();
		}

		/// <summary>
		/// When the view is active this does nothing, so a change made while active is not queued
		/// for a later activation.
		/// </summary>
		public void RefreshOnNextActivate()
		{
			if (!IsActive)
			{
				_refreshFormulaDetail = true;
			}
		}

		#endregion

		#region helper methods

		/// <summary>
		/// Both branches depend on initialization. When not initialized, the refresh is only
		/// queued, and only if the view is inactive.
		/// </summary>
		private async Task RefreshInstantlyOrDelayed()
		{
			if (IsInitialized && IsActive)
			{
				Clear();
				await RefreshFormulaDetail();
			}
			else
			{
				RefreshOnNextActivate();
			}
		}

		private async Task RefreshFormulaDetail()
		{
			if (IsInitialized)
			{
				// When the formula's analysis initialization phase is still dirty, the controller
				// initializes the formula model before any rows are built from it.
				if (MainFormula != null && MainFormula.InitializationPhase.IsDirty(Domain.Enums.FormulaInitializationPhase.FormulaAnalysisInitialized))
				{
					await DetailController.InitializeFormulaModel(MainRecipeId);
				}

				await RebuildDetail();
			}
		}

		/// <summary>
		/// Each case fetches rows from the controller, stores them in the bound property and then
		/// hands that same collection to the tab's control. A tab is skipped while its control is
		/// initialized or no main formula is set.
		/// </summary>
		private async Task RebuildDetail()
		{
			switch (SelectedDetailTab)
			{
				case TabComposition:
					if (!FormulaCompositionControl.Initialized && MainFormula != null)
					{
						FormulaDetailCompositionRows = await DetailController.ConvertCompositionValuesToRows(MainRecipeId);
						await FormulaCompositionControl.InitializeComposition(MainFormula, FormulaDetailCompositionRows);
					}
					break;

				case TabConsolidatedComposition:
					if (!FormulaConsolidatedCompositionControl.Initialized && MainFormula != null)
					{
						FormulaDetailConsolidatedCompositionRows = await DetailController.ConvertConsolidatedCompositionValuesToRows(MainRecipeId);
						// Unlike the other two tabs, the consolidated control is initialized
						// synchronously.
						FormulaConsolidatedCompositionControl.InitializeConsolidatedComposition(MainFormula, FormulaDetailConsolidatedCompositionRows);
					}
					break;

				case TabAnalysis:
					if (!FormulaAnalysisControl.Initialized && MainFormula != null)
					{
						// The id of the analysis control's nutrient selection table is passed, or
						// null when none is selected.
						var rows = await DetailController.ConvertAnalysisValuesToRows(MainRecipeId, FormulaAnalysisControl.NutrientSelectionTable?.Id);
						FormulaDetailAnalysisRows = rows;
						await FormulaAnalysisControl.InitializeAnalysis(MainFormula, FormulaDetailAnalysisRows);
					}
					break;

				default:
					// Any value outside the three tab constants throws.
					throw new NotImplementedException(nameof(SelectedDetailTab));
			}
		}

		/// <summary>
		/// Does nothing before initialization. Otherwise all three tabs are cleared, not just the
		/// selected one.
		/// </summary>
		public void Clear()
		{
			if (IsInitialized)
			{
				FormulaCompositionControl.Clear();
				FormulaConsolidatedCompositionControl.Clear();
				FormulaAnalysisControl.Clear();
			}
		}

		/// <summary>
		/// Uses the same guard as Clear, and clears sensitivity data on all three tabs.
		/// </summary>
		public void ClearSensitivity()
		{
			if (IsInitialized)
			{
				FormulaCompositionControl.ClearSensitivity();
				FormulaConsolidatedCompositionControl.ClearSensitivity();
				FormulaAnalysisControl.ClearSensitivity();
			}
		}

		/// <summary>
		/// Uses the same guard as Clear, and clears previous-solution data on all three tabs.
		/// </summary>
		public void ClearPreviousSolution()
		{
			if (IsInitialized)
			{
				FormulaCompositionControl.ClearPreviousSolution();
				FormulaConsolidatedCompositionControl.ClearPreviousSolution();
				FormulaAnalysisControl.ClearPreviousSolution();
			}
		}

		#endregion
	}
}
