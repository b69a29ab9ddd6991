/*
 * Input for looking up product master data during post-processing. It carries the main formula's
 * typed id, the ids of active recipes, the formula master guids of inactive recipes and the
 * material tree. Active recipes are addressed by int id, while inactive ones are addressed only by
 * formula master guid, so the two sets cannot be merged directly.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain.FunctionArguments.Recipes;

public class RecipePostProcessingGetProductMasterDataArg : CustomFunctionArgument
{
    public RecipePostProcessingGetProductMasterDataArg(NorrorelTypedId mainFormulaTypedId, HashSet<int> activeRecipeIds,
        HashSet<Guid> inactiveRecipeFormulaMasterGuids,
        MaterialTreeDTO materialTree)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        ActiveRecipeIds = activeRecipeIds;
        InactiveRecipeFormulaMasterGuids = inactiveRecipeFormulaMasterGuids;
        MaterialTree = materialTree;
    }

    /// <summary>
    /// Used when materialTree is created for an existing productMaster
    /// </summary>
    public NorrorelTypedId MainFormulaTypedId { get; }

    public HashSet<int> ActiveRecipeIds { get; }
    public HashSet<Guid> InactiveRecipeFormulaMasterGuids { get; }
    public MaterialTreeDTO MaterialTree { get; }
}
