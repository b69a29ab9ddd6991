/*
 * Lets a view expose its selected formula detail view and switch to another one.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public interface ICanSwitchSelectedFormulaDetailView
    {
        MultiblendSelectedFormulaDetailView DetailView { get; }
        void SwitchDetailView(MultiblendSelectedFormulaDetailView detailView);
    }
}
