/*
 * Holds field-type names as string constants, which compile into callers.
 */
namespace Bestmix.Business.Helpers.SyncTenants;

public static class FieldType
{
    public const string Alphanumeric = "Alphanumeric";
    public const string SelectFromList = "SelectFromList";
}
