using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;

using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs.RationTemplate
{
    /// <summary>
    /// Domain blob value collection
    /// </summary>
    public class NutrientSelectionFeedingSheetValueCollection : BlobValueCollection<NutrientSelectionFeedingSheetValue>, IHasCustomBlobReferences
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the NutrientSelectionFeedingSheetValueCollection class.
        /// </summary>
        public NutrientSelectionFeedingSheetValueCollection() { }

        /// <summary>
        /// Initializes a new instance of the NutrientSelectionFeedingSheetValueCollection class.
        /// </summary>
        /// <param name="content">Content of the collection</param>
        public NutrientSelectionFeedingSheetValueCollection(IEnumerable<NutrientSelectionFeedingSheetValue> content)
        {
            // Copies each item of the given sequence into this collection.
            AddRange(content);
        }
        #endregion
        /// <summary>
        /// Gets all the blobreferences that exist in the collection.
        /// </summary>
        /// <param name="blobFieldName">Name of the blob field.</param>
        /// <returns>
        /// An EntityBlobReferenceCollection.
        /// </returns>
        public Norrorel.Framework.Blobs.EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // Builds an empty result and merges into it, so the references for more than one
            // domain type could be combined into one collection.
            Norrorel.Framework.Blobs.EntityBlobReferenceCollection result = new Norrorel.Framework.Blobs.EntityBlobReferenceCollection();
            // Each distinct nutrient id is reported once, even when several values share it.
            // SetToZero asks that a deleted nutrient leave its id here set to zero rather than
            // remove this value.
            result.Merge(new Norrorel.Framework.Blobs.EntityBlobReferenceCollection(blobFieldName,  DomainTypes.BestmixDomainType.Nutrient, this.Select(x => x.NutrientId).Distinct(), Norrorel.Framework.Enums.NorrorelForeignKeyDeleteAction.SetToZero));

            return result;
        }

        /// <summary>
        /// Removes all instances of the custom blobreference.
        /// </summary>
        /// <param name="domainType">Type of the domain.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// numberOfAffectedRows.
        /// </returns>
        public int RemoveCustomBlobReference(Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int id)
        {
            // Nothing is removed here and zero rows are always reported.
            return 0;
        }
	}
}
