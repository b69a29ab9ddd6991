/*
 * Records a recursive loop found between an ingredient and a product, each identified by its
 * logging key data. Records are compared through an injected key-data comparer, so two records
 * match when both of their keys match.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class RecursiveLoopErrorInfo
    {
        public EntityCreationLoggingKeyData IngredientLoggingKeyData { get; }
        public EntityCreationLoggingKeyData ProductLoggingKeyData { get; }

        public RecursiveLoopErrorInfo(EntityCreationLoggingKeyData ingredientLoggingKeyData , EntityCreationLoggingKeyData productLoggingKeyData)
        {
            IngredientLoggingKeyData = ingredientLoggingKeyData;
            ProductLoggingKeyData = productLoggingKeyData;
        }
    }

    public class RecursiveLoopErrorInfoComparer : EqualityComparer<RecursiveLoopErrorInfo>
    {
        private readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;

        public RecursiveLoopErrorInfoComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer)
        {
            _loggingKeyDataComparer = loggingKeyDataComparer;
        }

        public override bool Equals(RecursiveLoopErrorInfo x, RecursiveLoopErrorInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            // The order of the keys matters: a record whose ingredient and product keys are
            // swapped is not equal to the original unless the two keys are equal.
            return _loggingKeyDataComparer.Equals(x.IngredientLoggingKeyData, y.IngredientLoggingKeyData) &&
                   _loggingKeyDataComparer.Equals(x.ProductLoggingKeyData, y.ProductLoggingKeyData);
        }

        public override int GetHashCode(RecursiveLoopErrorInfo obj)
        {
            // XOR keeps equal records hashing alike. A swapped pair gets the same hash even though
            // Equals keeps the two apart, and two identical keys give 0.
            return _loggingKeyDataComparer.GetHashCode(obj.IngredientLoggingKeyData) ^
                   _loggingKeyDataComparer.GetHashCode(obj.ProductLoggingKeyData);
        }
    }
}
