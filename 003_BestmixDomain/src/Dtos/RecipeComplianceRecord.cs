/*
 * Pairs a recipe with the compliance data of its base record and raises a change notification when
 * the recipe is replaced. The comparer counts two records as equal when they share recipe code,
 * site, customer and compliance framework description.
 */
using System.Collections.Generic;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos
{
    public class RecipeComplianceRecord : FormulaComplianceRecord
    {
        private ListRecipe _recipe;
        public ListRecipe Recipe
        {
            get => _recipe;
            set
            {
                // Assigning the same recipe again raises no notification.
                if (Equals(_recipe, value))
                {
                    return;
                }

                _recipe = value;
                NotifyOfPropertyChange(nameof(Recipe));
            }
        }
    }

    public class RecipeComplianceRecordComparer : EqualityComparer<RecipeComplianceRecord>
    {
        public override bool Equals(RecipeComplianceRecord x, RecipeComplianceRecord y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            // Both records must carry a non-null Recipe, since its fields are read directly.
            return x.Recipe.Code == y.Recipe.Code && x.Recipe.SiteId == y.Recipe.SiteId &&
                   x.Recipe.CustomerId == y.Recipe.CustomerId &&
                   x.ComplianceFrameworkDescription == y.ComplianceFrameworkDescription;
        }

        public override int GetHashCode(RecipeComplianceRecord obj)
        {
            // Hashes only Code and the description, a subset of what Equals compares, so equal
            // records always hash alike. Records that differ only in site or customer collide.
            return obj.Recipe.Code.GetHashCode() ^ obj.ComplianceFrameworkDescription.GetHashCode();
        }
    }
}
