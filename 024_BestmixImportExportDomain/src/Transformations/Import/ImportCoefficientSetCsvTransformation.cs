/*
 * Builds coefficient definitions and coefficient sets from a CSV file laid out as a matrix. The
 * first three records are column headers read from column 2 onward: descriptions, then coefficient
 * codes, then unit codes. Each later record is one coefficient set, with its code in column 0, its
 * description in column 1 and one numeric value per coefficient column. The header records fill a
 * map from column index to coefficient data, and the data loop uses that map to tag each value
 * with its coefficient code, so the records must be read in exactly this order.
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

public class ImportCoefficientSetCsvTransformation : IImportTransformation
{
    public async Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        ImportExportCoefficientSets result = new()
        {
            CoefficientSets = new List<ImportExportCoefficientSet>(),
            Coefficients = new List<ImportExportCoefficient>(),
        };

        var settings = transformationData.Settings;
        var helper = new ImportExportCsvDelimiterDecimalHelper();
        var cultureInfo = helper.CreateNewCultureInfo(settings);

        var dataLanguageCode = transformationData.DataLanguageCode;

        var data = await File.ReadAllBytesAsync(transformationData.TempFile);
        CsvConfiguration csvHelperConfiguration = new(cultureInfo)
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = Array.Empty<char>(),
        };
        await using var stream = new MemoryStream(data);
        using var reader = new StreamReader(stream);
        using var csvReader = new CsvReader(reader, csvHelperConfiguration);

        // Keyed by CSV column index. The description comes from the first header record, Item1
        // from the second and Item3 from the third.
        Dictionary<int, (string?, string? description, string?)> valueTuples = new(); // Index, CoefficientCode, Description, UnitCode
        Dictionary<string, ImportExportCoefficientSet> coefficientSets = new();

        // The result of this first Read is not checked. On an empty file the header loop finds no
        // field and colCount stays 2.
        csvReader.Read();
        // Read first record for headers
        var i = 2;
        // Counts columns up to the first index that has no field. For example, a header
        // "Code;Name;Protein;Fat" gives keys 2 and 3 and a colCount of 4. Every later loop stops
        // at colCount, so extra columns in later records are ignored.
        while (true)
        {
            if (!csvReader.TryGetField(i, out string? description))
                break;

            valueTuples.Add(i, (null, description, null));
            i++;
        }

        var colCount = i;

        // Read second record for coefficientCode
        csvReader.Read();
        i = 2;
        for (; i < colCount; i++)
        {
            var code = csvReader.GetField(i);
            // An empty code cell leaves Item1 null for that column.
            if (code.IsNotNullOrEmpty())
            {
                var valueTupleForColumn = valueTuples.GetValueForKey(i);
                valueTupleForColumn.Item1 = code;
                valueTuples[i] = valueTupleForColumn;
            }
        }

        // Read third record for unitCode
        csvReader.Read();
        i = 2;
        for (; i < colCount; i++)
        {
            var unitCode = csvReader.GetField(i);
            // A coefficient is created only for columns that have a unit code. A column with a
            // code but no unit gets no coefficient, yet its values are still imported below under
            // that code.
            if (unitCode.IsNotNullOrEmpty())
            {
                var valueTupleForColumn = valueTuples.GetValueForKey(i);
                valueTupleForColumn.Item3 = unitCode;
                valueTuples[i] = valueTupleForColumn;

                var newCoefficient = new ImportExportCoefficient()
                {
                    CoefficientCode = valueTupleForColumn.Item1,
                    UnitCode = valueTupleForColumn.Item3,
                    Description =
                    [
                        new ImportExportTranslation
                        {
                            Description = valueTupleForColumn.Item2,
                            LanguageCode = dataLanguageCode,
                        },
                    ],
                    EquationCode = valueTupleForColumn.Item1,
                };
                result.Coefficients.Add(newCoefficient);
            }
        }

        // Read fourth record and start with the values per coefficient set
        csvReader.Read();
        // Ends when column 0 can't be read, which happens once Read has moved past the last
        // record.
        while (true)
        {
            if (!csvReader.TryGetField(0, out string? coefficientSetCode))
                break;

            var newCoefficientSet = new ImportExportCoefficientSet()
            {
                CoefficientValues = new List<ImportExportCoefficientValue>(),
                CoefficientSetCode = coefficientSetCode,
                Description =
                [
                    new ImportExportTranslation
                    {
                        Description = csvReader.GetField(1),
                        LanguageCode = dataLanguageCode
                    },
                ],
            };
            result.CoefficientSets.Add(newCoefficientSet);
            // Dictionary.Add throws on a repeated key, so each set code may appear in only one
            // record.
            coefficientSets.Add(coefficientSetCode, newCoefficientSet);

            i = 2;
            for (; i < colCount; i++)
            {
                // Cells that don't convert to double under the configured culture are skipped, so
                // a blank or text cell adds no value instead of a zero.
                if (csvReader.TryGetField(typeof(double), i, out var amount))
                {
                    if (amount == null) continue;
                    var (coefficientCode, _, _) = valueTuples.GetValueForKey(i);

                    var coefficientValue = new ImportExportCoefficientValue()
                    {
                        CoefficientCode = coefficientCode,
                        Value = (double?)amount,
                    };
                    newCoefficientSet.CoefficientValues.Add(coefficientValue);
                }
            }


            // Moves to the next set; the loop condition above detects the end of the file.
            csvReader.Read();
        }

        return result;
    }
}
