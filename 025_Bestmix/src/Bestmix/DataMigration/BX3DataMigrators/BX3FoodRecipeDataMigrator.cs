/*
 * Migrates recipes from a BX3 SQL source into Bestmix. DoDataMigration reads the recipe rows with
 * one query and hands them to the base class's import. For each chunk of recipes,
 * AddMissingDataToChunk starts fourteen dependency queries for all recipe ids in the chunk and
 * waits for them together. It then copies each recipe's matching rows into that recipe's
 * collections.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.DataMigration.BX3DataMigrators;

/// <summary>
/// Binds the generic migrator base to the Bestmix Recipe target type and the BX3Recipe source row
/// type.
/// </summary>
public class BX3FoodRecipeDataMigrator : DataMigratorBase<Recipe, BX3Recipe>
{
    public BX3FoodRecipeDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<Recipe> options)
    {
        // Only the top-level recipe rows are read here; their child data is filled in per chunk by
        // AddMissingDataToChunk.
        var recipes = await ExportFromSQL<BX3Recipe>(Sql.BX3SQL.BX3Recipe);

        await ImportInBestmix(recipes, options);
    }

    /// <summary>
    /// Overrides the base hook that fills a chunk's recipes with their child data. It changes the
    /// recipe objects in the chunk in place and returns nothing.
    /// </summary>
    protected override async Task AddMissingDataToChunk(List<BX3Recipe> chunk, IDataMigrationOptions<Recipe> options)
    {
        // A null or empty chunk returns before any dependency query is started.
        if (chunk == null || chunk.Count == 0) return;

        // collect deps for all items in this chunk
        var ids = chunk.Select(x => x.Id).ToArray();

        // Each ExportDependencies call runs one query for the whole id array and groups the rows
        // by the key selector passed to it. Descriptions are keyed by IdOfParent, while the other
        // dependencies are keyed by Id.
        var descriptionsTask = ExportDependencies<BX3Description, long>(
            Sql.BX3SQL.BX3RecipeDescription,
            ids,
            x => x.IdOfParent);

        var materialConstraintsTask = ExportDependencies<BX3RecipeMaterialConstraint, long>(
            Sql.BX3SQL.BX3RecipeComposition,
            ids,
            x => x.Id);

        var nutrientConstraintsTask = ExportDependencies<BX3RecipeNutrientConstraint, long>(
            Sql.BX3SQL.BX3RecipeAnalysis,
            ids,
            x => x.Id);

        var internalMaterialConstraintsTask = ExportDependencies<BX3InternalMaterialConstraint, long>(
            Sql.BX3SQL.BX3RecipeInternalMaterialConstraint,
            ids,
            x => x.Id);

        var termsTask = ExportDependencies<BX3InternalMaterialConstraintTerm, long>(
            Sql.BX3SQL.BX3RecipeInternalMaterialConstraintTerm,
            ids,
            x => x.Id);

        var parametersTask = ExportDependencies<BX3ParameterValues, long>(
            Sql.BX3SQL.BX3RecipeParameterValues,
            ids,
             x => x.Id);

        var libraryItemsTask = ExportDependencies<BX3ExtraInformationValues, long>(
            Sql.BX3SQL.BX3RecipeExtraInformation,
            ids,
             x => x.Id);

        // The element type is the same as for parameter values, but this query's rows go to
        // LibraryFieldListValues, not ParameterValues.
        var libraryFieldListItemsTask = ExportDependencies<BX3ParameterValues, long>(
            Sql.BX3SQL.BX3RecipeParameterFieldListTypeValues,
            ids,
             x => x.Id);

        var recipeMeasuresTask = ExportDependencies<BX3MeasureValue, long>(
            Sql.BX3SQL.BX3RecipeMeasure,
            ids,
             x => x.Id);

        var recipeDeclarationIngredientValuesTask = ExportDependencies<BX3RecipeDeclarationValue, long>(
            Sql.BX3SQL.BX3RecipeDeclarationIngredientValues,
            ids,
             x => x.Id);

        var recipeAllergensTask = ExportDependencies<BX3AllergenValue, long>(
            Sql.BX3SQL.BX3RecipeAllergen,
            ids,
             x => x.Id);

        var recipeClaimsTask = ExportDependencies<BX3ClaimValue, long>(
            Sql.BX3SQL.BX3RecipeClaim,
            ids,
             x => x.Id);

        var recipeServingsTask = ExportDependencies<BX3Code, long>(
            Sql.BX3SQL.BX3RecipeServing,
            ids,
             x => x.Id);

        // Attachments get an extra @TableName query parameter set to "Rec", along with the recipe
        // ids.
        var attachmentsTask = ExportDependencies<BX3Attachment, long>(
            Sql.BX3SQL.BX3Attachments,
            ids,
            x => x.Id,
            x => x.Parameters.AddWithValue("@TableName", "Rec"));

        // All the tasks are awaited together here, so the awaits in the loop below take results
        // from tasks that have already finished.
        await Task.WhenAll(descriptionsTask, nutrientConstraintsTask, materialConstraintsTask, internalMaterialConstraintsTask, termsTask, parametersTask, libraryItemsTask, libraryFieldListItemsTask, recipeMeasuresTask, recipeDeclarationIngredientValuesTask, recipeAllergensTask, recipeClaimsTask, recipeServingsTask, attachmentsTask);

        foreach (var recipe in chunk)
        {
            // GetValueOrEmpty gives an empty sequence for a recipe with no rows, so each
            // collection becomes an empty list rather than null.
            recipe.Descriptions = (await descriptionsTask).GetValueOrEmpty(recipe.Id).ToList();

            recipe.MaterialConstraints = (await materialConstraintsTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.NutrientConstraints = (await nutrientConstraintsTask).GetValueOrEmpty(recipe.Id).ToList();

            // Starts from a new list so that only the constraints accepted below are kept.
            recipe.InternalMaterialConstraints = new List<BX3InternalMaterialConstraint>();

            foreach (var internalMaterialConstraint in (await internalMaterialConstraintsTask).GetValueOrEmpty(recipe.Id).ToList())
            {
                // The terms are keyed by recipe id, so each constraint picks out its own terms by
                // matching InternalConstraintId. For example, terms with ids 5, 5 and 7 give a
                // constraint with id 5 two terms.
                var terms = (await termsTask).GetValueOrEmpty(recipe.Id).ToList();
                internalMaterialConstraint.Terms = terms.Where(x => x.InternalConstraintId == internalMaterialConstraint.InternalConstraintId).ToList();

                // A constraint with no matching terms is left out of the recipe.
                if (internalMaterialConstraint.Terms.Any())
                    recipe.InternalMaterialConstraints.Add(internalMaterialConstraint);
            }

            recipe.ParameterValues = (await parametersTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.LibraryValues = (await libraryItemsTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.LibraryFieldListValues = (await libraryFieldListItemsTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.MeasureValues = (await recipeMeasuresTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.DeclarationIngredientValues = (await recipeDeclarationIngredientValuesTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.AllergenValues = (await recipeAllergensTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.ClaimValues = (await recipeClaimsTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.ServingValues = (await recipeServingsTask).GetValueOrEmpty(recipe.Id).ToList();
            recipe.Attachments = (await attachmentsTask).GetValueOrEmpty(recipe.Id).ToList();

        }
    }
}
