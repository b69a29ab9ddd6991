/*
 * One batch of recipe rows to save, with a material tree for each main recipe id and an optional
 * database dimension id. All three properties have public setters, and the collections are held by
 * reference.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveRecipesStagingBatch : CustomFunctionArgument
{
    public RecipeMultiblendSaveRecipesStagingBatch(int? dbDimensionId,
        Dictionary<int, MaterialTreeDTO> materialTreeDTOByMainRecipeId,
        List<RecipeMultiblendRecipeDataSaveRowModel> recipesToSave)
    {
        DbDimensionId = dbDimensionId;
        MaterialTreeDTOByMainRecipeId = materialTreeDTOByMainRecipeId;
        RecipesToSave = recipesToSave;
    }

    /// <summary>
    /// Nullable, so a batch can be built without a dimension id, and readers must handle null.
    /// </summary>
    public int? DbDimensionId { get; set; }
    public Dictionary<int, MaterialTreeDTO> MaterialTreeDTOByMainRecipeId { get; set; }
    public List<RecipeMultiblendRecipeDataSaveRowModel> RecipesToSave { get; set; }
}
