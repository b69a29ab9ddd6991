/*
 * Joins a supplier's four address lines, in order, into one multi-line string, skipping lines that
 * are null or empty.
 */
using System;
using System.Text;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Helpers
{
    public static class SupplierHelper
    {
        public static string FullAddress(this IHasSupplier supplier)
        {
            var stringBuilder = new StringBuilder();
            // Whitespace-only lines pass IsNullOrEmpty and are kept as lines of their own.
            if (!string.IsNullOrEmpty(supplier.Address1)) { stringBuilder.AppendLine(supplier.Address1); }
            if (!string.IsNullOrEmpty(supplier.Address2)) { stringBuilder.AppendLine(supplier.Address2); }
            if (!string.IsNullOrEmpty(supplier.Address3)) { stringBuilder.AppendLine(supplier.Address3); }
            if (!string.IsNullOrEmpty(supplier.Address4)) { stringBuilder.AppendLine(supplier.Address4); }

            // AppendLine ends each line with Environment.NewLine, so the break after the last line
            // is trimmed. If all four lines are empty, the result is an empty string.
            return stringBuilder.ToString().TrimEnd('\r', '\n');
        }
    }
}
