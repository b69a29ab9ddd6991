/*
 * Builds continuous and column text for allergen, composition and analysis layout components from
 * small hand-made data sets. Each test checks one piece of text from the HTML: the order the items
 * are listed in, the delimiters, the end character, the field order and the number formatting.
 */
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
    /// <summary>
    /// Wraps the given allergens in component data printed in language 1.
    /// </summary>
    private static LayoutComponentAllergensData Allergens(params LayoutComponentAllergensData.Allergen[] allergens) =>
        new() { PrintSettings = new LabelPrintSettings(1), Allergens = [.. allergens] };

    /// <summary>
    /// Uses the description as the code as well. PrintValue is true only when a value is given, and
    /// Values holds that one value, which may be null.
    /// </summary>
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

        // The allergens are passed in sequence order 2, 1, 3. The expected text follows their
        // sequence: Delimiter between items, EndDelimiter before the last and EndCharacter at the
        // end.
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

        // ValueDescription field order, with the calculated status printed, puts "contains" ahead
        // of "Milk".
        var html = new LabelHtmlBuilderAllergens(Allergens(Allergen("Milk", 1, "contains")), settings).BuildLabelString();

        Assert.Contains("contains Milk", html);
    }

    [Fact]
    public void ContinuousComposition_ListsIngredientsByTheSortLevelsOfTheLayout()
    {
        // Ingredients by descending amount, ties by code.
        var settings = new LayoutSettingsComposition
        {
            Format = LayoutComponentFormat.Continuous.Name,
            IngredientDescriptionName = LayoutComponentIngredientDescription.Description.Name,
            Level1 = "Value",
            Level1Ascending = false,
            Level2 = "Code",
            Level2Ascending = true,
            Delimiter = ", ",
            EndDelimiter = new MultiLanguageText(" and "),
            EndCharacter = ".",
        };
        // Flour has 60, so it comes first. Salt and Sugar tie at 30, so ascending code puts Salt
        // before Sugar. Water, at 10, comes last.
        var data = new LayoutComponentCompositionData
        {
            PrintSettings = new LabelPrintSettings(1),
            Ingredients = [Ingredient("Water", 10), Ingredient("Salt", 30), Ingredient("Flour", 60), Ingredient("Sugar", 30)],
        };

        var html = new LabelHtmlBuilderComposition(data, settings).BuildLabelString();

        Assert.Contains("Flour, Salt, Sugar and Water.", html);
    }

    [Fact]
    public void ContinuousAnalysis_FollowsTheSequenceAndLeavesOutValuesThatRoundToZero()
    {
        var settings = new LayoutSettingsAnalysis
        {
            Format = LayoutComponentFormat.Continuous.Name,
            FieldOrder = LayoutComponentFieldOrder.DescriptionValue.Name,
            DeclareNutrientValues = true,
            SpaceBetweenValueAndUnit = true,
            Delimiter = ", ",
            EndDelimiter = new MultiLanguageText(" and "),
            EndCharacter = ".",
        };
        var data = new LayoutComponentAnalysisData
        {
            PrintSettings = new LabelPrintSettings(1) { DecimalSign = BestmixDecimalSign.Comma.Name, ThousandSeparator = BestmixDecimalSign.Period.Name },
            HasVisibleNutrients = true,
            Nutrients = [Nutrient("Protein", 2, 12.34), Nutrient("Fibre", 3, 0.04), Nutrient("Fat", 1, 3.96), Nutrient("Ash", 4, 7.26)],
        };

        var html = new LabelHtmlBuilderAnalysis(data, settings).BuildLabelString().Replace("&#8203;", "");

        // Fibre rounds to 0 with a factor of 0.1 and is left out, separators and all (the zero-width
        // spaces around the values are taken out).
        Assert.Contains("Fat 4,0 %, Protein 12,3 % and Ash 7,3 %.", html);
        Assert.DoesNotContain("Fibre", html);
    }

    private static LayoutComponentCompositionData.Ingredient Ingredient(string code, double value) =>
        new() { Code = code, Value = value, Descriptions = [code] };

    /// <summary>
    /// A rounding factor of 0.1, with at least and at most one decimal, gives every value one
    /// decimal place. The "%" unit follows after the space that SpaceBetweenValueAndUnit asks for.
    /// </summary>
    private static LayoutComponentAnalysisData.Nutrient Nutrient(string code, int sequence, double value) =>
        new() { Code = code, Sequence = sequence, Value = value, RoundingFactor = "0.1", MinDecimals = 1, MaxDecimals = 1, PrintValue = true, Descriptions = [code], UnitDescriptions = ["%"] };
}
