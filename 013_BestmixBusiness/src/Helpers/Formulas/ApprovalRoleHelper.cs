/*
 * Builds and evaluates per-role approval records for products and derives the overall product
 * approval status. CoupleApplicableApprovalRoles runs each approval role's product filter against
 * each product, adds a Pending record for every matching role, and marks the product Pending, or
 * Approved when no role matches. ApplyStatusToProductRoleStatuses produces fresh status records
 * for a status change, DetermineStatusForProductByProductApprovalRoles folds role statuses into
 * one product status, and IdentifyPendingCommunications picks the communications whose product is
 * Pending. Each async overload first loads the referenced recipes or products into the list object
 * cache, then delegates to its synchronous twin.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;
using Bestmix.Domain.ListObjects.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public static class ApprovalRoleHelper
{
    /// <summary>
    /// Returns new records instead of changing the inputs, keeping only roles listed in
    /// allowedApprovalRoleIds whose current status differs from toStatus; e.g. role 1 Pending and
    /// role 2 Approved, both allowed, with toStatus Approved yields one record, for role 1.
    /// </summary>
    public static List<ProductApprovalRoleStatus> ApplyStatusToProductRoleStatuses(
        List<ProductApprovalRoleStatus> roleStatuses,
        BestmixApprovalStatus toStatus,
        string? modifiedBy,
        List<int> allowedApprovalRoleIds)
    {
        // Read once so every record in the batch gets the same ModifiedOn.
        var now = NorrorelDateTime.UtcNow;
        return roleStatuses
            .Where(x => allowedApprovalRoleIds.Contains(x.ApprovalRoleId))
            .Where(x => x.ApprovalStatus != toStatus)
            .Select(x => new ProductApprovalRoleStatus
            {
                ProductId = x.ProductId,
                ApprovalRoleId = x.ApprovalRoleId,
                ApprovalStatusName = toStatus.ToString(),
                ModifiedOn = now,
                ModifiedBy = modifiedBy
            })
            .ToList();
    }

    /// <summary>
    /// Only products with a RecipeId contribute ids to the recipe cache load; all products are
    /// still coupled afterwards.
    /// </summary>
    public static async Task CoupleApplicableApprovalRoles(List<Product> products, List<ApprovalRole> approvalRoles, bool queryAsEmpty, ISharedBusinessServices businessServices)
    {
        await businessServices.ListObjectCache.CacheListObjects<ListRecipe>(products.Where(x => x.RecipeId.HasValue).Select(x => x.RecipeId!.Value));
        CoupleApplicableApprovalRoles(products, approvalRoles, queryAsEmpty);
    }

    /// <summary>
    /// New Pending records are appended after any existing ApprovalRoleStatuses, and existing
    /// entries play no part in choosing the product status; a null or empty approvalRoles list
    /// leaves every product Approved.
    /// </summary>
    public static void CoupleApplicableApprovalRoles(List<Product> products, List<ApprovalRole> approvalRoles, bool queryAsEmpty)
    {
        foreach (var product in products)
        {
            var productApprovalRoleStatuses = new List<ProductApprovalRoleStatus>();
            // Guarantees a list exists so the AddRange further down never runs on null.
            product.ApprovalRoleStatuses ??= new List<ProductApprovalRoleStatus>();

            if (approvalRoles.IsNotNullOrEmpty())
            {
                foreach (var approvalRole in approvalRoles)
                {
                    // The cast requires every role's Filter to be a ProductFilter; any other
                    // filter type throws here.
                    var productFilter = (ProductFilter) approvalRole.Filter;

                    // approvalRole mag niet zijn concept zijn, want dan gaat ie over Items heen
                    if (productFilter.FilterGroup.FiltersToUse?.IsNotNullOrEmpty() == true)
                    {
                        // queryAsEmpty is passed on to the predicate builder, and the role applies
                        // only when the result's Value is true.
                        var appliesToProduct = productFilter.ToPredicate(queryAsEmpty).Invoke(product);
                        if (appliesToProduct.Value)
                        {
                            var productApprovalRoleStatus = new ProductApprovalRoleStatus
                            {
                                ProductId = product.Id,
                                ApprovalRoleId = approvalRole.Id,
                                ApprovalStatusName = BestmixApprovalStatus.Pending.Name
                                // ModifiedOn en ModifiedBy worden niet ingesteld bij het maken van een nieuw record
                            };

                            productApprovalRoleStatuses.Add(productApprovalRoleStatus);
                        }
                    }
                }
            }

            if (productApprovalRoleStatuses.IsNotNullOrEmpty())
            {
                product.ApprovalRoleStatuses.AddRange(productApprovalRoleStatuses);
                product.ApprovalStatusName = BestmixApprovalStatus.Pending.Name;
            }
            else
            {
                product.ApprovalStatusName = BestmixApprovalStatus.Approved.Name;
            }
        }
    }

    public static async Task<(List<EntityCreationLoggingKeyData> productCommunicationLoggingKeyList, List<int> productCommunicationIdList)> IdentifyPendingCommunications(List<ProductCommunication> productCommunications, ISharedBusinessServices businessServices)
    {
        var productIds = productCommunications.Select(x => x.ProductId).ToHashSet();
        await businessServices.ListObjectCache.CacheListObjects<ListProduct>(productIds);

        return IdentifyPendingCommunications(productCommunications);
    }

    /// <summary>
    /// Returns the ids of all communications whose product is Pending, plus one logging key per
    /// distinct pending product; e.g. two communications for pending product 7 and one for approved
    /// product 8 give two ids and one key.
    /// </summary>
    public static (List<EntityCreationLoggingKeyData> productCommunicationLoggingKeyList, List<int> productCommunicationIdList) IdentifyPendingCommunications(List<ProductCommunication> productCommunications)
    {
        var productModificationLoggingInfoList = new List<EntityCreationLoggingKeyData>();

        var productCommunicationFilteredList = productCommunications
            .Where(x => x.Product.ApprovalStatusName == BestmixApprovalStatus.Pending.Name)
            .ToList();

        var productCommunicationIdList = productCommunicationFilteredList
            .Select(x => x.Id)
            .ToList();

        foreach (var product in productCommunicationFilteredList
                     .Select(x => x.Product)
                     .DistinctBy(x => x.Id))
        {
            var productModificationLoggingInfo = new EntityCreationLoggingKeyData(
                product.Code,
                product.Version,
                product.SiteId,
                product.CustomerId
            );

            productModificationLoggingInfoList.Add(productModificationLoggingInfo);
        }

        return (productModificationLoggingInfoList, productCommunicationIdList);
    }

    /// <summary>
    /// Rejected anywhere wins, then all Approved, then all Pending, otherwise PartiallyApproved;
    /// [Approved, Pending] gives PartiallyApproved, and an empty input gives Approved because All
    /// is true on an empty sequence and Approved is checked before Pending.
    /// </summary>
    public static string DetermineStatusForProductByProductApprovalRoles(IEnumerable<ProductApprovalRoleStatus> productApprovalRoleStatuses)
    {
        var gotRejected = productApprovalRoleStatuses.Any(x => x.ApprovalStatusName == BestmixApprovalStatus.Rejected.Name);
        var gotApproved = productApprovalRoleStatuses.All(x => x.ApprovalStatusName == BestmixApprovalStatus.Approved.Name);
        var gotPending = productApprovalRoleStatuses.All(x => x.ApprovalStatusName == BestmixApprovalStatus.Pending.Name);

        if (gotRejected)
        {
            return BestmixApprovalStatus.Rejected.Name;
        }
        else if (gotApproved)
        {
            return BestmixApprovalStatus.Approved.Name;
        }
        else if (gotPending)
        {
            return BestmixApprovalStatus.Pending.Name;
        }
        else
        {
            return BestmixApprovalStatus.PartiallyApproved.Name;
        }
    }
}
