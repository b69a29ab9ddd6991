/*
 * Grid view model for the consolidated materials overview of a production order project. It builds
 * the grid context, with its columns, decorators and edit and selection callbacks, and fills its
 * rows from the shared consolidated materials controller. Edits to the minimum and maximum columns
 * and selection changes are passed back to that controller, so the controller, not this class,
 * reacts to user actions. The sync flag is pushed in by the parent view model and is handed to the
 * controller each time rows are rebuilt.
 */
using System.Linq.Expressions;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Extensions;
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public class ProductionOrderProjectConsolidatedMaterialsOverviewViewModel : ViewModelBase, IProductionOrderProjectConsolidatedMaterialsOvervievViewModel
{
    /// <summary>
    /// Number of decimals for every numeric column, read once in the constructor, so later setting
    /// changes need a new instance.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly IProductionOrderProjectConsolidatedMaterialsController _consolidatedMaterialsController;

    /// <summary>
    /// Checked on activation to rebuild rows; the shown code only resets it after a rebuild.
    /// </summary>
    private bool _refreshRows;
    /// <summary>
    /// Passed to the controller on every row rebuild, so a changed value takes effect at the next
    /// RefreshRows.
    /// </summary>
    private bool _synced;
    private INorrorelGridContext _consolidatedMaterialsContext;
    private ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection _consolidatedMaterialRows;

    public ProductionOrderProjectConsolidatedMaterialsOverviewViewModel(ProductionOrderProjectViewModelHelper viewModelHelper, IProductionOrderProjectConsolidatedMaterialsController productionOrdersController)
    {
        _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));
        // Unlike the helper, the controller is not null-checked here, but every grid callback and
        // RefreshRows call goes through it.
        _consolidatedMaterialsController = productionOrdersController;

        var compositionDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);
        // A missing setting falls back to 4 decimals; otherwise the stored JSON is parsed as an
        // int, e.g. a stored "2" shows quantities like 12.35.
        var compositionDecimals = compositionDecimalsSetting == null ? 4 : JsonExtensions.FromJson<int>(compositionDecimalsSetting);
        _compositionDecimals = compositionDecimals;
    }

    public bool Synced
    {
        get => _synced;
        private set
        {
            if (_synced == value) return;
            _synced = value;
            OnPropertyChanged(nameof(Synced));
        }
    }

    public INorrorelGridContext ConsolidatedMaterialsContext
    {
        get => _consolidatedMaterialsContext;
        private set
        {
            // Equals on the context means a change is raised only when a different context object
            // is set.
            if (Equals(_consolidatedMaterialsContext, value)) return;
            _consolidatedMaterialsContext = value;
            OnPropertyChanged(nameof(ConsolidatedMaterialsContext));
        }
    }

    public ProductionOrderProjectConsolidatedMaterialsOverviewRowCollection ConsolidatedMaterialRows 
    { 
        get => _consolidatedMaterialRows;
        private set
        {
            // Raises a change only when the controller returns a different collection object, so
            // the view rebinds only to a new collection.
            if (Equals(_consolidatedMaterialRows, value)) return;
            _consolidatedMaterialRows = value;
            OnPropertyChanged(nameof(ConsolidatedMaterialRows));
        }
    }

    public override async Task OnInitialized()
    {
        await InitializeOverview();
    }

    public override async Task OnActivated()
    {
        if (_refreshRows)
        {
            await RefreshRows();
            _refreshRows = false;
        }
    }

    /// <summary>
    /// Before initialization this does nothing, because OnInitialized will build the context and
    /// rows anyway; afterwards it rebuilds both from scratch.
    /// </summary>
    public async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
        {
            await InitializeOverview();
        }
    }

    private async Task InitializeOverview()
    {
        // The context is created before the rows are loaded; its DynamicItems reads
        // ConsolidatedMaterialRows lazily, so it picks up the rows assigned next.
        ConsolidatedMaterialsContext = CreateConsolidatedMaterialsContext();
        await RefreshRows();
    }

    public async Task RefreshRows()
    {
        ConsolidatedMaterialRows = await _consolidatedMaterialsController.BuildConsolidatedMaterialOverviewRows(_synced);
    }

    /// <summary>
    /// Only stores the flag; rows already shown keep the sync state they were built with until
    /// RefreshRows runs again.
    /// </summary>
    public void SyncStateChanged(bool synced)
    {
        Synced = synced;
    }

    /// <summary>
    /// Available and allocated quantities are given no edit callback, while minimum and maximum
    /// each route edits to the controller with their own field name; extended description starts
    /// hidden.
    /// </summary>
    private NorrorelGridContext<ProductionOrderProjectConsolidatedMaterialsOverviewRow> CreateConsolidatedMaterialsContext()
    {
        var context = new NorrorelGridContext<ProductionOrderProjectConsolidatedMaterialsOverviewRow>();
        // The same three field expressions are handed to every restrictions decorator below,
        // alongside the decorator function.
        var restricionsFields = new Expression<Func<ProductionOrderProjectConsolidatedMaterialsOverviewRow, object>>[] { x => x.VisualMinimum, x => x.VisualMaximum, x => x.AllocatedQuantity };
        context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.Code, x => x.Code);
        context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.Descr, x => x.Description);
        context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.Customer, x => x.MaterialCustomer);
        context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.AvailableQuantity, x => x.AvailableQuantity, false, _compositionDecimals);
        context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals).WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.AllocatedQuantity)), restricionsFields);
        context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.Minimum, x => x.VisualMinimum, true, _compositionDecimals, arg => SetProductionOrderProjectGlobalMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMinimum), arg)).WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly).WithDecorator<ProductionOrderProjectConsolidatedMaterialsOverviewRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMinimum)), restricionsFields);
        context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialsOverviewGridFieldKey.Maximum, x => x.VisualMaximum, true, _compositionDecimals, arg => SetProductionOrderProjectGlobalMaterialConstraintValue(nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMaximum), arg)).WithDynamicIsReadonly<ProductionOrderProjectConsolidatedMaterialsDetailRow>(x => x.IsReadOnly).WithDecorator<ProductionOrderProjectConsolidatedMaterialsOverviewRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectConsolidatedMaterialsOverviewRow.VisualMaximum)), restricionsFields);
        // A delegate instead of a fixed list, so replacing ConsolidatedMaterialRows changes what
        // the grid reads without rebuilding the context.
        context.DynamicItems = () => ConsolidatedMaterialRows;
        context.SelectedItemChanged += SelectedConsolidatedMaterialChanged;
        // Column layout and other grid settings are stored under a per-user template key taken
        // from the helper.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_ConsolidatedMaterial_Overview_Grid));
        context.EnableCustomRowColoring = true;
        context.IsMultiSelect = false;
        return context;
    }

    /// <summary>
    /// Casts the current row straight to an overview row, so it assumes the grid only holds that
    /// row type; the shared restrictions decorator gets the row's visual minimum and maximum, with
    /// no minimum or limits set.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue arg, string fieldName)
    {
        var overviewRow = (ProductionOrderProjectConsolidatedMaterialsOverviewRow)arg.CurrentRow;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
            fieldName: fieldName, 
            minimum: null,
            value: overviewRow.VisualMinimum, 
            maximum: overviewRow.VisualMaximum, 
            lowerLimit: null,
            upperLimit: null,
            row: overviewRow));
    }

    /// <summary>
    /// Rows of any other type are ignored; for an overview row the controller receives the row and
    /// the edited field name, e.g. "VisualMinimum".
    /// </summary>
    private async Task SetProductionOrderProjectGlobalMaterialConstraintValue(string gridFieldName, RowCellValue arg)
    {
        if (arg.CurrentRow is ProductionOrderProjectConsolidatedMaterialsOverviewRow overviewRow)
        {
            await _consolidatedMaterialsController.OnGlobalMaterialConstraintValueEdited(overviewRow, gridFieldName);
        }
    }

    /// <summary>
    /// Forwards synchronously and returns a completed task, because the grid event expects a Task.
    /// </summary>
    private Task SelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow row)
    {
        _consolidatedMaterialsController.OnSelectedConsolidatedMaterialChanged(row);
        return Task.CompletedTask;
    }
}
