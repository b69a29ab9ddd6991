using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Domain;

// The overlay option of an ingredient analysis report value reports the overlay figures only; the
// base name picks dry matter or product, like the formatted overlay option.
[Collection("NorrorelCatalogues")]
public class ReportIngredientAnalysisValueTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void OverlayOptionUnformatted_OnReferenceBase_GivesTheOverlayProductValue()
    {
        var value = new ReportIngredientAnalysisValue
        {
            ReportAnalysisBaseName = BestmixFormulaNutrientValueType.OnRef.Name,
            DisplayValueOnProduct = new AnalysisDisplayValue { Value = 10 },
            DisplayOverlayValueOnProduct = new AnalysisDisplayValue { Value = 14 },
            DisplayOverlayValueOnDryMatter = new AnalysisDisplayValue(true) { Value = 16 }
        };

        Assert.Equal(14, value.ReportOverlayValueOptionUnformatted);
    }
}
