/*
 * A base view model for one tab of internal material constraints shown in a grid, where each
 * subclass supplies the grid layout and fills the rows. On initialization it first makes sure the
 * composition state is synced for the controller's entity, then builds the grid context, creates
 * the row collection and has the subclass fill it. When a composition sync arrives, the grid is
 * rebuilt at once if the tab is initialized and active. If the tab is initialized but inactive, a
 * flag is set instead and the rebuild happens on the next activation. A rebuild refills the
 * existing row collection rather than creating a new one.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public abstract class ProductionOrderConsolidatedInternalConstraintsTabViewModelBase :
    ViewModelBase, IProductionOrderConsolidatedInternalConstraintsTabViewModel
{
    /// <summary>
    /// Created once in OnInitialized; each later rebuild passes this same instance to
    /// RepopulateRows.
    /// </summary>
    private InternalMaterialConstraintRowCollection _rows;
    private NorrorelUserSettingKey _gridSettingKey;
    private INorrorelGridContext _gridContext;
    /// <summary>
    /// Set only when a sync arrives while the tab is initialized but inactive, and cleared by
    /// OnActivated after its rebuild finishes.
    /// </summary>
    private bool _rebuildGrid;

    #region Abstract

    protected abstract INorrorelGridContext BuildGridContext();

    /// <summary>
    /// Receives the same collection instance on every call, both from OnInitialized and from
    /// RebuildGrid.
    /// </summary>
    protected abstract Task RepopulateRows(InternalMaterialConstraintRowCollection rows);

    #endregion Abstract

    protected ProductionOrderConsolidatedInternalConstraintsTabViewModelBase(
        Controls.ConsolidatedInternalConstraints.ProductionOrderConsolidatedInternalConstraintsController
            constraintsController, ICanSyncCompositionState canSyncCompositionState, NorrorelUserSettingKey gridSettingKey)
    {
        ConstraintsController = constraintsController;
        CanSyncCompositionState = canSyncCompositionState;
        GridSettingKey = gridSettingKey;
        _rebuildGrid = false;
    }

    protected Controls.ConsolidatedInternalConstraints.ProductionOrderConsolidatedInternalConstraintsController
        ConstraintsController { get; }


    protected ICanSyncCompositionState CanSyncCompositionState { get; }


    public InternalMaterialConstraintRowCollection Rows
    {
        get => _rows;
        private set
        {
            if (Equals(_rows, value))
            {
                return;
            }

            _rows = value;
            OnPropertyChanged();
        }
    }

    public NorrorelUserSettingKey GridSettingKey
    {
        get => _gridSettingKey;
        private set
        {
            if (Equals(_gridSettingKey, value))
            {
                return;
            }

            _gridSettingKey = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        protected set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        // The sync comes first so that the grid context and rows below are built from the synced
        // composition.
        await CanSyncCompositionState.EnsureSyncedCompositionState(ConstraintsController.Entity.Id);

        GridContext = BuildGridContext();
        Rows = new InternalMaterialConstraintRowCollection();
        await RepopulateRows(Rows);
    }

    public override async Task OnActivated()
    {
        if (_rebuildGrid)
        {
            await RebuildGrid();
            // Cleared only after RebuildGrid returns, so if the rebuild throws, the flag stays set
            // and the next activation tries again.
            _rebuildGrid = false;
        }
    }

    /// <summary>
    /// Rebuilds the grid.
    /// </summary>
    public async Task RebuildGrid()
    {
        await CanSyncCompositionState.EnsureSyncedCompositionState(ConstraintsController.Entity.Id);

        GridContext = BuildGridContext();
        // Rows is not replaced here, so bindings to Rows keep the same collection object.
        await RepopulateRows(Rows);
    }

    public virtual Task OnSyncComposition() => RefreshInstantlyOrDelayed();

    private async Task RefreshInstantlyOrDelayed()
    {
        // Initialized and active rebuilds now; in every other case the decision passes to
        // RefreshOnNextActivate.
        if (IsInitialized && IsActive)
            await RebuildGrid();
        else
            RefreshOnNextActivate();
    }

    public void RefreshOnNextActivate()
    {
        // A tab that is not yet initialized needs no flag, because OnInitialized builds the grid
        // anyway.
        if (IsInitialized && IsActive == false)
            _rebuildGrid = true;
    }

    protected virtual void SetInternalConstraintColumn<T>(NorrorelTranslateToken headerToken, NorrorelGridContext<T> ctx,
        InternalMaterialConstraint internalMaterialConstraint) where T : IInternalMaterialConstraintRow
    {
        // The domain key picks this constraint's entry in both row dictionaries, VisualValuesDic
        // for the cell value and InternalMaterialConstraintsDic for the decoration.
        var domainKey = internalMaterialConstraint.DomainKey;
        // The constraint Id in text form is the key for this column's dynamic user setting, so
        // each constraint column has its own setting.
        var templateUserSettingKey = internalMaterialConstraint.Id.ToString();
        // These are the same six constraint values that InternalMaterialRestrictionsDecorator
        // reads, passed to WithDecorator as the properties the decoration depends on.
        var decorationDependentProperties = new Expression<Func<IInternalMaterialConstraintRow, object>>[]
        {
            x => x.InternalMaterialConstraintsDic[domainKey].VisualMinimum,
            x => x.InternalMaterialConstraintsDic[domainKey].VisualMaximum,
            x => x.InternalMaterialConstraintsDic[domainKey].VisualLowerLimit,
            x => x.InternalMaterialConstraintsDic[domainKey].VisualUpperLimit,
            x => x.InternalMaterialConstraintsDic[domainKey].NumberUsed,
            x => x.InternalMaterialConstraintsDic[domainKey].VisualAmountOnType,
        };

        var field = ctx.AddFieldVariableType(domainKey, headerToken,
                x => x.VisualValuesDic[domainKey].VisualValue,
                x => x.VisualValuesDic[domainKey].DataType,
                x => x.VisualValuesDic[domainKey].ListValues,
                x => x.NumberOfDecimals
            )
            .WithDecorator<IInternalMaterialConstraintRow>(x => InternalMaterialRestrictionsDecorator(x, domainKey),
                decorationDependentProperties)
            .WithSimpleLookUp(true)
            .WithAllowNullInputBindingPath("CanSetNull")
            .WithHasDynamicUserSetting(templateUserSettingKey);

        field.IsSortable = false;

        // Read-only is decided per row from the row's IsReadOnly.
        field.WithDynamicIsReadonly<T>(x => x.IsReadOnly);
    }

    protected virtual NorrorelGridCellDecoration InternalMaterialRestrictionsDecorator(RowCellValue x, string domainKey)
    {
        var row = (IInternalMaterialConstraintRow)x.CurrentRow;

        // With no constraint object, the null-conditional reads below make every bound and the
        // value null.
        var internalMaterialConstraint = row.InternalMaterialConstraintsDic[domainKey];
        var min = internalMaterialConstraint?.VisualMinimum;
        var max = internalMaterialConstraint?.VisualMaximum;
        var lower = internalMaterialConstraint?.VisualLowerLimit;
        var upper = internalMaterialConstraint?.VisualUpperLimit;
        // Constraint types are compared by Name. For MainComb the decorated value is NumberUsed;
        // for any other type, or no type, it is VisualAmountOnType.
        var value = internalMaterialConstraint?.ExtraConstraintType?.Name ==
                    BestmixInternalMaterialConstraintType.MainComb.Name
            ? internalMaterialConstraint?.NumberUsed
            : internalMaterialConstraint?.VisualAmountOnType;

        return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.RestrictionsDecorator(new
            Bestmix.Frontend.ViewModels.Builders.RestrictionsDecoratorArg(row.FieldName, min, max, lower, upper, value, row));
    }
}
