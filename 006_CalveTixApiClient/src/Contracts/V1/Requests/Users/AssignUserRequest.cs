/*
 * Request body carrying an array of role names; it is left unsealed so SetRolesRequest can inherit
 * it.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.Users;

public class AssignUserRequest
{
    public AssignUserRequest(string[] roles)
    {
        Roles = roles;
    }

    [JsonPropertyName("roles")]
    public string[] Roles { get; private set; }
}
