/*
 * Collection of production order entries with a lookup by the id carried in a typed id.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class ProductionOrderProjectPOCollection : BlobValueCollection<ProductionOrderProjectPO>
	{

        #region KONSTRUKTORY

        public ProductionOrderProjectPOCollection()
		{
		}

		public ProductionOrderProjectPOCollection(IEnumerable<ProductionOrderProjectPO> content)
		{
			AddRange(content);
		}

        #endregion

        #region FUNKCJE PUBLICZNE

        public ProductionOrderProjectPO Find(NorrorelTypedId ProductionOrderTypedId)
		{
			// Linear scan that returns the first entry with a matching Id, or null when none
			// matches.
			return this.FirstOrDefault(x => x.Id == ProductionOrderTypedId.Id);
		}

		#endregion
	}
}
