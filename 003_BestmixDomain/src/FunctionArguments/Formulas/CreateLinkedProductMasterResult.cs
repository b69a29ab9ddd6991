/*
 * Result of linking a product master to a recipe. The recipe id and the linked flag are read-only,
 * and every other field is assigned afterwards through its setter.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class CreateLinkedProductMasterResult
{
    /// <summary>
    /// Json.NET deserializes through this constructor, matching its parameters to the two read-only
    /// properties by name.
    /// </summary>
    [JsonConstructor]
    public CreateLinkedProductMasterResult(int recipeId, bool productMasterIsLinked)
    {
        RecipeId = recipeId;
        ProductMasterIsLinked = productMasterIsLinked;
    }

    public CreateLinkedProductMasterResult(int recipeId, bool productMasterIsLinked, TokenWithParameters errorResult)
        : this(recipeId, productMasterIsLinked)
    {
        ErrorResult = errorResult;
    }

    public int RecipeId { get; }

    public bool ProductMasterIsLinked { get; }

    public bool NewProductMasterIsCreated { get; set; }

    public int? ProductMasterId { get; set; }

    public string RecipeTs { get; set; }

    public TokenWithParameters ErrorResult { get; set; }

    public DateTime RecipeModifiedOn { get; set; }

    public string RecipeModifiedBy { get; set; }

    public ProductMaster ProductMaster { get; set; }

    /// <summary>
    /// Starts as true, so it reads false only after something sets it.
    /// </summary>
    public bool HasPermissionsDefaultLabelSettings { get; set; } = true;
}
