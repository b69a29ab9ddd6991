using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

namespace Norrorel.Framework.BlobInterfaces
{
    /// <summary>
    /// For custom blobs that hold references to other entities, so those references can be read and
    /// cleaned up.
    /// </summary>
    public interface IHasCustomBlobReferences
    {
        /// <summary>
        ///     Returns a typed blob field value read or written by this custom blob
        /// </summary>
        EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName);

        /// <summary>
        ///     Removes any custom blob references associated to the provided domaintype/id
        /// </summary>
        /// <returns>Number of references that were removed</returns>
        int RemoveCustomBlobReference(NorrorelDomainType domainType, int id);
    }
}
