/*
 * Typed collection of LibraryListValue blob values, either empty or filled from a given sequence
 * through the base constructor.
 */
namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;

    using Norrorel.Framework.Blobs;

    public class LibraryListValueCollection: BlobValueCollection<LibraryListValue>
    {
        #region Constructors and Destructors

        public LibraryListValueCollection()
        {
        }

        public LibraryListValueCollection(IEnumerable<LibraryListValue> blobValues)
            : base(blobValues)
        {
        }

        #endregion
    }
}
