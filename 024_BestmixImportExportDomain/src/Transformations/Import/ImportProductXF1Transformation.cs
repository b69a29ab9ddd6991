/*
 * Parses a fixed-width product file in which each product is a section ended by an "EF" line, and
 * each line in a section is tagged by a two-letter prefix. In each section the FS line supplies
 * the header fields by column and an optional UI line gives the creator. FI lines give the
 * ingredients with their weights, FN lines the analysis values and FC lines the memo text. Each
 * non-blank section adds one product, in file order. The work is synchronous, and the result is
 * wrapped in a completed task.
 */
using System.Globalization;
using System.Text;

using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;

namespace Bestmix.ImportExport.Domain.Transformations.Import;

public class ImportProductXF1Transformation : IImportTransformation
{
    public Task<IImportExport> Transform(ImportTransformationData transformationData)
    {
        var result = new ImportExportProducts { Products = [] };

        var content = System.IO.File.ReadAllText(transformationData.TempFile);
        // The same language code, "EN" when none is given, is used for both description entries.
        var language = transformationData.DataLanguageCode ?? "EN";
        // Splits on "EF" followed by CRLF or LF, and the lines inside a section are split on
        // either line ending as well.
        var splittedContent = content.Split(new[] { "EF\r\n", "EF\n" }, StringSplitOptions.RemoveEmptyEntries);
        // Drops sections that are only whitespace, such as the text after the last "EF" line.
        var loadedProducts =
            from section in splittedContent
            where !string.IsNullOrWhiteSpace(section.Trim())
            select section;

        foreach (var batchSection in loadedProducts.ToArray())
        {
            var product = new ImportExportProduct();
            var constraintValues = new List<ImportExportMaterialConstraint>();
            var compositionValues = new List<ImportExportCompositionValue>();
            var analysisValues = new List<ImportExportAnalysisValue>();
            var lines = batchSection.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            var fsLine = lines.FirstOrDefault(line => line.StartsWith("FS"));
            // The FS column widths, starting after the two-character tag, add up to exactly 102
            // characters. Padding to that length keeps every Substring below in range even when
            // trailing fields are missing from the line.
            fsLine = fsLine.PadRight(102);
            const int offsetFSLine = 2;
            var offset = offsetFSLine;
            var length = 0;
            // Each call sets length inside its own argument, and the next call adds it to offset,
            // so the fields run back to back. The site code is at 2-6, the product code at 7-14
            // and the description at 15-50, continuing through to the percentual flag at 101.
            var siteCode = fsLine.Substring(offset, length = 5).Trim();
            var productCode = fsLine.Substring(offset += length, length = 8).Trim();
            var description = fsLine.Substring(offset += length, length = 36).Trim();
            var farmCode = fsLine.Substring(offset += length, length = 8).Trim();
            var efWeight = fsLine.Substring(offset += length, length = 12).Trim();
            var batchWeight = fsLine.Substring(offset += length, length = 8).Trim();
            var animaltypeCode = fsLine.Substring(offset += length, length = 2).Trim();
            var toltypeCode = fsLine.Substring(offset += length, length = 2).Trim();
            var containerSize = fsLine.Substring(offset += length, length = 5).Trim();
            var pattern = fsLine.Substring(offset += length, length = 5).Trim();
            var systemId = fsLine.Substring(offset += length, length = 3).Trim();
            var version = fsLine.Substring(offset += length, length = 5).Trim();
            var percentual = fsLine.Substring(offset += length, length = 1).Trim();

            product.ProductSiteCode = siteCode;
            product.ProductCode = productCode;
            product.Description = new List<ImportExportTranslation>()
            {
                new()
                {
                    Description = description,
                    LanguageCode = language,
                },
            };
            product.DescriptionExtended = new List<ImportExportTranslation>()
            {
                new()
                {
                    Description = description,
                    LanguageCode = language,
                },
            };
            // Invariant culture makes a dot the decimal separator, whatever the machine's regional
            // settings are.
            product.BatchWeight = ImportExportTransformationParsingHelper.TryParseDouble(batchWeight, CultureInfo.InvariantCulture);
            product.AnimalTypeCode = animaltypeCode;
            // A blank or non-numeric version column gives version 1.
            product.ProductVersion = int.TryParse(version, out var parsedVersion) ? parsedVersion : 1;

            var usdLine = lines.FirstOrDefault(line => line.StartsWith("UI"));
            if (usdLine.IsNotNullOrEmpty())
            {
                // The creator is read from columns 2-9 of the first UI line.
                var createdBy = usdLine.Substring(2, 8).Trim();
                product.CreatedBy = createdBy;
            }

            // The record carries no creation date, so the local time of the import is used.
            product.CreatedOn = DateTime.Now;
            product.DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name;

            var fiLines = lines.Where(line => line.StartsWith("FI")).ToArray();

            // Every FI line yields both a percentage-based constraint and a composition value with
            // the same material code, so the two lists keep the same length and order.
            foreach (var fiLine in fiLines)
            {
                var materialCode = fiLine.Substring(2, 8).Trim();
                var materialConstraint = new ImportExportMaterialConstraint();
                materialConstraint.MaterialCode = materialCode;
                materialConstraint.Use = true;
                materialConstraint.MaterialTypeName = BestmixDomainType.Ingredient.Name;
                materialConstraint.ConstraintTypeName = BestmixAmountBase.Percentage.Name;

                var compVal = new ImportExportCompositionValue();
                compVal.MaterialCode = materialCode;
                compVal.MaterialTypeName = BestmixDomainType.Ingredient.Name;
                compVal.Type = BestmixAmountBase.Percentage.Name;
                // The ingoing weight is taken from columns 10-21, right after the eight-column
                // material code.
                var weight = fiLine.Substring(10, 12).Trim();
                compVal.IngoingWeight = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(weight);

                constraintValues.Add(materialConstraint);
                compositionValues.Add(compVal);
            }

            product.MaterialConstraints = constraintValues;
            product.Composition = compositionValues;

            var fnLines = lines.Where(line => line.StartsWith("FN")).ToArray();

            foreach (var fnLine in fnLines)
            {
                var analysisVal = new ImportExportAnalysisValue();
                // The FN columns are the nutrient code at 2-4, the value at 5-16 and the unit at
                // 17-24.
                var nutrientCode = fnLine.Substring(2, 3).Trim();
                analysisVal.NutrientCode = nutrientCode;
                var value = fnLine.Substring(5, 12).Trim();
                analysisVal.Value = ImportExportTransformationParsingHelper.TryParseDoubleNonZero(value);
                var unitCode = fnLine.Substring(17, 8).Trim();
                analysisVal.UnitCode = unitCode;
                analysisValues.Add(analysisVal);
            }

            product.Analysis = analysisValues;

            result.Products.Add(product);

            var fcLines = lines.Where(line => line.StartsWith("FC"))
                .ToArray();
            var memoBuilder = new StringBuilder();
            foreach (var fcLine in fcLines)
            {
                // Removes the FC tag and trailing padding. Each memo line ends with a line break,
                // including the last one.
                memoBuilder.AppendLine(fcLine[2..].TrimEnd());
            }

            // Products without FC lines keep Memo unset rather than getting an empty string.
            if (memoBuilder.Length > 0)
            {
                product.Memo = memoBuilder.ToString();
            }
        }

        return Task.FromResult<IImportExport>(result);
    }
}
