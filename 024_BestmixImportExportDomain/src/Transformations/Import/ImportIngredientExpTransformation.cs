using System.Text;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

public class ImportIngredientExpTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        ImportExportIngredients result = new ImportExportIngredients()
        {
            Ingredients = new List<ImportExportIngredient>(),
        };

        var lines = await File.ReadAllLinesAsync(transformationData.TempFile, Encoding.Default);
        var exportTypeCode = ImportExportExpTransformationHelper.GetValueAtIndex(lines, 2, 0);
        if (exportTypeCode != "RM")
        {
            return result;
        }

        var siteCode = ImportExportExpTransformationHelper.GetValueAtIndex(lines, 1, 0);
        var isOverlay = siteCode.IsNotNullOrEmpty();

        var currentIndex = 7;

        // Skip useless records
        currentIndex = ImportExportExpTransformationHelper.SkipAndMoveIndex(lines, currentIndex);
        // After each SkipAndMoveIndex call, the increment steps one line past the index it
        // returned.
        currentIndex++;

        // Records start per ingredient
        while (true)
        {
            var ingredientCode = ImportExportExpTransformationHelper.GetValueAtIndex(lines, currentIndex, 0);
            // A null code ends the import; any other value starts a new ingredient block.
            if (ingredientCode == null)
            {
                break;
            }

            ImportExportIngredient ingredient = new();
            result.Ingredients.Add(ingredient);
            ingredient.IngredientCode = ingredientCode;
            currentIndex++;

            var description = ImportExportExpTransformationHelper.GetValueAtIndex(lines, currentIndex, 0);
            ingredient.Description = new List<ImportExportTranslation>()
            {
                new()
                {
                    Description = description,
                    LanguageCode = "Unspecified",
                }
            };
            currentIndex++;
            // The line after the description is not used.
            currentIndex++;

            var createdOn = ImportExportExpTransformationHelper.GetDateTimeValueAtIndex(lines, currentIndex, 0);
            ingredient.CreatedOn = createdOn;
            // Offsets are relative to the code line L: description at L+1, creation date at L+3,
            // sequence at L+20, and the skipped blocks start at L+24.
            currentIndex += 17;

            var sequence = ImportExportExpTransformationHelper.GetIntValueAtIndex(lines, currentIndex, 0);
            ingredient.Sequence = sequence;
            currentIndex += 4;

            // Skip useless fields
            currentIndex = ImportExportExpTransformationHelper.SkipAndMoveIndex(lines, currentIndex);
            currentIndex++;
            currentIndex = ImportExportExpTransformationHelper.SkipAndMoveIndex(lines, currentIndex);
            currentIndex++;
            // End of skipped fields

            var memo = ImportExportExpTransformationHelper.GetMemoAddMoveIndex(lines, ref currentIndex);
            ingredient.Memo = memo;

            List<ImportExportAnalysisSiteValue> analysisSiteValues = new();
            List<ImportExportAnalysisValue> analysisValues = new();
            var analyseRecordCount = ImportExportExpTransformationHelper.GetIntValueAtIndex(lines, currentIndex, 0);
            currentIndex++;

            var startAnalysisIndex = currentIndex;

            // Visits exactly analyseRecordCount lines after the count line. If the count is null,
            // the lifted comparison is false, no lines are read and the index below moves by zero.
            while (startAnalysisIndex < currentIndex + analyseRecordCount)
            {
                var value = ImportExportExpTransformationHelper.GetDoubleValueAtIndex(lines, startAnalysisIndex, 1);
                // Only lines whose field 0 is 0 are imported, with field 1 as the value and field
                // 2 as the nutrient code. Lines without a code are skipped. For example, a count
                // of 3 with first fields 0, 1 and 0 imports two values.
                var isConfigurationRecord = ImportExportExpTransformationHelper.GetIntValueAtIndex(lines, startAnalysisIndex, 0) ==
                                            0;
                var coefficientCode = ImportExportExpTransformationHelper.GetValueAtIndex(lines, startAnalysisIndex, 2);
                if (coefficientCode != null)
                {
                    if (isConfigurationRecord)
                    {
                        if (isOverlay)
                        {
                            ImportExportAnalysisSiteValue analysisValue = new()
                            {
                                NutrientCode = coefficientCode,
                                Value = value,
                                SiteCode = siteCode,
                            };
                            analysisSiteValues.Add(analysisValue);
                        }
                        else
                        {
                            ImportExportAnalysisValue analysisValue = new()
                            {
                                NutrientCode = coefficientCode,
                                Value = value,
                            };
                            analysisValues.Add(analysisValue);
                        }
                    }
                }

                startAnalysisIndex++;
            }

            ingredient.Analysis = analysisValues;
            ingredient.SiteOverlays = analysisSiteValues;

            ingredient.AnalysisBaseName = "Unspecified";
            ingredient.PriceBaseName = BestmixPriceBase.OnProduct.Name;

            // Skips the analysis lines so that currentIndex lands on the next ingredient's code
            // line.
            currentIndex += analyseRecordCount.GetValueOrDefault();
        }

        return result;
    }
}
