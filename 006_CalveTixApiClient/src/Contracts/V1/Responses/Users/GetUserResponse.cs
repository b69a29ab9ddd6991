/*
 * Carries one user as returned by the user-listing calls, which deserialize an array of these; its
 * fields and JSON keys match CreateUserResponse, so a wire-format change must be made in both.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.Users;

public sealed class GetUserResponse(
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

    [JsonPropertyName("active")]
    public bool? Active { get; set; } = active;

    /// <summary>
    /// Roles live per organisation entry, so one user can hold different roles in each.
    /// </summary>
    [JsonPropertyName("organisations")]
    public OrganizationResponse[] Organizations { get; set; } = organizations;

    [JsonPropertyName("created_at")]
    public DateTime CreatedAt { get; set; } = createdAt;

    [JsonPropertyName("updated_at")]
    public DateTime UpdatedAt { get; set; } = updatedAt;
}
