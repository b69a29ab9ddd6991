/*
 * Turns recipe price lists into CSV text with one record per recipe price and no header row. Each
 * record holds five fields: the list code, the list description in the data language, the product
 * code, the product site code and the price. The culture, the delimiter and the number of price
 * decimals all come from the export settings.
 */
using System.Globalization;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportRecipePriceListCsvTransformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var importHelper = new ImportExportCsvDelimiterDecimalHelper();
        var configurationSettings = transformationData.Settings;
        var dataLanguageCode = transformationData.DataLanguageCode;
        var cultureInfo = importHelper.CreateNewCultureInfo(configurationSettings);
        // When no decimal count is configured, prices are written with two decimals.
        var numberOfDecimalValue = configurationSettings.NumberOfDecimals.GetValueOrDefault(2);
        // The culture's number format is cloned so that setting NumberDecimalDigits changes only
        // the price format and not the culture passed to the CSV configuration.
        var priceFormat = (NumberFormatInfo)cultureInfo.NumberFormat.Clone();
        priceFormat.NumberDecimalSeparator = cultureInfo.NumberFormat.NumberDecimalSeparator;
        priceFormat.NumberGroupSeparator = cultureInfo.NumberFormat.NumberGroupSeparator;
        priceFormat.NumberDecimalDigits = numberOfDecimalValue;
        // Items must hold ImportExportRecipePricelists, because the loop below dereferences this
        // list without a check.
        var recipePricelists = (transformationData.Items as ImportExportRecipePricelists)?.RecipePricelists;

        // The delimiter is looked up by the name configured in the settings.
        var csvConfiguration = new CsvConfiguration(cultureInfo)
        {
            Delimiter = BestmixDelimiter.GetByName(configurationSettings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = []
        };

        using var writer = new StringWriter();
        using var csvWriter = new CsvWriter(writer, csvConfiguration, false);

        importHelper.SetTypeConverterOptionsCacheFormat(csvWriter);

        foreach (var item in recipePricelists!)
        {   
            foreach (var recipePrice in item.RecipePrices!)
            {            
                csvWriter.WriteField(item.RecipePriceListCode);
                // A list with no description in the data language gets an empty field, so every
                // record keeps five fields.
                csvWriter.WriteField(item.Description?.FirstOrDefault(p => p.LanguageCode == dataLanguageCode)?.Description ?? "");
                csvWriter.WriteField(recipePrice.ProductCode);
                csvWriter.WriteField(recipePrice.ProductSiteCode);
                // Prices use the cloned format, so the configured separators and decimal count
                // apply, as in "12,50" for a culture that uses a comma.
                csvWriter.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(recipePrice.Price, priceFormat));
                csvWriter.NextRecord();
            }
        }

        return writer.ToString();
    }
}
