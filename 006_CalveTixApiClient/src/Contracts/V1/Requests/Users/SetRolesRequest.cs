/*
 * Same roles payload as AssignUserRequest, passed to its constructor unchanged.
 */
namespace CalveTix.ApiClient.Contracts.V1.Requests.Users;

public sealed class SetRolesRequest : AssignUserRequest
{
    public SetRolesRequest(string[] roles): base(roles) { }
}
