using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    /// <summary>
    /// Result arg from <see cref="NorrorelEntryPoints.Recipe_CopyCustomerSpecificClusterToNewGeneral"/>.
    /// </summary>
    public class RecipeCopyCustomerSpecificToNewGeneralResult : CustomFunctionArgument
    {
        /// <summary>
        /// The three warning lists always start empty and non-null, so HasWarnings is false until
        /// ids are added.
        /// </summary>
        public RecipeCopyCustomerSpecificToNewGeneralResult(
            bool copySucceeded,
            TokenWithParameters failureToken = null)
        {
            CopySucceeded = copySucceeded;
            FailureToken = failureToken;
            NoReadRecipes = new List<int>();
            NoUniqueRecipes = new List<int>();
            NoCreateRecipes = new List<int>();
        }

        /// <summary>
        /// Flag indicating if the copy operation succeeded.
        /// </summary>
        public bool CopySucceeded { get; }

        /// <summary>
        /// A lookup token indicating the failure reason, only if <see cref="CopySucceeded"/> is FALSE.
        /// </summary>
        public TokenWithParameters FailureToken { get; }

        /// <summary>
        /// List of recipe ids that were not read (due to missing access rights).
        /// </summary>
        public List<int> NoReadRecipes { get; }

        /// <summary>
        /// List of recipe ids that would be be not unique after copy.
        /// </summary>
        public List<int> NoUniqueRecipes { get; }

        /// <summary>
        /// List of recipe ids that could not be created (due to missing access rights).
        /// </summary>
        public List<int> NoCreateRecipes { get; }

        /// <summary>
        /// Flag that indicates if some recipes were not copied, because of missing rights or uniqueness constraint.
        /// </summary>
        public bool HasWarnings => NoReadRecipes.Any() || NoUniqueRecipes.Any() || NoCreateRecipes.Any();
    }
}
