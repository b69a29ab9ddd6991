/*
 * Pairs one organisation id with the role names a user holds in it, nested inside the user
 * responses.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.Users;

[SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeNotEvident")]
public sealed class OrganizationResponse
{
    public OrganizationResponse(Guid organizationId, string[] roles)
    {
        OrganizationId = organizationId;
        Roles = roles;
    }

    /// <summary>
    /// The wire key is spelled organisation_id.
    /// </summary>
    [JsonPropertyName("organisation_id")]
    public Guid OrganizationId { get; set; }

    [JsonPropertyName("roles")]
    public string[] Roles { get; set; }
}
