/*
 * Carries the declaration set ids and layout component ids for fetching declaration data when
 * optimizing; it has the same two members as RecipeGetDeclarationDataArg.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetDeclarationDataForOptimizeArg : CustomFunctionArgument
    {
        public RecipeGetDeclarationDataForOptimizeArg(
            List<int> declarationSetIds,
            List<int> layoutComponentIds)
        {
            DeclarationSetIds = declarationSetIds;
            LayoutComponentIds = layoutComponentIds;
        }

        public List<int> DeclarationSetIds { get; set; }
        public List<int> LayoutComponentIds { get; set; }
    }
}
