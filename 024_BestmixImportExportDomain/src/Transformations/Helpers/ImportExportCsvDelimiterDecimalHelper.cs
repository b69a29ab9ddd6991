/*
 * Moves CSV numbers between the invariant form and the separators chosen in the import/export
 * settings. CreateNewCultureInfo and SetTypeConverterOptionsCacheFormat prepare CsvHelper readers
 * and writers for the settings format. ReplaceDelimiterAndSeparators rewrites a whole file from
 * one form to the other, in either direction. It shares TrimTrailingZeros with FormatDouble to
 * drop zero decimals.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public class ImportExportCsvDelimiterDecimalHelper
    {
        public CultureInfo CreateNewCultureInfo(ConfigurationSettings settings)
        {
            // The current culture is cloned so the separator changes stay on this copy; a clone is
            // writable even when the current culture is read-only.
            CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.NumberDecimalSeparator = BestmixDecimalSign.GetByName(settings.ImportExportDecimalSign)?.GetSign();
            cultureInfo.NumberFormat.NumberGroupSeparator = BestmixDecimalSign.GetByName(settings.ImportExportThousandSeparator)?.GetSign();
            return cultureInfo;
        }
        /// <summary>
        /// On import the file is read in the settings format and written invariantly with the given
        /// delimiter; on export it goes the other way. columnsPerIdentifier lists the zero-based
        /// columns to convert, under key -1 when useIdentifier is false; otherwise the integer in
        /// each row's first field picks the list.
        /// </summary>
        public void ReplaceDelimiterAndSeparators(string inputFile, string delimiter, ConfigurationSettings settings, Dictionary<int, List<int>> columnsPerIdentifier, bool useIdentifier = false, bool isImport = false)
        {
            string tempFile = Path.GetTempFileName();

            NumberFormatInfo numberFormatInfo = new()
            {
                NumberDecimalSeparator = BestmixDecimalSign.GetByName(settings.ImportExportDecimalSign)?.GetSign(),
                NumberGroupSeparator = BestmixDecimalSign.GetByName(settings.ImportExportThousandSeparator)?.GetSign(),
                NumberDecimalDigits = settings.NumberOfDecimals ?? 2
            };

            CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat = numberFormatInfo;

            CsvConfiguration cnfSource = new(isImport ? cultureInfo : CultureInfo.InvariantCulture)
            {
                Delimiter = isImport ? BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter() : delimiter,
                WhiteSpaceChars = []
            };

            CsvConfiguration cnfTarget = new(isImport ? CultureInfo.InvariantCulture : cultureInfo)
            {
                Delimiter = isImport ? delimiter : BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
                WhiteSpaceChars = []
            };

            using (var reader = new StreamReader(inputFile, System.Text.Encoding.Default, true))
            {
                using (var csvReader = new CsvReader(reader, cnfSource, false))
                {
                    using (var writer = new StreamWriter(tempFile, false, System.Text.Encoding.Default))
                    {
                        using (var csvWriter = new CsvWriter(writer, cnfTarget, false))
                        {
                            while (csvReader.Read())
                            {
                                // A row whose identifier has no entry is copied unchanged, but its
                                // first field must still parse as an int.
                                if (useIdentifier && !columnsPerIdentifier.ContainsKey(int.Parse(csvReader.GetField(0))))
                                {
                                    foreach (var field in csvReader.Parser.Record)
                                    {
                                        csvWriter.WriteField(field);
                                    }

                                    csvWriter.NextRecord();
                                    continue;
                                }

                                var columns = useIdentifier ? columnsPerIdentifier[int.Parse(csvReader.GetField(0))] : columnsPerIdentifier[-1];

                                for (int i = 0; i < csvReader.Parser.Count; i++)
                                {
                                    string field = csvReader.GetField(i);
                                    if (columns.Contains(i))
                                    {
                                        // The source culture parses the field; text that is not a
                                        // number is written back as read.
                                        if (double.TryParse(field, NumberStyles.Number, isImport ? cultureInfo : CultureInfo.InvariantCulture, out double number))
                                        {
                                            // On import the number is written with the invariant
                                            // culture, matching the invariant target
                                            // culture.
                                            field = isImport ? number.ToString(CultureInfo.InvariantCulture) : number.ToString("N", numberFormatInfo);
                                            // Export example with decimal ",", group "." and 2
                                            // digits: 1234.5 becomes "1.234,50" and then
                                            // "1.234,5", while 3 becomes "3,00" and then "3".
                                            field = TrimTrailingZeros(field, numberFormatInfo);
                                        }
                                    }

                                    csvWriter.WriteField(field);
                                }
                                csvWriter.NextRecord();
                            }
                        }
                    }
                }
            }

            // The copy comes after every reader and writer is disposed, so the input file is
            // closed and the temp file fully flushed before it is overwritten.
            File.Copy(tempFile, inputFile, true);
            File.Delete(tempFile);
        }

        /// <summary>
        /// Call this before writing fields. Doubles then get the writer culture's group separator
        /// and at most 16 decimals without trailing zeros (1234.5 gives "1,234.5" invariantly), and
        /// ints get group separators and no decimals.
        /// </summary>
        public void SetTypeConverterOptionsCacheFormat(CsvWriter csv)
        {
            csv.Context.TypeConverterOptionsCache.GetOptions<double>().Formats =
            [
                "#,0.################"
            ];

            csv.Context.TypeConverterOptionsCache.GetOptions<int>().Formats =
            [
                "N0"
            ];
        }
        public static string FormatDouble(double? number, NumberFormatInfo nfi)
        {
            if (!number.HasValue)
            {
                return string.Empty;
            }
            return TrimTrailingZeros(number.Value.ToString("N", nfi), nfi);
        }

        private static string TrimTrailingZeros(string value, NumberFormatInfo nfi)
        {
            // The guard keeps integers intact: with zero decimal digits, "N" gives "1.000" (group
            // ".", decimal ",") with no decimal separator, so its zeros are not trimmed.
            if (value.Contains(nfi.NumberDecimalSeparator))
            {
                value = value.TrimEnd('0').TrimEnd(nfi.NumberDecimalSeparator.ToCharArray());
            }

            return value;
        }
    }
}
