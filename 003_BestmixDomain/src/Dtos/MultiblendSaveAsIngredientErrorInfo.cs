/*
 * Pairs a recipe logging key with an ingredient logging key for a multiblend save-as-ingredient
 * error, plus a comparer that counts two errors equal when both keys match under one injected key
 * comparer.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class MultiblendSaveAsIngredientErrorInfo
    {
        public MultiblendSaveAsIngredientErrorInfo(EntityCreationLoggingKeyData productLoggingKeyData, EntityCreationLoggingKeyData ingredientLoggingKeyData)
        {
            // The productLoggingKeyData argument is stored as the recipe key.
            RecipeLoggingKeyData = productLoggingKeyData;
            IngredientLoggingKeyData = ingredientLoggingKeyData;
        }

        public EntityCreationLoggingKeyData RecipeLoggingKeyData { get; set; }
        public EntityCreationLoggingKeyData IngredientLoggingKeyData { get; set; }
    }

    public class MultiblendSaveAsIngredientErrorInfoComparer : EqualityComparer<MultiblendSaveAsIngredientErrorInfo>
    {
        private readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;


        public MultiblendSaveAsIngredientErrorInfoComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer)
        {
            _loggingKeyDataComparer = loggingKeyDataComparer;
        }

        public override bool Equals(MultiblendSaveAsIngredientErrorInfo x, MultiblendSaveAsIngredientErrorInfo y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            // Ingredient keys are compared before recipe keys, and the check stops at the first
            // mismatch.
            return _loggingKeyDataComparer.Equals(x.IngredientLoggingKeyData, y.IngredientLoggingKeyData) && _loggingKeyDataComparer.Equals(x.RecipeLoggingKeyData, y.RecipeLoggingKeyData);
        }

        public override int GetHashCode(MultiblendSaveAsIngredientErrorInfo obj)
        {
            // The same comparer hashes both keys and the results are XORed, matching the fields
            // Equals uses.
            return _loggingKeyDataComparer.GetHashCode(obj.IngredientLoggingKeyData) ^ _loggingKeyDataComparer.GetHashCode(obj.RecipeLoggingKeyData);
        }
    }
}
