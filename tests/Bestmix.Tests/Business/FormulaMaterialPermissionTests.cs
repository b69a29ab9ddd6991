using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// FormulaInitialize as the client opens a formula with "remove materials without permission": a material the user
/// cannot see (no list object in the user's cache) is emptied from the composition, a fixed row keeps it.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaMaterialPermissionTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task MaterialsWithoutPermissionAreRemovedExceptFixedRows()
    {
        // Neither ingredient 11 nor 12 is among the list objects the user may see.
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00), (12, 0.40, 4.00));
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11, false) { AmountAbsolute = 0.5 });
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 12, false) { AmountAbsolute = 0.5, IsFixed = true });
        recipe.FormulaRelatedData.RecipeTemplate = new RecipeTemplate(); // the template the client loads with the recipe

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.FormulaInitialize, recipe,
            new FunctionArgument { Json = new FormulaInitializeArg { RemoveFormulaMaterialsWithoutPermission = true }.ToJson() });

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.True(response.ResultTo<bool>());
        Assert.DoesNotContain(recipe.Composition, x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.Id == 11);
        Assert.Contains(recipe.Composition, x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.Id == 12 && x.IsFixed);
    }
}
