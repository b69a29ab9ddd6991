/*
 * Two shared functions run through the services of FormulaOptimizeTests, and each is expected to
 * refuse a change that would put a recipe inside itself. The refusal is checked by its failure
 * token, and the recipe is checked to be unchanged. The first test uses the main and sub pair from
 * RecipeWithSubRecipe and tries to replace the sub-recipe's ingredient B by the main recipe. The
 * second tries to turn ingredient A of a plain recipe into a sub-recipe with the same code, site,
 * customer and version.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A recipe may not end up inside itself: not by replacing a material of its sub-recipe with the recipe, nor by
/// turning its own materials into a sub-recipe that is the recipe itself.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaSubRecipeLoopTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// Ingredient ids passed as the first item of each tuple to FormulaOptimizeTests.Recipe, then
    /// looked up by Id in the material constraints.
    /// </summary>
    const int A = 11, B = 12;

    /// <summary>Recipe 1 of A and sub-recipe 2; the sub-recipe holds B.</summary>
    static (Recipe Main, Recipe Sub) RecipeWithSubRecipe()
    {
        var main = FormulaOptimizeTests.Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00));
        // The sub-recipe takes the main recipe's subtype; its id 2 is what the recipe constraint
        // added to main refers to.
        var sub = new Recipe { Id = 2, Code = "S", CustomerId = -1, SiteId = -1, DomainSubTypeName = main.DomainSubTypeName };
        sub.InitializeFormula();
        // B's constraint object moves from main to sub. It is read before the removal below,
        // because Single throws once B is gone from main.
        sub.MaterialConstraints.Add(main.MaterialConstraints.Single(x => x.Id == B));
        main.MaterialConstraints.Remove(main.MaterialConstraints.Single(x => x.Id == B));
        // Main now points at the sub-recipe by the recipe domain type and id 2. IncludedSubRecipes
        // supplies the sub object itself, so its materials are reachable from main.
        main.MaterialConstraints.Add(new Bestmix.Domain.Blobs.MaterialConstraint(BestmixDomainType.Recipe.Name, sub.Id, false) { Use = true });
        main.IncludedSubRecipes = [sub];
        return (main, sub);
    }

    [Fact]
    public async Task ReplacingAMaterialOfTheSubRecipeByTheMainRecipeIsRefused()
    {
        var (main, sub) = RecipeWithSubRecipe();
        // Inside sub, ingredient B would be replaced by main, which already holds sub.
        var arg = new FormulaReplaceMaterialArg(new FormulaMaterialArg(sub.GetTypedId(), NorrorelTypedId.Create(BestmixDomainType.Ingredient, B), false), main.GetTypedId(), false, false);

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.FormulaReplaceMaterial, main,
            new FunctionArgument { Json = arg.ToJson() });

        // The null-conditional keeps a missing ReasonFailure from throwing, so it fails the
        // comparison instead.
        Assert.Equal(BestmixToken.ErrMsg_CannotReplaceMaterialLoop.Name, response.ReasonFailure?.Token);
        // B is still an ingredient of sub, so the refused call left the sub-recipe as it was.
        Assert.Contains(sub.MaterialConstraints, x => x.Id == B && x.IsIngredient);
    }

    [Fact]
    public async Task MaterialsOfARecipeWithoutSubRecipesDoNotBecomeTheRecipeItself()
    {
        var recipe = FormulaOptimizeTests.Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00));
        // The new recipe has no Id but copies the code, site, customer and version of the recipe
        // it is meant to match.
        var sameRecipe = new Recipe { Code = recipe.Code, SiteId = recipe.SiteId, CustomerId = recipe.CustomerId, Version = recipe.Version };
        sameRecipe.InitializeFormula();
        var materials = new FormulaMaterialsArg([new FormulaMaterialArg(recipe.GetTypedId(), NorrorelTypedId.Create(BestmixDomainType.Ingredient, A), false)]);
        var arg = new FormulaReplaceOrMergeMaterialsWithSubRecipeArg(sameRecipe, materials, false, false, false);

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.FormulaReplaceOrMergeMaterialsWithSubRecipe, recipe,
            new FunctionArgument { Json = arg.ToJson() });

        // The expected token for a sub-recipe whose identity is the recipe's own.
        Assert.Equal(BestmixToken.ErrMsg_RecipeAlreadyExists.Name, response.ReasonFailure?.Token);
        // No sub-recipe was added to the recipe.
        Assert.Empty(recipe.IncludedSubRecipes);
    }
}
