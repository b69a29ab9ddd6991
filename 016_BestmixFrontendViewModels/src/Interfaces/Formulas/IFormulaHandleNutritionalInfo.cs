/*
 * Asynchronous request to refresh a formula's nutritional info charts.
 */
namespace Bestmix.Frontend.ViewModels.Interfaces.Formulas;

public interface IFormulaHandleNutritionalInfo
{
    Task RefreshNutritionalInfoCharts();
}
