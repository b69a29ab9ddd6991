/*
 * Shared contract for snapshot tabs. It declares awaited notifications for recipe, dimension,
 * value option and highlight changes, for snapshots being taken or reset and for entity refresh.
 * Clear is synchronous.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public interface IMultiblendFormulaSnapshotTabViewModel
    {
        Task OnAfterRecipeSelected(NorrorelTypedId formulaTypedId, int? siteId = default);
        Task OnAfterDimensionFilterSelected(int selectedDimensionId);
        Task OnValueOptionChanged(string valueOptionName);
        Task OnAfterSnapshotTaken();
        Task OnAfterResetSnapshots();
        Task OnAfterEntityRefresh();
        Task OnHighlightCheckboxChanged(bool highlight);
        void Clear();
    }
}
