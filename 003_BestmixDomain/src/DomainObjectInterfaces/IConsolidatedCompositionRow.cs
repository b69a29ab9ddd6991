/*
 * Extends the consolidated composition row with two more sets of nullable, settable visual
 * amounts, one for the reference and one for the previous solution, in absolute and percentage
 * forms with plain, DM and Ref variants.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IConsolidatedCompositionRow : IFormulaConsolidatedCompositionRow
{    
    double? ReferenceVisualAmountAbsolute { get; set; }
    double? ReferenceVisualAmountAbsoluteDM { get; set; }
    double? ReferenceVisualAmountAbsoluteRef { get; set; }
    double? ReferenceVisualAmountPercentage { get; set; }
    double? ReferenceVisualAmountPercentageDM { get; set; }
    double? ReferenceVisualAmountPercentageRef { get; set; }
    /// <summary>
    /// Only the reference set has a concentrate percentage, so the previous-solution set has six
    /// members to the reference set's seven.
    /// </summary>
    double? ReferenceVisualPercentageConcentrate { get; set; }

    double? PreviousSolutionVisualAmountAbsolute { get; set; }
    double? PreviousSolutionVisualAmountAbsoluteDM { get; set; }
    double? PreviousSolutionVisualAmountAbsoluteRef { get; set; }
    double? PreviousSolutionVisualAmountPercentage { get; set; }
    double? PreviousSolutionVisualAmountPercentageDM { get; set; }
    double? PreviousSolutionVisualAmountPercentageRef { get; set; }
}
