/*
 * Holds AnalysisRemarkValue entries and finds one by nutrient id and constraint name through its
 * domain key.
 */
#pragma warning disable IDE1006 // "Naming rules violation is in een compilatie upgraden als een waarschuwing."
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class AnalysisRemarkValueCollection : BlobValueCollection<AnalysisRemarkValue>
    {

        public AnalysisRemarkValueCollection()
        { }

        public AnalysisRemarkValue? Find(int nutrientId, string nutrientConstraintName)
        {
            // The temporary remark exists only to compute a key formed exactly like the stored
            // entries' keys; it is not added to the collection.
            return GetByDomainKey(new AnalysisRemarkValue(nutrientId, nutrientConstraintName).DomainKey);
        }

        /// <summary>
        /// Chains to the empty constructor, then adds the given remarks in their enumeration order.
        /// </summary>
        public AnalysisRemarkValueCollection(IEnumerable<AnalysisRemarkValue> content) : this()
        {
            AddRange(content);
        }
    }
}
