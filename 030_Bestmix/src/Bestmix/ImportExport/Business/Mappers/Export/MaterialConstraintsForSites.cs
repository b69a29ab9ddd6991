/*
 * Groups the six domain material constraints for one site, holding stock and contract stock both
 * for the site itself and for the global site.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.ImportExport.Business.Mappers.Export;

internal sealed record MaterialConstraintsForSites(
    FormulaProjectMaterialConstraint ConsumptionConstraintForSite,
    FormulaProjectMaterialMarketConstraint MarketConstraintForSite,
    FormulaProjectMaterialStockConstraint StockConstraintForSite,
    FormulaProjectMaterialStockConstraint StockConstraintForGlobalSite,
    FormulaProjectMaterialStockConstraint ContractStockConstraintForSite,
    FormulaProjectMaterialStockConstraint ContractStockConstraintForGlobalSite);
