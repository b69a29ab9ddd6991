using Norrorel.Framework.Blobs;

using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.ProductionRules
{
	/// <summary>
	/// Domain blob value collection
	/// </summary>
	public class FifoDetailValueCollection : BlobValueCollection<IntervalDetailValue>
	{
		/// <summary>
        /// Initializes a new instance of the FifoDetailValueCollection class.
        /// </summary>
        public FifoDetailValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the FifoDetailValueCollection class.
        /// </summary>
        /// <param name="blobValues">Blob items.</param>
        public FifoDetailValueCollection(IEnumerable<IntervalDetailValue> blobValues) : base(blobValues) { }
	}
}
