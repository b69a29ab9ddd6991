/*
 * Compares version error infos by their product and product master logging key data only, through
 * an injected comparer. ConflictedVersions is ignored, so two infos for the same pair with
 * different version lists count as equal.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class ProductVersionErrorInfoComparer : EqualityComparer<ProductVersionErrorInfo>
    {
        /// <summary>
        /// Supplies both the equality and the hash of each logging key, so both methods agree on
        /// what counts as the same key.
        /// </summary>
        private readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;

        public ProductVersionErrorInfoComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer)
        {
            _loggingKeyDataComparer = loggingKeyDataComparer;
        }

        public override bool Equals(ProductVersionErrorInfo x,
            ProductVersionErrorInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return _loggingKeyDataComparer.Equals(x.ProductMasterLoggingKeyData, y.ProductMasterLoggingKeyData) &&
                   _loggingKeyDataComparer.Equals(x.ProductLoggingKeyData, y.ProductLoggingKeyData);
        }

        public override int GetHashCode(ProductVersionErrorInfo obj)
        {
            // XOR is symmetric, so an info whose product and master data are swapped hashes the
            // same. Equals still compares them position by position.
            return _loggingKeyDataComparer.GetHashCode(obj.ProductMasterLoggingKeyData) ^
                   _loggingKeyDataComparer.GetHashCode(obj.ProductLoggingKeyData);
        }
    }
}
