using Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Recorded changes and partial query results are combined and skipped by what they hold: a record
/// whose only change is the analysis base still holds a change, and a partial result without a
/// kind of values adds none of that kind.
/// </summary>
public class ChangeAndResultMergeTests
{
    [Fact]
    public void IngredientSaveThatOnlyChangedTheAnalysisBaseIsNotEmpty()
    {
        var changes = new AuditIngredientChanges { AnalysisBaseChanged = true };

        Assert.True(changes.HasIngredientChanges);
        Assert.False(changes.IsEmpty());
    }

    [Fact]
    public void MergingAPartialResultWithoutMaterialsKeepsTheMaterials()
    {
        var result = new UsedInRecipeResult { RecipeId = 5, MaterialValues = [new MaterialValue { MaterialId = 1 }], NutrientValues = [] };
        var partial = new UsedInRecipeResult { RecipeId = 5, NutrientValues = [new NutrientValue { NutrientId = 2 }] };

        result.Merge(partial);

        Assert.Single(result.MaterialValues);
        Assert.Single(result.NutrientValues);
    }
}
