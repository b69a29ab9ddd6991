/*
 * Gathers the classifications of a blob and reports which other entities they point to: library
 * texts and ingredients. The removal method handles the deletion of one of those entities, either
 * by removing rows or by clearing text ids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class GhsClassificationCollection : BlobValueCollection<GhsClassification>, IHasCustomBlobReferences
    {
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var result = new EntityBlobReferenceCollection();

            // Texts from every row are flattened into one list; if the rows hold ids 3, 5 and 5, a
            // single Library reference set with 3 and 5 is merged.
            if (!this.Select(x => x.Texts).SelectMany(x => x.EntityIds).IsNullOrEmpty())
            {
                var texts = this.Select(x => x.Texts).SelectMany(x => x.EntityIds).Distinct();
                if (texts.Any())
                {
                    result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Library, texts, NorrorelForeignKeyDeleteAction.Nullify));
                }
            }

            // Ingredient references are merged even when the collection is empty; two rows for
            // ingredient 7 give one id, 7. Both reference sets use Nullify as the delete action.
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Ingredient, this.Select(x => x.IngredientId).Distinct(), NorrorelForeignKeyDeleteAction.Nullify));

            return result;
        }

        /// <summary>
        /// Clears a deleted library text from the classifications' texts. The row of a deleted
        /// ingredient goes, since the view needs each row's ingredient. Returns how many were
        /// cleared.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            if (domainType == BestmixDomainType.Ingredient)
            {
                // Returns the number of rows removed; for example, 2 if two rows pointed at
                // ingredient 7.
                return this.RemoveAll(x => x.IngredientId == id).Count;
            }
            // Any other domain type is passed to each row's Texts, and the counts they report are
            // added together.
            return this.Sum(x => x.Texts.RemoveCustomBlobReference(domainType, id));
        }
    }
}
