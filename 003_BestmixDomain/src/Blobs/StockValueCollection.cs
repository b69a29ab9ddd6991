/*
 * Collection of StockValue entries with a filter for entries that carry a quantity and a lookup by
 * ingredient id.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public class StockValueCollection : BlobValueCollection<StockValue>
    {
        public StockValueCollection()
        {
        }

        public StockValueCollection(IEnumerable<StockValue> content) => this.AddRange(content);

        /// <summary>
        /// Entries whose Value is null are dropped; a Value of 0 still counts and is kept.
        /// </summary>
        public override BlobValueCollection<StockValue> WithoutEmpty() => new StockValueCollection(this.Where(x => x.Value.HasValue));

        /// <summary>
        /// Looks up by the id's string form through GetByDomainKey; StockValue's DomainKey is built
        /// from IngredientId alone.
        /// </summary>
        public StockValue Find(int ingredientId) => ((OverwritableCollection<StockValue>)this).GetByDomainKey(ingredientId.ToString());
    }
}
