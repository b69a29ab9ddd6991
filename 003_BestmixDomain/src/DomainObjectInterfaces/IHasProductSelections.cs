/*
 * Stores the product selection type as a name and derives the typed value from it on each read,
 * next to the selected product master folders.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProductSelections
    {
        string ProductSelectionTypeName { get; set; }
        BestmixProductSelectionType ProductSelectionType => BestmixProductSelectionType.GetByName(ProductSelectionTypeName);

        ProductMasterFolderSelectionValueCollection ProductMasterFolderSelections { get; }
    }
}
