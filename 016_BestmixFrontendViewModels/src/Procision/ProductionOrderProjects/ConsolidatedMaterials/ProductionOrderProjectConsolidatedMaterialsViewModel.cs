/*
 * Edit part for the consolidated materials of a production order project, pairing an overview grid
 * with a detail view. It creates one controller and hands it to both child view models, so a
 * selection in the overview reaches this class through the controller's
 * SelectedConsolidatedMaterialChanged event. The detail is then loaded only while the synced flag
 * is on. Refreshes asked for while the part is inactive are not run at once but recorded in flags
 * and run in OnActivated.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes;
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ConsolidatedMaterials;

public class ProductionOrderProjectConsolidatedMaterialsViewModel : EditViewModelPartBase<ProductionOrderProject>
{
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly IProductionOrderProjectConsolidatedMaterialsController _consolidatedMaterialsController;
    private readonly ProductionOrderProjectConsolidatedMaterialsOverviewViewModel _consolidatedMaterialsOverviewViewModel;
    private readonly ProductionOrderProjectConsolidatedMaterialsDetailViewModel _consolidatedMaterialsDetailViewModel;

    /// <summary>
    /// Set while inactive; on activation it causes a full row rebuild and reselection, which also
    /// covers a pending detail refresh.
    /// </summary>
    private bool _refreshOverview;
    private bool _refreshDetail;
    /// <summary>
    /// True only during OnActivated, so RefreshInstantlyOrDelayed runs at once even if IsActive is
    /// not yet set at that point.
    /// </summary>
    private bool _isActivating;
    private NorrorelTranslateToken _materialDetailHeader;
    private bool _synced;

    public ProductionOrderProjectConsolidatedMaterialsViewModel(ProductionOrderProjectViewModelHelper viewModelHelper)
    {
        _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));
        _consolidatedMaterialsController = new ProductionOrderProjectConsolidatedMaterialsController(_viewModelHelper);
        _consolidatedMaterialsOverviewViewModel = new ProductionOrderProjectConsolidatedMaterialsOverviewViewModel(_viewModelHelper, _consolidatedMaterialsController);
        _consolidatedMaterialsDetailViewModel = new ProductionOrderProjectConsolidatedMaterialsDetailViewModel(_viewModelHelper, _consolidatedMaterialsController);
        // An all-active conductor activates and deactivates both children together with this part.
        ActiveItem = new Caliburn.Micro.Conductor<Caliburn.Micro.IScreen>.Collection.AllActive { Items = { _consolidatedMaterialsOverviewViewModel, _consolidatedMaterialsDetailViewModel } };

        ConsolidatedMaterialsController = _consolidatedMaterialsController;
        ConsolidatedMaterialsOverviewViewModel = _consolidatedMaterialsOverviewViewModel;
        ConsolidatedMaterialsDetailViewModel = _consolidatedMaterialsDetailViewModel;
    }

    public override NorrorelTranslateToken DisplayToken
    {
        get => BestmixToken.Navigation_ConsolidatedMaterials;
    }

    public NorrorelTranslateToken MaterialDetailHeader
    {
        get => _materialDetailHeader;
        private set
        {
            if (Equals(_materialDetailHeader, value)) return;
            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
        }
    }

    public IProductionOrderProjectConsolidatedMaterialsController ConsolidatedMaterialsController { get; }

    public IProductionOrderProjectConsolidatedMaterialsOvervievViewModel ConsolidatedMaterialsOverviewViewModel { get; }

    public IProductionOrderProjectConsolidatedMaterialsDetailViewModel ConsolidatedMaterialsDetailViewModel { get; }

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

    /// <summary>
    /// The overview refresh is awaited before the detail refresh, so the overview context and rows
    /// are rebuilt first.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await ConsolidatedMaterialsOverviewViewModel.OnAfterEntityRefresh();
        ConsolidatedMaterialsDetailViewModel.OnAfterEntityRefresh();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Subscribed after base initialization and removed in OnCleanup, so selection events reach
        // this part only between the two.
        _consolidatedMaterialsController.SelectedConsolidatedMaterialChanged += OnSelectedConsolidatedMaterialChanged;
    }
    
    protected override async Task OnCleanup()
    {
        await base.OnCleanup();
        _consolidatedMaterialsController.SelectedConsolidatedMaterialChanged -= OnSelectedConsolidatedMaterialChanged;
    }

    public override async Task OnActivated()
    {
        _isActivating = true;
        await base.OnActivated();
        // A pending overview refresh takes precedence and clears both flags; a detail-only refresh
        // runs only when synced, otherwise its flag stays set.
        if (_refreshOverview)
        {
            await RefreshInstantlyOrDelayed();
            _refreshOverview = _refreshDetail = false;
        }
        else if (_synced && _refreshDetail)
        {
            await RefreshDetail();
            _refreshDetail = false;
        }
        _isActivating = false;
    }

    public void SyncStateChanged(bool synced)
    {
        Synced = synced;
        // The overview needs the flag too, because it passes it to the controller when rows are
        // rebuilt.
        ConsolidatedMaterialsOverviewViewModel.SyncStateChanged(synced);
    }

    public async Task OnAfterSolutionChanged()
    {
        await RefreshInstantlyOrDelayed();
    }

    /// <summary>
    /// Runs now when initialized and active or activating; otherwise it only marks work for the
    /// next activation.
    /// </summary>
    public async Task RefreshInstantlyOrDelayed()
    {
        if (IsInitialized && (IsActive || _isActivating))
        {
            var consolidatedContext = ConsolidatedMaterialsOverviewViewModel.ConsolidatedMaterialsContext;
            var selectedRow = consolidatedContext.SelectedItem as ProductionOrderProjectConsolidatedMaterialsOverviewRow;
            await ConsolidatedMaterialsOverviewViewModel.RefreshRows();
            var rows = ConsolidatedMaterialsOverviewViewModel.ConsolidatedMaterialRows;
            // Keeps the selection by Id across the rebuild, falling back to the first row, or null
            // if there are none; e.g. with Id 7 selected and new rows 3 and 5, row 3 becomes
            // selected.
            selectedRow = (selectedRow != null) ? rows.FirstOrDefault(x => x.Id == selectedRow.Id) ?? rows.FirstOrDefault() : rows.FirstOrDefault();
            consolidatedContext.SelectedItem = selectedRow;
            // The detail is only reloaded while synced; otherwise only the overview selection is
            // updated.
            if (_synced)
            {
                await SelectedConsolidatedMaterialChanged(selectedRow);
            }
        }
        else
        {
            RefreshAllOnNextActivate();
        }
    }

    /// <summary>
    /// Flags nothing while active; the detail flag is set only after initialization, since before
    /// that there is no detail to refresh.
    /// </summary>
    private void RefreshAllOnNextActivate()
    {
        if (!IsActive)
        {
            _refreshOverview = true;
            _refreshDetail = IsInitialized;
        }
    }

    /// <summary>
    /// Does not rebuild rows or write the selection back to the grid; it reselects within the
    /// current rows the same way a full refresh does and reloads the detail from that row.
    /// </summary>
    private async Task RefreshDetail()
    {
        var consolidatedContext = ConsolidatedMaterialsOverviewViewModel.ConsolidatedMaterialsContext;
        var selectedRow = consolidatedContext.SelectedItem as ProductionOrderProjectConsolidatedMaterialsOverviewRow;
        var rows = ConsolidatedMaterialsOverviewViewModel.ConsolidatedMaterialRows;
        selectedRow = (selectedRow != null) ? rows.FirstOrDefault(x => x.Id == selectedRow.Id) ?? rows.FirstOrDefault() : rows.FirstOrDefault();
        await SelectedConsolidatedMaterialChanged(selectedRow);
    }

    /// <summary>
    /// Before initialization it does nothing; when inactive the detail refresh waits for
    /// OnActivated, which runs it only if synced.
    /// </summary>
    public async Task OnAfterProductionOrderAddedOrRemoved()
    {
        if (IsInitialized)
        {
            if (IsActive)
            {
                await RefreshDetail();
            }
            else
            {
                _refreshDetail = true;
            }
        }
        
    }

    /// <summary>
    /// Async void because it is an event handler; it only hands the event's row to the Task-based
    /// method below.
    /// </summary>
    private async void OnSelectedConsolidatedMaterialChanged(object sender, SelectedConsolidatedMaterialChangedEventArgs e)
    {
        await SelectedConsolidatedMaterialChanged(e.ConsolidatedMaterialRow);
    }

    private async Task SelectedConsolidatedMaterialChanged(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow)
    {
        // The busy indicator covers this part and the overview grid until the method returns,
        // including the detail load.
        using var busyGuard = new BusyIndicator(this, ConsolidatedMaterialsOverviewViewModel.ConsolidatedMaterialsContext);
        // The header is cleared first, so it stays empty when not synced or when no row is
        // selected.
        MaterialDetailHeader = NorrorelTranslateToken.Empty;
        if (_synced)
        {
            // The detail is cleared before a new row is loaded, so a null row leaves it empty.
            ConsolidatedMaterialsDetailViewModel.Clear();
            if (consolidatedMaterialRow != null)
            {
                MaterialDetailHeader = consolidatedMaterialRow.DisplayToken;
                await ConsolidatedMaterialsDetailViewModel.SelectedConsolidatedMaterialChanged(consolidatedMaterialRow);
            }
        }
    }
}
