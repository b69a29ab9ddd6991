/*
 * Shows, in a grid, the detail rows for whichever consolidated material is selected in an
 * overview. Each time a selection arrives, SelectedConsolidatedMaterialChanged empties the current
 * rows, builds the grid context on the first call only, asks the controller for the rows and
 * publishes them only if no newer selection has started in the meantime. The grid reads its rows
 * through a delegate to ConsolidatedMaterialRows, so replacing that property changes what it
 * shows. Edits in the editable numeric columns go back to the controller together with the name of
 * the edited property. Several limit columns share a restrictions decoration computed from five
 * values of the row.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Bestmix.Frontend.ViewModels.Builders;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;


namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials
{
    public class ProductionOrderProjectConsolidatedMaterialsDetailViewModel : ViewModelBase, IProductionOrderProjectConsolidatedMaterialsDetailViewModel
    {
        /// <summary>
        /// Decimal places used by every numeric column, read once in the constructor, so a later
        /// change to the user setting only takes effect in a new instance.
        /// </summary>
        private readonly int _compositionDecimals;
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        private readonly IProductionOrderProjectConsolidatedMaterialsController _consolidatedMaterialsController;

        private bool _initialized;
        private INorrorelGridContext _consolidatedMaterialsContext;
        private ProductionOrderProjectConsolidatedMaterialsDetailRowCollection _consolidatedMaterialRows;
        private ProductionOrderProjectConsolidatedMaterialsOverviewRow _selectedConsolidatedMaterialOverviewRow;
        /// <summary>
        /// Incremented once per selection. Each load captures its own value so that a result
        /// arriving after a newer selection is dropped.
        /// </summary>
        private int _detailRowsLoadVersion;

        public ProductionOrderProjectConsolidatedMaterialsDetailViewModel(ProductionOrderProjectViewModelHelper viewModelHelper, IProductionOrderProjectConsolidatedMaterialsController productionOrdersController)
        {
            _viewModelHelper = viewModelHelper;
            _consolidatedMaterialsController = productionOrdersController;

			// The setting is stored as JSON. When the key is absent the lookup gives null and the
			// view model falls back to 4 decimals.
			var compDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);
			_compositionDecimals = compDecimals == null ? 4 : compDecimals.FromJson<int>();
		}

        /// <summary>
        /// Becomes true once the grid context has been built and is never reset by this class.
        /// Notifies listeners only when the value actually changes.
        /// </summary>
        public bool Initialized
        {
            get => _initialized;
            private set
            {
                if (_initialized == value)
                    return;
                _initialized = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Initialized)));
            }
        }

        /// <summary>
        /// Read on each access, but only used while the context is being built, so the permission
        /// is captured once, at the first selection.
        /// </summary>
        private bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits);

        /// <summary>
        /// Set only once, at the first selection. Every later selection reuses the same context and
        /// only the rows change.
        /// </summary>
        public INorrorelGridContext ConsolidatedMaterialsContext
        {
            get => _consolidatedMaterialsContext;
            private set
            {
                if (Equals(_consolidatedMaterialsContext, value))
                    return;
                _consolidatedMaterialsContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConsolidatedMaterialsContext)));
            }
        }
        /// <summary>
        /// Replaced by each load that is still current. Clear empties the existing collection in
        /// place instead of replacing it, so the grid sees the emptying through the same object.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRowCollection ConsolidatedMaterialRows
        {
            get => _consolidatedMaterialRows;
            private set
            {
                if (Equals(_consolidatedMaterialRows, value))
                    return;
                _consolidatedMaterialRows = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConsolidatedMaterialRows)));
            }
        }
        public ProductionOrderProjectConsolidatedMaterialsOverviewRow SelectedConsolidatedMaterialOverviewRow
        {
            get => _selectedConsolidatedMaterialOverviewRow;
            private set
            {
                if (Equals(_selectedConsolidatedMaterialOverviewRow, value))
                    return;
                _selectedConsolidatedMaterialOverviewRow = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedConsolidatedMaterialOverviewRow)));
            }
        }

        /// <summary>
        /// Drops only the selected overview row. The rows shown and the load counter stay as they
        /// are until the next selection.
        /// </summary>
        public void OnAfterEntityRefresh()
        {
            SelectedConsolidatedMaterialOverviewRow = null;
        }

        public async Task SelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow)
        {
            // Does nothing at all while IsInitialized is false, so a selection made at that time
            // is neither stored nor loaded.
            if (IsInitialized)
            {
                // Empties the old rows before the await, so the previous material's rows are not
                // shown while the new ones load.
                Clear();
                // The increment happens before the await, so a second call that starts while this
                // one waits takes a higher number. Example: selecting A takes 1 and selecting B
                // takes 2; when A's rows arrive, 1 != 2 and they are discarded.
                var loadVersion = ++_detailRowsLoadVersion;
                SelectedConsolidatedMaterialOverviewRow = consolidatedMaterialRow;
                // The context is built lazily here instead of in the constructor. The limit-column
                // permission is therefore read at the first selection.
                if (!Initialized)
                {
                    ConsolidatedMaterialsContext = CreateConsolidatedMaterialsContext();
                    Initialized = true;
                }

                // The material row must not be null, because its MaterialTypedId is read before
                // the controller is called.
                var detailRows = await _consolidatedMaterialsController.BuildConsolidatedMaterialDetailRows(consolidatedMaterialRow.MaterialTypedId);
                // Publishes only if this call is still the latest selection. A stale result is
                // dropped without being assigned.
                if (loadVersion == _detailRowsLoadVersion)
                    ConsolidatedMaterialRows = detailRows;
            }
        }

        public void Clear()
        {
            ConsolidatedMaterialRows?.Clear();
        }

        /// <summary>
        /// Defines the grid's columns in display order, together with their edit callbacks,
        /// read-only rules and decorations, and binds the grid to the current rows.
        /// </summary>
        NorrorelGridContext<ProductionOrderProjectConsolidatedMaterialsDetailRow> CreateConsolidatedMaterialsContext()
        {
            var gridContext = new NorrorelGridContext<ProductionOrderProjectConsolidatedMaterialsDetailRow>();

            // The five values that MaterialRestrictionsDecorator reads. They are handed to every
            // decorator registration together with the decorator itself.
            Expression<Func<ProductionOrderProjectConsolidatedMaterialsDetailRow, object>>[] decorationProperties = [
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualAmountOnType
            ];

            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Code, x => x.Code);
            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Descr, x => x.Description);
            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.ExtDescr, x => x.ExtendedDescription)
                .WithIsVisible(false);

            // The third argument is true for the constraint columns, false for the display-only
            // columns that have no edit callback, and the permission flag for the limit columns.
            // Each row's IsReadOnly can still lock this cell.
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Minimum,
                x => x.VisualMinimum,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly)
                .WithDecorator<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimum)), decorationProperties);

            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Maximum,
                x => x.VisualMaximum,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly)
                .WithDecorator<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximum)), decorationProperties);

            // Lower and upper limits have no per-row IsReadOnly rule. Only the permission captured
            // when the context was built decides whether they can be edited.
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.LowerLimit,
                x => x.VisualLowerLimit,
                HasFunctionManageLowerAndUpperLimits,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualLowerLimit), arg))
                .WithDecorator<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualLowerLimit)), decorationProperties);

            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.UpperLimit,
                x => x.VisualUpperLimit,
                HasFunctionManageLowerAndUpperLimits,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualUpperLimit), arg))
                .WithDecorator<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualUpperLimit)), decorationProperties);

            // Display-only columns with no edit callback and no decoration.
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.AvailableQuantity, x => x.AvailableQuantity, false, _compositionDecimals);
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals);
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Percentage, x => x.VisualAmountPercentageMain, false, _compositionDecimals);

            gridContext.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.Type, x => x.ConstraintTypeText);
            // Not editable, but decorated like the limit columns, so it takes part in the same
            // restriction highlighting.
            gridContext.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.OnTypePO, x => x.VisualAmountOnType, false, _compositionDecimals)
                .WithDecorator<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualAmountOnType)), decorationProperties);

            // The quantity and batch columns are editable and can be locked per row, but they get
            // no restriction decoration.
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.MinimumQuantity,
                x => x.VisualMinimumQuantity,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimumQuantity), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly);
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.MaximumQuantity,
                x => x.VisualMaximumQuantity,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximumQuantity), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly);
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.MinimumBatch,
                x => x.VisualMinimumBatch,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMinimumBatch), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly);
            gridContext.AddFieldNumeric(
                GridFieldKeys.ProductionOrderConsolidatedMaterialsDetailGridFieldKey.MaximumBatch,
                x => x.VisualMaximumBatch,
                true,
                _compositionDecimals,
                arg => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsDetailRow.VisualMaximumBatch), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly);

            // A delegate instead of a fixed collection, so the grid picks up each new collection
            // assigned to ConsolidatedMaterialRows.
            gridContext.DynamicItems = () => ConsolidatedMaterialRows;
            gridContext.HideEntitiesBlockedBySecurity = true;
            // The grid layout settings are keyed through the helper's user template key, not only
            // the fixed setting key.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_ConsolidatedMaterial_Detail_Grid));
            // Sorting is disabled, so the rows keep the order in which the controller returns
            // them.
            gridContext.AllowSorting = false;

            return gridContext;
        }

        /// <summary>
        /// Builds the decoration for one cell. fieldName tells the shared decorator which of the
        /// row's values the cell shows. The cast throws if the grid hands over a row of another
        /// type.
        /// </summary>
        static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderProjectConsolidatedMaterialsDetailRow)x.CurrentRow;
            // Reads all five values from the same row in one step, so the decorator compares one
            // consistent set.
            var (visualMin, visualMax, visualLowerLimit, visualUpperLimit, visualAmountOnType) = (row.VisualMinimum, row.VisualMaximum, row.VisualLowerLimit, row.VisualUpperLimit, row.VisualAmountOnType);

            return CommonGridCellDecorators.RestrictionsDecorator(
                new RestrictionsDecoratorArg(
                    fieldName,
                    visualMin,
                    visualMax,
                    visualLowerLimit,
                    visualUpperLimit,
                    visualAmountOnType,
                    row,
                    minimumFromEquation: true));
        }

        /// <summary>
        /// Passes the edited row and the edited property's name to the controller. A row of any
        /// other type is ignored without error.
        /// </summary>
        private async Task SetProductionOrderMaterialConstraintValue(string gridFieldName, RowCellValue arg)
        {
	        if (arg.CurrentRow is ProductionOrderProjectConsolidatedMaterialsDetailRow row)
		        await _consolidatedMaterialsController.OnConsolidatedMaterialConstraintValueEdited(row, gridFieldName);
        }
    }
}
