/*
 * Builds CSV text from a coefficient-set collection, laid out as a matrix. Three header rows
 * describe the coefficient columns (description, code, unit), and each later row is one set with
 * one value per coefficient. A culture built from the import/export settings supplies the decimal
 * and group separators, and the settings delimiter splits the fields.
 * SetTypeConverterOptionsCacheFormat runs on the writer before anything is written, so the numbers
 * use its formats.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Export
{
    public class ExportCoefficientSetCsvTransformation : IExportTransformation
    {
        public string Transform(ExportTransformationData transformationData)
        {
            ImportExportCsvDelimiterDecimalHelper helper = new ImportExportCsvDelimiterDecimalHelper();

            // The cast assumes the caller put an ImportExportCoefficientSets into Items; any other
            // type throws InvalidCastException here.
            var items = (ImportExportCoefficientSets)transformationData.Items;
            var coefficientSets = items.CoefficientSets;
            var coefficients = items.Coefficients;
            var settings = transformationData.Settings;

            CultureInfo cultureInfo = helper.CreateNewCultureInfo(settings);

            var dataLanguageCode = transformationData.DataLanguageCode;

            CsvConfiguration csvConfiguration = new CsvConfiguration(cultureInfo)
            {
                Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
                WhiteSpaceChars = []
            };

            using (StringWriter writer = new StringWriter())
            {
                using (CsvWriter csv = new CsvWriter(writer, csvConfiguration, false))
                {
                    helper.SetTypeConverterOptionsCacheFormat(csv);
                    csv.WriteField("Code");
                    csv.WriteField("Name");

                    // Every row has two leading cells (Code and Name, or blanks) and then one cell
                    // per coefficient in this list's order, so all rows have coefficients.Count +
                    // 2 fields; with 3 coefficients each row has 5.
                    foreach (ImportExportCoefficient coefficient in coefficients)
                    {
                        // A coefficient with no description in the data language gets an empty
                        // cell instead of being skipped, which keeps the columns aligned.
                        csv.WriteField(coefficient.Description.FirstOrDefault(p => p.LanguageCode == dataLanguageCode)?.Description ?? "");
                    }

                    csv.NextRecord();

                    csv.WriteField("");
                    csv.WriteField("");
                    foreach (ImportExportCoefficient coefficient in coefficients)
                    {
                        csv.WriteField(coefficient.CoefficientCode);
                    }

                    csv.NextRecord();

                    csv.WriteField("");
                    csv.WriteField("");
                    foreach (ImportExportCoefficient coefficient in coefficients)
                    {
                        csv.WriteField(coefficient.UnitCode);
                    }

                    csv.NextRecord();

                    foreach (var set in coefficientSets)
                    {
                        // A set with no coefficient values is left out of the output entirely.
                        if (!set.CoefficientValues.Any())
                            continue;

                        // The lookup is case-insensitive on coefficient code, so a value stored
                        // under "dm" fills the column headed "DM".
                        var coefficientValues = set.CoefficientValues.ToDictionaryIgnoringDuplicates(x => x.CoefficientCode, StringComparer.OrdinalIgnoreCase);

                        csv.WriteField(set.CoefficientSetCode);
                        csv.WriteField(set.Description.FirstOrDefault(x => x.LanguageCode == dataLanguageCode)?.Description ?? "");
                        foreach (var coefficient in coefficients)
                        {
                            // When no value is found, ?. yields null and the cell is written
                            // empty, so later values stay under their own headers.
                            var value = coefficientValues.GetValueForKey(coefficient.CoefficientCode)?.Value;

                            csv.WriteField(value);
                        }
                        csv.NextRecord();
                    }

                    return writer.ToString();
                }
            }
        }
    }
}
