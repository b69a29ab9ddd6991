/*
 * Imports ingredients with nutrient analyses from a CSV matrix. Columns 0 to 2 hold ingredient
 * code, description and site code. From column 3 on, the first three records give each nutrient
 * column's short description, code and unit, and every later record holds one ingredient's values.
 * Records with an empty site code fill the ingredient's base analysis and the others fill site
 * overlays. Records that share an ingredient code are merged into one ingredient, so a base row
 * and several site rows combine.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

public class ImportIngredientCsvTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        ImportExportIngredients result = new ImportExportIngredients()
        {
            Ingredients = new List<ImportExportIngredient>(),
        };

        var helper = new ImportExportCsvDelimiterDecimalHelper();
        var settings = transformationData.Settings;
        var cultureInfo = helper.CreateNewCultureInfo(settings);

        var data = await File.ReadAllBytesAsync(transformationData.TempFile);
        var languageCode = transformationData.DataLanguageCode;
        CsvConfiguration csvHelperConfiguration = new(cultureInfo)
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = Array.Empty<char>()
        };
        await using var stream = new MemoryStream(data);
        using var reader = new StreamReader(stream);
        using var csvReader = new CsvReader(reader, csvHelperConfiguration);
        // Keyed by column index from 3 up. The three header records fill the tuple in this order:
        // description, nutrient code, unit code.
        Dictionary<int, (string? coefficientCode, string descriptionShort, string? nutrientUnitCode)> analysisIds = new(); // Index, NutrientCode, Description, UnitCode
        csvReader.Read();

        // Read first record for array headers and finds analysis codes
        var i = 3;
        // colCount ends as the first column index with no header field. Later records are read
        // only up to that index.
        while (true)
        {
            if (!csvReader.TryGetField(i, out string? descriptionShort))
                break;

            analysisIds.Add(i, (null, descriptionShort, null));
            i++;
        }

        var colCount = i;

        // Read second record for nutrient code
        csvReader.Read();
        i = 3;
        for (; i < colCount; i++)
        {
            var nutrientCode = csvReader.GetField(i);
            // An empty code cell leaves the nutrient code null, and that column is then skipped
            // for every ingredient below.
            if (nutrientCode.IsNotNullOrEmpty())
            {
                var valueTupleForColumn = analysisIds.GetValueForKey(i);
                valueTupleForColumn.coefficientCode = nutrientCode;
                analysisIds[i] = valueTupleForColumn;
            }
        }

        // Read third record for nutrient unit code
        csvReader.Read();
        i = 3;
        for (; i < colCount; i++)
        {
            var nutrientUnitCode = csvReader.GetField(i);
            if (nutrientUnitCode.IsNotNullOrEmpty())
            {
                var valueTupleForColumn = analysisIds.GetValueForKey(i);
                valueTupleForColumn.nutrientUnitCode = nutrientUnitCode;
                analysisIds[i] = valueTupleForColumn;
            }
        }

        // Read fourth record and start with the analysis values per ingredient
        csvReader.Read();
        Dictionary<string, ImportExportIngredient> ingredients = new();
        // Stops when column 2 can't be read, which happens after the last record. A data record
        // too short to reach column 2 also ends the import there.
        while (true)
        {
            if (!csvReader.TryGetField(2, out string? siteCode))
                break;

            var ingredientCode = csvReader.GetField(0);
            // Only the first record for an ingredient code sets its description; later records
            // with that code only add values.
            var ingredient = ingredients.GetValueForKey(ingredientCode);
            if (ingredient == null)
            {
                ingredient = new ImportExportIngredient()
                {
                    Analysis = new List<ImportExportAnalysisValue>(),
                    SiteOverlays = new List<ImportExportAnalysisSiteValue>(),
                    IngredientCode = ingredientCode,
                    Description =
                    [
                        new ImportExportTranslation
                        {
                            Description = csvReader.GetField(1),
                            LanguageCode = languageCode
                        },
                    ],
                    AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name,
                    PriceBaseName = BestmixPriceBase.OnProduct.Name,
                };
                result.Ingredients.Add(ingredient);
                ingredients.Add(ingredientCode, ingredient);
            }

            i = 3;
            for (; i < colCount; i++)
            {
                // Cells that fail conversion are skipped here. Cells that convert but yield no
                // double are skipped by the check below, so they never become zero.
                if (!csvReader.TryGetField(typeof(double?), i, out var value)) continue;
                var (nutrientCode, nutrientDescription, nutrientUnitCode) = analysisIds.GetValueForKey(i);
                if (value is not double val || nutrientCode.IsNullOrWhiteSpace()) continue;

                // Example, with a comma as the configured decimal separator: rows
                // "I1;Barley;;12,1" and "I1;Barley;S1;11,8" give one ingredient. It has 12.1 in
                // Analysis and 11.8 in SiteOverlays for site S1.
                if (siteCode.IsNullOrEmpty())
                {
                    ImportExportAnalysisValue analysisValue = new()
                    {
                        NutrientCode = nutrientCode,
                        NutrientDescription = nutrientDescription,
                        UnitCode = nutrientUnitCode,
                        Value = val,
                    };
                    ingredient.Analysis.Add(analysisValue);
                }
                else
                {
                    ImportExportAnalysisSiteValue analysisValue = new()
                    {
                        SiteCode = siteCode,
                        NutrientCode = nutrientCode,
                        NutrientDescription = nutrientDescription,
                        UnitCode = nutrientUnitCode,
                        Value = val,
                    };
                    ingredient.SiteOverlays.Add(analysisValue);
                }
            }

            // Moves to the next record; the loop condition detects the end of the file.
            csvReader.Read();
        }

        return result;
    }
}
