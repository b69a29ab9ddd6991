/*
 * Names one material allocation to remove by its id, together with its site and dimension; all
 * three values are fixed after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendRemoveMaterialAllocationArg : CustomFunctionArgument
{
    public RecipeMultiblendRemoveMaterialAllocationArg(int id, int siteId, int dimensionId)
    {
        Id = id;
        SiteId = siteId;
        DimensionId = dimensionId;
    }

    public int Id { get; }
    public int SiteId { get; }
    public int DimensionId { get; }
}
