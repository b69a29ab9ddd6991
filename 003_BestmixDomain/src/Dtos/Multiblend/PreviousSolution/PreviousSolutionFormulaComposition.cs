/*
 * Keeps a previous solution's visual consumption plus the main absolute amount and percentage
 * copied from node data. The other fields of that data are dropped.
 */
using Bestmix.Domain.Dtos.Multiblend.Nodes;

namespace Bestmix.Domain.Dtos.Multiblend.PreviousSolution;

public struct PreviousSolutionFormulaComposition : IVisualAmountsMainForNode
{
    public PreviousSolutionFormulaComposition(VisualAmountsMainNodeData visualAmountsMain, double? visualConsumption)
    {
        VisualConsumption = visualConsumption;

        VisualAmountAbsoluteMain = visualAmountsMain.VisualAmountAbsoluteMain;
        VisualAmountPercentageMain = visualAmountsMain.VisualAmountPercentageMain;
    }

    public double? VisualConsumption { get; }

    public double? VisualAmountAbsoluteMain { get; }

    /// <summary>
    /// Unlike the absolute amount, this can be overwritten after copying.
    /// </summary>
    public double? VisualAmountPercentageMain { get; set; }
}
