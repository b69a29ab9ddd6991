/*
 * Contract for the formula analysis tab view model of a multiblend recipe. InitializeAnalysis
 * fills it from a formula and its analysis rows, and IsActive, Initialized and the selected
 * nutrient selection table report its state. It can be cleared completely or only of sensitivity
 * or previous-solution data.
 */
using System.Threading.Tasks;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public interface IMultiblendFormulaAnalysisControlViewModel
    {
        bool IsActive { get; }
        bool Initialized { get; }
        ListNutrientSelectionTable NutrientSelectionTable { get; }
        void Clear();
        Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable);
        Task InitializeAnalysis(
            FormulaData formula,
            RecipeMultiblendFormulaDetailAnalysisRowCollection analysis);
        void ClearSensitivity();
        void ClearPreviousSolution();
        void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);
    }
}
