/*
 * Enumerates three composition control parts, numbered 0, 1 and 2 in declaration order.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public enum FormulaCompositionControlAutomationIdPart
    {
        Total,
        Basis,
        Concentrate
    }
}
