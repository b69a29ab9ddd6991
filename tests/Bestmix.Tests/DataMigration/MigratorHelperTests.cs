using Bestmix.DataMigration.Helpers;
using Bestmix.Domain.DataMigration.BX3;
using Xunit;

namespace Bestmix.Tests.DataMigration;

/// <summary>
/// The folder migration joins each BX3 group with its descriptions (read by two queries) before the
/// groups are sent; the join itself needs no database.
/// </summary>
public class MigratorHelperTests
{
    [Fact]
    public async Task GetGroupData_gives_each_group_its_own_descriptions_and_the_domain_type()
    {
        var groups = Task.FromResult(new List<BX3Group> { new() { Id = 1, Code = "G1" }, new() { Id = 2, Code = "G2", IdOfParent = 1 } });
        var descriptions = Task.FromResult(new List<BX3Description>
        {
            new() { IdOfParent = 1, Languagecode = "EN", DescriptionShort = "Minerals" },
            new() { IdOfParent = 3, Languagecode = "EN", DescriptionShort = "Other group" },
            new() { IdOfParent = 1, Languagecode = "NL", DescriptionShort = "Mineralen" },
        });

        var result = await MigratorHelper.GetGroupData("Nutrient", groups, descriptions);

        Assert.Equal(new[] { "Minerals", "Mineralen" }, result[0].Descriptions.Select(x => x.DescriptionShort));
        // A group without descriptions gets an empty list, not null.
        Assert.Empty(result[1].Descriptions);
        Assert.All(result, x => Assert.Equal("Nutrient", x.DomainTypeName));
    }
}
