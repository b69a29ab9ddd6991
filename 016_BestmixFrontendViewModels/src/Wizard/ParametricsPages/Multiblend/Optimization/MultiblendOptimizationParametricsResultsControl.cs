/*
 * Base class for result grids that share one SharedBlendOptimizationParametrics and keep the
 * selected dimension, site, value option and highlight flag. Filter changes repopulate rows at
 * once when the view is initialized and active. Otherwise they set a pending refresh that the next
 * OnActivated performs. OnActivated rebuilds the columns when there is no grid yet or when the
 * shared state forces it, then refills rows if a refresh is pending. Subclasses supply the column
 * building and the row filling.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;

public abstract class MultiblendOptimizationParametricsResultsControl : ViewModelBase,
    IMultiblendOptimizationParametricsResultsControl
{
    /// <summary>
    /// Starts true so the first activation always fills the rows.
    /// </summary>
    private bool _refresh;
    private INorrorelGridContext? _gridContext;
    private string? _valueOptionName;
    private bool _highLight;
    private int _selectedSiteId;
    private int _selectedDimensionId;

    protected abstract void RebuildGrid();

    protected abstract Task RepopulateRowsForGrid(int selectedDimensionId, int selectedSiteId, string valueOptionName);

    public MultiblendOptimizationParametricsResultsControl(SharedBlendOptimizationParametrics sharedState)
    {
        SharedState = sharedState;
        _refresh = true;
    }

    protected SharedBlendOptimizationParametrics SharedState { get; }

    public INorrorelGridContext? GridContext
    {
        get => _gridContext;
        protected set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    public string? ValueOptionName
    {
        get => _valueOptionName;
        protected set
        {
            if (string.Equals(_valueOptionName, value, StringComparison.Ordinal)) return;
            _valueOptionName = value;
            OnPropertyChanged(nameof(ValueOptionName));
        }
    }

    public bool HighLight
    {
        get => _highLight;
        protected set
        {
            if (_highLight == value) return;
            _highLight = value;
            OnPropertyChanged(nameof(HighLight));
        }
    }

    public int SelectedSiteId
    {
        get => _selectedSiteId;
        protected set
        {
            if (_selectedSiteId == value) return;
            _selectedSiteId = value;
            OnPropertyChanged(nameof(SelectedSiteId));
        }
    }

    public int SelectedDimensionId
    {
        get => _selectedDimensionId;
        protected set
        {
            if (_selectedDimensionId == value) return;
            _selectedDimensionId = value;
            OnPropertyChanged(nameof(SelectedDimensionId));
        }
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The shared force flag is cleared here, so only the first control sharing the state that
        // activates afterwards sees it.
        if (GridContext is null || SharedState.ForceRebuildResultsGrid)
        {
            RebuildGrid();
            // A forced rebuild also makes the rows be refilled below.
            _refresh |= SharedState.ForceRebuildResultsGrid;
            SharedState.ForceRebuildResultsGrid = false;
        }

        if (_refresh)
        {
            // ValueOptionName is assumed to be set already through RebuildAndPopulateRows or
            // OnValueOptionChanged.
            await RepopulateRowsForGrid(SelectedDimensionId, SelectedSiteId, ValueOptionName!);
            _refresh = false;
        }
    }

    public async Task RebuildAndPopulateRows(int selectedDimensionId, int selectedSiteId, string valueOptionName)
    {
        SelectedDimensionId = selectedDimensionId;
        SelectedSiteId = selectedSiteId;
        ValueOptionName = valueOptionName;

        // Before initialization only the selections are stored, and the first activation builds
        // and fills the grid from them.
        if (IsInitialized)
        {
            RebuildGrid();
            await RepopulateRowsForGrid(SelectedDimensionId, SelectedSiteId, ValueOptionName);
        }
    }

    protected async Task RefreshInstantlyOrDelayed()
    {
        if (IsInitialized && IsActive)
            await RepopulateRowsForGrid(SelectedDimensionId, SelectedSiteId, ValueOptionName!);
        else
            RefreshOnNextActivate();
    }

    /// <summary>
    /// Does nothing before initialization, which relies on the initial pending refresh. An active
    /// view has already been refreshed by the caller.
    /// </summary>
    protected void RefreshOnNextActivate()
    {
        if (IsInitialized && !IsActive)
            _refresh = true;
    }

    public virtual async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        SelectedSiteId = selectedSiteId;
        await RefreshInstantlyOrDelayed();
    }

    public virtual async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        SelectedDimensionId = selectedDimensionId;
        await RefreshInstantlyOrDelayed();
    }

    public virtual async Task OnValueOptionChanged(string valueOptionName)
    {
        ValueOptionName = valueOptionName;
        await RefreshInstantlyOrDelayed();
    }

    public virtual async Task OnHighlightChanged(bool highlight)
    {
        HighLight = highlight;
        await RefreshInstantlyOrDelayed();
    }

    protected NorrorelGridCellDecoration ParametricsBaseDecorator(int index, bool isDifferent)
    {
        var decoration = new NorrorelGridCellDecoration();
        // The first step column is never highlighted, because it has no earlier column to differ
        // from.
        if (index > 0 && HighLight && isDifferent) decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        return decoration;
    }
}
