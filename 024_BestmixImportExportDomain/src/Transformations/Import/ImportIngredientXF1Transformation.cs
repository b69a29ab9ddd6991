/*
 * Reads a fixed-width text file of ingredients and builds an ImportExportIngredients result. Each
 * record is a header line followed by nutrient lines and is closed by an "EI" line. The header
 * gives the ingredient code, name, site and creation date, and the record type in its first two
 * characters decides whether the nutrient lines become plain analysis values or site-specific
 * overlays. Records that share an ingredient code are merged at the end, so a code can arrive once
 * as a base record and again for several sites.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    /// <summary>
    /// Transformations for ingredients.
    /// </summary>
    public class ImportIngredientXF1Transformation
    {
        public Task<IImportExport> Transform(ImportTransformationData transformationData)
        {
            var tempResult = new ImportExportIngredients
            {
                Ingredients = new List<ImportExportIngredient>()
            };
            var settings = transformationData.Settings;
            string content = File.ReadAllText(transformationData.TempFile);
            string languageCode = transformationData.DataLanguageCode;

            // The separator is "EI" followed by CRLF or LF, so files with either line ending split
            // into sections.
            List<string> ingredientSections = content.Split(new[] { "EI\r\n", "EI\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (string section in ingredientSections)
            {
                ImportExportIngredient ingredient = new ImportExportIngredient();
                var lines = section.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // A final "EI" with no line break after it survives the split above; when such a
                // bare "EI" line is present, the last line of the section is dropped.
                if (lines.Contains("EI"))
                {
                    lines = lines.Take(lines.Count() - 1).ToArray();
                }

                int position = 0;
                var bf = lines[0].Substring(startIndex: position, length: 2);
                position += 2;
                // Header layout: 0-1 record type, 2-6 site code, 7-14 ingredient code, 15-50 name;
                // characters 51-83 are skipped and 84-91 hold the creation date. A header shorter
                // than 15 characters makes Substring throw.
                string siteCode = lines[0].Substring(position, 5).Trim();
                position += 5;
                string ingredientCode = lines[0].Substring(position, 8);
                position += 8;
                string name = lines[0].TryGetSubstring(position, 36);
                position += 36;
                position += 1;
                position += 9;
                position += 12;
                position += 3;
                position += 8;
                // The date is eight digits, year then month then day. A blank field leaves
                // CreatedOn unset, while any other text that is not a valid date in that format
                // makes ParseExact throw.
                string createdOn = lines[0].TryGetSubstring(position, 8);
                position += 8;
                ingredient.IngredientCode = ingredientCode.TrimStart();
                if (createdOn.IsNotNullOrWhiteSpace())
                {
                    var format = "yyyyMMdd";
                    var parseIngredientProductionDate = DateTime.ParseExact(createdOn, format, CultureInfo.InvariantCulture);
                    ingredient.CreatedOn = parseIngredientProductionDate;
                }

                var ingredientDescription = new ImportExportTranslation();
                ingredientDescription.Description = name;
                // An empty data language falls back to "EN". The one translation object is shared
                // by Description and DescriptionExtended, so a change to one shows in both.
                if (languageCode.IsNullOrEmpty())
                {
                    languageCode = "EN";
                }
                ingredientDescription.LanguageCode = languageCode;
                ingredient.Description = new() { ingredientDescription };
                ingredient.DescriptionExtended = new() { ingredientDescription };

                ingredient.Analysis = new();
                ingredient.SiteOverlays = new();
                for (int i = 1; i < lines.Length; i++)
                {
                    // Nutrient line layout: 2-4 nutrient code and 5-16 value, so each line needs
                    // at least 17 characters. The file carries no unit, which is why every value
                    // is marked "Unspecified".
                    string dataKey = lines[i].Substring(2, 3).Trim();
                    var value = ImportExportTransformationParsingHelper.TryParseDouble(lines[i].Substring(5, 12),
                        CultureInfo.InvariantCulture);
                    // Record type "BI" sends the values to the ingredient's own analysis; any
                    // other type ties them to the header's site code as overlays.
                    if (bf == "BI")
                    {
                        var analysisValue = new ImportExportAnalysisValue
                        {
                            NutrientCode = dataKey,
                            Value = value,
                            UnitCode = "Unspecified"
                        };
                        ingredient.Analysis.Add(analysisValue);
                    }
                    else
                    {
                        var siteAnalysisValue = new ImportExportAnalysisSiteValue
                        {
                            NutrientCode = dataKey,
                            Value = value,
                            UnitCode = "Unspecified",
                            SiteCode = siteCode
                        };
                        ingredient.SiteOverlays.Add(siteAnalysisValue);
                    }
                }

                tempResult.Ingredients.Add(ingredient);
            }

            // Merges records by ingredient code. The first record of each code supplies CreatedOn
            // and the descriptions, while the analyses and site overlays of all its records are
            // concatenated. Example: a "BI" record and a site record for the same code give one
            // ingredient with both lists filled. The analysis base and price base are always set
            // to OnProduct.
            ImportExportIngredients result = new ImportExportIngredients
            {
                Ingredients = tempResult.Ingredients.GroupBy(e => new { e.IngredientCode })
                    .Select(group => new ImportExportIngredient
                    {
                        IngredientCode = group.Key.IngredientCode,
                        CreatedOn = group.Select(x => x.CreatedOn).FirstOrDefault(),
                        SiteOverlays = group.SelectMany(x => x.SiteOverlays).ToList(),
                        Analysis = group.SelectMany(x => x.Analysis).ToList(),
                        AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name,
                        PriceBaseName = BestmixPriceBase.OnProduct.Name,
                        Description = group.Select(x => x.Description).FirstOrDefault(),
                        DescriptionExtended = group.Select(x => x.DescriptionExtended).FirstOrDefault()
                    }).ToList()
            };
            return Task.FromResult((IImportExport)result);
        }
    }
}
