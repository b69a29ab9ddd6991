/*
 * Declares a deviation report tab with one parameterless async refresh method.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    public interface IDeviationReportTabViewModel
    {
        Task RefreshInstantlyOrDelayed();
    }
}
