/*
 * Builds nutrient maps for a recipe from the shared test services, once from id to code and once
 * from code to id. Each direction is checked on its own.
 */
using Bestmix.Business.Equations;
using Bestmix.Tests.Domain;
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.Helpers;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class EquationIdCodeMappingTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task WithoutEquationCodes_EachDirectionMapsItsOwnWay()
    {
        // The nutrients of FormulaOptimizeTests: ids 5, 6 and 7 with codes N5, N6 and N7.
        var mapping = new EquationIdCodeMapping(FormulaOptimizeTests.Services());

        var toCode = await mapping.CreateIdCodeMapping(new IdCodeMappingModel(["Nutrient"], "Recipe", null, CodeMappingDirection.FromIdToCode, false));
        var toId = await mapping.CreateIdCodeMapping(new IdCodeMappingModel(["Nutrient"], "Recipe", null, CodeMappingDirection.FromCodeToId, false));

        Assert.Equal("N6", toCode["Nutrient"]["6"]);
        // The code-to-id map finds code N6 under the key "n6".
        Assert.Equal("6", toId["Nutrient"]["n6"]);
    }
}
