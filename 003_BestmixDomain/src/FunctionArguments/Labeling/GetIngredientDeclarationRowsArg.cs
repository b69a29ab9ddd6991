/*
 * Feeds the declaration-row builder with all declaration ingredient ids and, keyed by those ids,
 * their allergen ids, origin ids and parameter declaration values. It also carries every parameter
 * id of the declaration set.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Labeling;

public class GetIngredientDeclarationRowsArg : CustomFunctionArgument
{
    public GetIngredientDeclarationRowsArg(List<int> allDeclarationIngredientIds, Dictionary<int, List<int>> allergensByDeclarationIngredientId, 
        Dictionary<int, List<int>> originsByDeclarationIngredientId,
        Dictionary<int, ParameterDeclarationValueCollection> parameterDeclarationValuesByDeclarationIngredientId,
         List<int> allDeclarationSetParameterIds)
    {
        // All five references are stored as given. Nothing here checks that the ids in the list
        // match the dictionary keys, so an id can lack an entry in any of the dictionaries.
        AllDeclarationIngredientIds = allDeclarationIngredientIds;
        AllergensByDeclarationIngredientId = allergensByDeclarationIngredientId;
        OriginsByDeclarationIngredientId = originsByDeclarationIngredientId;
        ParameterDeclarationValuesByDeclarationIngredientId = parameterDeclarationValuesByDeclarationIngredientId;
        AllDeclarationSetParameterIds = allDeclarationSetParameterIds;
    }
    public List<int> AllDeclarationIngredientIds { get; set; }
    public Dictionary<int, List<int>> AllergensByDeclarationIngredientId { get; set; }
    public Dictionary<int, List<int>> OriginsByDeclarationIngredientId { get; set; }
    public Dictionary<int, ParameterDeclarationValueCollection> ParameterDeclarationValuesByDeclarationIngredientId { get; set; }
    /// <summary>
    /// Covers the whole declaration set and is not tied to any single ingredient, unlike the
    /// per-ingredient values above.
    /// </summary>
    public List<int> AllDeclarationSetParameterIds { get; set; }
}
