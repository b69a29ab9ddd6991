/*
 * Holds ingredient declaration values, filters out those without a percentage, and scans the list
 * to find a matching entry or the next free key.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class IngredientDeclarationCollection : BlobValueCollection<IngredientDeclarationValue>
    {
        public IngredientDeclarationCollection()
        {
        }

        public IngredientDeclarationCollection(
          IEnumerable<IngredientDeclarationValue> ingredientDeclarationValues)
          : base(ingredientDeclarationValues)
        {
        }

        public override BlobValueCollection<IngredientDeclarationValue> WithoutEmpty()
        {
            return new IngredientDeclarationCollection(this.Where(x => x.Percentage != null));
        }

        public IngredientDeclarationValue GetDeclarationValue(int declarationIngredientId,
            int? defaultCategoryId, int? declarationMethod = null)
        {
            // Nullable ids compare by value, so a null argument matches only entries whose id is
            // null. SingleOrDefault throws if two entries match.
            return this.SingleOrDefault(x =>
                x.DeclarationIngredientId == declarationIngredientId
                && x.DefaultCategoryId == defaultCategoryId
                && x.DeclarationMethodId == declarationMethod);
        }

        /// <summary>
        /// Gets the next key value.
        /// </summary>
        public int GetNextKeyValue()
        {
            // An empty collection gives 0. Otherwise the result is one past the highest key, so
            // keys 0 and 3 give 4 and gaps are not reused.
            if (!this.Any())
                return 0;

            return this.Select(x => x.Key).Max() + 1;
        }
    }
}
