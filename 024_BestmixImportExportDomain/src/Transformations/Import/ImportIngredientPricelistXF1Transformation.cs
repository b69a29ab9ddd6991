/*
 * Turns a fixed-width text file of ingredient prices into an ImportExportIngredientPrices result.
 * Each line first becomes its own pricelist holding one price. The pricelists are then merged by
 * pricelist code, so each code appears once with all of its prices. The work is synchronous, and
 * the finished object is wrapped in a completed task.
 */
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Norrorel.Framework.Extensions;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    public class ImportIngredientPricelistXF1Transformation
    {
        public Task<IImportExport> Transform(ImportTransformationData transformationData)
        {
            ImportExportIngredientPrices tempResult = new ImportExportIngredientPrices
            {
                IngredientPricelists = new List<ImportExportIngredientPricelist>()
            };

            var settings = transformationData.Settings;
            var lines = File.ReadAllLines(transformationData.TempFile);
            string languageCode = transformationData.DataLanguageCode;

            // Each line must hold at least 27 characters, because Substring throws on a shorter
            // line; an empty line is not skipped and also throws.
            foreach (var item in lines)
            {
                var priceList = new ImportExportIngredientPricelist() { IngredientPrices = new() };
                int position = 0;

                item.Substring(position, 2);
                position += 2;
                // Layout: characters 0-1 are skipped, 2-6 hold the pricelist code, 7-14 the
                // ingredient code and 15-26 the price.
                string pricelist = item.Substring(position, 5).Trim();
                position += 5;
                string ingredient = item.Substring(position, 8).Trim();
                position += 8;

                // The price is parsed with the invariant culture, so its decimal separator must be
                // a dot; a blank or non-numeric price field throws and stops the whole import.
                double price = double.Parse(item.Substring(position, 12), System.Globalization.CultureInfo.InvariantCulture);
                priceList.IngredientPricelistCode = pricelist;

                // The pricelist code doubles as its short description, in the data language, or in
                // "EN" when no language is given.
                var description = new ImportExportTranslation() { LanguageCode = languageCode };
                if (description.LanguageCode.IsNullOrEmpty())
                {
                    description.LanguageCode = "EN";
                }
                description.Description = pricelist;

                priceList.DescriptionShort = new List<ImportExportTranslation> { description };
                var ingredientPricelist = new ImportExportIngredientPrice();
                ingredientPricelist.IngredientCode = ingredient.TrimStart();
                ingredientPricelist.Price = price;

                priceList.IngredientPrices.Add(ingredientPricelist);
                tempResult.IngredientPricelists.Add(priceList);
            }

            // Merges the one-price pricelists by code: lines for "P1/A", "P2/B" and "P1/C" give P1
            // with prices A and C and P2 with price B, in first-seen order. Each code keeps the
            // description from its first line.
            ImportExportIngredientPrices result = new()
            {
                IngredientPricelists = tempResult.IngredientPricelists
                    .GroupBy(x => x.IngredientPricelistCode)
                    .Select(x => new ImportExportIngredientPricelist()
                    {
                        IngredientPricelistCode = x.Key,
                        DescriptionShort = x.Select(d => d.DescriptionShort).FirstOrDefault(),
                        IngredientPrices = x.SelectMany(e => e.IngredientPrices).ToList(),
                    }).ToList()
            };

            return Task.FromResult((IImportExport)result);

        }
    }
}
