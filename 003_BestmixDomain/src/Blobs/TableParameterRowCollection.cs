/*
 * Holds the rows of a table parameter and can drop the rows that carry no values.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class TableParameterRowCollection : BlobValueCollection<TableParameterRow>
    {
        public TableParameterRowCollection()
        {
        }

        public TableParameterRowCollection(IEnumerable<TableParameterRow> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Copies the empty rows into a list before removing them, so the collection is not changed
        /// while it is being enumerated; the count removed is returned, for example 2 of 5 rows.
        /// </summary>
        public int RemoveEmptyValues()
        {
            var itemsToRemove = this.Where(x => !x.HasValues).ToList();
            RemoveRange(itemsToRemove);
            return itemsToRemove.Count;
        }
    }
}
