using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

// The domain catalogues and meta model are process-wide; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class PermissionSetTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FilterAllowedListObjects_AllOutsideTheSubscription_GivesAnEmptyList()
    {
        var equations = new List<IListObject> { new ListEquation { Id = 1, ModelName = "Dairy" } };

        var allowed = PermissionSet.Unauthorized.FilterAllowedListObjects(equations, EntityPermission.Read);

        Assert.Empty(allowed);
    }
}
