/*
 * Contract for the consolidated material composition tab view model, built like the composition
 * tab contract. Its initializer is synchronous, and it takes no swing-constraint setting callback.
 */
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public interface IMultiblendFormulaConsolidatedCompositionControlViewModel
    {
        bool IsActive { get; }
        bool Initialized { get; }
        void Clear();
        void InitializeConsolidatedComposition(
            FormulaData formula,
            RecipeMultiblendConsolidatedMaterialCompositionRowCollection composition);
        void ClearSensitivity();
        void ClearPreviousSolution();
    }
}
