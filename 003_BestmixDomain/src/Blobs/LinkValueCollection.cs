/*
 * Typed collection of LinkValue blob values, parameterless constructor only.
 */
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Blobs;

    public class LinkValueCollection : BlobValueCollection<LinkValue>
    {
        #region Constructors and Destructors

        public LinkValueCollection()
        {
        }

        #endregion
    }
}
