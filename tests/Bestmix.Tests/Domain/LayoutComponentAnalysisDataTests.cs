using System.Collections.Generic;
using Bestmix.Domain.Dtos.Labeling;
using Xunit;

namespace Bestmix.Tests.Domain;

// A label is printed per language from a copy of the analysis that holds only that language's
// texts. Everything else of each nutrient must come along, or the printed label loses it.
public class LayoutComponentAnalysisDataTests
{
    [Fact]
    public void PerLanguageCopy_KeepsTheNutrientsRecognitionNumber()
    {
        var analysis = new LayoutComponentAnalysisData
        {
            NutrientSetDescription = ["Set EN", "Set NL"],
            Nutrients =
            [
                new LayoutComponentAnalysisData.Nutrient
                {
                    Id = 3,
                    Code = "E300",
                    UnitDescriptions = ["mg", "mg"],
                    Descriptions = ["Vitamin C", "Vitamine C"],
                    RecognitionNumber = "3a300",
                },
            ],
        };

        var copy = (LayoutComponentAnalysisData)analysis.GetLayoutComponentDataForLanguageIndex(
            2, new Dictionary<int, int> { [1] = 0, [2] = 1 }, null);

        var nutrient = Assert.Single(copy.Nutrients);
        Assert.Equal("Vitamine C", nutrient.Description);
        Assert.Equal("3a300", nutrient.RecognitionNumber);
    }
}
