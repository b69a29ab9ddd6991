/*
 * Collects alternative solution results in one list, created empty; with no setter, callers always
 * add to this same instance.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendAlternativeSolutionsResult
    {
        public List<RecipeMultiblendAlternativeSolutionResult> RecipeMultiblendAlternativeSolutionResults { get; }

        public RecipeMultiblendAlternativeSolutionsResult()
        {
            this.RecipeMultiblendAlternativeSolutionResults = new List<RecipeMultiblendAlternativeSolutionResult>();
        }
    }
}
