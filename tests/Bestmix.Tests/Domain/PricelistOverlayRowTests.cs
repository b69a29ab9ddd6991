using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The overlay price processing grids can show only the rows with values; a site overlay row whose
/// prices are fixed costs has values, in the per-overlay and the per-pricelist view alike.
/// </summary>
public class PricelistOverlayRowTests
{
    [Fact]
    public void RowWithOnlyAFixedCostHasValues()
    {
        var price = new IngredientPricelistPriceVisualValue();
        price.VisualValue.FixedCostValue = 12.5;
        var overlayRow = new BatchProcessingIngredientPricelistPricesPerOverlayRow<ListSite>();
        overlayRow.VisualValues.Add(price);
        var pricelistRow = new BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow();
        pricelistRow.VisualValues.Add(new OverlayPriceVisualValue { VisualValue = price.VisualValue });

        Assert.True(overlayRow.HasValues);
        Assert.True(pricelistRow.HasValues);
    }
}
