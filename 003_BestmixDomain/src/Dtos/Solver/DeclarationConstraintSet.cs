/*
 * Groups a QUID rule text with a list of declaration constraints and a list of extra constraint
 * rows.
 */
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Solver;

public class DeclarationConstraintSet
{
    /// <summary>
    /// Stores the lists by reference; the properties are read-only, but the lists themselves stay
    /// mutable.
    /// </summary>
    public DeclarationConstraintSet(string quidRule, List<DeclarationConstraint> declarationConstraints, List<LabelingListOfIngredientDetailExtraConstraint> labelingListOfIngredientDetailExtraConstraints)
    {
        QuidRule = quidRule;
        DeclarationConstraints = declarationConstraints;
        LabelingListOfIngredientDetailExtraConstraints = labelingListOfIngredientDetailExtraConstraints;
    }

    public string QuidRule { get; }
    public List<DeclarationConstraint> DeclarationConstraints { get; }
    public List<LabelingListOfIngredientDetailExtraConstraint> LabelingListOfIngredientDetailExtraConstraints { get; }
}
