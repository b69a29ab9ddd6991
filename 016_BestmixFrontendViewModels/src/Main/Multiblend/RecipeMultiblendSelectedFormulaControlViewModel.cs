/*
 * Shows the formula of the recipe selected in a multiblend overview, through two child view
 * models: a formula detail view and a snapshot view. Recipe selection, dimension filter, solution
 * availability and refresh events arrive here and are passed on to the children. The snapshot
 * child is only updated when UsesSnapshots is set. The children become Items only in
 * OnInitialized, so most forwarders check IsInitialized first. DetailView decides which child is
 * the ActiveItem, and the toggle control changes it by calling back through
 * ICanSwitchSelectedFormulaDetailView.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail;
using Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed class RecipeMultiblendSelectedFormulaControlViewModel : ViewModelBase, ICanSwitchSelectedFormulaDetailView, ICanHaveMultipleViews
    {
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private bool _solutionAvailable;
        private MultiblendFormulaDetailViewModel _formulaDetailViewModel;
        private MultiblendFormulaSnapshotViewModel _formulaSnapshotViewModel;
        private int _selectedDimensionId;
        private FormulaData _selectedFormula;
        private MultiblendSelectedFormulaDetailView _detailView;
        private string _currentView;

        /// <summary>
        /// Both children are built here, each with the shared helper. The column flags go only to
        /// the detail child.
        /// </summary>
        public RecipeMultiblendSelectedFormulaControlViewModel(RecipeMultiblendViewModelHelper viewModelHelper, bool showSnapshotToggle, bool showCompareWithProductionColumns,
            bool showCompareAnalysisWithProductionColumns, bool showCompareWithPreviousSolutionColumns, bool showRootMinMaxColumns, bool rootMinMaxEditable)
        {
            _viewModelHelper = viewModelHelper;
            UsesSnapshots = showSnapshotToggle;
            ToggleViewControl = new RecipeMultiblendSelectedFormulaToggleViewControlViewModel(this);
            FormulaDetailViewModel = new MultiblendFormulaDetailViewModel(_viewModelHelper, showCompareWithProductionColumns, showCompareAnalysisWithProductionColumns,
                showCompareWithPreviousSolutionColumns,
                showRootMinMaxColumns, rootMinMaxEditable);
            FormulaSnapshotViewModel = new MultiblendFormulaSnapshotViewModel(_viewModelHelper);
            // Starts on the Detail view. If IsInitialized is still false at this point,
            // SwitchDetailView only sets DetailView and CurrentView, and OnInitialized picks the
            // matching ActiveItem later.
            SwitchDetailView(MultiblendSelectedFormulaDetailView.Detail);
        }

        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                {
                    return;
                }

                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        public bool UsesSnapshots { get; }
        /// <summary>
        /// The header comes from the selected formula's list formula token and falls back to the
        /// empty token when nothing is selected.
        /// </summary>
        public NorrorelTranslateToken FormulaDetailHeader => SelectedFormula?.Model.ListFormula.DisplayToken ?? NorrorelTranslateToken.Empty;
        public RecipeMultiblendSelectedFormulaToggleViewControlViewModel ToggleViewControl { get; }

        public MultiblendFormulaDetailViewModel FormulaDetailViewModel
        {
            get => _formulaDetailViewModel;
            set
            {
                if (Equals(_formulaDetailViewModel, value))
                {
                    return;
                }

                _formulaDetailViewModel = value;
                OnPropertyChanged(nameof(FormulaDetailViewModel));
            }
        }

        public MultiblendFormulaSnapshotViewModel FormulaSnapshotViewModel
        {
            get => _formulaSnapshotViewModel;
            set
            {
                if (Equals(_formulaSnapshotViewModel, value))
                {
                    return;
                }

                _formulaSnapshotViewModel = value;
                OnPropertyChanged(nameof(FormulaSnapshotViewModel));
            }
        }

        public int SelectedDimensionId
        {
            get => _selectedDimensionId;
            set
            {
                if (_selectedDimensionId == value)
                {
                    return;
                }

                _selectedDimensionId = value;
                OnPropertyChanged(nameof(SelectedDimensionId));
            }
        }

        public FormulaData SelectedFormula
        {
            get => _selectedFormula;
            set
            {
                if (Equals(_selectedFormula, value))
                {
                    return;
                }

                _selectedFormula = value;
                // FormulaDetailHeader is derived from SelectedFormula, so it is raised with every
                // change of the selection.
                OnPropertyChanged(nameof(FormulaDetailHeader));
                OnPropertyChanged(nameof(SelectedFormula));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The children are added to Items once, detail first and snapshot second.
            // SetActiveItem relies on DetailView, which the constructor has already set.
            Items.Add(FormulaDetailViewModel);
            Items.Add(FormulaSnapshotViewModel);
            SetActiveItem();
        }

        private void SetActiveItem()
        {
            // Only the Detail view shows the detail child. Any other view, compared by Name,
            // activates the snapshot child.
            ViewModelBase item = DetailView.Name != MultiblendSelectedFormulaDetailView.Detail.Name ? FormulaSnapshotViewModel : FormulaDetailViewModel;
            ActiveItem = item;
        }

        public void SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;
            // The flag is kept locally because SelectedFormulaChanged and
            // OnMaterialConstraintTypeChanged check it.
            FormulaDetailViewModel.SolutionAvailabilityChanged(available);
        }

        public async Task OnAfterSnapshotTaken()
            => await FormulaSnapshotViewModel.OnAfterSnapshotTaken();

        public async Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            SelectedDimensionId = dimensionId;

            // Clear the header, so the form doesn't
            // keep showing the previous dimension data.
            if (SelectedDimensionId == -1)
            {
                SelectedFormula = null;
            }

            // The detail child always receives the new dimension, while the snapshot child only
            // receives it when snapshots are used.
            await FormulaDetailViewModel.OnAfterDimensionFilterSelected(dimensionId);

            if (UsesSnapshots)
            {
                await FormulaSnapshotViewModel.OnAfterDimensionFilterSelected(dimensionId);
            }
        }

        public void OnMainFormulaChanged(NorrorelTypedId formulaTypedId)
        {
            // A refresh is only queued when the changed main formula is the one being shown.
            if (formulaTypedId == SelectedFormula?.GetTypedId())
            {
                RefreshDetailOnNextActivate();
            }
        }

        public void OnAfterBatchWeightChanged()
        {
            if (IsInitialized)
            {
                FormulaDetailViewModel.RefreshOnNextActivate();
            }
        }

        public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
        {
            // Constraint type changes are ignored while no solution is available.
            if (SolutionAvailable)
            {
                FormulaDetailViewModel.OnMaterialConstraintTypeChanged(eventArgs);
            }
        }

        public async Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
            => await FormulaDetailViewModel.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);

        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
            => FormulaDetailViewModel.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);

        public void RefreshDisplayDataOnNextActivate()
            => FormulaDetailViewModel.RefreshOnNextActivate();

        /// <summary>
        /// Reloads both children for a newly selected overview row.
        /// </summary>
        public async Task SelectedFormulaChanged(RecipeMultiblendRecipeOverviewRow row, bool canEditFormula)
        {
            // Both children and the header are cleared first, so stale data is not shown while the
            // new formula loads. A null row, or a row selected with no solution available, leaves
            // everything cleared.
            Clear();
            SelectedFormula = null;

            if (SolutionAvailable && row != null)
            {
                var formula = await _viewModelHelper.GetMainFormulaByRecipeId(row.Id);
                // The main formula is looked up by the row's recipe id and may be null. In that
                // case the snapshot child gets a null typed id.
                await FormulaDetailViewModel.SelectedRecipeChanged(row.Id, formula, canEditFormula);

                if (UsesSnapshots)
                {
                    await FormulaSnapshotViewModel.SelectedRecipeChanged(row.Id, formula?.Model?.TypedId, row.SiteId);
                }

                // SelectedFormula, and with it the header, is set only after both children have
                // loaded the new recipe.
                SelectedFormula = formula;
            }
        }

        public void RefreshDetailOnNextActivate()
        {
            if (IsInitialized)
            {
                FormulaDetailViewModel.RefreshOnNextActivate();
            }
        }

        public void Clear()
        {
            if (IsInitialized)
            {
                FormulaDetailViewModel.Clear();

                if (UsesSnapshots)
                {
                    FormulaSnapshotViewModel.Clear();
                }
            }
        }

        public void ClearSensitivity()
        {
            if (IsInitialized)
            {
                FormulaDetailViewModel.ClearSensitivity();
            }
        }

        public void ClearPreviousSolution()
        {
            if (IsInitialized)
            {
                FormulaDetailViewModel.ClearPreviousSolution();
            }
        }

        public MultiblendSelectedFormulaDetailView DetailView
        {
            get => _detailView;
            private set
            {
                if (Equals(_detailView, value))
                {
                    return;
                }

                _detailView = value;
                OnPropertyChanged(nameof(DetailView));
            }
        }

        public void SwitchDetailView(MultiblendSelectedFormulaDetailView detailView)
        {
            // Switching to the view already shown does nothing, so the toggle is not notified and
            // the active item is not reset.
            if (DetailView == detailView)
            {
                return;
            }

            DetailView = detailView;

            if (IsInitialized)
            {
                // The toggle is told to re-read DetailView, so its binding follows switches that
                // come from either side.
                ToggleViewControl.NotifyCompositionViewChanged();
                SetActiveItem();
            }

            // CurrentView is updated even before initialization, so it always holds the Name of
            // DetailView.
            SetCurrentView(detailView);
        }

        public string CurrentView
        {
            get => _currentView;
            set
            {
                if (string.Equals(_currentView, value))
                {
                    return;
                }

                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// The explicit interface implementation exposes the base class Views dictionary unchanged.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

        private void SetCurrentView(MultiblendSelectedFormulaDetailView detailView)
        {
            CurrentView = detailView.Name;
        }
    }
}
