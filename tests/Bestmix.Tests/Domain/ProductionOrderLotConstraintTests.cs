using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Domain;

// A lot row of a production order takes its minimum and maximum from the lot's material constraint,
// which holds quantities: the row shows that quantity, its share of the order's allocated quantity
// and the quantity per batch.
[Collection("NorrorelCatalogues")]
public class ProductionOrderLotConstraintTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void TheLotConstraint_GivesQuantities_AndTheirShareAndPerBatchValue()
    {
        var constraint = new MaterialConstraint
        {
            Use = true,
            ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name,
            VisualMinimum = 200,
            VisualMaximum = 500
        };
        // 4 batches, 2000 allocated in the order.
        var helper = new ProductionOrderMaterialConstraintHelper(4, 2000);

        var row = new ProductionOrderLotCompositionRow().SetLotConstraint(constraint, helper);

        Assert.True(row.Use);
        Assert.Equal(200, row.VisualMinimumQuantity!.Value, 10);
        Assert.Equal(10, row.VisualMinimum!.Value, 10);
        Assert.Equal(50, row.VisualMinimumBatch!.Value, 10);
        Assert.Equal(500, row.VisualMaximumQuantity!.Value, 10);
        Assert.Equal(25, row.VisualMaximum!.Value, 10);
        Assert.Equal(125, row.VisualMaximumBatch!.Value, 10);
    }
}
