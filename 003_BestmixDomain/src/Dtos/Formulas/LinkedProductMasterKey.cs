/*
 * Composite key of recipe id, code, site and customer. It can be built from a product master or
 * from a recipe plus an explicit active recipe id. The separate comparer matches codes
 * case-insensitively, which the record struct's own equality does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public readonly record struct LinkedProductMasterKey(int RecipeId, string Code, int SiteId, int CustomerId)
    {
        /// <summary>
        /// RecipeId!.Value only silences the nullable warning; a product master with a null
        /// RecipeId throws InvalidOperationException here.
        /// </summary>
        public LinkedProductMasterKey(ProductMaster productMaster) : this(
            productMaster.RecipeId!.Value,
            productMaster.Code,
            productMaster.SiteId,
            productMaster.CustomerId
        )
        {
        }

        /// <summary>
        /// The recipe's own id is not used; the caller supplies the active recipe id instead.
        /// </summary>
        public LinkedProductMasterKey(int activeRecipeId, Recipe recipe) : this(
            activeRecipeId,
            recipe.Code,
            recipe.SiteId,
            recipe.CustomerId
        )
        {
        }
    }

    public sealed class LinkedProductMasterKeyComparer : IEqualityComparer<LinkedProductMasterKey>
    {
        public bool Equals(LinkedProductMasterKey x, LinkedProductMasterKey y)
        {
            // Code is compared ignoring case, so keys with codes "a1" and "A1" and equal ids match
            // here.
            return x.RecipeId == y.RecipeId
                && x.SiteId == y.SiteId
                && x.CustomerId == y.CustomerId
                && string.Equals(
                    x.Code,
                    y.Code,
                    StringComparison.OrdinalIgnoreCase
                );
        }

        /// <summary>
        /// Code is hashed with the same case-insensitive comparer, so keys that Equals treats as
        /// equal also hash alike; a null code hashes as 0.
        /// </summary>
        public int GetHashCode([DisallowNull] LinkedProductMasterKey obj) =>
            HashCode.Combine(
                obj.RecipeId,
                obj.SiteId,
                obj.CustomerId,
                obj.Code == null
                    ? 0
                    : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Code)
            );
    }
}
