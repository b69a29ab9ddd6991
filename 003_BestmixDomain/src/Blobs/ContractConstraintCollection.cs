using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// Constraints keyed by site and dimension; lookups go by domain key.
	/// </summary>
	public sealed class ContractConstraintCollection : BlobValueCollection<ContractConstraint>
	{
		public ContractConstraintCollection()
		{
		}

		public ContractConstraintCollection(IEnumerable<ContractConstraint> constraints): base( constraints )
		{
		}

		/// <summary>
		/// Gets the constraint which belongs to a site and dimension.
		/// </summary>
		/// <param name="siteId">Site Id.</param>
		/// <param name="dimensionId">Dimension Id.</param>
		/// <returns></returns>
		public ContractConstraint Find( int siteId, int? dimensionId)
        {
			// A throwaway instance is made only to produce a key in the exact format the
			// collection stores.
			var key = new ContractConstraint(siteId, dimensionId)
				.DomainKey;

			return this.GetByDomainKey( key );
        }

		/// <summary>
		/// Keeps only constraints whose HasValue is true, so an active constraint with no limits is
		/// dropped.
		/// </summary>
		public override BlobValueCollection<ContractConstraint> WithoutEmpty()
		{
			return new ContractConstraintCollection( this.Where( x => x.HasValue ) );
		}
	}
}
