/*
 * Base for one grid tab of the consolidated external constraints. Subclasses supply the grid
 * context and fill the rows, while this class handles setup, rebuilds and deferred refreshes.
 * Initialization and every rebuild first sync the composition state of the main production order,
 * then build a fresh grid context and repopulate one row collection that is created once.
 * RefreshRequested is raised on each refresh request so an owner can react. A rebuild asked for
 * while the tab is inactive is held in a flag until the next activation.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public abstract class ProductionOrderConsolidatedExternalConstraintsTabViewModelBase : ViewModelBase, IProductionOrderConsolidatedExternalConstraintsTabViewModel
{
    private readonly int _mainProductionOrderId;
    /// <summary>
    /// Set when a refresh arrives after initialization while the tab is inactive, and consumed in
    /// OnActivated.
    /// </summary>
    private bool _rebuildGrid;

    public event EventHandler? RefreshRequested;

    protected ProductionOrderConsolidatedExternalConstraintsTabViewModelBase(
        int mainProductionOrderId,
        ProductionOrderConsolidatedExternalConstraintsController constraintsController,
        ICanSyncCompositionState canSyncCompositionState,
        NorrorelUserSettingKey gridSettingKey)
    {
        _mainProductionOrderId = mainProductionOrderId;
        _rebuildGrid = false;
        
        ConstraintsController = constraintsController;
        CanSyncCompositionState = canSyncCompositionState;
        GridSettingKey = gridSettingKey;
    }

    protected ProductionOrderConsolidatedExternalConstraintsController ConstraintsController
    {
        get;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(ConstraintsController));
        }
    }
    
    protected ICanSyncCompositionState CanSyncCompositionState
    {
        get;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(CanSyncCompositionState));
        }
    }

    /// <summary>
    /// Read-only by default; subclasses override this to allow editing.
    /// </summary>
    protected virtual bool CanEditConstraints => false;

    /// <summary>
    /// Null until OnInitialized creates it; later rebuilds reuse the same collection instance.
    /// </summary>
    public ExternalMaterialConstraintCollection Rows
    {
        get;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(Rows));
        }
    }

    public NorrorelUserSettingKey GridSettingKey
    {
        get;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(GridSettingKey));
        }
    }

    public INorrorelGridContext GridContext
    {
        get;
        protected set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    protected abstract INorrorelGridContext BuildGridContext();
    
    protected abstract Task RepopulateRows(ExternalMaterialConstraintCollection rows);

    public override async Task OnInitialized()
    {
        await CanSyncCompositionState.EnsureSyncedCompositionState(_mainProductionOrderId);
        
        GridContext = BuildGridContext();
        Rows = new ExternalMaterialConstraintCollection();
        
        await RepopulateRows(Rows);
    }

    public override async Task OnActivated()
    {
        if (_rebuildGrid)
        {
            await RebuildGrid();
            // Cleared only after RebuildGrid completes, so if it throws, the next activation tries
            // again.
            _rebuildGrid = false;
        }
    }

    public async Task RebuildGrid()
    {
        // Syncing before BuildGridContext keeps the rebuilt grid in step with the current
        // composition state.
        await CanSyncCompositionState.EnsureSyncedCompositionState(_mainProductionOrderId);

        GridContext = BuildGridContext();
        await RepopulateRows(Rows);
    }
    
    public virtual Task OnSyncComposition()
    {
        return RefreshInstantlyOrDelayed();
    }

    public void RefreshOnNextActivate()
    {
        // Raised on every call, before the checks, so listeners hear of the request even when
        // nothing is flagged. No flag is needed before initialization because OnInitialized builds
        // the grid, and an active tab is rebuilt directly by the caller.
        RefreshRequested?.Invoke(this, null);

        if (!IsInitialized || IsActive) return;
        _rebuildGrid = true;
    }

    protected virtual NorrorelGridCellDecoration ExternalMaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        // The cast throws InvalidCastException if the current row is not an
        // ExternalMaterialConstraint.
        var row = (ExternalMaterialConstraint)x.CurrentRow;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
            fieldName, 
            row.VisualMinimum,
            row.VisualMaximum,
            row.VisualLowerLimit,
            row.VisualUpperLimit,
            row.VisualAmountOnType,
            row));
    }

    private async Task RefreshInstantlyOrDelayed()
    {
        if (IsInitialized && IsActive)
        {
            // Listeners are notified before the rebuild starts.
            RefreshRequested?.Invoke(this, null);
            await RebuildGrid();
        }
        else
        {
            RefreshOnNextActivate();
        }
    }
}
