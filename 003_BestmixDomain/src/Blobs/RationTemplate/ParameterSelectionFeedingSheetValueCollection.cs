using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;

using Bestmix.Domain.DomainTypes;

using System.Linq;

namespace Bestmix.Domain.Blobs.RationTemplate
{
	/// <summary>
	/// Domain blob value collection
	/// </summary>
	public class ParameterSelectionFeedingSheetValueCollection : BlobValueCollection<ParameterSelectionFeedingSheetValue>, IHasCustomBlobReferences
	{
        /// <summary>
        /// Gets all the blobreferences that exist in the collection.
        /// </summary>
        /// <param name="blobFieldName">Name of the blob field.</param>
        /// <returns>An EntityBlobReferenceCollection.</returns>
        public Norrorel.Framework.Blobs.EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // The distinct parameter ids are reported as references on the given blob field. A
            // deleted parameter has its id here set to zero.
            return new Norrorel.Framework.Blobs.EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, this.Select(x => x.ParameterId).Distinct(),Norrorel.Framework.Enums.NorrorelForeignKeyDeleteAction.SetToZero);
        }

        /// <summary>
        /// Removes all instances of the custom blobreference.
        /// </summary>
        /// <param name="domainType">Type of the domain.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>numberOfAffectedRows.</returns>
        public int RemoveCustomBlobReference(Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int id)
        {
            // No reference is removed and zero is always returned.
            return 0;
        }
	}
}
