using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Xunit;

namespace Bestmix.Tests.Domain;

// The recipe comparison overview copies each consolidated composition row into one overview row;
// every difference column must carry the figure of the same column of the source row.
[Collection("NorrorelCatalogues")]
public class CompareRecipeOverviewRowTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FromConsolidatedCompositionRow_LimitPercentageColumnsHoldThePercentage()
    {
        var compositionRow = new CompareRecipeConsolidatedCompositionRow
        {
            VisualLowerLimitDifference = 2,
            VisualLowerLimitDifferencePerc = 25,
            VisualUpperLimitDifference = -3,
            VisualUpperLimitDifferencePerc = -10,
        };

        var overviewRow = new CompareRecipeOverviewRow(compositionRow, 2);

        Assert.Equal(2, overviewRow.LowerLimitDifference);
        Assert.Equal(25, overviewRow.LowerLimitDifferencePerc);
        Assert.Equal(-3, overviewRow.UpperLimitDifference);
        Assert.Equal(-10, overviewRow.UpperLimitDifferencePerc);
    }
}
