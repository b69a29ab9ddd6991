/*
 * Writes recipes as fixed-width XF1 text. Each recipe produces a header line that starts with
 * FormatOS, then one FormatSI line per material constraint, then one FormatSN line per nutrient
 * constraint, and finally a FormatES line that closes the recipe. FillDefinedSize and
 * AllignmentRight set each field to a fixed width. Numbers are formatted with a dot as the decimal
 * separator. Recipes are written in input order into one string.
 */
using System.Text;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportRecipeXF1Transformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData) 
    {
        var sb = new StringBuilder();
        // This is a direct cast, so Items must be ImportExportRecipes or an InvalidCastException
        // is thrown.
        var recipes = ((ImportExportRecipes)transformationData.Items!).Recipes;
        // Without a data language, the lowest language code constant selects the description.
        var dataLanguageCode = transformationData.DataLanguageCode ?? ImportExportConstants.LowestLanguageCode;
        
        foreach (ImportExportRecipe recipe in recipes)
        {
            sb.Append(ImportExportConstants.FormatOS);
            sb.Append(ExportXF1TransformationHelper.FillDefinedSize(recipe.RecipeSiteCode, 5));
            // The recipe code is right-aligned in 8 columns, while the site code (5) and
            // description (36) go through FillDefinedSize.
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(recipe.RecipeCode, 8));
            sb.Append(ExportXF1TransformationHelper.FillDefinedSize(recipe.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguageCode)?.Description, 36));
            sb.Append(ImportExportConstants.FormatOSConstant);
            // This field is always four characters wide, taken from MapDomainSubTypeName.
            sb.Append(MapDomainSubTypeName(recipe.DomainSubTypeName));
            // The batch weight uses the weight output format with a dot separator and is then
            // right-aligned in 8 columns.
            var batchWeight = ExportXF1TransformationHelper.FormatNumber(ImportExportConstants.NumberWeightOutputFormat, ImportExportConstants.DecimalSeperatorDot, recipe.BatchWeight);
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(batchWeight, 8));
            sb.Append(ExportXF1TransformationHelper.FillDefinedSize(recipe.AnimalTypeCode, 2));
            // Two default-number placeholders follow, 2 and 4 columns wide.
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(ImportExportConstants.OsDefaultNumber, 2));
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(ImportExportConstants.OsDefaultNumber, 4));
            // Counts come from MaterialConstraints and NutrientConstraints, matching the lines
            // written below.
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(recipe.MaterialConstraints?.Count.ToString(), 3));
            // A null collection gives a null count string here, yet the loops below require both
            // collections to be non-null.
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(recipe.NutrientConstraints?.Count.ToString(), 3));
            sb.Append(ExportXF1TransformationHelper.FillDefinedSize(ImportExportConstants.OsNumberConstant, 1));
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(ImportExportConstants.OsDefaultNumber, 3));
            // The creation date is formatted with DateTimeFormat and right-aligned in 8 columns,
            // followed by the recipe version in 3 columns.
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(ExportXF1TransformationHelper.FormatDate(ImportExportConstants.DateTimeFormat, recipe.CreatedOn), 8));
            sb.Append(ExportXF1TransformationHelper.AllignmentRight(recipe.RecipeVersion.ToString(), 3));
            sb.AppendLine();
            
            foreach (var materialConstraint in recipe.MaterialConstraints!)
            {
                sb.Append(ImportExportConstants.FormatSI);
                // Each material constraint line holds the material code in 8 columns, then the
                // minimum and maximum in 12 columns each, using four-decimal formatting.
                sb.Append(ExportXF1TransformationHelper.FillDefinedSize(materialConstraint.MaterialCode, 8));
                var min = ExportXF1TransformationHelper.FormatNumber(ImportExportConstants.ValueFormat4Decimal, ImportExportConstants.DecimalSeperatorDot, materialConstraint.Minimum);
                // When FormatNumber yields an empty string for a bound, the MinMaxDefaultNumber
                // constant takes its place before alignment.
                if (min.Equals(string.Empty))
                {
                    min = ImportExportConstants.MinMaxDefaultNumber;
                }
            
                sb.Append(ExportXF1TransformationHelper.AllignmentRight(min, 12));

                var max = ExportXF1TransformationHelper.FormatNumber(ImportExportConstants.ValueFormat4Decimal, ImportExportConstants.DecimalSeperatorDot, materialConstraint.Maximum);
                if (max.Equals(string.Empty))
                {
                    max = ImportExportConstants.MinMaxDefaultNumber;
                }

                sb.Append(ExportXF1TransformationHelper.AllignmentRight(max, 12));
                sb.AppendLine();
            }
            
            foreach (var nutrientConstraint in recipe.NutrientConstraints!)
            {
                sb.Append(ImportExportConstants.FormatSN);
                // The nutrient code is 3 columns wide, followed by the minimum and maximum in 12
                // columns each.
                sb.Append(ExportXF1TransformationHelper.FillDefinedSize(nutrientConstraint.NutrientCode, 3));
                var min = ExportXF1TransformationHelper.FormatNumber(ImportExportConstants.ValueFormat4Decimal, ImportExportConstants.DecimalSeperatorDot, nutrientConstraint.Minimum);
                if (min.Equals(string.Empty))
                {
                    min = ImportExportConstants.MinMaxDefaultNumber;
                }
                
                sb.Append(ExportXF1TransformationHelper.AllignmentRight(min, 12));
                var max = ExportXF1TransformationHelper.FormatNumber(ImportExportConstants.ValueFormat4Decimal, ImportExportConstants.DecimalSeperatorDot, nutrientConstraint.Maximum);
                if (max.Equals(string.Empty))
                {
                    max = ImportExportConstants.MinMaxDefaultNumber;
                }

                sb.Append(ExportXF1TransformationHelper.AllignmentRight(max, 12));
                // Two more 12-column fields are always filled with the OsDefaultMinMax constant.
                sb.Append(ExportXF1TransformationHelper.AllignmentRight(ImportExportConstants.OsDefaultMinMax, 12));
                sb.Append(ExportXF1TransformationHelper.AllignmentRight(ImportExportConstants.OsDefaultMinMax, 12));
                sb.AppendLine();
            }

            // FormatES closes each recipe, so the next recipe's FormatOS line starts a new block.
            sb.Append(ImportExportConstants.FormatES);
            sb.AppendLine();
        }
            
        return sb.ToString();
    }
    
    /// <summary>
    /// Returns "1   " for a percentual recipe and " .01" for any other subtype, both four
    /// characters wide. A null subtype throws NullReferenceException.
    /// </summary>
    private static string MapDomainSubTypeName(string domainSubType)
    {
        return domainSubType.Equals(BestmixRecipeSubType.PercentualRecipe.Name) ? "1   " : " .01";
    }
}
