/*
 * Reads a stock-list CSV in the settings format into ImportExportStockLists. Each row holds a
 * stock list code, description, site code, ingredient code and value at fixed positions. Rows are
 * grouped into one stock list per code, with one site value per row. The file is read fully into
 * memory, then parsed with the settings delimiter and a culture built from the settings
 * separators.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    public class ImportStockListCsvTransformation : IImportTransformation
    {
        public async Task<IImportExport> Transform(ImportTransformationData transformationData)
        {
            ImportExportStockLists result = new()
            {
                StockLists = []
            };

            ImportExportCsvDelimiterDecimalHelper helper = new ImportExportCsvDelimiterDecimalHelper();

            var settings = transformationData.Settings;

            // The same culture drives both the reader and the value parsing, so the value column
            // must use the settings decimal and thousand separators.
            CultureInfo? cultureInfo = helper.CreateNewCultureInfo(settings);

            byte[] bytes = await File.ReadAllBytesAsync(transformationData.TempFile);

            // When no data language is given, descriptions are tagged "EN".
            string languageCode = transformationData.DataLanguageCode ?? "EN";

            CsvConfiguration stockListCsvConfiguration = new(cultureInfo)
            {
                Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
                WhiteSpaceChars = []
            };

            using (MemoryStream stream = new(bytes))
            {
                using (StreamReader reader = new(stream, System.Text.Encoding.Default, true))
                {
                    using (CsvReader csv = new(reader, stockListCsvConfiguration, false))
                    {
                        Dictionary<string, ImportExportStockList> stockLists = [];

                        while (csv.Read())
                        {
                            string stockListCode = csv.GetField(0);
                            string stockListDescription = csv.GetField(1);
                            string siteCode = csv.GetField(2);
                            string ingredientCode = csv.GetField(3);
                            // With decimal sign "," and group ".", "1.234,5" gives 1234.5; an
                            // empty cell gives a null Value, and the row is still added.
                            double? value = ImportExportTransformationParsingHelper.TryParseDouble(csv.GetField(4), cultureInfo);

                            // Grouping is by exact, case-sensitive code. The first row for a code
                            // supplies the text for both Description and DescriptionExtended, and
                            // descriptions on later rows are ignored.
                            if (!stockLists.TryGetValue(stockListCode, out ImportExportStockList? stockList))
                            {
                                stockList = new ImportExportStockList
                                {
                                    StockListCode = stockListCode,
                                    Description = [new() { Description = stockListDescription, LanguageCode = languageCode }],
                                    DescriptionExtended = [new() { Description = stockListDescription, LanguageCode = languageCode }],
                                    StocklistSiteValues = []
                                };

                                stockLists[stockListCode] = stockList;
                            }

                            // Each row adds its own site value, so a repeated site and ingredient
                            // pair is kept as separate entries.
                            stockList.StocklistSiteValues.Add(new()
                            {
                                SiteCode = siteCode,
                                IngredientCode = ingredientCode,
                                Value = value
                            });
                        }

                        result.StockLists = [.. stockLists.Values];
                    }
                }
            }

            return result;
        }
    }
}
