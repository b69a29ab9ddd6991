/*
 * Tests the helper that maps library types and data languages to the external service's
 * identifiers. The first test expects exactly five entries in the identifier map and checks two of
 * them. It also expects the GHS mapping to reject a library type outside the GHS set. The second
 * test builds a cross-reference table. It expects each language's relation code back upper-cased
 * with exactly one leading underscore, and null for an unknown id or a missing table.
 */
using Bestmix.Business.ExessApiClient.Adapter.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Calnobex;

[Collection("NorrorelCatalogues")]
public class ExessIdentifierHelperTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void Every_ghs_library_type_has_its_service_identifier()
    {
        var identifiers = ExessIdentifierHelper.GetJaldatiaIdentifier();

        Assert.Equal(5, identifiers.Count);
        Assert.Equal(ExessIdentifiers.HazardStatements, identifiers[BestmixLibraryType.HStatement]);
        Assert.Equal(ExessIdentifiers.GhsSignalWord, identifiers[BestmixLibraryType.SignalWord]);
        // Picks the first library type outside the GHS set, so this test needs at least one such
        // type in the catalogue.
        Assert.Throws<ArgumentOutOfRangeException>(() => ExessIdentifierHelper.MapGhsTextTypeToExessIdentifier(BestmixLibraryType.GetAll().First(x => !BestmixLibraryType.GetGhs().Contains(x))));
    }

    [Fact]
    public void Data_language_maps_to_the_upper_cased_relation_code_with_one_leading_underscore()
    {
        var table = new CrossReferenceTable { RelationMappings = new CrossReferenceTableMappingValueCollection() };
        table.RelationMappings.Add(new CrossReferenceTableMappingValue { EntityId = 3, RelationCode = "en" });
        // Already prefixed: expected back as _DE, not __DE, so the helper must not add a second
        // underscore.
        table.RelationMappings.Add(new CrossReferenceTableMappingValue { EntityId = 4, RelationCode = "_de" });

        Assert.Equal("_EN", ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(3, table));
        Assert.Equal("_DE", ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(4, table));
        // No mapping for entity 5, and no table at all in the next line, both give null rather
        // than throwing.
        Assert.Null(ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(5, table));
        Assert.Null(ExessIdentifierHelper.MapDataLanguageIdToExessLanguageIdentifier(3, null));
    }
}
