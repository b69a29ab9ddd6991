using Norrorel.Framework.Core;

namespace Bestmix.Business.SharedFunctionExecutors;

/// <summary>
/// A material of a formula as the composition grids show it: the names of these fields are the field
/// names the material-value functions receive from the client.
/// </summary>
public class FormulaMaterial
{
    public NorrorelTypedId MaterialTypedId { get; set; }
    public NorrorelTypedId MaterialParentFormulaTypedId { get; set; }
    public bool Use { get; set; }
    public double? VisualMinimum { get; set; }
    public double? VisualMaximum { get; set; }
    public double? VisualRootMinimum { get; set; }
    public double? VisualRootMaximum { get; set; }
    public double? VisualLowerLimit { get; set; }
    public double? VisualUpperLimit { get; set; }
    public double? VisualProductionMinimum { get; set; }
    public double? VisualCapacity { get; set; }
    public double? VisualStepValue { get; set; }
    public double? VisualAmountAbsolute { get; set; }
    public double? VisualAmountPercentage { get; set; }
    public double? VisualAmountAbsoluteMain { get; set; }
    public double? VisualAmountPercentageMain { get; set; }
    public double? VisualAmountAbsoluteDMMain { get; set; }
    public double? VisualAmountAbsoluteRefMain { get; set; }
    public double? VisualRoundedWeight { get; set; }
}
