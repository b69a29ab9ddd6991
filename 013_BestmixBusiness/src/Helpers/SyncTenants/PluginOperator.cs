/*
 * Holds operator names as constants; NotIn's value contains a space.
 */
namespace Bestmix.Business.Helpers.SyncTenants;

public static class PluginOperator
{
    public const string In = "In";
    public const string NotIn = "Not in";
}
