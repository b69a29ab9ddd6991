/*
 * Holds the seven constraint values that the per-ration row compares to detect edits. The row
 * serializes one with ToJson and compares the text with a stored snapshot string. Each constructor
 * fills either the regular or the consolidated type name and leaves the other null. The
 * consolidated constructor also leaves Use false. These are the same values the matching row
 * constructors set, so a fresh row compares equal.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

public class ConstraintSnapshot
{
    /// <summary>
    /// Used by the row's object initializer, which sets all seven properties itself.
    /// </summary>
    public ConstraintSnapshot()
    {
    }

    public ConstraintSnapshot(MaterialConstraint constraint)
    {
        ConstraintTypeName = constraint.ConstraintTypeName;
        Use = constraint.Use;
        VisualMinimum = constraint.VisualMinimum;
        VisualMaximum = constraint.VisualMaximum;
        VisualLowerLimit = constraint.VisualLowerLimit;
        VisualUpperLimit = constraint.VisualUpperLimit;
    }

    /// <summary>
    /// Use is not copied and stays false, which matches consolidated rows where Use is never set.
    /// </summary>
    public ConstraintSnapshot(ConsolidatedMaterialConstraint constraint)
    {
        ConsolidatedConstraintTypeName = constraint.ConstraintTypeName;
        VisualMinimum = constraint.VisualMinimum;
        VisualMaximum = constraint.VisualMaximum;
        VisualLowerLimit = constraint.VisualLowerLimit;
        VisualUpperLimit = constraint.VisualUpperLimit;
    }

    public string? ConstraintTypeName { get; set; }
    public string? ConsolidatedConstraintTypeName { get; set; }
    public bool Use { get; set; }
    public double? VisualMinimum { get; set; }
    public double? VisualMaximum { get; set; }
    public double? VisualLowerLimit { get; set; }
    public double? VisualUpperLimit { get; set; }
}
