using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Base for a comparison tab that shows rows of TRow in a grid; rebuilding and repopulating are
/// deferred until the tab is active unless the overview has already filled it.
/// </summary>
public abstract class CompareRecipeTabViewModelBase<TCompareRecipeRowCollection, TRow> : ViewModelBase, ICompareRecipeTabViewModel<TCompareRecipeRowCollection, TRow> 
    where TCompareRecipeRowCollection : NorrorelObservableCollection<TRow> 
    where TRow : OverwritableObject
{
    public CompareRecipeTabViewModelBase(CompareRecipeViewModelHelper viewModelHelper)
    {
        ViewModelHelper = viewModelHelper;
        // Starts dirty so the first activation builds the grid and loads rows.
        _refresh = true;
        _isInitializedFromOverview = false;
    }

    protected CompareRecipeViewModelHelper ViewModelHelper { get; }

    /// <summary>
    /// Rebuilds the grid.
    /// </summary>
    protected abstract void RebuildGrid();

    /// <summary>
    /// Repopulates the rows for grid.
    /// </summary>
    /// <returns></returns>
    protected abstract Task RepopulateRowsForGrid();

    /// <summary>
    /// Applies the filter.
    /// </summary>
    /// <param name="filterOption">The filter option.</param>
    public abstract void ApplyFilter(string filterOption);

    #region public properties

    private INorrorelGridContext _gridContext;

    /// <summary>
    /// Gets or sets the grid context.
    /// </summary>
    /// <value>The grid context.</value>
    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        protected set
        {
            // Equal values raise no change notification, so bindings are not refreshed needlessly.
            if (Equals(_gridContext, value))
            {
                return;
            }
            _gridContext = value;
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => GridContext));
        }
    }

    /// <summary>
    /// Gets the is difference absolute visible.
    /// </summary>
    /// <value>The is difference absolute visible.</value>
    public bool IsDifferenceAbsoluteVisible => Configuration.Settings.DeviationType == BestmixDeviationType.AbsoluteAndPercentual.Name || Configuration.Settings.DeviationType == BestmixDeviationType.Absolute.Name;
    /// <summary>
    /// Gets the is difference percentual visible.
    /// </summary>
    /// <value>The is difference percentual visible.</value>
    public bool IsDifferencePercentualVisible => Configuration.Settings.DeviationType == BestmixDeviationType.AbsoluteAndPercentual.Name || Configuration.Settings.DeviationType == BestmixDeviationType.Percentual.Name;
    
    /// <summary>
    /// Starts with empty settings so the visibility flags can read DeviationType before any
    /// configuration is assigned.
    /// </summary>
    private Configuration _configuration = new()
    {
        Settings = new ConfigurationSettings()
    };

    /// <summary>
    /// Gets or sets the configuration.
    /// </summary>
    /// <value>The configuration.</value>
    public Configuration Configuration
    {
        get => _configuration;
        set
        {
            if(Equals(_configuration, value))
            {
                return;
            }

            _configuration = value;

            // Both visibility flags are computed from Configuration, so they are re-announced
            // whenever it is replaced.
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => IsDifferenceAbsoluteVisible));
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => IsDifferencePercentualVisible));
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => Configuration));
        }
    }

    private TCompareRecipeRowCollection _rows;

    /// <summary>
    /// Gets or sets the rows.
    /// </summary>
    /// <value>The rows.</value>
    public TCompareRecipeRowCollection Rows
    {
        get => _rows;
        set
        {
            if (Equals(_rows, value))
            {
                return;
            }
            _rows = value;
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => Rows));
        }
    }
    
    private NorrorelFilter<TRow> _fixedFilter;

    /// <summary>
    /// Gets the fixed filter.
    /// </summary>
    /// <value>The fixed filter.</value>
    public NorrorelFilter<TRow> FixedFilter
    {
        get => _fixedFilter;
        protected set
        {
            if (Equals(_fixedFilter, value))
            {
                return;
            }
            _fixedFilter = value;
            OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => FixedFilter));
        }
    }

    #endregion
    
    public override async Task OnActivated()
    {
        await base.OnActivated();
        // The grid data is refreshed on every activation, even when no rebuild is pending.
        GridContext?.RefreshData();

        // Skipped after InitializeForOverview has filled the tab, which avoids a second rebuild
        // and load; the pending flag is cleared only after rows are loaded.
        if (_refresh && !_isInitializedFromOverview)
        {
            RebuildGrid();
            await RepopulateRowsForGrid();
            _refresh = false;
        }
    }
    
    /// <summary>
    /// Refreshes the instantly or delayed.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public async Task RefreshInstantlyOrDelayed(Configuration configuration)
    {
        // A new configuration cancels the overview state, so a deferred refresh will run on the
        // next activation.
        Configuration = configuration;
        _isInitializedFromOverview = false;
        // Refreshes at once when visible, otherwise marks the tab for its next activation.
        if (IsInitialized && IsActive)
        {
            RebuildGrid();

            await RepopulateRowsForGrid();
            return;
        }
        
        RefreshOnNextActivate();
    }
    
    /// <summary>
    /// Refreshes the on next activate.
    /// </summary>
    protected void RefreshOnNextActivate()
    {
        // Before initialization nothing is marked, because the first activation rebuilds anyway
        // while the flag is still set.
        if (IsInitialized == false)
        {
            return;
        }

        if (IsActive == false)
        {
            _refresh = true;
        }
    }
    
    
    private bool _refresh;
    private bool _isInitializedFromOverview;
    
    /// <summary>
    /// Initializes for overview.
    /// </summary>
    /// <returns></returns>
    public virtual async Task InitializeForOverview()
    {
        // Makes sure initialization has run before building, since the overview may fill tabs that
        // have never been shown.
        if (!IsInitialized)
        {
            await OnInitialized();
        }

        RebuildGrid();
        await RepopulateRowsForGrid();
        // Set after loading so a later activation does not rebuild the same data again.
        _isInitializedFromOverview = true;
    }
    
    /// <summary>
    /// Filters out zero and null values.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="valueField">The value field.</param>
    public void FilterOutZeroAndNullValues(NorrorelFilter<TRow> filter, System.Linq.Expressions.Expression<System.Func<TRow, object>> valueField)
    {
        // Keeps rows whose value is not within 1e-6 of zero: the condition is AND (value >
        // 0.000001 OR value < -0.000001). Null fails both comparisons and drops out, and 0.0000005
        // is treated as zero.
        filter.AddFilterField(NorrorelBooleanOperator.AND, valueField, NorrorelFilterOperator.GreaterThan, 0.000001, parenthesisMode: NorrorelFilterFieldParenthesisMode.Open);
        filter.AddFilterField(NorrorelBooleanOperator.OR, valueField, NorrorelFilterOperator.LessThan, -0.000001, parenthesisMode: NorrorelFilterFieldParenthesisMode.Close);
    }
}
