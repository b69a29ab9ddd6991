/*
 * Each test writes a value with ToJson, reads it back into the same type with FromJson, and checks
 * that a field the user set survives.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Settings, rows and function results travel as JSON between client, server and database; what
/// a user set must come back after a round trip.
/// </summary>
[Collection("NorrorelCatalogues")]
public class StoredJsonRoundTripTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void ConfigurationSettingsKeepTheConsolidatedCompositionExportFlag()
    {
        var settings = new ConfigurationSettings { ExportConsolidatedComposition = true };

        var reloaded = settings.ToJson().FromJson<ConfigurationSettings>();

        Assert.True(reloaded.ExportConsolidatedComposition);
    }

    [Fact]
    public void PerLotNutrientValueKeepsItsTolerance()
    {
        // The tolerance is a nested object, so the round trip must carry the child value as well
        // as the top-level fields.
        var value = new NutrientAnalysisDisplayValue { NutrientId = 3, Tolerance = new ToleranceValue { NutrientId = 3, MinWarningProduct = 1.5 } };

        var reloaded = value.ToJson().FromJson<NutrientAnalysisDisplayValue>();

        Assert.Equal(1.5, reloaded.Tolerance?.MinWarningProduct);
    }

    [Fact]
    public void LinkedProductRowModelsResultKeepsItsIdAndProducts()
    {
        var result = new FormulaGetLinkedProductRowModelsResult(42, [new ProductRowModel()]);

        var reloaded = result.ToJson().FromJson<FormulaGetLinkedProductRowModelsResult>();

        Assert.Equal(42, reloaded.LinkedActiveProductId);
        // Single checks only that the list keeps its one element, not any values inside the empty
        // ProductRowModel.
        Assert.Single(reloaded.Products);
    }
}
