/*
 * Moves ingredients from a BX3 source into Bestmix. DoDataMigration logs the start, queries the
 * ingredients in the selected folders for the configured source code, and imports them in two
 * passes. The first pass takes ingredients with no enzyme-linked ingredient code and the second
 * takes those with one. AddMissingDataToChunk fills in a chunk's related data by starting eleven
 * dependency queries at once, keyed by ingredient id. It then copies each result onto the matching
 * ingredient.
 */
using Microsoft.Data.SqlClient;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;
public class BX3IngredientDataMigrator : DataMigratorBase<Ingredient, BX3Ingredient>
{
    public BX3IngredientDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
    {
    }

    public override async Task DoDataMigration(IDataMigrationOptions<Ingredient> options)
    {
        // The message is the translated BX3 fetch label, with the Ingredient domain type's
        // translated name as its parameter, followed by the current UTC time converted to local
        // time, for example 14:05:09.
        Log($"{new TokenWithParameters(BestmixToken.UiLabel_DataMigration_FetchingDataBX3.TokenTranslatedValue).WithParameter(NorrorelDomainType.GetByType(typeof(Ingredient)).TranslateToken.TokenTranslatedValue).ToTranslateToken().TokenTranslatedValue} {NorrorelDateTime.UtcNow.ToLocalTime():HH:mm:ss}");
        string folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

        List<BX3Ingredient> importIngredients = await ExportFromSQL<BX3Ingredient>(BX3SQL.BX3Ingredient, configureParams: x =>
        {
            x.Parameters.AddWithValue("@FolderCodes", folderCodes);
            // @Code limits rows to the source code set in the import settings.
            x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode);
        });

        List<BX3Ingredient> newIngredients = new();
        List<BX3Ingredient> ingredientsWithLink = new();
        // Whitespace-only link codes count as no link. For example, codes null, "  " and "X1" put
        // the first two in newIngredients and the third in ingredientsWithLink.
        foreach (BX3Ingredient ingredient in importIngredients)
        {
            if (String.IsNullOrWhiteSpace(ingredient.EnzymeLinkedIngredientCode))
            {
                newIngredients.Add(ingredient);
            }
            else
            {
                ingredientsWithLink.Add(ingredient);
            }
        }

        // The passes run one after the other, so every ingredient without a link is imported
        // before any ingredient with one. Each pass is reported under its own label.
        await ImportInBestmix(newIngredients, options, BestmixToken.UiLabel_DataMigration_IngredientsWithoutLinkedIngredient);
        await ImportInBestmix(ingredientsWithLink, options, BestmixToken.UiLabel_DataMigration_IngredientsWithLinkedIngredient);
    }

    protected override async Task AddMissingDataToChunk(List<BX3Ingredient> chunk, IDataMigrationOptions<Ingredient> options)
    {
        // An empty or null chunk has no ids to query, so the method returns before starting any
        // task.
        if (chunk == null || chunk.Count == 0)
            return;

        long[] ingredientIds = chunk.Select(x => x.Id).ToArray();

        // No ExportDependencies call is awaited when it is made, so the queries run at the same
        // time. Descriptions are keyed by IdOfParent and the other results by Id. Each key is
        // matched against ingredient.Id below.
        var descriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3IngredientDescription, ingredientIds, x => x.IdOfParent);

        var ehsDescriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3IngredientEHSDescription, ingredientIds, x => x.IdOfParent);

        var ingredientParametersTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3IngredientParameterValues, ingredientIds, x => x.Id);

        var librariesTask = ExportDependencies<BX3LibraryValues, long>(BX3SQL.BX3IngredientFreeText, ingredientIds, x => x.Id);

        var casValuesTask = ExportDependencies<BX3IngredientCasValues, long>(BX3SQL.BX3IngredientEHSMixture, ingredientIds, x => x.Id);

        // The analysis, allergen and claim queries also receive the configured source code as
        // @Code.
        var ingredientAnalysisTask = ExportDependencies<BX3Analysis, long>(BX3SQL.BX3IngredientValues, ingredientIds, x => x.Id,
            x => x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode));

        var ingredientAllergensTask = ExportDependencies<BX3AllergenValue, long>(BX3SQL.BX3IngredientAllergen, ingredientIds, x => x.Id,
            x => x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode));

        var ingredientClaimsTask = ExportDependencies<BX3ClaimValue, long>(BX3SQL.BX3IngredientClaim, ingredientIds, x => x.Id,
            x => x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode));

        var ingredientMeasuresTask = ExportDependencies<BX3MeasureValue, long>(BX3SQL.BX3IngredientMeasure, ingredientIds, x => x.Id);

        var ingredientCompanyReductionsTask = ExportDependencies<BX3CompanyReductionValue, long>(BX3SQL.BX3IngredientCompanyReduction, ingredientIds, x => x.Id);
        // @TableName set to "Ing" selects the attachment rows for ingredients.
        var attachmentsTask = ExportDependencies<BX3Attachment, long>(BX3SQL.BX3Attachments, ingredientIds, x => x.Id,
            x=>x.Parameters.AddWithValue("@TableName", "Ing"));

        // Awaiting a task that has already completed only returns its stored result, so the awaits
        // in the loop below do not run any query a second time.
        await Task.WhenAll(descriptionsTask, ehsDescriptionsTask, ingredientAnalysisTask, ingredientParametersTask, librariesTask, casValuesTask, ingredientAllergensTask, ingredientClaimsTask, ingredientMeasuresTask, attachmentsTask);

        foreach (BX3Ingredient ingredient in chunk)
        {
            // ToList gives each ingredient its own list, so changing one ingredient's collection
            // does not touch another ingredient's collection or the grouped result.
            ingredient.Descriptions = (await descriptionsTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.GHSDescriptions = (await ehsDescriptionsTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.ParameterValues = (await ingredientParametersTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.GhsLibraryValues = (await librariesTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.CasValues = (await casValuesTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.AnalysisValues = (await ingredientAnalysisTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.AllergenValues = (await ingredientAllergensTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.ClaimValues = (await ingredientClaimsTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.MeasureValues = (await ingredientMeasuresTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.CompanyReductionValues = (await ingredientCompanyReductionsTask).GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.Attachments = (await attachmentsTask).GetValueOrEmpty(ingredient.Id).ToList();
        }
    }
}
