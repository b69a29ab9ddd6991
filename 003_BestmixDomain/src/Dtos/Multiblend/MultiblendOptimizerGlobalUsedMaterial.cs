/*
 * Identifies a material at a site, for use as a key in hash-based collections. Equals and
 * GetHashCode look only at MaterialTypedId and SiteId. Two entries that differ only in
 * IngredientTypedId therefore count as the same key.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class MultiblendOptimizerGlobalUsedMaterial
    {
        public NorrorelTypedId MaterialTypedId { get; }
        public NorrorelTypedId IngredientTypedId { get; }
        public int SiteId { get; }

        public MultiblendOptimizerGlobalUsedMaterial(NorrorelTypedId materialTypedId, int siteId, NorrorelTypedId ingredientTypedId = null)
        {
            MaterialTypedId = materialTypedId;
            // Without an ingredient id, the ingredient falls back to the material itself.
            IngredientTypedId = ingredientTypedId ?? materialTypedId;
            SiteId = siteId;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, and treats a null material as 0.
            return SiteId * 397 ^ (MaterialTypedId != null ? MaterialTypedId.GetHashCode() : 0);
        }

        public override bool Equals(object obj)
        { 
            var other = obj as MultiblendOptimizerGlobalUsedMaterial;
            return other != null
                && Equals(other.MaterialTypedId, MaterialTypedId) 
                && other.SiteId == SiteId;
        }
    }
}
