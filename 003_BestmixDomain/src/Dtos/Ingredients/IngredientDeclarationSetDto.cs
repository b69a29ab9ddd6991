/*
 * Groups the declaration methods chosen for one declaration set; the set itself is looked up by id
 * and is not serialized.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Ingredients;

public class IngredientDeclarationSetDto : OverwritableObjectWithListObjects
{
    public IngredientDeclarationSetDto(int declarationSetId)
    {
        DeclarationSetId = declarationSetId;
        // Starts empty so callers can add methods without a null check.
        DeclarationMethods = new List<IngredientDeclarationMethodDto>();
    }

    public int DeclarationSetId { get; set; }

    [JsonIgnore]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    public List<IngredientDeclarationMethodDto> DeclarationMethods { get; set; }
}
