/*
 * Contract for the formula composition tab view model. InitializeComposition fills it from a
 * formula and its composition rows, and IsActive and Initialized report its state. Clear resets
 * it, while the other two clear methods reset only sensitivity or previous-solution data.
 */
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public interface IMultiblendFormulaCompositionControlViewModel
    {
        bool IsActive { get; }
        bool Initialized { get; }
        void Clear();
        Task InitializeComposition(
            FormulaData formula,
            RecipeMultiblendFormulaDetailCompositionRowCollection composition);
        void ClearSensitivity();
        void ClearPreviousSolution();
        void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);
    }
}
