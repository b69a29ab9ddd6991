/*
 * Checks a formula's included sub-products for any product master that appears with more than one
 * distinct version. When it finds such masters, it records one error per master in the caller's
 * creation log. It returns true when every master has a single version, and false after the errors
 * are merged.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;

public class SubstitutionHelper
{
    public static bool ValidateProductVersions(Formula formula, EntityCreationLog entityCreationLog)
    {
        // Validate that no sub-product master has two different versions in the formula
        var productsWithDuplicateVersions = formula.IncludedSubProducts
            .GroupBy(p => p.ProductMasterId)
            .Where(g => g.Select(p => p.Version).Distinct().Count() > 1)
            .Select(g => new
            {
                ProductMasterId = g.Key,
                ProductMaster = g.First().ProductMaster,
                Versions = g.Select(p => p.Version).Distinct().ToList()
            })
            .ToList();

        // Example: if master A appears with versions 1 and 2 and master B only with version 3,
        // there is one group, for A, listing versions [1, 2].
        if (productsWithDuplicateVersions.Count > 0)
        {
            var errorList = new List<ProductVersionErrorInfo>();
            foreach (var product in productsWithDuplicateVersions)
            {
                // The explicit cast requires the master to be loaded as a ListProductMaster; any
                // other runtime type makes it throw.
                var productMaster = (ListProductMaster)product.ProductMaster;

                var sourceKeyData = new EntityCreationLoggingKeyData(
                    formula.Code, formula.Version,
                    formula.SiteId, formula.CustomerId);

                var targetKeyData = new EntityCreationLoggingKeyData(
                    productMaster.Code, null,
                    productMaster.SiteId, productMaster.CustomerId);

                var errorInfo = new ProductVersionErrorInfo(sourceKeyData, targetKeyData, product.Versions);
                errorList.Add(errorInfo);
            }

            // Errors go into a fresh log that is then merged, so the caller's log receives them
            // only through CombineCreationLogs.
            var validationLog = new EntityCreationLog();
            validationLog.ProductVersionErrors.AddRange(errorList);
            entityCreationLog.CombineCreationLogs(validationLog);

            return false;
        }

        return true;
    }
}
