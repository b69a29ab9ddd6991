/*
 * Produces an XF1 fixed-width text export of ingredient nutrient values. All site overlay blocks
 * are written first, one OI block per ingredient and site code. They are followed by one BI block
 * for each ingredient that has an analysis. Append writes each block as a header line, one IN line
 * per nutrient value and a closing EI line. Every field is built through the helper's fixed-size
 * and right-alignment calls.
 */
using System.Text;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportIngredientXF1Transformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var result = new StringBuilder();
        var ingredientsResult = (transformationData.Items as ImportExportIngredients)!;
        var ingredients = ingredientsResult.Ingredients;

        foreach (var ingredient in ingredients)
        {
            if (ingredient.SiteOverlays != null)
            {
                // Grouping by site code turns an ingredient's overlays into one block per site, in
                // order of first appearance, and each block carries only that site's values.
                foreach (var ingredientSites in ingredient.SiteOverlays
                             .GroupBy(overlay => overlay.SiteCode))
                {
                    var sitecode = ingredientSites.Key;
                    var sites = ingredientSites.ToList();
                    
                    Append(result, "OI", ingredient, sitecode, sites);
                }
            }
        }

        foreach (var ingredient in ingredients)
        {
            if (ingredient.Analysis != null)
            {
                // BI blocks get no site list and an empty site code; Append writes BAS in the site
                // field instead.
                Append(result, "BI", ingredient, "", null);    
            }
        }
        
        return result.ToString();
    }
    
    /// <summary>
    /// Builds one block for an ingredient. For OI the caller must pass the site's overlay list,
    /// since the IN lines are taken from it. For BI the lines come from the ingredient's analysis,
    /// which must then be non-null.
    /// </summary>
    private static void Append(StringBuilder result,
        string format,
        ImportExportIngredient ingredient,
        string? sitecode,
        List<ImportExportAnalysisSiteValue>? sites)
    {
        if (format.Equals("OI"))
        {
            result.Append("OI");
            result.Append(ExportXF1TransformationHelper.FillDefinedSize(sitecode, 5));
        }
        else
        {
            result.Append("BI");
            result.Append(ExportXF1TransformationHelper.FillDefinedSize("BAS", 5));
        }
        

        result.Append(ExportXF1TransformationHelper.AllignmentRight(ingredient.IngredientCode, 8));
        
        
        // The name is the first description in the list whatever its language, unlike the CSV
        // exports, which pick the data language.
        result.Append(ExportXF1TransformationHelper.FillDefinedSize(ingredient.Description?.FirstOrDefault()?.Description, 36));
        
        
        // Both counts are numbers of distinct nutrient codes, not of entries.
        var totalItemsInFromTable = 0; 

        if (ingredient.Analysis != null)
        {
            totalItemsInFromTable = ingredient.Analysis
                .GroupBy(analysis => analysis.NutrientCode).Count();
        }
        
        var totalItemsInToTable = 0;

        if (sites != null)
        {
            // Counted over the site of this block only.
            totalItemsInToTable = sites
                .GroupBy(overlay => overlay.NutrientCode).Count();
        }
        
        
        
        // The OI flag compares the two counts: with 10 distinct nutrients in the analysis and 3 in
        // this site's overlays it is Y, and with equal counts it is N. BI blocks write a space
        // here.
        if (format.Equals("OI"))
        {
            if (totalItemsInFromTable == totalItemsInToTable)
            {
                result.Append("N");
            }
            else
            {
                result.Append("Y");
            }
        }
        else
        {
            result.Append(" ");
        }
        
        var floatValue = string.Empty;
        
        // These two fields are fixed literal values, the same in every block.
        result.Append(ExportXF1TransformationHelper.AllignmentRight("   0.0100", 9));
        result.Append(ExportXF1TransformationHelper.FillDefinedSize("     0.0000", 12));
        
        if (format.Equals("OI"))
        {
            // The count field is three characters wide; it counts only this site's values, as
            // listed in the lines below.
            floatValue = totalItemsInToTable.ToString();
        }
        else
        {
            // BI counts the distinct nutrient codes of the base analysis.
            floatValue = totalItemsInFromTable.ToString();
        }
        
        result.Append(ExportXF1TransformationHelper.AllignmentRight(floatValue, 3));
        
        result.Append(ExportXF1TransformationHelper.AllignmentRight("", 8));
        // CreatedOn, formatted as year, month and day, fills an eight-character field between two
        // blank fields.
        result.Append(ExportXF1TransformationHelper.AllignmentRight(
            ExportXF1TransformationHelper.FormatDate("yyyyMMdd", ingredient.CreatedOn), 8));
        result.Append(ExportXF1TransformationHelper.AllignmentRight("", 3));
        result.Append("N");
        result.AppendLine();

        if (format.Equals("OI"))
        {
            // Sites is non-null here because only the OI caller passes a list; every overlay value
            // of this site becomes one line.
            foreach (var item in sites!)
            {
                result.Append("IN");
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.NutrientCode, 3));
                // The format gives at least one integer digit and three decimals with a point as
                // separator, so 12.5 becomes 12.500, right-aligned to 12 characters and followed
                // by two fixed 15-character fields.
                var val = ExportXF1TransformationHelper.FormatNumber("######0.000", ".", item.Value);
                result.Append(ExportXF1TransformationHelper.AllignmentRight(val, 12));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize("     0.0000000", 15));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize("     0.0000000", 15));
                result.AppendLine();
            }
        }
        else
        {
            foreach (var item in ingredient.Analysis)
            {
                result.Append("IN");
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.NutrientCode, 3));
                var val = ExportXF1TransformationHelper.FormatNumber("######0.000", ".", item.Value);
                result.Append(ExportXF1TransformationHelper.AllignmentRight(val, 12));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize("     0.0000000", 15));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize("     0.0000000", 15));
                result.AppendLine();
            }
        }

        // EI closes the block, so every block reads header line, value lines, then EI.
        result.AppendLine("EI");
    }
}
