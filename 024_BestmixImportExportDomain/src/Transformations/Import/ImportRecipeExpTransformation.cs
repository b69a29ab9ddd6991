/*
 * Reads a line-oriented recipe export into ImportExportRecipes, with one field per line, using a
 * running index in the same way as the product export. For each recipe it reads header fields
 * inside a length-prefixed body and skips ahead to the memo. It then reads a counted block of
 * nutrient constraint lines and a counted block of material constraint lines. Each read leaves the
 * index on the next block, and a check at the end of a recipe decides whether a trailing block
 * must be skipped before the next recipe code.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Text;
using System.Threading.Tasks;
using Bestmix.ImportExport.Domain.DomainObjects;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

public class ImportRecipeExpTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        var result = new ImportExportRecipes { Recipes = [] };

        var fileLines = await System.IO.File.ReadAllLinesAsync(transformationData.TempFile, Encoding.Default);

        // Anything but an "LP" marker on the third line returns an empty recipe list.
        if (fileLines.GetValueAtIndex(2) != "LP")
        {
            return result;
        }

        var siteCode = fileLines.GetValueAtIndex(1);
        var index = 7;
        index = fileLines.SkipAndMoveIndex(index);
        index += 1; //skip version code
        while (true)
        {
            var recipeCode = fileLines.GetValueAtIndex(index);
            if (recipeCode is null)
            {
                break;
            }
            var recipe = new ImportExportRecipe();
            result.Recipes.Add(recipe);
            recipe.RecipeCode = recipeCode;
            recipe.RecipeSiteCode = siteCode;
            // No version is read from the file, so every recipe gets version 1.
            recipe.RecipeVersion = 1;
            
            index += 1;
            var description= fileLines.GetValueAtIndex(index);
            recipe.Description= new List<ImportExportTranslation>()
            {
                new () { Description = description, LanguageCode = "Unspecified" }
            };
            
            index += 1;
            // The end of the body is counted from the line that holds its length: a value of 10 at
            // index 40 gives position 50, and reading resumes at 51. A missing length counts as 0,
            // so position is that line itself.
            var position = fileLines.GetIntValueAtIndex(index).GetValueOrDefault() + index;
            index += 1;

            var createdOn = fileLines.GetDateTimeValueAtIndex(index);
            recipe.CreatedOn = createdOn;
            index += 3;  //skip modifiedOn and Revision and variant
            
            var batchWeight = fileLines.GetDoubleValueAtIndex(index);
            recipe.BatchWeight = batchWeight;
            
            index+= 1;
            var animalTypeCode = fileLines.GetValueAtIndex(index);
            // An empty or missing animal type is stored as "Unspecified".
            recipe.AnimalTypeCode = animalTypeCode.IsNullOrEmpty()? "Unspecified" : animalTypeCode;
            
            index = position + 1;
            index = fileLines.SkipAndMoveIndex(index);
            index += 1; //skip versioncode
            index = fileLines.SkipAndMoveIndex(index);
            index += 1; //skip FormulaPointer

            var memo = fileLines.GetMemoAddMoveIndex(ref index);
            recipe.Memo = memo;

            var amntCnsts = new List<ImportExportNutrientConstraint>();
            var nutrCount = fileLines.GetIntValueAtIndex(index);
            index += 1;
            for (var j = index; j < index + nutrCount; j++)  
            {
                // The fields of a nutrient line by position are 0 the minimum flag, 1 the minimum,
                // 2 the maximum flag, 3 the maximum, 4 the use flag and 5 the nutrient code. A
                // flag of 0 means that bound applies.
                var io = fileLines.GetIntValueAtIndex(j, 4) == 1;
                var notBelow = fileLines.GetIntValueAtIndex(j) == 0;
                var noMax = fileLines.GetIntValueAtIndex(j, 2) == 0;
                // Fields 0, 5, 1, 0, 1 with code CP give Minimum 5, Maximum null and Use true.
                // Lines with both flags nonzero, or with both values 0, add nothing.
                if (notBelow || noMax)
                {
                    var min = fileLines.GetDoubleValueAtIndex(j, 1);
                    var max = fileLines.GetDoubleValueAtIndex(j, 3);
                    if (min == 0 && max == 0) continue;

                    var nutrCode = fileLines.GetValueAtIndex(j, 5);

                    var nutrConst = new ImportExportNutrientConstraint()
                    {
                        NutrientCode = nutrCode,
                        Minimum = notBelow ? min : null,
                        Maximum = noMax ? max : null,
                        ConstraintTypeName = "Unspecified",
                        UnitCode = "Unspecified",
                        Use = io,
                    };
                    amntCnsts.Add(nutrConst);
                }
            }
            recipe.NutrientConstraints = amntCnsts;

            // The loop bounds are fixed, so lines skipped by continue are still stepped over here.
            index += nutrCount.GetValueOrDefault();

            var matrCnsts = new List<ImportExportMaterialConstraint>();
            var ngrsCount = fileLines.GetIntValueAtIndex(index);
            index += 1;
            // Unlike nutrient lines, every material line is kept and marked as used, even when
            // neither bound is set.
            for (var j = index; j < index + ngrsCount; j++)
            {
                var notBelow = fileLines.GetIntValueAtIndex(j) == 0;
                var noMax = fileLines.GetIntValueAtIndex(j, 2) == 0;

                var min = fileLines.GetDoubleValueAtIndex(j, 1);
                var max = fileLines.GetDoubleValueAtIndex(j, 3);
                var materialCode = fileLines.GetValueAtIndex(j, 4);

                var matrConst = new ImportExportMaterialConstraint
                {
                    MaterialCode = materialCode,
                    Minimum = notBelow ? min : null,
                    Maximum = noMax ? max : null,
                    ConstraintTypeName = "Unspecified",
                    MaterialTypeName = BestmixDomainType.Ingredient.Name,
                    Use = true,
                };
                matrCnsts.Add(matrConst);
            }
            recipe.MaterialConstraints = matrCnsts;

            index += ngrsCount.GetValueOrDefault();

            // If the line after the material block is a string value, the next pass reads it as
            // the recipe code. Otherwise a trailing block and its version code are skipped first.
            if (!fileLines.IsStringValue(index))
            {
                index = fileLines.SkipAndMoveIndex(index);
                index += 1; // skip last version code match format
            }

            recipe.DomainSubTypeName =
                BestmixRecipeSubType.PercentualRecipe.Name;
        }

        return result;
    }
}
