/*
 * Counts two compliance records as equal when their products share code, site and customer and
 * their compliance framework descriptions are equal. This lets records be grouped or deduplicated
 * in hashed collections.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class ProductComplianceRecordComparer : EqualityComparer<ProductComplianceRecord>
    {
        public override bool Equals(ProductComplianceRecord x,
            ProductComplianceRecord y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Both records must carry a Product, because its members are read without a null
            // check.
            var productXKey = x.Product;
            var productYKey = y.Product;
            var complianceFrameworkDescriptionXKey = x.ComplianceFrameworkDescription;
            var complianceFrameworkDescriptionYKey = y.ComplianceFrameworkDescription;

            return productXKey.Code == productYKey.Code
                && productXKey.SiteId == productYKey.SiteId
                && productXKey.CustomerId == productYKey.CustomerId
                && complianceFrameworkDescriptionXKey == complianceFrameworkDescriptionYKey;

        }

        public override int GetHashCode(ProductComplianceRecord obj)
        {
            var productId = obj.Product.Code;
            var conpliaceFrameworkDescription = obj.ComplianceFrameworkDescription;

            // Only the code and the description feed the hash. Records that differ only in site or
            // customer land in the same bucket, and Equals then tells them apart. This stays
            // consistent because equal records always share both hashed values.
            return productId.GetHashCode()
                ^ conpliaceFrameworkDescription.GetHashCode();
        }
    }
}
