/*
 * Holds the outcome of optimizing production orders: the token, the objective value, the total
 * price and the price per weight unit, each possibly null. It also holds lot prices as id/value
 * pairs, the per-order results, unavailable-material reports and infeasible constraint rows. All
 * properties are settable and start null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrdersOptimizerOptimizeResult
{
    public TokenWithParameters Token { get; set; }

    public double? ObjectiveValue { get; set; }

    public double? TotalPrice { get; set; }

    public double? TotalPricePerWeightUnit { get; set; }
    
    public List<KeyValuePair<int, double?>> LotVisualPriceOnProductByLotId { get; set; }

    public List<ProductionOrderOptimizationResult> ProductionOrderOptimizationResults { get; set; }

    public List<ProductionOrderReportUnavailableMaterialsResult> ProductionOrderReportUnavailableMaterialsResults { get; set; }
    public List<FormulaInfeasibleConstraintRow> ProductionOrderInfeasibleConstraintRows { get; set; }
}
