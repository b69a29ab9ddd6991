/*
 * Builds the XML node for an allergen layout component in two print languages. It checks the
 * allergen set code, the ordering by sequence, one translation per language, which value element
 * is written, and the sequence passed to BuildXmlNode. Language list objects come from the small
 * retriever at the end of the class. Build sets that retriever as the override before building,
 * because the builder looks languages up by id.
 */
using System.Xml.Linq;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Reporting.Labeling.Builders.Xml;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Xunit;

namespace Bestmix.Tests.Reporting;

// The catalogues are process-wide; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class LabelXmlBuilderTests : IClassFixture<ReportingCatalogueFixture>
{
    /// <summary>
    /// Ids 1 and 2 match the print languages 1 and [2] set in Build. The codes are what the
    /// LanguageCode elements are expected to hold.
    /// </summary>
    private static readonly ListDataLanguage English = new() { Id = 1, Code = "EN" };
    private static readonly ListDataLanguage Dutch = new() { Id = 2, Code = "NL" };

    /// <summary>
    /// Descriptions and Values are given per language in print-language order, English then Dutch.
    /// </summary>
    private static LayoutComponentAllergensData.Allergen Allergen(string code, int sequence, string value) =>
        new() { Code = code, Sequence = sequence, PrintValue = true, Descriptions = [code + " (en)", code + " (nl)"], Values = [value, value] };

    private static XElement Build(LayoutSettingsAllergens settings, params LayoutComponentAllergensData.Allergen[] allergens)
    {
        // The print languages are list objects; the builder reads them the way the server does,
        // through the list object retriever set for this flow.
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = new Languages(English, Dutch);
        var data = new LayoutComponentAllergensData
        {
            PrintSettings = new LabelPrintSettings(1, [2]),
            AllergenSetCode = "EU14",
            AllergenSetDescription = ["EU allergens", "EU allergenen"],
            Allergens = [.. allergens],
        };
        // The sequence passed here is expected to come out as the Sequence element under
        // Allergens, which is why the first test expects "3".
        return new LabelXmlBuilderAllergens(data, new LayoutComponent { LayoutSettingsAllergens = settings }).BuildXmlNode(sequence: 3);
    }

    [Fact]
    public void Allergens_AreWrittenInSequenceOrderWithATranslationPerLanguage()
    {
        var settings = new LayoutSettingsAllergens
        {
            Format = LayoutComponentFormat.Continuous.Name,
            PrintAllergensName = LayoutComponentPrintAllergens.CalculatedStatus.Name,
        };

        // The allergens are passed as Milk (2) then Egg (1), so the expected Egg-first order comes
        // from sorting by sequence.
        var xml = Build(settings, Allergen("Milk", 2, "contains"), Allergen("Egg", 1, "may contain"));

        Assert.Equal("EU14", xml.Element("AllergenSet")!.Element("Code")!.Value);
        var allergens = xml.Element("Allergens")!;
        Assert.Equal([("1", "Egg"), ("2", "Milk")], allergens.Elements("Allergen").Select(a => (a.Element("Order")!.Value, a.Element("Code")!.Value)));
        var egg = allergens.Elements("Allergen").First();
        Assert.Equal([("EN", "Egg (en)"), ("NL", "Egg (nl)")],
            egg.Element("Description")!.Elements("Translation").Select(t => (t.Element("LanguageCode")!.Value, t.Element("Description")!.Value)));
        // Only CalculatedValue is expected, because PrintAllergensName is set to the calculated
        // status.
        Assert.Equal("may contain", egg.Element("CalculatedValue")!.Elements("Translation").First().Element("Description")!.Value);
        Assert.Null(egg.Element("DeclarationValue"));
        Assert.Equal("3", allergens.Element("Sequence")!.Value);
    }

    [Fact]
    public void ColumnLayoutWithoutShownColumns_KeepsAnEmptyAllergensNode()
    {
        // Columns format with no column orders shown. The Allergens element is still expected, but
        // with no children.
        var settings = new LayoutSettingsAllergens { Format = LayoutComponentFormat.Columns.Name };

        var xml = Build(settings, Allergen("Milk", 1, "contains"));

        Assert.Empty(xml.Element("Allergens")!.Elements());
    }

    /// <summary>
    /// Serves only the languages it was given, looked up by id with Single, so an unknown id
    /// throws. The type argument is ignored, and lookups by domain key throw NotSupportedException.
    /// </summary>
    private sealed class Languages(params ListDataLanguage[] languages) : IListObjectRetriever
    {
        public IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound = true) => languages.Single(l => l.Id == id);
        public T Get<T>(int id) where T : class, IListObject => (T)Get(typeof(T), id);
        public T Get<T>(string domainKey) where T : class, IListObject => throw new NotSupportedException();
        /// <summary>
        /// Each id goes through the single-id Get, and the order of the ids is kept.
        /// </summary>
        public List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject => ids.Select(Get<T>).ToList();
        public IListObject Get(Type listObjectType, string domainKey) => throw new NotSupportedException();
        public IList<IListObject> Get(Type listObjectType, IEnumerable<int> ids) => ids.Select(id => Get(listObjectType, id)).ToList();
    }
}
