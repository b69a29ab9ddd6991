/*
 * Carries the declaration set ids and layout component ids for which declaration data is
 * requested; its shape matches RecipeGetDeclarationDataForOptimizeArg.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetDeclarationDataArg : CustomFunctionArgument
    {
        public RecipeGetDeclarationDataArg(List<int> declarationSetIds, List<int> layoutComponentIds)
        {
            DeclarationSetIds = declarationSetIds;
            LayoutComponentIds = layoutComponentIds;
        }

        public List<int> DeclarationSetIds { get; set; }
        public List<int> LayoutComponentIds { get; set; }
    }
}
