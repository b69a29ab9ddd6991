/*
 * Holds the selection state that the parent pushes into a snapshot tab: formula, site, dimension
 * filter, value option and highlight. Each change becomes either a row repopulation or a full grid
 * rebuild. The work runs at once when the tab is initialized and active; otherwise a pending flag
 * is set and OnActivated does the work later. Derived classes supply RebuildGrid and
 * RepopulateRowsForGrid, and every rebuild here is followed right away by a repopulation. Setters
 * raise change notification only when the value actually differs.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public abstract class MultiblendFormulaSnapshotTabViewModelBase : ViewModelBase, IMultiblendFormulaSnapshotTabViewModel
    {
        /// <summary>
        /// Pending-work flags read by OnActivated: _refreshRows asks for a row repopulation,
        /// _refreshGrid for a rebuild plus repopulation.
        /// </summary>
        private bool _refreshRows;
        private bool _refreshGrid;
        private INorrorelGridContext _gridContext;
        private string _valueOptionName;
        private bool _highLight;
        private NorrorelTypedId _selectedFormulaTypedId;
        private int _selectedDimensionId;
        private int _formulaSiteId;

        /// <summary>
        /// Set once in the constructor; the parent view model hands the same controller instance to
        /// all three tabs.
        /// </summary>
        protected MultiblendFormulaSnapshotController SnapshotController { get; }
        public INorrorelGridContext GridContext
        {
            get => _gridContext;
            protected set
            {
                if (Equals(_gridContext, value)) return;
                _gridContext = value;
                OnPropertyChanged();
            }
        }

        public string ValueOptionName
        {
            get => _valueOptionName;
            protected set
            {
                // Ordinal comparison, so two names that differ only in case still count as a
                // change and raise notification.
                if (string.Equals(_valueOptionName, value, StringComparison.Ordinal)) return;
                _valueOptionName = value;
                OnPropertyChanged();
            }
        }

        public bool HighLight
        {
            get => _highLight;
            protected set
            {
                if (_highLight == value) return;
                _highLight = value;
                OnPropertyChanged();
            }
        }
        public NorrorelTypedId SelectedFormulaTypedId
        {
            get => _selectedFormulaTypedId;
            // With private protected, only derived classes in the same assembly can set this; the
            // base sets it in OnAfterRecipeSelected.
            private protected set
            {
                if (_selectedFormulaTypedId == value) return;
                _selectedFormulaTypedId = value;
                OnPropertyChanged();
            }
        }

        public int SelectedDimensionId
        {
            get => _selectedDimensionId;
            protected set
            {
                if (_selectedDimensionId == value) return;
                _selectedDimensionId = value;
                OnPropertyChanged();
            }
        }

        public int FormulaSiteId
        {
            get => _formulaSiteId;
            protected set
            {
                if (_formulaSiteId == value) return;
                _formulaSiteId = value;
                OnPropertyChanged();
            }
        }

        public MultiblendFormulaSnapshotTabViewModelBase(MultiblendFormulaSnapshotController snapshotController)
        {
            SnapshotController = snapshotController;
            // Starts true so the first activation fills the rows even if no change arrived before
            // it; _refreshGrid starts false, so no rebuild is implied.
            _refreshRows = true;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // A pending grid refresh takes priority: rebuilding and repopulating also covers a
            // pending row refresh, so both flags are cleared together.
            if (_refreshGrid)
            {
                RebuildGrid();
                await RepopulateRowsForGrid();

                _refreshGrid = _refreshRows = false;
            }
            else if (_refreshRows)
            {
                await RepopulateRowsForGrid();
                _refreshRows = false;
            }
        }

        protected async Task RefreshRowsInstantlyOrDelayed()
        {
            // Work runs now only for a tab that is both initialized and active; any other tab goes
            // through the deferral path.
            if (IsInitialized && IsActive)
            {
                await RepopulateRowsForGrid();

            }
            else
            {
                // Deferral records a flag only for an initialized, inactive tab; before
                // initialization the request is dropped, and only the constructor's initial
                // _refreshRows covers the first activation.
                RefreshRowsOnNextActivate();
            }
        }

        protected async Task RefreshGridInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                // Rebuild comes before repopulation, the same order OnActivated uses.
                RebuildGrid();
                await RepopulateRowsForGrid();

            }
            else
            {
                RefreshGridOnNextActivate();
            }
        }

        protected abstract void RebuildGrid();
        protected abstract Task RepopulateRowsForGrid();

        protected void RefreshRowsOnNextActivate()
        {
            // For an uninitialized tab nothing is recorded here, whatever the current flag value.
            if (IsInitialized && !IsActive)
                _refreshRows = true;
        }

        protected void RefreshGridOnNextActivate()
        {
            if (IsInitialized && !IsActive)
                _refreshGrid = true;
        }

        public virtual async Task OnAfterRecipeSelected(NorrorelTypedId formulaTypedId, int? siteId = null)
        {
            // The formula is stored before the site and the refresh, so a repopulation triggered
            // below sees both new values.
            SelectedFormulaTypedId = formulaTypedId;

            // A null siteId means no site filter: the global site -1 is used rather than the
            // previous FormulaSiteId.
            FormulaSiteId = siteId ?? -1;
            await RefreshRowsInstantlyOrDelayed();
        }

        public virtual async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            SelectedDimensionId = selectedDimensionId;
            await RefreshRowsInstantlyOrDelayed();
        }

        public virtual async Task OnValueOptionChanged(string valueOptionName)
        {
            ValueOptionName = valueOptionName;
            await RefreshRowsInstantlyOrDelayed();
        }

        /// <summary>
        /// Snapshot taken, snapshot reset and entity refresh all take the grid path. Recipe,
        /// dimension, value option and highlight changes only repopulate rows.
        /// </summary>
        public virtual async Task OnAfterSnapshotTaken()
        {
            await RefreshGridInstantlyOrDelayed();
        }

        public virtual async Task OnAfterResetSnapshots()
        {
            await RefreshGridInstantlyOrDelayed();
        }

        public virtual async Task OnAfterEntityRefresh()
        {
            await RefreshGridInstantlyOrDelayed();
        }

        public virtual async Task OnHighlightCheckboxChanged(bool highlight)
        {
            HighLight = highlight;
            await RefreshRowsInstantlyOrDelayed();
        }

        /// <summary>
        /// Each tab clears its own content; the base keeps no rows of its own.
        /// </summary>
        public abstract void Clear();
    }
}
