using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.ImportExport.Domain.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Domain.Transformations.Export
{
    /// <summary>
    /// Writes products as fixed-width records: one header record, then per product a B and C
    /// record, Z parameter lines, E composition records and G analysis records, in that order.
    /// </summary>
    public class ExportProductAsciiTransformation : IExportTransformation
    {
        public string Transform(ExportTransformationData transformationData)
        {
            var data = transformationData.Items as ImportExportProducts;
            var csvData = CreateHeaderRecord(data.Products.Count);

            var language = transformationData.DataLanguageCode;
            // Den samlede mængde data skal angives i 80 tegn lange record uden nogen form 
            // for delimitere mellem felterne. 

            int productRecordNumber = 0;

            foreach (var product in data.Products)
            {
                csvData += CreateProductRecords(product, language, ++productRecordNumber);
            }


            return csvData;

        }

        /// <summary>
        /// The A header counts all products in the batch. D3 widens past 999, which would then fail
        /// the 80-character check.
        /// </summary>
        private string CreateHeaderRecord(int numberOfProducts)
        {
            //    Første record, header (kundens ID og en record der giver antallet af 
            //    Products [Recipes]) for alle de enkelte Product [Recipe] records til den aktuelle 
            //    batch. 
            string date = DateTime.Now.ToString("yyyyMMdd"); // tegn 5-12
            string time = DateTime.Now.ToString("HHmmss");   // tegn 13-18
            string numberOfTransferredProducts = FormatNumberWithLeadingZeros(numberOfProducts, 3); //tegn 19-21 // brugt det er antal transfererede products
            string numberOfRecipes = FormatNumberWithLeadingZeros(1, 3);

            string headerRecord = $"A{numberOfRecipes}{date}{time}" + // tegn 1-18
                                            $"{numberOfTransferredProducts}" + // tegn 19-21
                                            $"{GetZeroString(3)}" + // tegn 22-24
                                            $"{GetEmptyString(20)}" + // tegn 25-44
                                            $"BESTMIX4{GetZeroString(2)}" + // tegn 45-54
                                            $"{GetZeroString(8)}{GetZeroString(8)}" + // tegn 55-70
                                            $"{GetEmptyString(5)}"; // tegn 71-75

            return ProcessRecord(headerRecord);
        }

        /// <summary>
        /// Every record must come in as 75 characters: a 3-digit checksum and CRLF bring it to
        /// exactly 80, and any other length throws, so a field width change anywhere aborts the
        /// whole export.
        /// </summary>
        private string ProcessRecord(string record)
        {
            var finalRecord = record + CalculateCheckSum(record) + "\r\n";
            if (finalRecord.Length != 80)
            {
                // if the final record length is not 80 characters long, we throw an exception.
                throw new InvalidOperationException($"The record length is {finalRecord.Length}, but it should be exactly 80 characters.");
            }

            return finalRecord;
        }

        /// <summary>
        /// The composition and analysis sequence numbers each restart at 1 for every product. The
        /// product number passed in numbers the B and C records.
        /// </summary>
        internal string CreateProductRecords(ImportExportProduct product, string dataLanguageCode, int productRecordNumber)
        {
            int parameterRecordNumber = 0;
            string productRecord = CreateProductHeaderRecord(product, productRecordNumber);
            productRecord += CreateProductDescriptionRecord(product, dataLanguageCode, productRecordNumber);

            if (product.ParameterValues != null)
            {
                foreach (var parameterValue in product.ParameterValues)
                {
                    // The return value is null when no line is produced. Concatenating null adds
                    // nothing.
                    productRecord += CreateParameterRecord(parameterValue, dataLanguageCode);
                }
            }

            if (product.Composition != null)
            {
                foreach (var composition in product.Composition)
                {
                    productRecord += CreateCompositionRecord(composition, ++parameterRecordNumber);
                }
            }

            // Analysis records are numbered independently of composition records, so both
            // sequences start at 001.
            parameterRecordNumber = 0;
            if (product.Analysis != null)
            {
                foreach (var analysis in product.Analysis)
                {
                    productRecord += CreateAnalysisRecord(analysis, ++parameterRecordNumber);
                }
            }




            return productRecord;

        }

        private string CreateProductHeaderRecord(ImportExportProduct product, int productRecordNumber)
        {
            //Anden og efterfølgende Product [Recipe] records til batch 
            //Record type B (vedr. Product [Recipe]): 
            string validFrom = product.ValidFrom?.ToString("yyyyMMdd") ?? GetEmptyString(8);
            // The product code fills three fields: 11 characters for the inner number, and the
            // first 8 characters twice for the outer and inner ids.
            string headerRecord = $"B{FormatNumberWithLeadingZeros(productRecordNumber, 3)}" + // Tegn 2-4: Produstnode løbenummer
                $"{AdjustToLength(product.ProductCode, 11)}" + // Tegn 5-15: Indre nummer (skal passe med barcode type 93 programmering)
                $"{AdjustToLength(product.ProductSiteCode, 2)}" + // Tegn 16-17: Site nummer
                $"{AdjustToLength(product.AnimalTypeCode, 2)}"; // Tegn 18-19: Dyre type

            headerRecord += $"{FormatNumberWithLeadingZeros(product.ProductVersion ?? 0, 4)}" + // Tegn 20-23: Version
                $"{AdjustToLength(product.ProductCode, 8)}" + // Tegn 24-31: Outer id nr (venstre justeret), benyttes ved styring med type 95
                $"{AdjustToLength(product.ProductCode, 8)}" + // Tegn 32-39: Inner id nr (venstre justeret), benyttes ved styring med type 95
                $"{GetEmptyString(12)}" + // Tegn 40-51: Blank
                $"N"; // Tegn 52: Vælg receptur 

            // The composition count is a 2-digit field. 100 or more components widen the record
            // and make ProcessRecord throw.
            headerRecord += $"{GetZeroString(2)}" + // Tegn 53-54: 00
                $"{FormatNumberWithLeadingZeros(product.Composition?.Count ?? 0, 2)}" + // Tegn 55-56: Antal produktkomponenter 
                $"{FormatNumberWithLeadingZeros(0, 2)}" +  // Tegn 57-58: Antal receptur grupper
                $"{FormatNumberWithLeadingZeros(product.Analysis?.Count ?? 0, 3)}" + // Tegn 59-61: Antal næringsstoffer 
                $"{validFrom}" + // Tegn 62-69: Start dato 
                $"{GetZeroString(2)}" + // Tegn 70-71: 00
                $"{GetEmptyString(4)}"; // Tegn 72-75: Blank

            return ProcessRecord(headerRecord);
        }


        private string CreateProductDescriptionRecord(ImportExportProduct product, string dataLanguageCode, int productRecordNumber)
        {
            // Recipe Title
            var description = product.Description.FirstOrDefault(p => p.LanguageCode == dataLanguageCode)?.Description ?? "";

            // Tegn 2-4: Produktnode løbenummer
            string productDescriptionRecord = $"C{FormatNumberWithLeadingZeros(productRecordNumber, 3)}" +

                                              // Tegn 5-24: Titel på receptur 
                                              $"{AdjustToLength(description, 20)}" +

                                              // Tegn 25-32: Kunde special id
                                              $"{AdjustToLength(product.ProductCustomerCode,8)}" +

                                              // Tegn 33-41: Blank
                                              $"{GetEmptyString(9)}";

            // Tegn 42-53: Batch størrelse
            // Tegn 54-62: Blank
            // Tegn 63-69: Indblandings procent 
            // Tegn 70: EligibleLanguage nr 
            // Tegn 71: Default business area = 1 
            // Tegn 72-74: Vejnings toleranser: 000 
            // Tegn 75: Blank
            productDescriptionRecord += $"{FormatDouble(product.BatchWeight, 8, 3, true)}{GetEmptyString(9)}" +
                $"{FormatDouble(product.InclusionRate, 3, 3)}{AdjustToLength(dataLanguageCode, 1)}" +
                $"1{GetZeroString(3)}{GetEmptyString(1)}";

            // The widths add up to 75 characters: 4 + 20 + 8 + 9, then 13 for the batch weight
            // with sign, 9, 7 for the inclusion rate, 1 and 5.
            return ProcessRecord(productDescriptionRecord);
        }

        private string CreateCompositionRecord(ImportExportCompositionValue compositionValue, int recordNumber)
        {
            // Record type E (vedr. Material): 
            string compositionRecord = $"E{FormatNumberWithLeadingZeros(recordNumber, 3)}" +  // Tegn 2-4: Produktnode løbenummer
                                    $"{AdjustToLength(compositionValue.MaterialCode, 11)}" + // Tegn 5-15: Komponent indre nummer 
                                    $"{AdjustToLength(compositionValue.DosingPlaceCode, 8)}"+ // Tegn 16-23: Lossepladsens nummer i BestmiX 
                                    $"{FormatNumberWithLeadingZeros(10, 2)}" + // Tegn 24-25: Komponent id nummer 
                                    $"{GetZeroString(1)}" ; // Tegn 26: 0 

            compositionRecord += $"{AdjustToLength(compositionValue.MaterialCode, 8)}" + // Tegn 27-34: Komponent outer id (Venstrestillet, gentages i 36-43) 
                                $"{GetEmptyString(1)}" +   // Tegn 35: blank 
                                $"{AdjustToLength(compositionValue.MaterialCode, 8)}" + // Tegn 36-43: Komponent inner id (Venstrestillet), gentager 27-34 
                                $"{GetEmptyString(1)}" +   // Tegn 44: blank 
                                $"{GetEmptyString(4)}"; // Tegn 45-48: blank 

            // The percentage field is 9 characters (3.5) and the signed batch field is 18 (11.6),
            // which together fill characters 49-75.
            compositionRecord += $"{FormatDouble(compositionValue.Percentage, 3, 5)}" + // Tegn 49-57: Total procent nødvendig af denne materiale tildelt korrekt plads i recepturgruppen (0=0.00000) 
                                $"{FormatDouble(compositionValue.RoundedBatch, 11, 6, true)}"; // Tegn 58-75:  Total afvejning af denne materiale i batchen 

            return ProcessRecord(compositionRecord);
        }

        private string CreateAnalysisRecord (ImportExportAnalysisValue analyisValue, int recordNumber)
        {
            // Record type G (vedr. Nutrient): 
            string analysisRecord = $"G{FormatNumberWithLeadingZeros(recordNumber, 3)}" + // Tegn 2-4: Løbenummer
                                    $"{AdjustToLength(analyisValue.NutrientCode,3)}" + // Tegn 5-7: Næringsstof id nr.
                                    $"{AdjustToLength(analyisValue.NutrientCode,8)}" + // Tegn 8-15: Outer id (venstre stillet)
                                    $"{AdjustToLength(analyisValue.NutrientDescription,20)}" +// Tegn 16-35: Titel på næringsstof 
                                    $"{AdjustToLength(analyisValue.UnitCode,10)}" + //     Tegn 36-45: Enhed
                                    $"{FormatDouble(analyisValue.Value, 10, 5)}";//     Tegn 46-61: Næringsstof indhold pr. basisenhed i recepturen 
            // The value field is 10 + 1 + 5 = 16 characters, so the fixed 3 lands at position 62.
            analysisRecord +=       $"3" + //     Tegn 62: 3 Nutrient source
                                    $"{GetEmptyString(13)}";// Tegn 63-75: Blank

            return ProcessRecord(analysisRecord);
        }

        /// <summary>
        /// Unlike the other record types, parameter lines get no checksum and no 80-character
        /// length check. The value is appended at full length.
        /// </summary>
        private string CreateParameterRecord (ImportExportParameterValue parameterValue, string dataLanguageCode)
        {
            string parameter = string.Empty;
            // The precedence is text, then number, then date, then field list. The CSV export
            // checks the number first, so the two formats can disagree when several values are
            // set.
            if (parameterValue.Value.IsNotNullOrEmpty())
            {
                // String field
                parameter = parameterValue.Value;
            }
            else if (parameterValue.NumericValue != null)
            {
                parameter = parameterValue.NumericValue.ToJson();
            }
            else if (parameterValue.DateValue != null)
            {
                parameter = parameterValue.DateValue?.ToString("yyyyMMdd");
            }
            else if (parameterValue.FieldListValue != null) // FieldListValue
            {
                if (parameterValue.FieldListValue.Value != null)
                {
                    parameter = parameterValue.FieldListValue.Value;
                }
                else if (parameterValue.FieldListValue.NumericValue != null)
                {
                    parameter = parameterValue.FieldListValue.NumericValue.ToJson();
                }
                else 
                {
                    // A field list with no text and no number falls back to the description in the
                    // export language. A missing translation gives an empty value.
                    parameter = parameterValue.FieldListValue.DescriptionValue.FirstOrDefault(x => x.LanguageCode == dataLanguageCode)?.Description ?? string.Empty;
                }

            }

            // parameter starts out empty, so a line is written even when no value is set, carrying
            // only the code and an empty value.
            if (parameter != null) {
                var headerRecordString = $"Z05{GetEmptyString(1)}{AdjustToLength(parameterValue.ParameterCode, 10)}C{GetEmptyString(12)}";
                return headerRecordString + parameter + "\r\n";
            }

            return null;
        }

        private static string GetEmptyString(int length)
        {
            return new string(' ', length);
        }

        private static string GetZeroString(int length)
        {
            return new string('0', length);
        }

        /// <summary>
        /// Weighted sum of character codes, each times its 1-based position, kept to the last three
        /// digits. For "AB" that is 65*1 + 66*2 = 197, giving "197".
        /// </summary>
        private static string CalculateCheckSum(string record)
        {
            // it is the sum of all the characters in the record, each character is multiplied by its position in the record.
            long checkSum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                checkSum += record[i] * (i + 1);
            }
            // The modulo keeps the result in 0..999, so the D3 format always yields exactly three
            // characters.
            return FormatNumberWithLeadingZeros((int)(checkSum % 1000), 3);
        }

        private static string FormatNumberWithLeadingZeros(int number, int length)
        {
            return number.ToString($"D{length}");
        }

        /// <summary>
        /// Null is treated as empty. Longer text is truncated and shorter text is space-padded, so
        /// every field keeps its exact width.
        /// </summary>
        private static string AdjustToLength(string input, int length)
        {
            if (input == null)
            {
                input = "";
            }

            if (input.Length > length)
            {
                // If input is longer, cut it off
                return input.Substring(0, length);
            }
            else if (input.Length < length)
            {
                // If input is shorter, add spaces until it is the correct length
                return input.PadRight(length);
            }

            // If input is the correct length, return it as is
            return input;
        }

        /// <summary>
        /// Produces beforeDecimal + 1 + afterDecimal characters. Whole digits beyond the width are
        /// dropped from the left, so 12345.6 with 3 and 2 gives "345.60". A null number is written
        /// as zero.
        /// </summary>
        public string FormatDouble(double? number, int beforeDecimal, int afterDecimal,  bool includeSign = false)
        {
            var validNumber = number.GetValueOrDefault();

            // Without includeSign the sign is discarded, so -1.5 with 3 and 3 is written as "
            // 1.500".
            if (!includeSign)
            {
                validNumber = Math.Abs(validNumber);
            }

            string format = "0." + new string('0', afterDecimal);

            // Invariant culture guarantees '.' as the separator that the split below depends on,
            // whatever the thread culture is.
            string[] parts = validNumber.ToString(format, System.Globalization.CultureInfo.InvariantCulture).Split('.');

            string wholeNumberPart = parts[0];
            string decimalPart = parts.Length > 1 ? parts[1] : "";

            // Ensure the whole number part has exactly beforeDecimal characters
            if (wholeNumberPart.Length > beforeDecimal)
            {
                // When the sign is included, a negative number that is too wide loses its minus
                // sign here, because only the rightmost digits are kept.
                wholeNumberPart = wholeNumberPart.Substring(wholeNumberPart.Length - beforeDecimal);
            }
            else
            {
                wholeNumberPart = wholeNumberPart.PadLeft(beforeDecimal, ' ');
            }

            // Ensure the decimal part has at least afterDecimal characters
            decimalPart = decimalPart.PadRight(afterDecimal, '0');

            // Combine the parts
            return $"{wholeNumberPart}.{decimalPart}";
        }
    }
}
