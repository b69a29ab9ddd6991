using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Xunit;

namespace Bestmix.Tests.Domain;

// Once the row is shown in another currency, editing one cost limit converts the other stored
// limit as well (shown value * MaxCostFactor / PriceWeightUnitFactor).
[Collection("NorrorelCatalogues")]
public class BatchProcessingRecipeMaterialCostConstraintRowTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void EditingMinimumInANewCurrency_ReconvertsTheStoredMaximum()
    {
        var row = new BatchProcessingRecipeMaterialCostConstraintRow
        {
            CostConstraint = new MaterialCostConstraint
            {
                CurrencyId = 1, VisualMaximalCostMaximum = 10, MaximalCostMaximum = 10
            },
            CurrencyId = 2, MaxCostFactor = 2, PriceWeightUnitFactor = 4
        };

        row.VisualMaximalCostMinimum = 6;

        Assert.Equal(3, row.CostConstraint.MaximalCostMinimum);
        Assert.Equal(5, row.CostConstraint.MaximalCostMaximum);
        Assert.Equal(2, row.CostConstraint.CurrencyId);
    }
}
