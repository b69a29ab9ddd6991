/*
 * Holds the connection string, tenant and username, all settable, plus a command timeout that
 * defaults to 120.
 */
namespace Norrorel.Framework.Backend.Repositories;

public class DbSettings(string connstr, string tenant, string username)
{
    public string Connstr { get; set; } = connstr;
    public string Tenant { get; set; } = tenant;
    public string Username { get; set; } = username;
    public int CommandTimeout { get; set; } = 120;
}
