/*
 * Identifies a floater formula by code, customer, site and version, and adds its type name and
 * concentrate flag. The version and the flag are nullable.
 */
namespace Bestmix.ImportExport.Domain.DomainInterfaces;

public interface IHasImportExportFloater
{
    string FormulaFloaterCode { get; set; }

    string FormulaFloaterCustomerCode { get; set; }

    string FormulaFloaterSiteCode { get; set; }

    int? FormulaFloaterVersion { get; set; }

    string FormulaFloaterTypeName { get; set; }

    bool? FormulaFloaterIsConcentrate { get; set; }
}
