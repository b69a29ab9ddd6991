using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Enums;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The role's default pass (run by the framework's role completion after the security property
/// rows are added) raises the site-bypass row of site -1 to list, read and create; the per-site row
/// of site -1 keeps the level the completion gave it.
/// </summary>
[Collection("NorrorelCatalogues")]
public class SecurityRoleDefaultPermissionTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void DefaultPassRaisesOnlyTheSiteBypassRow()
    {
        var typeName = BestmixDomainType.Ingredient.Name;
        var perSite = new SecurityPropertyPermission
        {
            DomainTypeName = typeName, SecurityPropertyFieldName = "SiteId", SecurityPropertyValue = "-1",
            Mode = SecurityPropertyMode.PerInstanceForeignKeyId, Permission = EntityPermission.None,
            PermissionVersionName = SecurityPropertyPermission.NoVersion
        };
        var bypass = new SecurityPropertyPermission
        {
            DomainTypeName = typeName, SecurityPropertyFieldName = "SiteId", SecurityPropertyValue = "-1",
            Mode = SecurityPropertyMode.Bypass, Permission = EntityPermission.None,
            PermissionVersionName = SecurityPropertyPermission.NoVersion
        };
        var role = new SecurityRole();
        role.SecurityPropertyPermissions.Add(perSite);
        role.SecurityPropertyPermissions.Add(bypass);

        role.ProcessDefaultPermissions(typeName);

        Assert.Equal(EntityPermission.None, perSite.Permission);
        Assert.Equal(EntityPermission.DownwardsAndCreate, bypass.Permission);
        Assert.True(bypass.Permission.HasFlag(EntityPermission.Read | EntityPermission.Create));
        Assert.False(bypass.Permission.HasFlag(EntityPermission.Update));
    }
}
