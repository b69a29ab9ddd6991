using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// FormulaHelper steps the client runs around a formula: refreshing its related data from the
/// server, and laying a ration's concentrate recipe open into the ration.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaHelperTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task AFailedRefreshOfTheRelatedDataLeavesTheFormulaItsOwnData()
    {
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        var relatedData = recipe.FormulaRelatedData;
        // There is no server here, so the refresh call fails as it does on a network error.
        var helper = new FormulaHelper(new BestmixSharedBusinessServices(FormulaOptimizeTests.Services()));

        await Assert.ThrowsAnyAsync<Exception>(() => helper.RefreshFormulaRelatedData(recipe));

        Assert.Same(relatedData, recipe.FormulaRelatedData);
    }

    [Fact]
    public void LayingTheConcentrateOpenLeavesTheConcentrateRecipeItsOwnAmounts()
    {
        // A percentual ration holding 40 % of a concentrate recipe of 25 % ingredient 11 and 75 %
        // ingredient 12: in the ration these are 10 % and 30 %.
        FormulaOptimizeTests.Services(); // the client's list cache, which cloning the rows reads
        var concentrate = new Recipe { Id = 2 };
        concentrate.InitializeFormula();
        concentrate.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11) { AmountOnBase = 0.25 });
        concentrate.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 12) { AmountOnBase = 0.75 });
        var ration = new Ration { Id = 1, DomainSubTypeName = BestmixRationSubType.PercentualRation.Name, FormulateAsConcentrate = true };
        ration.InitializeFormula();
        ration.IncludedSubRecipes.Add(concentrate);
        ration.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Recipe.Name, 2, true));
        ration.Composition.Add(new CompositionValue(BestmixDomainType.Recipe.Name, 2, true) { AmountOnBase = 0.4 });

        FormulaHelper.ConvertSubRecipe2Concentrate(ration, true);

        Assert.Equal([0.1, 0.3], ration.Composition.Select(x => Math.Round(x.AmountOnBase!.Value, 6)));
        Assert.Equal([0.25, 0.75], concentrate.Composition.Select(x => x.AmountOnBase!.Value));
    }
}
