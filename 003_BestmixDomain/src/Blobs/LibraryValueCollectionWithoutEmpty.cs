/*
 * A LibraryValueCollection whose WithoutEmpty drops library values that carry no content of any
 * kind, judged by field-list code, text content and picture together.
 */
namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Extensions;

    using Bestmix.Domain.NorrorelEnums;

    public class LibraryValueCollectionWithoutEmpty : LibraryValueCollection
    {
        public LibraryValueCollectionWithoutEmpty(IEnumerable<LibraryValue> libraryValues)
            : base(libraryValues)
        {
        }

        public LibraryValueCollectionWithoutEmpty()
        {
        }

        public override BlobValueCollection<LibraryValue> WithoutEmpty()
        {
            // The result is a plain LibraryValueCollection, not another instance of this subclass.
            return new LibraryValueCollection(this.Where(x =>
            {
                // A value is dropped only when all three are absent: no FieldListCode, no
                // TextContent entry with non-empty Text, and no PictureId. For example, a null
                // code, texts "" and null, and no picture is dropped, while adding PictureId 4
                // alone keeps it.
                if (x.FieldListCode == null &&
                    (x.TextContent == null ||
                    !x.TextContent.Any(b => b.Text.IsNotNullOrEmpty())) &&
                    !x.PictureId.HasValue)
                {

                    return false;
                }

                return true;
            }));
        }
    }
}
