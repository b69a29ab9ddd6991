/*
 * Allergen value collection with two filters, each returning a new AllergensCollection and leaving
 * this one unchanged. WithoutEmpty keeps items that carry any presence, cross-contamination,
 * status or status-name data. WithValue keeps items with a numeric value, a maximum
 * cross-contamination value or a non-blank status name.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    public class AllergensCollection : BlobValueCollection<AllergenValue>
    {
        public AllergensCollection() { }
        public AllergensCollection(IEnumerable<AllergenValue> ingredientAllergenValues) : base(ingredientAllergenValues) { }
        
        /// <summary>
        /// An item is dropped only when every listed field is null, false or blank. For example, an
        /// item with only HasStatus true is kept.
        /// </summary>
        public override BlobValueCollection<AllergenValue> WithoutEmpty() =>
            new AllergensCollection(
                from x in this
                where x.Present != null ||
                      x.CrossContamination != null ||
                      x.HasStatus ||
                      x.DisplayCalculatedStatusName.IsNotNullOrWhiteSpace() ||
                      x.DeclarationStatusName.IsNotNullOrWhiteSpace()
                select x);
        
        /// <summary>
        /// Whitespace-only status names count as empty here. This is a separate filter, not an
        /// override, and it ignores Present, CrossContamination and HasStatus.
        /// </summary>
        public BlobValueCollection<AllergenValue> WithValue() =>
            new AllergensCollection(
                from x in this
                where
                    x.Value != null ||
                    x.MaxCcValue != null ||
                    x.DisplayCalculatedStatusName.IsNotNullOrWhiteSpace() ||
                    x.DeclarationStatusName.IsNotNullOrWhiteSpace()
                select x);
    }
}
