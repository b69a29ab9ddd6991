/*
 * Async OnAfterOptimize callback exposed by formula views.
 */
namespace Bestmix.Frontend.ViewModels.Interfaces.Formulas;

public interface IFormulaRefreshAfterOptimize
{
    Task OnAfterOptimize();
}
