/*
 * Builds ingredient price lists from a CSV where each record is one price. The columns are list
 * code, list description, ingredient customer code, ingredient code and price, optionally followed
 * by site code, customer code, minimum and maximum. Records are grouped by list code using an
 * ordinal comparison. Each price goes into the list's site, customer or general collection,
 * depending on which optional codes are filled. Every record, including the first, is read as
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

public class ImportIngredientPriceListCsvTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        ImportExportIngredientPrices result = new()
        {
            IngredientPricelists = new List<ImportExportIngredientPricelist>(),
        };

        var helper = new ImportExportCsvDelimiterDecimalHelper();
        var settings = transformationData.Settings;
        var cultureInfo = helper.CreateNewCultureInfo(settings);

        var data = await File.ReadAllBytesAsync(transformationData.TempFile);
        var languageCode = transformationData.DataLanguageCode;
        // Translations need a language code, so a missing language becomes "Unspecified".
        if (languageCode.IsNullOrEmpty())
        {
            languageCode = "Unspecified";
        }

        CsvConfiguration csvHelperConfiguration = new(cultureInfo)
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = Array.Empty<char>(),
            MissingFieldFound = null,
        };
        await using var stream = new MemoryStream(data);
        using var reader = new StreamReader(stream);
        using var csvReader = new CsvReader(reader, csvHelperConfiguration);

        var ingredientPricelistDictionary = new Dictionary<string, ImportExportIngredientPricelist>(StringComparer.Ordinal);

        while (csvReader.Read())
        {
            var ingredientPricelistCode = csvReader.GetField(0);
            // Only the first record of a list code sets the list's description.
            if (!ingredientPricelistDictionary.TryGetValue(ingredientPricelistCode, out var ingredientPricelist))
            {
                ingredientPricelist = new ImportExportIngredientPricelist()
                {
                    IngredientPricelistCode = ingredientPricelistCode,
                    DescriptionShort =
                    [
                        new ImportExportTranslation
                        {
                            Description = csvReader.GetField(1),
                            LanguageCode = languageCode,
                        },
                    ],
                    IngredientPrices = new List<ImportExportIngredientPrice>(),
                    SitePrices = new List<ImportExportSitePrice>(),
                    CustomerPrices = new List<ImportExportCustomerPrice>(),
                };
                ingredientPricelistDictionary[ingredientPricelistCode] = ingredientPricelist;
            }

            // A blank or whitespace-only customer code becomes null, so later checks treat it as
            // absent.
            var ingredientCustomerCode = string.IsNullOrWhiteSpace(csvReader.GetField(2)) ? null : csvReader.GetField(2);
            var ingredientCode = csvReader.GetField(3);
            var price = csvReader.GetField(4).TryParseDouble(cultureInfo);

            // More than five fields means the extended layout; records of five fields or fewer are
            // plain general prices.
            if (csvReader.Parser.Count > 5)
            {
                var siteCode = csvReader.GetField(5);
                var customerCode = csvReader.GetField(6);
                var minimum = csvReader.GetField(7).TryParseDouble(cultureInfo);
                var maximum = csvReader.GetField(8).TryParseDouble(cultureInfo);

                // The site and customer checks are independent, so a record with both codes adds
                // the same price to SitePrices and to CustomerPrices. For example,
                // "PL;Std;;I1;10;S1;C1;0;20" adds one entry to each, with minimum 0 and maximum
                // 20.
                if (!siteCode.IsNullOrEmpty())
                {
                    var sitePrice = new ImportExportSitePrice()
                    {
                        SiteCode = siteCode,
                        IngredientCode = ingredientCode,
                        IngredientCustomerCode = ingredientCustomerCode,
                        Price = price,
                        Minimum = minimum,
                        Maximum = maximum,
                    };
                    ingredientPricelist.SitePrices.Add(sitePrice);
                }
                if (!customerCode.IsNullOrEmpty())
                {
                    var customerPrice = new ImportExportCustomerPrice()
                    {
                        CustomerCode = customerCode,
                        IngredientCode = ingredientCode,
                        IngredientCustomerCode = ingredientCustomerCode,
                        Price = price,
                        Minimum = minimum,
                        Maximum = maximum,
                    };
                    ingredientPricelist.CustomerPrices.Add(customerPrice);
                }
                // A general price from the extended layout carries minimum and maximum, unlike one
                // from the short layout below.
                if (customerCode.IsNullOrEmpty() && siteCode.IsNullOrEmpty())
                {
                    // When no site or customer codes are provided just consider it general
                    var ingredientPrice = new ImportExportIngredientPrice()
                    {
                        IngredientCode = ingredientCode,
                        IngredientCustomerCode = ingredientCustomerCode,
                        Price = price,
                        Minimum = minimum,
                        Maximum = maximum,
                    };
                    ingredientPricelist.IngredientPrices.Add(ingredientPrice);
                }
            }
            else
            {
                // Short records carry no minimum or maximum, so those stay unset.
                ImportExportIngredientPrice ingredientPrice = new()
                {
                    IngredientCode = ingredientCode,
                    Price = price,
                };
                if (ingredientCustomerCode.IsNotNullOrEmpty())
                {
                    ingredientPrice.IngredientCustomerCode = ingredientCustomerCode;
                }
                ingredientPricelist.IngredientPrices.Add(ingredientPrice);
            }
        }

        result.IngredientPricelists.AddRange(ingredientPricelistDictionary.Values);

        return result;
    }
}
