using Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The site overlay overview (BatchProcessingIngredientSiteOverlayAnalysisHelper) builds its rows for the
/// configuration's ingredients from the overlays found per ingredient.
/// </summary>
public class IngredientSiteOverlayAnalysisRowBuilderTests
{
    [Fact]
    public void AnIngredientWithoutSiteOverlaysGetsNoSiteRows()
    {
        var (siteRows, analysisRows) = IngredientSiteOverlayAnalysisRowBuilder.BuildRows([11], [],
            new Dictionary<int, List<IngredientSiteOverlay>>(), new Dictionary<int, NutrientDisplayFormatter>());

        Assert.Empty(siteRows);
        Assert.Empty(analysisRows);
    }
}
