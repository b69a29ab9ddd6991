/*
 * Declares the read-only user fields that implementing types expose: identity, contact details,
 * active flag, organization memberships and timestamps.
 */
using CalveTix.ApiClient.Contracts.V1.Responses.Users;

namespace CalveTix.ApiClient.Contracts;

public interface IHasCalveTixUserData
{
    Guid Id { get; }
    string Name { get; }
    string Email { get; }
    bool? Active { get; }
    OrganizationResponse[] Organizations { get; }
    DateTime CreatedAt { get; }
    DateTime UpdatedAt { get; }
}
