/*
 * Holds the cells of one table parameter row; it adds only a constructor that fills the collection
 * from a sequence.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class TableParameterCellValueCollection : BlobValueCollection<TableParameterCellValue>
    {

        public TableParameterCellValueCollection(IEnumerable<TableParameterCellValue> parameterValues)
        {
            AddRange(parameterValues);
        }

        public TableParameterCellValueCollection()
        {
        }
    }
}
