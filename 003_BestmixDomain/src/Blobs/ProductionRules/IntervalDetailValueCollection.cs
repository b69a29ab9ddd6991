using Norrorel.Framework.Blobs;

using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.ProductionRules
{
	/// <summary>
	/// Domain blob value collection
	/// </summary>
	public class IntervalDetailValueCollection : BlobValueCollection<IntervalDetailValue>
	{
		/// <summary>
        /// Initializes a new instance of the IntervalDetailValueCollection class.
        /// </summary>
        public IntervalDetailValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the IntervalDetailValueCollection class.
        /// </summary>
        /// <param name="blobValues">Blob items.</param>
        public IntervalDetailValueCollection(IEnumerable<IntervalDetailValue> blobValues) : base(blobValues) { }
	}
}
