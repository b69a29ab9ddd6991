/*
 * Pairs the logging keys of a product and a material whose customers do not match, plus a comparer
 * that treats two pairs as equal when both keys match under an injected key comparer.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class MismatchedCustomerErrorInfo
    {
        public EntityCreationLoggingKeyData ProductLoggingKeyData { get; }
        public EntityCreationLoggingKeyData MaterialLoggingKeyData { get; }
        public MismatchedCustomerErrorInfo(EntityCreationLoggingKeyData productLoggingKeyData, EntityCreationLoggingKeyData materialLoggingKeyData)
        {
            MaterialLoggingKeyData = materialLoggingKeyData;
            ProductLoggingKeyData = productLoggingKeyData;
        }
    }

    public class MismatchedCustomerErrorInfoComparer : EqualityComparer<MismatchedCustomerErrorInfo>
    {
        /// <summary>
        /// Supplied by the caller and used for both equality and hashing, so the two stay
        /// consistent.
        /// </summary>
        private readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;


        public MismatchedCustomerErrorInfoComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer)
        {
            _loggingKeyDataComparer = loggingKeyDataComparer;
        }

        public override bool Equals(MismatchedCustomerErrorInfo x, MismatchedCustomerErrorInfo y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            // The material keys are compared first, and if they differ the product keys are not
            // checked.
            return _loggingKeyDataComparer.Equals(x.MaterialLoggingKeyData, y.MaterialLoggingKeyData) && _loggingKeyDataComparer.Equals(x.ProductLoggingKeyData, y.ProductLoggingKeyData);
        }

        public override int GetHashCode(MismatchedCustomerErrorInfo obj)
        {
            // XOR of the two key hashes, so both keys affect the result.
            return _loggingKeyDataComparer.GetHashCode(obj.MaterialLoggingKeyData) ^ _loggingKeyDataComparer.GetHashCode(obj.ProductLoggingKeyData);
        }
    }
}
