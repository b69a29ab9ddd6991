/*
 * Pairs a recipe id with a site id as an immutable value. Equality, the operators and the hash all
 * depend on RecipeId alone, so in a set or as a dictionary key, two pairs with the same recipe but
 * different sites count as one.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeIdWithSiteId
    {
        /// <summary>
        /// Get-only properties cannot be set by the serializer, so Newtonsoft builds instances
        /// through this constructor, matching its parameter names to the JSON property names.
        /// </summary>
        [JsonConstructor]
        public RecipeIdWithSiteId(int recipeId, int siteId)
        {
            RecipeId = recipeId;
            SiteId = siteId;
        }
        
        public int RecipeId { get; }
        public int SiteId { get; }
        
        #region Equality And GetHashCode
        /// <summary>
        /// SiteId is not compared: (7, 1) and (7, 2) are equal here.
        /// </summary>
        protected bool Equals(RecipeIdWithSiteId other)
        {
            return RecipeId == other.RecipeId;
        }

        public override bool Equals(object obj) 
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RecipeIdWithSiteId)obj);
        }

        /// <summary>
        /// Lifts both sides to int?. Two nulls compare equal, a null against an instance is
        /// unequal, and (7, 1) == (7, 2) is true.
        /// </summary>
        public static bool operator ==(RecipeIdWithSiteId a, RecipeIdWithSiteId b) 
            => a?.RecipeId == b?.RecipeId;

        public static bool operator !=(RecipeIdWithSiteId a, RecipeIdWithSiteId b) 
            => !(a == b);

        public override int GetHashCode()
        {
            // Only RecipeId feeds the hash, matching Equals, so pairs that are equal but have
            // different sites get the same hash.
            return RecipeId.GetHashCode() ^ 11;
        }

        public override string ToString()
        {
            return $"RecipeId: {RecipeId} SiteId: {SiteId}";
        }
        #endregion Equality And GetHashCode
    }
}
