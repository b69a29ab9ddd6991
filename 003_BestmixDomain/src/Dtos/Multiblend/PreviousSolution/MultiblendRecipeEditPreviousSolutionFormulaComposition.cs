/*
 * Records one material's amount under its parent formula from a previous solution, as typed ids
 * plus an optional absolute main amount and percentage.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.PreviousSolution;

public struct MultiblendRecipeEditPreviousSolutionFormulaComposition
{
    public MultiblendRecipeEditPreviousSolutionFormulaComposition(NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId,
        double? amountAbsoluteMain, double? amountPercentage)
    {
        ParentFormulaTypedId = parentFormulaTypedId;
        MaterialTypedId = materialTypedId;
        AmountAbsoluteMain = amountAbsoluteMain;
        AmountPercentage = amountPercentage;
    }

    public NorrorelTypedId ParentFormulaTypedId { get; set; }
    public NorrorelTypedId MaterialTypedId { get; set; }

    /// <summary>
    /// Either amount may be null, and the struct has no initialized flag or display text.
    /// </summary>
    public double? AmountAbsoluteMain { get; set; }
    public double? AmountPercentage { get; set; }
}
