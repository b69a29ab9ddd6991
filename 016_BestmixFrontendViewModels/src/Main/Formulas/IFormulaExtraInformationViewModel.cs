/*
 * Declares an extra formula information view with one synchronous, parameterless data refresh
 * method.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IFormulaExtraInformationViewModel
    {
        void RefreshData();
    }
}
