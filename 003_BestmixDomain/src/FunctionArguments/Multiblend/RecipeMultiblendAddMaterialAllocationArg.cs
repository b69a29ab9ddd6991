/*
 * Carries a site id, a dimension id and whether a solution is available, for adding a material
 * allocation in a multiblend. All three values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendAddMaterialAllocationArg : CustomFunctionArgument
    {
        public RecipeMultiblendAddMaterialAllocationArg(int siteId, int dimensionId, bool solutionAvailable)
        {
            SiteId = siteId;
            DimensionId = dimensionId;
            SolutionAvailable = solutionAvailable;
        }

        public int SiteId { get; }
        public int DimensionId { get; }
        public bool SolutionAvailable { get; }
    }
}
