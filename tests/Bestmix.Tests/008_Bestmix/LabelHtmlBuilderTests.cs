using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Reporting.Labeling.Builders.Html;
using Norrorel.Framework.Blobs;
using Xunit;

namespace Bestmix.Tests.Reporting;

// The catalogues are process-wide; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class LabelHtmlBuilderTests : IClassFixture<ReportingCatalogueFixture>
{
    private static LayoutComponentAllergensData Allergens(params LayoutComponentAllergensData.Allergen[] allergens) =>
        new() { PrintSettings = new LabelPrintSettings(1), Allergens = [.. allergens] };

    private static LayoutComponentAllergensData.Allergen Allergen(string description, int sequence, string value = null) =>
        new() { Code = description, Descriptions = [description], Sequence = sequence, PrintValue = value != null, Values = [value] };

    [Fact]
    public void ContinuousAllergens_FollowTheirSequenceWithDelimitersAndEndCharacter()
    {
        var settings = new LayoutSettingsAllergens
        {
            Format = LayoutComponentFormat.Continuous.Name,
            Delimiter = ", ",
            EndDelimiter = new MultiLanguageText(" and "),
            EndCharacter = ".",
            FieldOrder = LayoutComponentFieldOrder.DescriptionValue.Name,
        };

        var html = new LabelHtmlBuilderAllergens(Allergens(Allergen("Milk", 2), Allergen("Egg", 1), Allergen("Soy", 3)), settings).BuildLabelString();

        Assert.Contains("Egg, Milk and Soy.", html);
    }

    [Fact]
    public void ContinuousAllergens_PrintTheValueOnTheSideTheFieldOrderGives()
    {
        var settings = new LayoutSettingsAllergens
        {
            Format = LayoutComponentFormat.Continuous.Name,
            Delimiter = ", ",
            FieldOrder = LayoutComponentFieldOrder.ValueDescription.Name,
            PrintAllergensName = LayoutComponentPrintAllergens.CalculatedStatus.Name,
        };

        var html = new LabelHtmlBuilderAllergens(Allergens(Allergen("Milk", 1, "contains")), settings).BuildLabelString();

        Assert.Contains("contains Milk", html);
    }
}
