using Jaldatia.Launcher.Bum;

namespace Jaldatia.Launcher.Dtos;

/// <summary>
/// The tenants of one purpose, as grouped on the tenant selection page.
/// </summary>
public class PurposeWithTenantsDto
{
    public PurposeWithTenantsDto(string purpose)
    {
        Purpose = purpose;
    }

    public string Purpose { get; }
    public List<Tenant> Tenants { get; } = [];
}
