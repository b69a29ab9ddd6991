/*
 * Base for the part view models of a formula editor. It holds the name of the current view with
 * change notification and gives overridable hooks for tab activation and after optimization that
 * do nothing by default. It reports initialization, activation and view loading to the performance
 * timer before handing over to the base implementation.
 */
using System.ComponentModel;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using DevExpress.Mvvm;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract class FormulaEditViewModelPartBase<TFormula> : EditViewModelPartBase<TFormula>,
    ICanHaveMultipleViews, IHandleTabActivated, IFormulaRefreshAfterOptimize, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<TFormula>
    where TFormula : Formula
{
    private string _currentView;
    public string CurrentView
    {
	    get => _currentView;
	    set
	    {
		    // The ordinal comparison skips the notification when the same name is set again.
		    if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
		    _currentView = value;
		    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentView)));
	    }
    }

    /// <summary>
    /// Exposes the inherited Views dictionary through the multiple-views interface.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    public virtual Task OnTabActivated()
    {
	    return Task.CompletedTask;
    }

    public virtual Task OnAfterOptimize()
    {
	    return Task.CompletedTask;
    }

    public override Task OnInitialized()
    {
	    // The label joins the concrete type's name with the event, for example
	    // "MyPart-OnInitialized" for a type named MyPart.
	    FormulaPerformanceTimer.Report(GetType().Name + "-OnInitialized");
	    return base.OnInitialized();
    }

    public override Task OnActivated()
    {
	    FormulaPerformanceTimer.Report(GetType().Name + "-OnActivated");
	    return base.OnActivated();
    }

    public override Task OnViewLoaded()
    {
	    FormulaPerformanceTimer.Report(GetType().Name + "-OnViewLoaded");
	    return base.OnViewLoaded();
    }
}
