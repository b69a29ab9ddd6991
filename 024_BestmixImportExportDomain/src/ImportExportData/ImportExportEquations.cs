/*
 * Bundles equations as an IImportExport payload together with optional coefficients, nutrients,
 * parameters, unit systems, lookup tables and recipe price lists. Only Equations is required:
 * Newtonsoft throws if it is missing or null, while the other lists may be absent.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportEquations : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportEquation>? Equations { get; set; }

    public List<ImportExportCoefficient>? Coefficients { get; set; }
    public List<ImportExportNutrient>? Nutrients { get; set; }
    public List<ImportExportParameter>? Parameters { get; set; }
    public List<ImportExportUnitSystem>? UnitSystems { get; set; }
    public List<ImportExportLookupTable>? LookupTables { get; set; }
    public List<ImportExportRecipePricelist>? RecipePricelists { get; set; }
}
