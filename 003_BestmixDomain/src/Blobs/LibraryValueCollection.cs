/*
 * Collection of LibraryValue blob values with a lookup by library id. Because a LibraryValue's
 * domain key comes from its LibraryId alone, that lookup matches at most one entry.
 */
namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;

    using Norrorel.Framework.Blobs;

    using Bestmix.Domain.NorrorelEnums;

    public class LibraryValueCollection : BlobValueCollection<LibraryValue>
    {
        #region Constructors and Destructors

        public LibraryValueCollection(IEnumerable<LibraryValue> libraryValues)
        {
            this.AddRange(libraryValues);
        }

        public LibraryValueCollection()
        {
        }

        #endregion
        
        public LibraryValue GetLibraryValue(int libraryId)
        {
            // A throwaway LibraryValue is built only to compute the key, so the lookup uses the
            // same key format as stored entries; GetLibraryValue(5) searches for the key built
            // from LibraryId 5.
            return this.GetByDomainKey(new LibraryValue
            {
                LibraryId = libraryId
            }.DomainKey);
        }
    }
}
