/*
 * Identifies a material by code, customer, site and version, and adds a read-only composite Key.
 */
namespace Bestmix.ImportExport.Domain.DomainInterfaces;

public interface IHasImportExportMaterial
{
    string MaterialCode { get; set; }

    string MaterialCustomerCode { get; set; }

    string MaterialSiteCode { get; set; }

    int? MaterialVersion { get; set; }

    string Key { get; }
}
