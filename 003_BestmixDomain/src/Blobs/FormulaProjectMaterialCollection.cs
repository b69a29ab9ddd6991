/*
 * Holds formula project materials and flattens their per-key prices into
 * FormulaProjectIngredientPrice items tagged with each material's typed id. Find rebuilds a
 * probe's domain key from material, concentrate flag and dimension.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectMaterialCollection : BlobValueCollection<FormulaProjectMaterial>
    {
        public FormulaProjectMaterialCollection()
        {
        }

        public FormulaProjectMaterialCollection(IEnumerable<FormulaProjectMaterial> content)
        {
            this.AddRange(content);
        }

        public FormulaProjectMaterial Find(
          NorrorelTypedId materialTypedId,
          bool isConcentrate,
          int? dimensionId)
        {
            return this.GetByDomainKey(new FormulaProjectMaterial(materialTypedId, isConcentrate, dimensionId).DomainKey);
        }

        /// <summary>
        /// Keeps every price flagged UpdateInFormula, including ones whose change came from a
        /// removal.
        /// </summary>
        public List<FormulaProjectIngredientPrice> ChangedPrices() => this
            .SelectMany(x => x.Prices, (x, y) => new FormulaProjectIngredientPrice(x.MaterialTypedId, y.Key, y.Value))
            .Where(x => x.FormulaProjectMaterialPrice.UpdateInFormula)
            .ToList();

        /// <summary>
        /// Same as ChangedPrices but drops removal-driven changes; a price with UpdateInFormula and
        /// ChangedByRemove both true appears there but not here.
        /// </summary>
        public List<FormulaProjectIngredientPrice> PricesToSave() => this
            .SelectMany(x => x.Prices, (x, y) => new FormulaProjectIngredientPrice(x.MaterialTypedId, y.Key, y.Value))
            .Where(x => x.FormulaProjectMaterialPrice.UpdateInFormula && !x.FormulaProjectMaterialPrice.ChangedByRemove)
            .ToList();

        public List<FormulaProjectIngredientPrice> RemovedPrices()
        {
            var prices = new List<FormulaProjectIngredientPrice>();
            // RemovedPrices is a two-level mapping; its inner values are flattened per material,
            // and the site comes from each price's own SiteId rather than from a key.
            foreach (var tuple in this.Select(fpm => new { fpm.MaterialTypedId, fpm.RemovedPrices })
                        .Select(x => new { x.MaterialTypedId, Prices = x.RemovedPrices.Values.SelectMany(z => z.Values).ToList() }))
            {
                foreach (var price in tuple.Prices)
                {
                    prices.Add(new FormulaProjectIngredientPrice(tuple.MaterialTypedId, price.SiteId, price));
                }
            }
            return prices;
        }
    }
}
