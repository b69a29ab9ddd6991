/*
 * Narrows a sequence of product masters to those allowed by an object's product selection type.
 * "AllProducts" passes the sequence through, "PerFolder" keeps only products in a selected folder,
 * and any other type name throws.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ProductSelectionsHelper
{
    public static IEnumerable<ListProductMaster> FilterProductMastersAllowedByProductSelections(IHasProductSelections hasProductSelections,
        IEnumerable<ListProductMaster> productMasters)
    {
        IEnumerable<ListProductMaster> result;
        switch (hasProductSelections.ProductSelectionTypeName)
        {
            case "AllProducts": // show all products
                result = productMasters;
                break;
            case "PerFolder": // show only the selected folders
                // The selected folder ids go into a set, so each product's folder check is a hash
                // lookup; duplicate selections of one folder collapse into one entry.
                HashSet<int> allowedFolderIds = new HashSet<int>(hasProductSelections.ProductMasterFolderSelections.Count);
                allowedFolderIds.UnionWith(
                    hasProductSelections.ProductMasterFolderSelections.Select(x => x.FolderId));

                // Where is deferred, so the filter runs only when the caller enumerates the
                // result. The allowed ids were already copied into the set, so later changes to
                // the selections do not affect it.
                result = productMasters.Where(x => allowedFolderIds.Contains(x.FolderId));

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(hasProductSelections), $"Unknown product selection type '{hasProductSelections.ProductSelectionTypeName}'");
        }

        return result;
    }
}
