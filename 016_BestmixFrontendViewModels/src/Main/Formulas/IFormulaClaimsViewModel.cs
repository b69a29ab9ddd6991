/*
 * Declares a formula claims view with one synchronous, parameterless refresh method.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IFormulaClaimsViewModel
    {
        void RefreshClaims();
    }
}
