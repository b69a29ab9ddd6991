/*
 * Typed collection of ingredient overlays. WithoutEmpty builds a new, trimmed collection and
 * leaves the current one as it is.
 */
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public sealed class EntityIngredientOverlaysCollection : BlobValueCollection<EntityIngredientOverlays>
    {
        public EntityIngredientOverlaysCollection()
        { }

        public EntityIngredientOverlaysCollection(IEnumerable<EntityIngredientOverlays> blobValues) : base(blobValues)
        { }

        /// <summary>
        /// Keeps only overlays that have at least one analysis value with a persisted value. The
        /// kept overlays are rebuilt as copies holding only those values.
        /// </summary>
        public override BlobValueCollection<EntityIngredientOverlays> WithoutEmpty()
        {
            return new EntityIngredientOverlaysCollection(
                this
                 .Where(x => x.Analysis.Any(y => y.PersistedValue.HasValue))
                 .Select(x =>
                 {
                     // The copy carries IngredientId and DryMatterValue only. LotId, density and
                     // reference nutrient fields are not copied, so overlays that differ only by
                     // lot get the same key.
                     var newX = new EntityIngredientOverlays
                     {
                         IngredientId = x.IngredientId,
                         DryMatterValue = x.DryMatterValue,
                         Analysis = new AnalysisValueCollection()
                     };

                     // For example, an overlay with values A=5 and B=null becomes a copy holding
                     // only A. An overlay where every value is null was already dropped by the
                     // Where above.
                     newX.Analysis.AddRange(x.Analysis.Where(y => y.PersistedValue.HasValue));

                     return newX;
                 })
            );
        }
    }
}
