/*
 * Base for snapshot comparison tabs that defer grid work while the tab is not shown. Option,
 * highlight and clear events store their new state, then either act at once when the tab is
 * initialized and active or leave flags for OnActivated. Subclasses supply RebuildGrid, which
 * recreates the columns, and PopulateRowsForGrid, which refills the rows.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison;

public abstract class ProductionOrderSnapshotComparisonTabViewModelBase : ViewModelBase, IProductionOrderSnapshotComparisonTabViewModel
{
    /// <summary>
    /// _refreshRows asks for a row refill on the next activation; _refreshGrid also asks for the
    /// columns to be rebuilt.
    /// </summary>
    private bool _refreshRows;
    private bool _refreshGrid;
    private INorrorelGridContext? _gridContext;
    private string _valueOptionName;
    private bool _highLight;

    protected ProductionOrderSnapshotComparisonController SnapshotController { get; }

    public INorrorelGridContext? GridContext
    {
        get => _gridContext;
        protected set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    public string ValueOptionName
    {
        get => _valueOptionName;
        protected set
        {
            if (String.Equals(_valueOptionName, value, StringComparison.Ordinal))
            {
                return;
            }

            _valueOptionName = value;
            OnPropertyChanged(nameof(ValueOptionName));
        }
    }
    
    public bool HighLight
    {
        get => _highLight;
        protected set
        {
            if (_highLight == value)
            {
                return;
            }

            _highLight = value;
            OnPropertyChanged(nameof(HighLight));
        }
    }

    public bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices, false);

    protected ProductionOrderSnapshotComparisonTabViewModelBase(ProductionOrderSnapshotComparisonController snapshotController)
    {
        SnapshotController = snapshotController;
        // Starts true so the first activation fills the rows.
        _refreshRows = true;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // A pending grid rebuild also refills the rows, so it clears both flags; otherwise only a
        // pending row refresh runs.
        if (_refreshGrid)
        {
            RebuildGrid();
            await PopulateRowsForGrid();
            _refreshGrid = _refreshRows = false;
        }
        else if (_refreshRows)
        {
            await PopulateRowsForGrid();
            _refreshRows = false;
        }
    }

    protected abstract void RebuildGrid();
    /// <summary>
    /// Acts at once only when the tab is initialized and active, rebuilding the columns first if a
    /// rebuild is pending; otherwise the work waits for the next activation.
    /// </summary>
    protected async Task RefreshRowsInstantlyOrDelayed()
    {
        if (IsInitialized && IsActive)
        {
            if (_refreshGrid)
            {
                RebuildGrid();
            }

            await PopulateRowsForGrid();
        }
        else
        {
            RefreshOnNextActivate();
        }
    }

    protected void RefreshOnNextActivate()
    {
        // Only an initialized, inactive tab records the pending refresh; in any other state the
        // flag is left as it is.
        if (IsInitialized && !IsActive)
        {
            _refreshRows = true;
        }
    }

    protected abstract Task PopulateRowsForGrid();

    public virtual async Task OnValueOptionChanged(string valueOptionName)
    {
        // Stored before the refresh so that PopulateRowsForGrid reads the new option.
        ValueOptionName = valueOptionName;
        await RefreshRowsInstantlyOrDelayed();
    }

    public virtual async Task OnHighlightCheckboxChanged(bool highlight)
    {
        HighLight = highlight;
        await RefreshRowsInstantlyOrDelayed();
    }

    public virtual async Task OnClearSnapshots()
    {
        // Clearing snapshots changes which snapshot columns exist, so the grid is flagged for a
        // full rebuild, done now or on the next activation.
        _refreshGrid = true;
        await RefreshRowsInstantlyOrDelayed();
    }
}
