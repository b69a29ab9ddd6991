/*
 * Carries one ingredient's dry matter values under short JSON keys, so renaming a key changes the
 * serialized form that readers expect.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Ingredients;

public class IngredientDryMatterValue
{
    public IngredientDryMatterValue() {}

    public IngredientDryMatterValue(int ingredientId, double? dryMatterValue, double? visualDryMatterValue)
    {
        IngredientId = ingredientId;
        DryMatterValue = dryMatterValue;
        VisualDryMatterValue = visualDryMatterValue;
    }
    
    [JsonProperty("Id")]
    public int IngredientId { get; set; }
    
    [JsonProperty("DMV")]
    public double? DryMatterValue { get; set; }
    
    [JsonProperty("VDMV")]
    public double? VisualDryMatterValue { get; set; }
    
    /// <summary>
    /// Not set by the constructor, so it stays null unless assigned.
    /// </summary>
    [JsonProperty("RefV")]
    public double? ReferenceValue { get; set; }
}
