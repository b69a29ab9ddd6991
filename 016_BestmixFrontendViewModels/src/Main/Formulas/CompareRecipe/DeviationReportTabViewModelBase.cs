using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Base for deviation report tabs; grid work is deferred until the tab is active and grid user
/// settings are saved when it is deactivated.
/// </summary>
public abstract class DeviationReportTabViewModelBase : ViewModelBase, IDeviationReportTabViewModel
{
    public DeviationReportTabViewModelBase()
    {
        // Starts dirty so the first activation builds the grid.
        _refresh = true;
    }
    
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
	        if (Equals(_gridContext, value))
	        {
		        return;
	        }
	        _gridContext = value;
	        OnPropertyChanged(ExpressionHelper.PropertyNameOf(() => GridContext));
        }
    }

    #endregion

	private bool _refresh;

	public override async Task OnActivated()
    {
        await base.OnActivated();
        if (_refresh)
        {
            RebuildGrid();
            await RepopulateRowsForGrid();
            _refresh = false;
        }
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        
        // Saves the grid layout each time the tab is left; nothing happens if there is no grid
        // context or delegate.
        GridContext?.SaveUserSettings?.Invoke();
    }

    public async Task RefreshInstantlyOrDelayed()
    {
	    // Refreshes immediately when visible; otherwise the refresh waits for the next activation.
	    if (IsInitialized && IsActive)
	    {
		    RebuildGrid();
		    await RepopulateRowsForGrid();
	    }
	    else
	    {
		    RefreshOnNextActivate();
	    }
    }

    protected void RefreshOnNextActivate()
    {
	    // Before initialization the pending flag is still set from construction, so nothing needs
	    // marking.
	    if (IsInitialized == false)
	    {
		    return;
	    }

	    if (IsActive == false)
	    {
		    _refresh = true;
	    }
    }
    
	/// <summary>
    /// Sets the row colors.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="row">The row.</param>
    /// <param name="isMinMaxVisible">If true, this instance is min max visible.</param>
    /// <param name="absoluteDeviationMinMax">The absolute deviation min max.</param>
    /// <param name="isLowerUpperVisible">If true, this instance is lower upper visible.</param>
    /// <param name="absoluteDeviationLowerUpper">The absolute deviation lower upper.</param>
    /// <param name="isSwingMinMaxVisible">If true, this instance is swing min max visible.</param>
    /// <param name="absoluteDeviationSwing">The absolute deviation swing.</param>
    public void SetRowColors<T>(T row, bool isMinMaxVisible = false, double? absoluteDeviationMinMax = 0, bool isLowerUpperVisible = false, double? absoluteDeviationLowerUpper = 0, 
        bool isSwingMinMaxVisible = false, double? absoluteDeviationSwing = 0) where T : IHasCustomRowColor
    {
	    // Marks a row red when any visible deviation kind has a value. A zero deviation counts,
	    // because the check is only HasValue.
	    if ((isMinMaxVisible && absoluteDeviationMinMax.HasValue) || (isLowerUpperVisible && absoluteDeviationLowerUpper.HasValue) || (isSwingMinMaxVisible && absoluteDeviationSwing.HasValue))
	    {
		    row.RowColor = BestmixColor.GridCellColorDarkRed;
		    row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
	    }
    }

    /// <summary>
    /// Expands all.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    protected Task ExpandAll<T>(NorrorelGridContext<T> context) where T : OverwritableObject
    {
        context.ExpandAllNodes();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Collapses all.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    protected Task CollapseAll<T>(NorrorelGridContext<T> context) where T : OverwritableObject
    {
        context.CollapseAllNodes();
        return Task.CompletedTask;
    }
}
