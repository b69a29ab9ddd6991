/*
 * Describes an object that carries declaration data: a declaration ingredient and method chosen by
 * id, each with a read-only resolved object.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainInterfaces;

public interface IHasDeclarationValues
{
    public string MaterialTypeName { get; }
    public int? DeclarationIngredientId { get; set; }
    public ListDeclarationIngredient DeclarationIngredient { get; }
    /// <summary>
    /// The ingredient and overwritten value lists are settable and may be null; DeclarationValues
    /// and MixedDeclarations are read-only, so implementers supply them.
    /// </summary>
    List<IngredientDeclarationValue>? IngredientDeclarationValues { get; set; }
    List<IngredientDeclarationValue>? OverwrittenDeclarationValues { get; set; }
    List<IngredientDeclarationValue>? DeclarationValues { get; }
    int? DeclarationMethodId { get; set; }
    ListDeclarationMethod? DeclarationMethod { get; }
    string? DeclareAsName { get; set; }
    bool MixedDeclarations { get; }
}
