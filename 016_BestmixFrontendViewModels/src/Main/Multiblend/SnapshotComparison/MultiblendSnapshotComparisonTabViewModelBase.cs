/*
 * Holds the filter and display state shared by the snapshot comparison tabs, and decides when a
 * change reloads data. If the tab is initialized and active, a change rebuilds or repopulates at
 * once; if it is initialized but inactive, a flag is set and OnActivated acts on it later. A grid
 * rebuild is always followed by a row repopulation, and derived tabs supply both steps.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison
{
    public abstract class MultiblendSnapshotComparisonTabViewModelBase : ViewModelBase, IMultiblendSnapshotComparisonTabViewModel
    {
        private bool _refreshRows;
        private bool _refreshGrid;
        private INorrorelGridContext _gridContext;
        private string _valueOptionName;
        private bool _highLight;
        private int _selectedSiteId;
        private int _selectedDimensionId;

        protected MultiblendSnapshotComparisonController SnapshotController { get; }

        public INorrorelGridContext GridContext
        {
            get => _gridContext;
            protected set
            {
                if (Equals(_gridContext, value)) return;
                _gridContext = value;
                NotifyOfPropertyChange(() => GridContext);
            }
        }

        public string ValueOptionName
        {
            get => _valueOptionName;
            protected set
            {
                if (string.Equals(_valueOptionName, value, StringComparison.Ordinal)) return;
                _valueOptionName = value;
                NotifyOfPropertyChange(() => ValueOptionName);
            }
        }

        public bool HighLight
        {
            get => _highLight;
            protected set
            {
                if (_highLight == value) return;
                _highLight = value;
                NotifyOfPropertyChange(() => HighLight);
            }
        }

        public int SelectedSiteId
        {
            get => _selectedSiteId;
            protected set
            {
                if (_selectedSiteId == value) return;
                _selectedSiteId = value;
                NotifyOfPropertyChange(() => SelectedSiteId);
            }
        }

        public int SelectedDimensionId
        {
            get => _selectedDimensionId;
            protected set
            {
                if (_selectedDimensionId == value) return;
                _selectedDimensionId = value;
                NotifyOfPropertyChange(() => SelectedDimensionId);
            }
        }

        public MultiblendSnapshotComparisonTabViewModelBase(MultiblendSnapshotComparisonController snapshotController)
        {
            SnapshotController = snapshotController;
            // Starting with the row flag set makes the first activation load rows.
            _refreshRows = true;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // The grid flag takes precedence and clears both flags, because a rebuild already
            // includes repopulating the rows.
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

        protected abstract void RebuildGrid();

        protected abstract Task RepopulateRowsForGrid();

        protected async Task RefreshRowsInstantlyOrDelayed()
        {
            // For example, a site change on a hidden but initialized tab only sets _refreshRows,
            // and the reload happens when the tab is next activated.
            if (IsInitialized && IsActive) await RepopulateRowsForGrid();
            else RefreshOnNextActivate();
        }

        protected async Task RefreshGridInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                RebuildGrid();
                await RepopulateRowsForGrid();
            }
            else
            {
                RefreshGridOnNextActivate();
            }
        }

        protected void RefreshOnNextActivate()
        {
            // A change made before initialization is neither applied nor queued; only the
            // constructor's initial row flag covers that period.
            if (IsInitialized && !IsActive) _refreshRows = true;
        }

        protected void RefreshGridOnNextActivate()
        {
            if (IsInitialized && !IsActive) _refreshGrid = true;
        }

        /// <summary>
        /// The setters skip notification when the value is unchanged, but the refresh below still
        /// runs in that case.
        /// </summary>
        public virtual async Task OnAfterSiteFilterSelected(int selectedSiteId)
        {
            SelectedSiteId = selectedSiteId;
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
        /// Resetting snapshots can change the number of snapshot columns, so this rebuilds the grid
        /// rather than only refilling the rows.
        /// </summary>
        public virtual async Task OnAfterResetSnapshots() => await RefreshGridInstantlyOrDelayed();

        public virtual async Task OnHighlightCheckboxChanged(bool highlight)
        {
            // Highlighting affects only cell decoration, so refilling the rows is enough and no
            // grid rebuild is needed.
            HighLight = highlight;
            await RefreshRowsInstantlyOrDelayed();
        }
    }
}
