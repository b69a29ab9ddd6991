/*
 * Immutable payload of FormulaChangesTracker.FormulaChanged: the recipe id (-1 for a sweep over
 * all recipes), the flags requested, and the recipe's flags after and before the change.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class FormulaChangedEventArgs
    {
        public FormulaChangedEventArgs(int recipeId, FormulaChanges changes, FormulaChanges current, FormulaChanges previousChanges)
        {
            RecipeId = recipeId;
            Changes = changes;
            CurrentChanges = current;
            PreviousChanges = previousChanges;
        }

        public int RecipeId { get; }

        public FormulaChanges Changes { get;  }

        public FormulaChanges CurrentChanges { get; }

        public FormulaChanges PreviousChanges { get; }
    }
}
