/*
 * Declares a formula allergens view with one synchronous, parameterless refresh method.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IFormulaAllergensViewModel
    {
        void RefreshAllergens();
    }
}
