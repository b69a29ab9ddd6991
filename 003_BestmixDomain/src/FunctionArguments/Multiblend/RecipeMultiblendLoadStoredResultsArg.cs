/*
 * Holds two flags for loading stored multiblend results: whether the same recipe may occur more
 * than once, and whether error messages are shown. Both are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendLoadStoredResultsArg:CustomFunctionArgument
    {
        public RecipeMultiblendLoadStoredResultsArg(bool allowMultipleOccurrencesOfRecipes, bool showErrorMessages)
        {
            AllowMultipleOccurrencesOfRecipes = allowMultipleOccurrencesOfRecipes;
            ShowErrorMessages = showErrorMessages;
        }
        public bool AllowMultipleOccurrencesOfRecipes { get; }
        public bool ShowErrorMessages { get; }
    }
}
