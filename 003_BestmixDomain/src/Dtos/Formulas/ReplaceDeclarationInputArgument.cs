/*
 * Carries the state of one declaration-input replacement: the target declaration set, the
 * composition-value key being matched, and the outgoing dictionaries.
 * ExtendDictionaryWhenNecessary records an input only when that key is found in the set.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas;

public class ReplaceDeclarationInputArgument
{
    public int DeclarationSetId { get; set; }

    public string? CurrentRecipeDeclarationCompositionValueDomainKey { get; set; }
    public Dictionary<int, List<RecipeDeclarationCompositionValue>> OutgoingRecipeDeclarationCompositionValuesByDeclarationSetId { get; set; }

    public Dictionary<int, List<RecipeDeclarationInputDto>> OutgoingRecipeDeclarationInputByDeclarationSetId { get; set; } = new();

    /// <summary>
    /// Looks up the composition values stored for DeclarationSetId. If one has a DomainKey equal to
    /// CurrentRecipeDeclarationCompositionValueDomainKey, the dto is appended to the input list for
    /// the same set id; otherwise nothing changes.
    /// </summary>
    public void ExtendDictionaryWhenNecessary(RecipeDeclarationInputDto recipeDeclarationInputDto)
    {
        var valueListForKey = OutgoingRecipeDeclarationCompositionValuesByDeclarationSetId.GetValueForKey(DeclarationSetId);
        // FirstOrDefault stops at the first match, so duplicate keys still add the dto only once
        // per call.
        var singleOrDefault = valueListForKey?.FirstOrDefault(x => x.DomainKey == CurrentRecipeDeclarationCompositionValueDomainKey);
        if (singleOrDefault != null)
        {
            OutgoingRecipeDeclarationInputByDeclarationSetId.AddOrExtendValueListForKey(DeclarationSetId, recipeDeclarationInputDto);
        }
    }
}
