/*
 * Runs the shared AddNutrientReferenceValues function twice on one nutrient reference table, using
 * the client services of FormulaOptimizeTests, and then checks the nutrient ids of the table's
 * rows in order. The table starts with a row for nutrient 5. The test therefore covers an existing
 * row, an id repeated within one call, and a second call on the same table.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The nutrient reference table's plus button (NutrientReferenceTableEditViewModel) runs AddNutrientReferenceValues
/// with the picked nutrient ids.
/// </summary>
[Collection("NorrorelCatalogues")]
public class AddNutrientReferenceValuesTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task ANutrientPickedTwiceIsAddedOnceAndTheTableTakesLaterAdds()
    {
        var services = FormulaOptimizeTests.Services();
        var table = new NutrientReferenceTable();
        table.NutrientReferenceValues.Add(new NutrientReferenceValue { NutrientId = 5 });

        // Id 6 is passed twice in one call, and the assertion below expects only one row for it.
        await services.ExecuteSharedFunction(SharedFunction.AddNutrientReferenceValues, table, new FunctionArgument().WithIntList(new[] { 6, 6 }));
        await services.ExecuteSharedFunction(SharedFunction.AddNutrientReferenceValues, table, new FunctionArgument().WithIntList(new[] { 7 }));

        // The sequence must be 5, 6, 7: the existing row stays first and each call adds its rows
        // after the earlier ones.
        Assert.Equal([5, 6, 7], table.NutrientReferenceValues.Select(x => x.NutrientId));
    }
}
