using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

/// <summary>
/// Writes one CSV row per record, tagged by the type in the first column: 1 for the product, 2 for
/// each description, 3 for composition, 5 for analysis and 7 for parameters. Rows are grouped per
/// product.
/// </summary>
public class ExportProductCsvTransformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var culturHelper = new ImportExportCsvDelimiterDecimalHelper();

        var data = transformationData.Items as ImportExportProducts;
        var records = data.Products;

        var settings = transformationData.Settings;
        var dataLanguageCode = transformationData.DataLanguageCode;


        // The culture comes from the export settings and controls CsvHelper's separators and
        // formatting. Decimal fields are formatted separately through newFormat.
        var culture = culturHelper.CreateNewCultureInfo(settings);

        // force decimal format
        var decimals = settings.NumberOfDecimals ?? 2;
        // The NumberFormatInfo is cloned so that changing the decimal digits does not change the
        // culture object that the CsvConfiguration also uses.
        var newFormat = (culture.NumberFormat.Clone() as NumberFormatInfo)!;
        newFormat.NumberDecimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        newFormat.NumberGroupSeparator = culture.NumberFormat.NumberGroupSeparator;
        newFormat.NumberDecimalDigits = decimals;

        var csvConfiguration = new CsvConfiguration(culture)
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            // No whitespace trimming - we handle this through database collations
            WhiteSpaceChars = Array.Empty<char>()
        };

        using var writer = new StringWriter();
        using var csv = new CsvWriter(writer, csvConfiguration);
        // Applies the helper's type converter formats to this writer before any field is written.
        culturHelper.SetTypeConverterOptionsCacheFormat(csv);

        foreach (var product in records)
        {
            #region Header line


            /*
            Kontrakt format variabler:

            Kolonne Navn Data type Udfyldes af BestmiX Anvendes i Bemærkninger
            1 RecordType Character(1) Ja Nej Record Type === 1
            2 ProductCode Character(50) Ja Ja Produktnummer
            3 ProductSiteCode Character(50) Ja Nej Lokal Id i BestmiX
            4 ProductCustomerCode Character(50) Ja Nej Kundens Id for produktet
            5 ProductVersion Integer Ja Ja Produkt Revision (kan være tom vi gen nye versioner oprettes)
            6 Description Character(100) Ja Ja Beskrivelse af produktet
            7 BatchWeight Decimal Ja Ja Produktets batch størrelse, som her angives i mængde/tid enhed. F.eks. kg/time, l/time
            8 WeightUnitCode Character(2) Ja Nej Kode der indikerer den batch størrelse, som her angives i mængde/tid enhed, pt angives her Kg/hr for alle produkter. 
            9 AnimalTypeCode Character(2) Ja Ja Dyreart kode
            10 CreatedOn TimeStamp Ja Nej Oprettelses tidspunkt
            11 CreatedBy Character(50) Ja Nej Oprettelses user
            12 ModifiedOn TimeStamp Ja Nej Sidste ændrings tidspunkt
            13 ModifiedBy Character(50) Ja Nej Sidste ændrings user
            14 ValidFrom TimeStamp Ja Ja Den dato som produkter første gang er gyldig
            15 Price Decimal
             */
            csv.WriteField("1");
            csv.WriteField(product.ProductCode);
            csv.WriteField(product.ProductSiteCode);
            csv.WriteField(product.ProductCustomerCode);
            csv.WriteField(product.ProductVersion);
            // Writes an empty field when no description exists in the export language.
            csv.WriteField(product.Description.FirstOrDefault(p => p.LanguageCode == dataLanguageCode)?.Description);
            csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(product.BatchWeight, newFormat));
            csv.WriteField(product.WeightUnitCode);
            csv.WriteField(product.AnimalTypeCode);
            // Timestamps are written with a numeric UTC offset, for example
            // 2024-01-05T08:30:00+01:00. Null dates become empty fields.
            csv.WriteField(product.CreatedOn?.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            csv.WriteField(product.CreatedBy);
            csv.WriteField(product.ModifiedOn?.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            csv.WriteField(product.ModifiedBy);
            csv.WriteField(product.ValidFrom?.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(product.Price, newFormat));
            csv.NextRecord();
            #endregion

            #region Description line 
            // One type 2 row is written per description language. The extended description is
            // matched by the same language code, and the field is empty when there is none.
            foreach (var description in product.Description)
            {
                /*
                Sprog linier 2
                1 RecordType Character(1) Ja Nej Record Type === 2
                2 LanguageCode Character(3) Ja Nej Sprog kode efter ISO 639 engelsk 3 bogstavs betegnelsen
                3 Description Character(100) Ja Nej Beskrivelse af produkt på det pågældende sprog
                4 DescriptionExtended Character(100) Ja Nej Uddybende beskrivelse af produkt på det pågældende sprog
                 */
                csv.WriteField("2");
                csv.WriteField(description.LanguageCode);
                csv.WriteField(description.Description);
                csv.WriteField(product.DescriptionExtended.FirstOrDefault(x => x.LanguageCode == description.LanguageCode)?.Description);
                csv.NextRecord();
            }
            #endregion

            #region Composition line
            // send composition
            if (product.Composition != null && product.Composition.Any())
            {
                foreach (var composition in product.Composition)
                {
                    /*
                    Composition linier 3
                    1 RecordType Character(1) Ja Nej Record Type === 3
                    2 MaterialCode Character(50) Ja Ja Råvare kode
                    3 MaterialSiteCode Character(50) Ja Nej Lokal Id i BestmiX
                    4 MaterialCustomerCode Character(50) Ja Nej Kundens Id for produktet
                    5 MaterialVersion Integer Ja Ja Materialets version
                    6 MaterialDescription Character(100) Ja Nej Materialets beskrivelse
                    7 IngoingWeight Decimal Ja Ja Materialets indgående vægt
                    8 Percentage Decimal Ja Ja Indblandnings procenten af materialet beregnet på baggrund af recepturen.
                    9 RoundedBatch Decimal Ja Ja Indblandnings mængde af materialet beregnet på baggrund af recepturen og den angivet batch størrelse, tallet er rundet af iht. BestmiX afronings metode (Round half up)
                    */
                    csv.WriteField("3");
                    csv.WriteField(composition.MaterialCode);
                    csv.WriteField(composition.MaterialSiteCode);
                    csv.WriteField(composition.MaterialCustomerCode);
                    csv.WriteField(composition.MaterialVersion);
                    csv.WriteField(composition.MaterialDescription);
                    csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(composition.IngoingWeight, newFormat));
                    csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(composition.Percentage, newFormat));
                    csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(composition.RoundedBatch, newFormat));
                    csv.NextRecord();
                }
            }
            #endregion

            #region Analysis line type 5
            if (product.Analysis != null && product.Analysis.Any())
            {
                foreach (var analyse in product.Analysis)
                {
                    /*
                    Analyse linier 5
                    1 RecordType Character(1) Ja Nej Record Type === 5
                    2 NutrientCode Character(50) Ja Ja Analyse Kode
                    3 Unit Character(20) Ja Ja Enhed for analysen f.eks. g, kg, mg, g/kg, kg/kg
                    4 NutrientDescription Character(100) Ja Nej Analysens beskrivelse
                    5 Value Decimal Ja Ja Analysens målte/beregnede værdi
                     */
                    csv.WriteField("5");
                    csv.WriteField(analyse.NutrientCode);
                    csv.WriteField(analyse.UnitCode);
                    csv.WriteField(analyse.NutrientDescription);
                    csv.WriteField(ImportExportCsvDelimiterDecimalHelper.FormatDouble(analyse.Value, newFormat));
                    csv.NextRecord();
                }
            }
            #endregion

            #region Parameter line
            if (product.ParameterValues != null && product.ParameterValues.Any())
            {
                // Parameters without a value are skipped, unlike the fixed-width export, which
                // writes a line for every parameter.
                foreach (var parameterValue in product.ParameterValues.Where(x => x.HasValue))
                {
                    /*
                    Parameter linier 7
                    1 RecordType Character(1) Ja Nej Record Type === 7
                    2 ParameterCode Character(50) Ja Ja Parameter kode
                    3 UnitCode Enhed for parameteren
                    4 ParameterDescription Character(100) Ja Nej Parameterens beskrivelse
                    5 Value Character(500) Nej Ja Parameterens værdi
                     */
                    csv.WriteField("7");
                    csv.WriteField(parameterValue.ParameterCode);
                    csv.WriteField(parameterValue.UnitCode);
                    csv.WriteField(parameterValue.ParameterDescription);

                    GetProductParameterValue(csv, parameterValue, dataLanguageCode);
                    csv.NextRecord();
                }
            }
            #endregion
        }

        return writer.ToString();
    }

    #region Private
    /// <summary>
    /// Writes exactly one value field. The numeric value wins over text, then the field-list
    /// number, the field-list text and the date, and last the description in the export language.
    /// </summary>
    private static void GetProductParameterValue(CsvWriter csv, ImportExportParameterValue parameter, string dataLanguageCode)
    {
        if (parameter.NumericValue != null)
        {
            //Value
            csv.WriteField(parameter.NumericValue);
        }
        else if (parameter.Value.IsNotNullOrEmpty())
        {
            // String field
            csv.WriteField(parameter.Value);
        }
        else if (parameter.FieldListValue?.NumericValue != null)
        {
            csv.WriteField(parameter.FieldListValue.NumericValue);
        }
        else if (parameter.FieldListValue?.Value != null)
        {
            csv.WriteField(parameter.FieldListValue.Value);
        }
        else if (parameter.DateValue != null)
        {
            // The date goes through CsvHelper's converter for the culture, not a fixed pattern
            // like the timestamps in the type 1 row.
            csv.WriteField(parameter.DateValue);
        }
        else
        {
            csv.WriteField(parameter.DescriptionValue?.FirstOrDefault(x => x.LanguageCode == dataLanguageCode)?.Description);
        }
    }
    #endregion
}
