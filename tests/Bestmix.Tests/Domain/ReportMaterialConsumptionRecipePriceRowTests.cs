using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.Report;
using Xunit;

namespace Bestmix.Tests.Domain;

// Merging recipe price rows with the active product's price rows gives one row per recipe and
// dimension, with the recipe price and the product price side by side.
[Collection("NorrorelCatalogues")]
public class ReportMaterialConsumptionRecipePriceRowTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void Merge_RecipeRowWithoutDimension_AndNoProductRow_KeepsTheRecipePrice()
    {
        var recipeRows = new List<ReportMaterialConsumptionRecipePriceRow>
        {
            new() { RecipeId = 5, DimensionId = null, Price = 12.5 }
        };

        var rows = ReportMaterialConsumptionRecipePriceRow
            .MergeRecipeAndActiveProductRows(recipeRows, new List<ReportMaterialConsumptionRecipePriceRow>())
            .ToList();

        var row = Assert.Single(rows);
        Assert.Equal(5, row.RecipeId);
        Assert.Null(row.DimensionId);
        Assert.Equal(12.5, row.RecipePrice);
        Assert.Null(row.ProductPrice);
    }
}
