/*
 * Production parameter contract: a site code and a nullable availability flag.
 */
namespace Bestmix.ImportExport.Domain.DomainInterfaces;

public interface IHasImportExportProductionParameters
{
    string SiteCode { get; set; }

    bool? Availability { get; set; }
}
