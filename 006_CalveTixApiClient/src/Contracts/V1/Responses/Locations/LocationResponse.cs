using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.Locations;

/// <summary>
/// A location code with its human readable name, the pair the ingredient lines refer to by code.
/// </summary>
public sealed class LocationResponse(string locationCode, string locationName)
{
    [JsonPropertyName("location_cd")]
    public string LocationCode { get; set; } = locationCode;

    [JsonPropertyName("location_name")]
    public string LocationName { get; set; } = locationName;
}
