/*
 * Typed collection of InternalMaterialConstraint blob values, with only a parameterless
 * constructor.
 */
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Blobs;

    public class InternalMaterialConstraintCollection: BlobValueCollection<InternalMaterialConstraint>
    {
        #region Constructors and Destructors

        public InternalMaterialConstraintCollection()
        {
        }

        #endregion
    }
}
