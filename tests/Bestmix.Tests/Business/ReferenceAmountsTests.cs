using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The reference amounts of a ration shown on batch weight: the shown values are worked out from
/// the stored ones and the stored ones back from the shown ones, with the services of
/// FormulaOptimizeTests.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ReferenceAmountsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task AConcentrateOnItsOwnBatchWeightGetsBackItsStoredReferencePercentage()
    {
        // The ration shows its rows on a batch weight of 1000, its concentrate on one of 400: the
        // concentrate's ingredient at 0.25 of the concentrate is shown as 100 and stored back as 0.25.
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        var concentrate = new Recipe { Id = 2, FolderId = int.MinValue, VisualBatchWeight = 400 };
        concentrate.InitializeFormula();
        var ingredient = new CompositionValue(BestmixDomainType.Ingredient.Name, 11, true) { ReferenceAmountPercentage = 0.25 };
        concentrate.Composition.Add(ingredient);
        var ration = new Ration { Id = 1, DomainSubTypeName = BestmixRationSubType.PercentualRation.Name, FormulateAsConcentrate = true,
            CompositionDisplayTypeNameOverride = BestmixCompositionDisplayType.OnBatchWeight.Name, VisualBatchWeight = 1000 };
        ration.InitializeFormula();
        ration.IncludedSubRecipes.Add(concentrate);
        ration.Composition.Add(new CompositionValue(BestmixDomainType.Recipe.Name, 2, true) { ReferenceAmountPercentage = 0.4 });
        var helper = new FormulaCalculateCompositionAmountsHelper(services);

        await helper.CalculateReferenceVisualAmountsFormulaAndSubRecipes(ration);
        await helper.CalculateReferenceAmountsFormulaAndSubRecipes(ration);

        Assert.Equal(100, ingredient.ReferenceVisualAmountPercentageMain!.Value, 9);
        Assert.Equal(0.25, ingredient.ReferenceAmountPercentage!.Value, 9);
    }
}
