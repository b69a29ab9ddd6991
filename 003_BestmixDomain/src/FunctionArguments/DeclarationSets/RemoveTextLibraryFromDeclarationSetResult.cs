using System.Collections.Generic;

using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.FunctionArguments.DeclarationSets
{
    /// <summary>
    /// Reports which ingredients and recipes are linked to the text libraries being removed from a
    /// declaration set. Each dictionary maps a text library id to the linked entity ids.
    /// </summary>
    public class RemoveTextLibraryFromDeclarationSetResult : CustomFunctionArgument
    {
        /// <summary>
        /// The empty dictionary from this initializer is replaced by the constructor argument, so
        /// passing null leaves this property null.
        /// </summary>
        public Dictionary<int, List<int>> LinkedIngredientsByTextLibraryId { get; } = new Dictionary<int, List<int>>();
        public Dictionary<int, List<int>> LinkedRecipesByTextLibraryId { get; } = new Dictionary<int, List<int>>();

        public RemoveTextLibraryFromDeclarationSetResult(
            Dictionary<int, List<int>> linkedIngredientsByTextLibraryId,
            Dictionary<int, List<int>> linkedRecipesByTextLibraryId)
        {
            LinkedIngredientsByTextLibraryId = linkedIngredientsByTextLibraryId;
            LinkedRecipesByTextLibraryId = linkedRecipesByTextLibraryId;
        }

        /// <summary>
        /// Logging is wanted when either dictionary holds entries according to IsNotNullOrEmpty.
        /// For example, no linked ingredients and one linked recipe still gives true.
        /// </summary>
        public bool HasLogging => LinkedIngredientsByTextLibraryId.IsNotNullOrEmpty()
                                  || LinkedRecipesByTextLibraryId.IsNotNullOrEmpty();
    }
}
