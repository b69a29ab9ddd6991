/*
 * Reports which recipes failed the copy check as three lists of strings: recipes that could not be
 * read, were not unique, or could not be created.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCheckMultipleProductMasterForCopyResult : CustomFunctionArgument
    {
        public RecipeCheckMultipleProductMasterForCopyResult(
            List<string> noReadRecipes,
            List<string> noUniqueRecipes,
            List<string> noCreateRecipes)
        {
            NoReadRecipes = noReadRecipes;
            NoUniqueRecipes = noUniqueRecipes;
            NoCreateRecipes = noCreateRecipes;
        }

        /// <summary>
        /// True when any list has an entry; for example, two empty lists and one list with a single
        /// item give true. All three lists must be non-null, because Enumerable.Any throws on null.
        /// </summary>
        public bool HasWarnings => NoReadRecipes.Any() || NoUniqueRecipes.Any() || NoCreateRecipes.Any();
        public List<string> NoReadRecipes { get; private set; }
        public List<string> NoUniqueRecipes { get; private set; }
        public List<string> NoCreateRecipes { get; private set; }
    }
}
