/*
 * Request body naming a feed phase and the ingredients that make it up, serialized with snake_case
 * JSON keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;

public sealed class FeedCompositionValueRequest
{
    public FeedCompositionValueRequest(string phaseName, List<IngredientRequest> ingredients)
    {
        PhaseName = phaseName;
        // The list reference is kept, not copied.
        Ingredients = ingredients;
    }

    [JsonPropertyName("phase_name")]
    public string PhaseName { get; private set; }
    
    [JsonPropertyName("ingredients")] 
    public List<IngredientRequest> Ingredients { get; private set; }
}
