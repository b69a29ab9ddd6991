namespace Jaldatia.Launcher.Bum;

/// <summary>
/// What the user management service knows of a user: the tenants they may open.
/// </summary>
public class UserInformation
{
    public List<Tenant> Tenants { get; set; } = [];
}
