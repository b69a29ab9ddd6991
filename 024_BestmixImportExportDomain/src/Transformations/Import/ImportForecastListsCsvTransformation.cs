/*
 * Turns a flat CSV into forecast lists, with one record per forecast value. The columns are list
 * code, list description, formula code, site code and amount. Records are grouped by list code
 * using a case-sensitive ordinal comparison, and each value is stored as a "Recipe" forecast for a
 * formula at a site. There is no header handling: every record, including the first, is read as
 * data.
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

public class ImportForecastListsCsvTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        ImportExportForecastLists result = new()
        {
            ForecastLists = new List<ImportExportForecastList>(),
        };

        var helper = new ImportExportCsvDelimiterDecimalHelper();
        var settings = transformationData.Settings;
        var cultureInfo = helper.CreateNewCultureInfo(settings);

        var data = await File.ReadAllBytesAsync(transformationData.TempFile);
        var languageCode = transformationData.DataLanguageCode;
        // Falls back to "EN" when the data has no language, so the translations always carry a
        // code.
        if (languageCode.IsNullOrEmpty())
        {
            languageCode = "EN";
        }

        CsvConfiguration csvHelperConfiguration = new(cultureInfo)
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = Array.Empty<char>(),
        };
        await using var stream = new MemoryStream(data);
        using var reader = new StreamReader(stream);
        using var csvReader = new CsvReader(reader, csvHelperConfiguration);

        // With the ordinal comparer, "pl1" and "PL1" become two separate lists.
        var forecastListDictionary = new Dictionary<string, ImportExportForecastList>(StringComparer.Ordinal);

        while (csvReader.Read())
        {
            var forecastListCode = csvReader.GetField(0);
            var forecastListDescription = csvReader.GetField(1);
            // Only the first record of each list code supplies the description. For example, rows
            // "A;First;..." and "A;Second;..." give one list A, described as "First", holding two
            // values.
            if (!forecastListDictionary.TryGetValue(forecastListCode, out var forecastList))
            {
                forecastList = new ImportExportForecastList()
                {
                    ForecastListCode = forecastListCode,
                    Description =
                    [
                        new ImportExportTranslation
                        {
                            Description = forecastListDescription,
                            LanguageCode = languageCode,
                        },
                    ],
                    ForecastValues = new List<ImportExportForecastValue>(),
                    DescriptionExtended =
                    [
                        new ImportExportTranslation
                        {
                            // The extended description gets the same text as the short one.
                            Description = forecastListDescription,
                            LanguageCode = languageCode,
                        },
                    ],
                };
                forecastListDictionary[forecastListCode] = forecastList;
            }

            var formulaCode = csvReader.GetField(2);
            var siteCode = csvReader.GetField(3);
            // The amount is parsed with the settings culture, so its decimal separator must match
            // the configured one.
            var amount = csvReader.GetField(4).TryParseDouble(cultureInfo);
            forecastList.ForecastValues.Add(new ImportExportForecastValue()
            {
                FormulaCode = formulaCode,
                FormulaTypeName = "Recipe",
                FormulaSiteCode = siteCode,
                Value = amount,
            });
        }

        result.ForecastLists.AddRange(forecastListDictionary.Values);

        return result;
    }
}
