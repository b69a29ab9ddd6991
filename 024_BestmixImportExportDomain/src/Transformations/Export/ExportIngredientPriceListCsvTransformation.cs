/*
 * Writes ingredient price lists as headerless CSV rows with nine columns. The columns are price
 * list code, short description in the data language, customer ingredient code, ingredient code,
 * price, site code, an empty column, minimum and maximum. For each price list, its general
 * ingredient prices come first, then its site-specific prices, which differ only in filling the
 * site code column. The delimiter and number culture come from the export settings.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportIngredientPriceListCsvTransformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var helper = new ImportExportCsvDelimiterDecimalHelper();
        
        var settings = transformationData.Settings;
        var dataLanguageCode = transformationData.DataLanguageCode;
        
        // The cast assumes Items is ImportExportIngredientPrices; anything else makes the as-cast
        // give null, and the later dereference throws.
        var ingredientPrices = (transformationData.Items as ImportExportIngredientPrices)!;
        var ingredientPricelists = ingredientPrices.IngredientPricelists;
        
        // The delimiter is resolved by name from the settings; emptying WhiteSpaceChars stops any
        // characters being treated as trimmable whitespace.
        var config = new CsvConfiguration(helper.CreateNewCultureInfo(settings))
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = []
        };
        
        using (var writer = new StringWriter())
        using (var csv = new CsvWriter(writer, config, false))
        {
            helper.SetTypeConverterOptionsCacheFormat(csv);
            
            foreach (var ingredientPricelist in ingredientPricelists)
            {
                foreach (var price in ingredientPricelist.IngredientPrices)
                {
                    csv.WriteField(ingredientPricelist.IngredientPricelistCode);
                    // Falls back to an empty string when the price list has no short description
                    // in the data language.
                    csv.WriteField(ingredientPricelist.DescriptionShort.FirstOrDefault(x =>
                        x.LanguageCode == dataLanguageCode)?.Description ?? "");
                    csv.WriteField(price.IngredientCustomerCode);
                    csv.WriteField(price.IngredientCode);
                    csv.WriteField(price.Price);
                    // General prices have no site, so both the site column and the following
                    // column stay empty.
                    csv.WriteField("");
                    csv.WriteField("");
                    csv.WriteField(price.Minimum);
                    csv.WriteField(price.Maximum);
                    csv.NextRecord();
                }
                
                foreach (var price in ingredientPricelist.SitePrices)
                {
                    csv.WriteField(ingredientPricelist.IngredientPricelistCode);
                    csv.WriteField(ingredientPricelist.DescriptionShort.FirstOrDefault(x =>
                        x.LanguageCode == dataLanguageCode)?.Description ?? "");
                    csv.WriteField(price.IngredientCustomerCode);
                    csv.WriteField(price.IngredientCode);
                    csv.WriteField(price.Price);
                    csv.WriteField(price.SiteCode);
                    // The seventh column is written empty for site prices as well, keeping both
                    // row kinds at nine fields.
                    csv.WriteField("");
                    csv.WriteField(price.Minimum);
                    csv.WriteField(price.Maximum);
                    csv.NextRecord();
                }
            }
            return writer.ToString();
        }
    }
}
