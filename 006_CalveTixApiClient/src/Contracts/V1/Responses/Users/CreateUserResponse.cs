/*
 * Holds the user record that the client's create, get, activate, assign and role-setting calls
 * deserialize; each property is seeded from the matching constructor parameter and keeps a public
 * setter.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.Users;

/// <summary>
/// Same fields as GetUserResponse; both implement IHasCalveTixUserData so callers can handle either
/// one.
/// </summary>
public sealed class CreateUserResponse(
    Guid id,
    string name,
    string email,
    bool? active,
    OrganizationResponse[] organizations,
    DateTime createdAt,
    DateTime updatedAt) : IHasCalveTixUserData
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; } = id;

    [JsonPropertyName("name")]
    public string Name { get; set; } = name;

    [JsonPropertyName("email")]
    public string Email { get; set; } = email;

    /// <summary>
    /// Nullable, so a null active value in the JSON stays null instead of being read as false.
    /// </summary>
    [JsonPropertyName("active")]
    public bool? Active { get; set; } = active;

    /// <summary>
    /// Read from the key organisations; each entry pairs an organisation id with the user's role
    /// names there.
    /// </summary>
    [JsonPropertyName("organisations")]
    public OrganizationResponse[] Organizations { get; set; } = organizations;

    [JsonPropertyName("created_at")]
    public DateTime CreatedAt { get; set; } = createdAt;

    [JsonPropertyName("updated_at")]
    public DateTime UpdatedAt { get; set; } = updatedAt;
}
