/*
 * Overview view model contract: awaitable entity and solution hooks, a parameterless
 * constraint-change notification and RefreshOnNextActivate.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    using System.Threading.Tasks;

    public interface IMultiblendMaterialsOverviewControlViewModel
    {
        Task OnAfterEntityRefresh();

        Task OnAfterSolutionChanged();

        void OnGlobalMaterialConstraintValueChanged();

        void RefreshOnNextActivate();
    }
}
