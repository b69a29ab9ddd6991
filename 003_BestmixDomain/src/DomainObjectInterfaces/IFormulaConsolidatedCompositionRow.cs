/*
 * Basic consolidated composition row: material id and type name, concentrate and enzyme flags, an
 * optional consolidated constraint, an overlay description and material consumption, all settable.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IFormulaConsolidatedCompositionRow
{
    int MaterialId { get; set; }
    string MaterialTypeName { get; set; }

    bool IsConcentrate { get; set; }
    bool IsEnzyme { get; set; }
    ConsolidatedMaterialConstraint? ConsolidatedMaterialConstraint { get; set; }
    /// <summary>
    /// Seven visual amounts follow: absolute and percentage, each plain, DM and Ref, plus a
    /// percentage for concentrates; all may be null.
    /// </summary>
    double? VisualAmountAbsolute { get; set; }
    double? VisualAmountAbsoluteDM { get; set; }
    double? VisualAmountAbsoluteRef { get; set; }
    double? VisualAmountPercentage { get; set; }
    double? VisualAmountPercentageDM { get; set; }
    double? VisualAmountPercentageRef { get; set; }
    double? VisualAmountPercentageConcentrate { get; set; }

    string? IngredientOverlayDescription { get; set; }

    double? MaterialConsumption { get; set; }
}
