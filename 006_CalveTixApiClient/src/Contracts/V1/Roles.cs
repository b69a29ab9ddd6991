/*
 * Defines the uppercase role name strings as public constants, so callers compile the values in.
 */
namespace CalveTix.ApiClient.Contracts.V1;

public static class Roles
{
    public const string Pig = "PIG";
    public const string Broiler = "BROILER";
    public const string Dairy = "DAIRY";
    public const string FeedOnly = "FEEDONLY";
    public const string ReadOnly = "READONLY";
}
