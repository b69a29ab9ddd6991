/*
 * One ingredient entry inside a feed phase: an ingredient code, a location code and the proportion
 * it takes in that phase.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;

public sealed class IngredientRequest
{
    public IngredientRequest(string ingredientCode, string locationCode, double proportion)
    {
        IngredientCode = ingredientCode;
        LocationCode = locationCode;
        Proportion = proportion;
    }

    /// <summary>
    /// The serialized keys are shortened to ingredient_cd and location_cd rather than following the
    /// property names.
    /// </summary>
    [JsonPropertyName("ingredient_cd")]
    public string IngredientCode { get; private set; }
    
    [JsonPropertyName("location_cd")]
    public string LocationCode { get; private set; }
    
    [JsonPropertyName("proportion")]
    public double Proportion { get; private set; }
}
