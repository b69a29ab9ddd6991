/*
 * Returns the built material bin-allocation rows along with a map from site id to lists of
 * internal material constraint ids. Both are set once by the constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialBinAllocationRowsResult : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialBinAllocationRowsResult(
        Dictionary<int, List<int>> internalMaterialConstraintIdsBySiteId,
        RecipeMultiblendMaterialBinAllocationRowCollection materialRows)
    {
        InternalMaterialConstraintIdsBySiteId = internalMaterialConstraintIdsBySiteId;
        MaterialRows = materialRows;
    }

    /// <summary>
    /// The dictionary and its lists are the producer's own instances, and the getter exposes them
    /// without copying.
    /// </summary>
    public Dictionary<int, List<int>> InternalMaterialConstraintIdsBySiteId { get; }
    public RecipeMultiblendMaterialBinAllocationRowCollection MaterialRows { get; }
}
