/*
 * Builds a comma-separated, CRLF-terminated product export: a header built from the first product
 * and the export time, then for each product one value per line, followed by a counted list of
 * composition rows and a counted list of nutrient rows. Numbers use the caller's NumberFormatInfo,
 * and dates use invariant dd/MM/yy.
 */
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Bestmix.ImportExport.Domain.Transformations.Export
{
	public class ExportProductDatTransformation : IExportTransformation
	{
		public string Transform(ExportTransformationData transformationData)
		{
			ImportExportProducts items = transformationData.Items as ImportExportProducts;
			var settings = transformationData.Settings;
			var dataLanguageCode = transformationData.DataLanguageCode;

			DateTime exportDateTime = transformationData.ExportDateTime ?? DateTime.Now;
			var nfi = transformationData.NumberFormatInfo;

			// Callers get null, not an empty string, when there are no products, so no header is
			// written either.
			if (items.Products.Count == 0)
			{
				return null;
			}
			var emptyField = "\" \"";
			// Keeps at least one decimal and drops trailing zeros, so 3 becomes "3.0" and 12.50
			// becomes "12.5".
			var formatString = "0.0###########################";
			// The header holds one site code only, taken from the first product; the site codes of
			// the other products are not written.
			var batchSiteCode = items.Products.First().ProductSiteCode;
			var anyCompositionsExist = items.Products.Any(x => x.Composition?.Count > 0);
			var anyAnanylysisExist = items.Products.Any(x => x.Analysis?.Count > 0);
			StringBuilder transformResult = new StringBuilder();
			transformResult.Append("\"SGLMIX\",\",.\",\r\n");
			transformResult.Append($"{batchSiteCode}," + emptyField + ",\r\n"); //Batch Size Code
			transformResult.Append("\"FM\",\r\n\"EXP\",\r\n");
			transformResult.Append("\"" + exportDateTime.ToString("dd/MM/yy", CultureInfo.InvariantCulture) + "\",\r\n\"" + exportDateTime.ToString("H:mm:ss", CultureInfo.InvariantCulture) + "\",\r\n");
			// Each boolean becomes 1 or 0, flagging whether any product has composition rows or
			// analysis rows.
			transformResult.Append("4,0,0," + Convert.ToInt32(anyCompositionsExist) + "," + Convert.ToInt32(anyAnanylysisExist) + ",\r\n"); //Number of materials, Number of Nutrients, P3 Code,
			transformResult.Append("0,\r\n");
			foreach (var item in items.Products)
			{
				// Falls back to an empty description when no entry matches the data language.
				var description = item.Description.FirstOrDefault(p => p.LanguageCode == dataLanguageCode)?.Description ?? "";
				var compositionsCount = item.Composition?.Count ?? 0;
				transformResult.Append("\"" + item.ProductCode + "\",\r\n");
				transformResult.Append("\"" + description + "\",\r\n");
				transformResult.Append("10,\r\n");
				// A null date still writes an empty quoted field, so every product block keeps the
				// same number of lines.
				transformResult.Append("\"" + item.CreatedOn?.ToString("dd/MM/yy", CultureInfo.InvariantCulture) + "\",\r\n");
				transformResult.Append("\"" + item.ModifiedOn?.ToString("dd/MM/yy", CultureInfo.InvariantCulture) + "\",\r\n");
				transformResult.Append("\"" + item.ModifiedBy + "\",\r\n");
				// A null batch weight leaves the line as a bare comma, unquoted unlike the other
				// empty fields.
				transformResult.Append($"{item.BatchWeight?.ToString(formatString,nfi)}" + ",\r\n");
				transformResult.Append($"{emptyField},\r\n"); //Min Vol
				transformResult.Append($"{emptyField},\r\n"); //Max Vol
				transformResult.Append($"{emptyField},\r\n"); //MOD-FREQ/AMP
				transformResult.Append($"{emptyField},\r\n"); //FRAME SIZE
				transformResult.Append($"{emptyField},\r\n");
				transformResult.Append($"{emptyField},\r\n"); //Manual
				transformResult.Append($"0,\r\n" + "0,\r\n"); //Weighing Mode Lead, Weighing Mode Lag
				// Each count comes before its rows so a reader knows how many lines follow; a
				// count of zero writes no rows.
				transformResult.Append($"{compositionsCount},\r\n");
				if (compositionsCount > 0)
				{
					item.Composition.ForEach(i =>
					{
						transformResult.Append($"{i.Percentage?.ToString(formatString, nfi)}" + $",\"{i.MaterialCode}\",\"{i.MaterialDescription}\"," + $"{emptyField}," + $"{emptyField}," + $"{emptyField}," + "\r\n");
					});
				}
				var nutritionCount = item.Analysis?.Count ?? 0;
				transformResult.Append($"{nutritionCount}" + ",\r\n");
				if (nutritionCount > 0)
				{
					item.Analysis.ForEach((n) =>
					{
						// Missing nutrient values are written as 0.0 rather than left empty.
						transformResult.Append($"{n.Value?.ToString(formatString, nfi) ?? "0.0"}" + $",1,\"{n.NutrientCode}\"," + "\r\n");
					});
				}
			}
			return transformResult.ToString();
		}
	}
}
