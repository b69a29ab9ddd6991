using Bestmix.Domain.DomainObjects;
using Xunit;

namespace Bestmix.Tests.Domain;

// The add methods let the same role id in twice; removing that role must still take it away.
[Collection("NorrorelCatalogues")]
public class UserTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void RemoveRole_AfterTheSameRoleWasAddedTwice_TakesItAway()
    {
        var user = new User();
        user.AddSecurityRole(7);
        user.AddSecurityRole(7);
        user.AddApprovalRole(3);
        user.AddApprovalRole(3);

        user.RemoveSecurityRole(7);
        user.RemoveApprovalRole(3);

        Assert.Empty(user.BelongsToSecurityRoleIds);
        Assert.Empty(user.BelongsToApprovalRoleIds);
    }
}
