/*
 * Writes products as fixed-width text records, one record per line: for each product an FS header
 * line, then an FI line per ingredient, an FN line per nutrient, an FC line per memo line, an
 * optional UI line for the creator, and a closing EF line. Field widths are passed to the helper
 * calls, so each record's layout depends on those widths and on the order of the calls. If Items
 * is not a product collection, an empty string is returned.
 */
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System;
using System.Linq;
using System.Text;

namespace Bestmix.ImportExport.Domain.Transformations.Export
{
    public class ExportProductXF1Transformation : IExportTransformation
    {
        public string Transform(Dtos.ExportTransformationData transformationData)
        {
            var result = new StringBuilder();
            var products = (transformationData.Items as ImportExportProducts)?.Products;
            // Descriptions are looked up in English when no data language is given.
            var dataLanguageCode = transformationData.DataLanguageCode ?? "EN";

            if (products == null)
                return string.Empty;

            foreach (var item in products)
            {
                result.Append("FS");
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.ProductSiteCode, 5));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.ProductCode, 8));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.Description?.FirstOrDefault(x => x.LanguageCode == dataLanguageCode)?.Description, 36));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(ExportXF1TransformationHelper.FormatDate("yyyyMMdd", item.CreatedOn), 8));
                // Price and batch weight are formatted with a dot as decimal separator and passed
                // to the right-aligning helper with widths 12 and 8.
                result.Append(ExportXF1TransformationHelper.AllignmentRight(ExportXF1TransformationHelper.FormatNumber("####0.0000", ".", item.Price), 12));
                result.Append(ExportXF1TransformationHelper.AllignmentRight(ExportXF1TransformationHelper.FormatNumber("####0.00", ".", item.BatchWeight), 8));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.AnimalTypeCode, 2));
                // Three blank fields of widths 2, 5 and 5 keep the columns that follow at their
                // positions.
                result.Append(ExportXF1TransformationHelper.AllignmentRight(string.Empty, 2));
                result.Append(ExportXF1TransformationHelper.AllignmentRight(string.Empty, 5));
                result.Append(ExportXF1TransformationHelper.AllignmentRight(string.Empty, 5));
                // A null composition writes 0, which matches the absence of FI lines below.
                result.Append(ExportXF1TransformationHelper.AllignmentRight(item.Composition?.Count.ToString() ?? "0", 3));
                result.Append(ExportXF1TransformationHelper.AllignmentRight(item.ProductVersion.ToString(), 5));
                result.Append(ExportXF1TransformationHelper.FillDefinedSize(string.Empty, 1));
                // AppendLine ends each record with Environment.NewLine, so line endings follow the
                // host platform.
                result.AppendLine();

                // Ingredient data
                if (item.Composition != null)
                {
                    foreach (var ingredient in item.Composition)
                    {
                        result.Append("FI");
                        result.Append(ExportXF1TransformationHelper.FillDefinedSize(ingredient.MaterialCode, 8));
                        result.Append(ExportXF1TransformationHelper.AllignmentRight(ExportXF1TransformationHelper.FormatNumber("####0.0000", ".", ingredient.IngoingWeight), 12));
                        result.AppendLine();
                    }
                }

                // Nutrition Requirements data
                if (item.Analysis != null)
                {
                    foreach (var analysis in item.Analysis)
                    {
                        result.Append("FN");
                        result.Append(ExportXF1TransformationHelper.FillDefinedSize(analysis.NutrientCode, 3));
                        result.Append(ExportXF1TransformationHelper.AllignmentRight(ExportXF1TransformationHelper.FormatNumber("####0.0000", ".", analysis.Value), 12));
                        result.Append(ExportXF1TransformationHelper.FillDefinedSize(analysis.UnitCode, 8));
                        result.AppendLine();
                    }
                }

                //Memo
                if (!string.IsNullOrWhiteSpace(item.Memo))
                {
                    // Splitting on both CRLF and LF handles either line ending.
                    // StringSplitOptions.None keeps blank memo lines, which become bare FC
                    // records, and TrimEnd drops trailing spaces.
                    var lines = item.Memo.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    foreach (var line in lines)
                    {
                        result.Append("FC");
                        result.Append(line.TrimEnd());
                        result.AppendLine();
                    }
                }

                //Audit Trail
                if (!string.IsNullOrWhiteSpace(item.CreatedBy))
                {
                    result.Append("UI");
                    result.Append(ExportXF1TransformationHelper.FillDefinedSize(item.CreatedBy, 8));
                    result.AppendLine();
                }

                // EF closes every product block, including one with no ingredients, nutrients or
                // memo.
                result.Append("EF");
                result.AppendLine();
            }

            return result.ToString();
        }
    }
}
