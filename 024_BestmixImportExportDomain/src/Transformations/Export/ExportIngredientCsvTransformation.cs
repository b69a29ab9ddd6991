/*
 * Turns a set of ingredients into a CSV table of nutrient values, with one column per nutrient.
 * Nutrient columns are collected from both the base analyses and the site overlays. Three header
 * rows then give the nutrients' descriptions, codes and units under the fixed Code, Name and
 * Site_Code headings. Each ingredient with a non-empty analysis gets one base row with an empty
 * site code. Overlay values are gathered into a lookup while those rows are written, and are
 * emitted afterwards as one row per site and ingredient.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Helpers;
using CsvHelper;
using CsvHelper.Configuration;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

public class ExportIngredientCsvTransformation : IExportTransformation
{
    public string Transform(ExportTransformationData transformationData)
    {
        var helper = new ImportExportCsvDelimiterDecimalHelper();

        // The cast assumes Items holds ImportExportIngredients; any other type makes the as-cast
        // yield null and the null-forgiving access throw a NullReferenceException.
        var ingredients = (transformationData.Items as ImportExportIngredients)!.Ingredients;
        var settings = transformationData.Settings;
        var dataLanguageCode = transformationData.DataLanguageCode;

        // Distinct works on the whole (code, description, unit) tuple, so a code seen with two
        // descriptions or units yields two columns. The query is deferred and is re-run by each
        // later loop; the list is not changed in between, so header and data columns line up.
        var nutrients = ingredients
            .Where(x => x.Analysis != null)
            .SelectMany(x => x.Analysis)
            .Select(x => (x.NutrientCode, x.NutrientDescription, x.UnitCode))
            .Concat(ingredients
                .Where(x => x.SiteOverlays != null)
                .SelectMany(x => x.SiteOverlays)
                .Select(x => (x.NutrientCode, x.NutrientDescription, x.UnitCode)))
            .Distinct();

        // Sites come out in the order they first appear across the ingredients' overlays, and that
        // order fixes the order of the site row blocks.
        var siteCodes = ingredients
            .Where(x => x.SiteOverlays != null)
            .SelectMany(x => x.SiteOverlays)
            .Select(x => x.SiteCode)
            .Distinct();

        // The delimiter is looked up by the name stored in the settings, and the culture comes
        // from the same settings through the helper; emptying WhiteSpaceChars means no characters
        // count as whitespace for trimming.
        var config = new CsvConfiguration(helper.CreateNewCultureInfo(settings))
        {
            Delimiter = BestmixDelimiter.GetByName(settings.ImportExportDelimiter)?.GetDelimiter(),
            WhiteSpaceChars = []
        };

        using (var writer = new StringWriter())
        using (var csv = new CsvWriter(writer, config, false))
        {
            helper.SetTypeConverterOptionsCacheFormat(csv);

            csv.WriteField("Code");
            csv.WriteField("Name");
            csv.WriteField("Site_Code");
            foreach (var nutrient in nutrients)
            {
                csv.WriteField(nutrient.NutrientDescription);
            }
            csv.NextRecord();

            // The second and third header rows leave the three fixed columns empty, so each
            // nutrient's code and unit sit exactly under its description.
            csv.WriteField("");
            csv.WriteField("");
            csv.WriteField("");
            foreach (var nutrient in nutrients)
            {
                csv.WriteField(nutrient.NutrientCode);
            }
            csv.NextRecord();

            csv.WriteField("");
            csv.WriteField("");
            csv.WriteField("");
            foreach (var nutrient in nutrients)
            {
                csv.WriteField(nutrient.UnitCode);
            }
            csv.NextRecord();

            // Keys have the form ingredient|site|nutrient and compare case-insensitively; for
            // example, an overlay value of 88 for nutrient DM at site S1 on ingredient W1 is
            // stored under W1|S1|DM.
            var siteValues = new Dictionary<string, double?>(StringComparer.OrdinalIgnoreCase);

            foreach (var ingredient in ingredients)
            {
                // An ingredient with no analysis, or an empty one, gets no base row, but its
                // overlays are still collected below.
                if (ingredient.Analysis != null && ingredient.Analysis.Any())
                {
                    var analysisByNutrient = ingredient.Analysis
                        .ToDictionaryIgnoringDuplicates(x => x.NutrientCode, StringComparer.OrdinalIgnoreCase);

                    csv.WriteField(ingredient.IngredientCode);
                    // FirstOrDefault yields null when the ingredient has no description in the
                    // data language.
                    csv.WriteField(ingredient.Description.FirstOrDefault(x =>
                        x.LanguageCode == dataLanguageCode)?.Description);
                    csv.WriteField("");
                    foreach (var nutrient in nutrients)
                    {
                        // The ?. keeps the field null instead of throwing when the lookup returns
                        // nothing for this nutrient.
                        var value = analysisByNutrient.GetValueForKey(nutrient.NutrientCode)?.Value;
                        csv.WriteField(value);
                    }
                    csv.NextRecord();
                }

                foreach (var overlay in ingredient.SiteOverlays ?? new List<ImportExportAnalysisSiteValue>())
                {
                    var key = $"{ingredient.IngredientCode}|{overlay.SiteCode}|{overlay.NutrientCode}";
                    // Only the first overlay for a given key is kept; later entries with the same
                    // ingredient, site and nutrient are ignored.
                    if (!siteValues.ContainsKey(key))
                    {
                        siteValues.Add(key, overlay.Value);
                    }
                }
            }

            foreach (var siteCode in siteCodes)
            {
                // Site matching here uses ==, which is case-sensitive, unlike the case-insensitive
                // lookup keys.
                foreach (var ingredient in ingredients.Where(x =>
                             x.SiteOverlays != null && x.SiteOverlays.Any(d => d.SiteCode == siteCode)))
                {
                    csv.WriteField(ingredient.IngredientCode);
                    csv.WriteField(ingredient.Description.FirstOrDefault(x =>
                        x.LanguageCode == dataLanguageCode)?.Description);
                    csv.WriteField(siteCode);
                    foreach (var nutrient in nutrients)
                    {
                        var key = $"{ingredient.IngredientCode}|{siteCode}|{nutrient.NutrientCode}";
                        // Values come from the lookup built in the loop above, which is why site
                        // rows can only be written after every ingredient has been scanned.
                        csv.WriteField(siteValues.GetValueForKey(key));
                    }
                    csv.NextRecord();
                }
            }

            return writer.ToString();
        }
    }
}
