/*
 * Checks that ApiFilter.ToDynamicLinqString builds a Dynamic LINQ predicate comparing a DateTime
 * and a Guid property with values given as strings.
 */
using System.Linq.Dynamic.Core;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class ApiFilterTestRow
{
    public DateTime ValidFrom { get; set; }
    public Guid Key { get; set; }
}

public class ApiFilterTests
{
    [Fact]
    public void ToDynamicLinqString_DateAndGuidValues_FilterTheRows()
    {
        var key = Guid.NewGuid();
        var rows = new[]
        {
            new ApiFilterTestRow { ValidFrom = new DateTime(2024, 3, 1), Key = key },
            new ApiFilterTestRow { ValidFrom = new DateTime(2024, 3, 1), Key = Guid.NewGuid() },
            new ApiFilterTestRow { ValidFrom = new DateTime(2024, 4, 1), Key = key },
        };
        // Both conditions must hold. Row 1 matches the date but not the key, and row 2 matches the
        // key but not the date.
        var filter = new ApiFilter { { "ValidFrom", "2024-03-01" }, { "Key", key.ToString() } };

        var found = rows.AsQueryable().Where(filter.ToDynamicLinqString<ApiFilterTestRow>()).ToList();

        Assert.Same(rows[0], Assert.Single(found));
    }
}
