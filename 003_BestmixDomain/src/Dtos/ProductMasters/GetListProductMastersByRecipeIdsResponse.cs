/*
 * Product masters and recipe links keyed by int. With nullable enabled, either of them may be
 * null.
 */
#nullable enable
using System.Collections.Generic;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.ProductMasters;

public class GetListProductMastersByRecipeIdsResponse
{
    public List<ListProductMaster>? ListProductMasters { get; set; }
    public Dictionary<int, RecipeProductMaster>? RecipeProductMasterLinks { get; set; }
}
