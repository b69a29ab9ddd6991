/*
 * Request body for creating a user from a name and an email, stored without validation and
 * serialized under the name and email keys.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.Users;

public sealed class CreateUserRequest
{
    public CreateUserRequest(string name, string email)
    {
        Name = name;
        Email = email;
    }

    [JsonPropertyName("name")]
    public string Name { get; private set; }
    
    [JsonPropertyName("email")] 
    public string Email { get; private set; }
}
