using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Xunit;

namespace Bestmix.Tests.Domain;

[Collection("NorrorelCatalogues")]
public class BatchProcessingRecipeNutrientCostConstraintRowTests : IClassFixture<DomainCatalogueFixture>
{
    // A row made for a nutrient and constraint type holds a used constraint for that same pair,
    // and editing the maximum in a new currency converts the stored minimum too.
    [Fact]
    public void RowForANutrient_IsUsable_AndReconvertsTheOtherLimitOnACurrencyChange()
    {
        var row = new BatchProcessingRecipeNutrientCostConstraintRow(42, "OnProduct");

        Assert.True(row.Use);
        Assert.Equal(42, row.CostConstraint.NutrientId);
        Assert.Equal("OnProduct", row.CostConstraint.ConstraintTypeName);

        row.CostConstraint = new NutrientCostConstraint
        {
            CurrencyId = 1, VisualMaximalCostMinimum = 8, MaximalCostMinimum = 8
        };
        row.CurrencyId = 2;
        row.MaxCostFactor = 2;
        row.PriceWeightUnitFactor = 4;

        row.VisualMaximalCostMaximum = 20;

        Assert.Equal(10, row.CostConstraint.MaximalCostMaximum);
        Assert.Equal(4, row.CostConstraint.MaximalCostMinimum);
    }
}
