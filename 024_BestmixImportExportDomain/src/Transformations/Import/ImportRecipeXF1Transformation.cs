/*
 * Reads a fixed-width text file of recipes and turns it into an ImportExportRecipes set. The whole
 * temp file is read at once and cut into sections at each "ES" line break, and each section
 * becomes one percentual recipe. Its first "OS" line gives the header fields by character
 * position, each "SI" line adds a material constraint and each "SN" line adds a nutrient
 * constraint, while lines with other prefixes are ignored. The work is synchronous, and the result
 * is wrapped in a completed Task.
 */
using Norrorel.Framework.NorrorelEnums;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Import;
/// <summary>
/// Transformation for recipe in the XF1 format
/// </summary>
public class ImportRecipeXF1Transformation : IImportTransformation
{
    /// <summary>
    /// Transforms the specified properties.
    /// </summary>
    /// <param name="transformationData">Transformation data.</param>
    public Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        var importExportData = new ImportExportRecipes
        {
            Recipes = new List<ImportExportRecipe>()
        };

        // Settings supplies the constraint type names that are written onto the material and
        // nutrient constraints below.
        var config = transformationData.Settings; //XF1 metadata

        var tempFileData = File.ReadAllText(transformationData.TempFile);

        // Used for both description translations, with "EN" when the data carries no language.
        var dataLanguageCode = transformationData.DataLanguageCode ?? "EN";

        // Split into individual recipe sections separated by being followed by an ES-line
        foreach (var section in tempFileData.Split(new[] { "ES\r\n", "ES\n" }, StringSplitOptions.RemoveEmptyEntries).Where(section => !string.IsNullOrWhiteSpace(section.Trim())).ToArray())
        {
            // RemoveEmptyEntries and the whitespace filter drop blank pieces, such as the text
            // after the last ES line, so each remaining section yields exactly one recipe.
            var recipeEntity = new ImportExportRecipe();

            var materialConstraintList = new List<ImportExportMaterialConstraint>();
            var nutrientConstraintList = new List<ImportExportNutrientConstraint>();

            // Both line-break styles are accepted and empty lines are dropped, so the offsets
            // below count from the start of each non-empty line.
            var lines = section.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            #region OSLine

            // Only the first OS line is read. It must exist and be at least 93 characters long,
            // because the last field ends at index 92; otherwise Substring throws.
            var osLine = lines.FirstOrDefault(line => line.StartsWith("OS"));

            // Each step takes length characters at index, then advances index and sets the next
            // width. Traced from index 2: site code 2–6, recipe code 7–14, description 15–50,
            // weight 56–63, animal type 64–65 and creation date 82–89. Discarded fields still
            // advance the offset.
            var index = 2;
            var length = 5;
            var siteCode = osLine.Substring(index, length).Trim(); index = index + length; length = 8;
            var recipeCode = osLine.Substring(index, length).Trim(); index = index + length; length = 36;
            var recipeDescription = osLine.Substring(index, length).Trim(); index = index + length; length = 1;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 4;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 8;
            var recipeWeight = osLine.Substring(index, length).Trim(); index = index + length; length = 2;
            var recipeAnimalTypeCode = osLine.Substring(index, length).Trim(); index = index + length; length = 2;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 4;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 3;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 3;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 1;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 3;
            _ = osLine.Substring(index, length).Trim(); index = index + length; length = 8;
            var recipeCreationDate = osLine.Substring(index, length).Trim(); index = index + length; length = 3;
            _ = osLine.Substring(index, length).Trim();

            recipeEntity.RecipeCode = recipeCode;
            recipeEntity.RecipeSiteCode = siteCode;
            // No version is read from the line, so every recipe from this format is version 1.
            recipeEntity.RecipeVersion = 1;

            // The single description field fills both the short and the extended description.
            recipeEntity.Description = new List<ImportExportTranslation> { new() { Description = recipeDescription, LanguageCode = dataLanguageCode } };
            recipeEntity.DescriptionExtended = new List<ImportExportTranslation> { new() { Description = recipeDescription, LanguageCode = dataLanguageCode } };

            // Eight digits in year-month-day order are parsed with the current culture, because
            // the provider is null. Blank or malformed text leaves CreatedOn null instead of
            // failing the import.
            recipeEntity.CreatedOn = DateTime.TryParseExact(recipeCreationDate, "yyyyMMdd", provider: null, DateTimeStyles.None, out DateTime parsedDate) ? parsedDate : null;

            #endregion

            recipeEntity.DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name;
            recipeEntity.AnimalTypeCode = recipeAnimalTypeCode;
            recipeEntity.BatchWeight = ImportExportTransformationParsingHelper.TryParseDouble(recipeWeight, CultureInfo.InvariantCulture);

            #region Material constraints

            // Each SI line becomes one material constraint, in file order. Its columns are code
            // 2–9, minimum 10–21 and maximum 22–33, so the line needs at least 34 characters.
            var siLines = lines.Where(line => line.StartsWith("SI")).ToArray();

            foreach (var siLine in siLines)
            {
                var materialConstraint = new ImportExportMaterialConstraint();
                materialConstraint.MaterialCode = siLine.Substring(startIndex: 2, length: 8).Trim();

                materialConstraint.Use = true;

                //Jaldatia codes does not know Material Types and is therfore assumed to be Ingredient
                materialConstraint.MaterialTypeName = BestmixDomainType.Ingredient.Name;
                materialConstraint.ConstraintTypeName = config.MaterialConstraintTypeName;

                // Minimum and maximum are handed over untrimmed, as 12-character fields.
                var min = siLine.Substring(startIndex: 10, length: 12);

                materialConstraint.Minimum = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(min);

                var max = siLine.Substring(startIndex: 22, length: 12);
                materialConstraint.Maximum = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(max);

                materialConstraintList.Add(materialConstraint);
            }

            recipeEntity.MaterialConstraints = materialConstraintList;

            #endregion

            #region Nutrient constraints

            // SN lines use the columns code 2–4, minimum 5–16 and maximum 17–28, so each line
            // needs at least 29 characters.
            var snLines = lines.Where(line => line.StartsWith("SN")).ToArray();

            foreach (var snLine in snLines)
            {
                //Load nutrient values

                var nutrientConstraint = new ImportExportNutrientConstraint();

                nutrientConstraint.NutrientCode = snLine.Substring(startIndex: 2, length: 3).Trim();
                nutrientConstraint.Use = true;
                // The unit is fixed to percent, and the constraint type comes from the settings'
                // AnalysisBaseName.
                nutrientConstraint.UnitCode = "%";
                nutrientConstraint.ConstraintTypeName = config.AnalysisBaseName;

                var min = snLine.Substring(startIndex: 5, length: 12);

                nutrientConstraint.Minimum = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(min);

                var max = snLine.Substring(startIndex: 17, length: 12);
                nutrientConstraint.Maximum = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(max);

                nutrientConstraintList.Add(nutrientConstraint);
            }

            recipeEntity.NutrientConstraints = nutrientConstraintList;

            #endregion

            // A section without SI or SN lines still yields a recipe, with empty constraint lists.
            importExportData.Recipes.Add(recipeEntity);
        }

        return Task.FromResult((IImportExport)importExportData);
    }
}
