/*
 * Wraps an optional declaration method id, where a null id stands for the default method and is
 * shown with the Field_DefaultDeclarationMethod text. Equality and hashing use only the id. Two
 * instances with the same id are equal, and so are two instances whose ids are both null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using static Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Domain.Dtos.Ingredients;

using System;

public class IngredientDeclarationMethodDto : OverwritableObjectWithListObjects, IEquatable<IngredientDeclarationMethodDto>
{
    public IngredientDeclarationMethodDto(int? declarationMethodId = null)
    {
        DeclarationMethodId = declarationMethodId;
    }
        
    public int? DeclarationMethodId { get; set; }

    [JsonIgnore] 
    public ListDeclarationMethod DeclarationMethod => GetListObject<ListDeclarationMethod>(DeclarationMethodId);

    /// <summary>
    /// A non-null id relies on GetListObject finding a matching method, whose own text is then
    /// returned.
    /// </summary>
    [JsonIgnore] public string DescriptionOrNoDescription => DeclarationMethodId == null
        ? Field_DefaultDeclarationMethod
        : DeclarationMethod.DescriptionOrNoDescription;

    [JsonIgnore] public string DisplayValue => DeclarationMethodId == null
        ? Field_DefaultDeclarationMethod
        : DeclarationMethod.DisplayValue;

    public bool Equals(IngredientDeclarationMethodDto other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
            
        return DeclarationMethodId == other.DeclarationMethodId;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as IngredientDeclarationMethodDto);
    }

    public override int GetHashCode()
    {
        // A null id hashes to 0 and equal ids hash alike, which keeps hashing consistent with
        // Equals.
        return DeclarationMethodId.GetHashCode();
    }
}
