/*
 * Carries the four export constraint DTOs for one site (consumption, market, stock and contract
 * stock) so they can be passed or returned as a single value.
 */
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

internal sealed record ExportMaterialConstraintsForSites(
    ImportExportFormulaProjectGlobalConsumptionConstraintForSite ExportConsumptionConstraint,
    ImportExportFormulaProjectGlobalMarketConstraintForSite ExportMarketConstraint,
    ImportExportFormulaProjectGlobalStockConstraintForSite ExportStockConstraint,
    ImportExportFormulaProjectGlobalContractStockConstraintForSite ExportContractStockConstraint);
