/*
 * Declares a price comparison view with a single parameterless, synchronous
 * RefreshPricComparisonData method.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IPriceComparisonViewModel
    {
        void RefreshPricComparisonData();
    }
}
