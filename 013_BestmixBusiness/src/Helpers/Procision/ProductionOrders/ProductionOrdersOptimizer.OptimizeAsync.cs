/*
 * Turns a solver run into per-production-order results and totals. For each order, the helper sums
 * quantity, sub-order quantities and price into locals passed by ref. Those sums are written back
 * to the order, or to its included orders, as base and display quantities. When the solve
 * succeeded, bin outloading is applied. Each order's price per weight unit and suboptimal flag are
 * recorded while absolute price and weight are accumulated. Finally the objective value, the
 * overall price and an infeasible or suboptimal message token are set from the solution status.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers.DataConverter;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Constants;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Reporting.Procision.Optimization;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Parameters;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Calculations;
using Bestmix.Business.Helpers.Common;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.ModelDefinitions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Optimization;
using Bestmix.Optimization.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
	public async Task OptimizeAsync(Optimizer optimizer, SolverModel model, ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeresult, List<(ProductionOrderCanOptimize, OverwritableCollection<PriceData>)> productionOrderCanOptimizeList, Dictionary<int, StorageBin> storageBinsById, List<IGrouping<int, Lot>> lotsByStorageBinIds, SolverSolution? solverSolution, bool absolutePrice)
	{
		// acc sums each order's absolute price and totalWeight sums their weights, which together
		// give a weight-averaged price per unit at the end.
		double acc = 0;
		double totalWeight = 0;

		// Results are replaced, not appended to, on every call.
		productionOrdersOptimizerOptimizeresult.ProductionOrderOptimizationResults = new List<ProductionOrderOptimizationResult>();

		foreach (var (productionOrderCanOptimize, priceDatas) in productionOrderCanOptimizeList)
		{
			optimizer.GetMaterialAmounts<ICanOptimize>(model, null, productionOrderCanOptimize, "", productionOrderCanOptimize, true, solverSolution, 1, ProductionOrdersOptimizer.ProductionOrderCanOptimizeForEachAction, ProductionOrdersOptimizer.ProductionOrderCanOptimizeWhereAction, false);

			double totalQuantity = 0;
			Dictionary<int, double?>? totalSubQuantities = null;

			double price = 0;

			// Prices are keyed by Id, so duplicate ids in priceDatas would make ToDictionary
			// throw.
			var prices = priceDatas.ToDictionary(p => p.Id);

			// The helper starts from factor 1.0 and returns its sums through the ref locals above.
			ProductionOrderOptimizeHelper(productionOrderCanOptimize, 1.0, false, 0, ref totalQuantity, ref totalSubQuantities, ref price, ref prices);

			if (productionOrderCanOptimize.HasTotalOnSub)
			{
				// The order's quantity and TotalWeight both become the summed sub-quantity.
				productionOrderCanOptimize.ProductionOrder.Quantity = productionOrderCanOptimize.TotalWeight = totalQuantity;
				var productEvaporationFactor = productionOrderCanOptimize.ProductionOrder.ProductEvaporationFactor ?? 1.0;
				// Ingoing quantity scales by the evaporation factor, which defaults to 1.0, so
				// 1000 with a factor of 1.05 gives 1050.
				productionOrderCanOptimize.ProductionOrder.IngoingQuantity = totalQuantity * productEvaporationFactor;
				var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, null);

				productionOrderCanOptimize.ProductionOrder.VisualQuantity = unitConverter.ConvertValueFromBaseToUnitSystem(totalQuantity);
				// The visual ingoing value reuses the already converted visual quantity times the
				// factor rather than converting again.
				productionOrderCanOptimize.ProductionOrder.VisualIngoingQuantity = productionOrderCanOptimize.ProductionOrder.VisualQuantity * productEvaporationFactor;
			}
			else if (totalSubQuantities != null)
			{
				var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, null);

				foreach (var totalSubQuantity in totalSubQuantities)
				{
					// Each sub-quantity is keyed by production order id and is written to every
					// included order with that id.
					foreach (var masterProductionOrderCanOptimize in productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Where(po => po.ProductionOrder.Id == totalSubQuantity.Key))
					{
						masterProductionOrderCanOptimize.ProductionOrder.BasalQuantity = totalSubQuantity.Value;
						masterProductionOrderCanOptimize.ProductionOrder.VisualBasalQuantity = unitConverter.ConvertValueFromBaseToUnitSystem(totalSubQuantity.Value);
					}
				}
			}

			// Outloading to bins only runs when the solver reports Solved.
			if (solverSolution?.Status == SolverStatus.Solved)
			{
				SolutionBinOutloading(productionOrderCanOptimize, storageBinsById, lotsByStorageBinIds, solverSolution);
			}

			// When the model's SubOptimal mode is None, the && stops IsSubOptimal from being
			// called and the flag is false.
			bool suboptimal = model.SubOptimal != Domain.Dtos.Solver.SubOptimal.None && optimizer.IsSubOptimal(model, solverSolution, productionOrderCanOptimize);

			// A null TotalWeight makes this per-weight price null.
			productionOrdersOptimizerOptimizeresult.ProductionOrderOptimizationResults.Add(new ProductionOrderOptimizationResult(productionOrderCanOptimize.Id, price / productionOrderCanOptimize.TotalWeight, suboptimal));
			// A null weight adds nothing to the total.
			totalWeight += productionOrderCanOptimize.TotalWeight ?? 0;
			acc += price;

			// Once the result is recorded, declaration constraint sets are cleared on the included
			// orders and on the order itself.
			productionOrderCanOptimize.Includes.Append(productionOrderCanOptimize).OfType<ProductionOrderCanOptimize>().ForEach(po => po.DeclarationConstraintSets = null);
			productionOrderCanOptimize.DeclarationConstraintSets = null;
		}

		if (solverSolution != null && solverSolution.Status == SolverStatus.Solved)
		{
			productionOrdersOptimizerOptimizeresult.ObjectiveValue = solverSolution.ObjectiveValue();
			// Weighted average over all orders: prices 200 and 600 on weights 100 and 200 give 800
			// / 300, about 2.67.
			productionOrdersOptimizerOptimizeresult.TotalPricePerWeightUnit = acc / totalWeight;
			// absolutePrice decides whether TotalPrice holds the summed price or the per-weight
			// average.
			productionOrdersOptimizerOptimizeresult.TotalPrice = absolutePrice ? acc : productionOrdersOptimizerOptimizeresult.TotalPricePerWeightUnit;
		}
		else
		{
			// Any status other than Solved leaves no total price or objective value.
			productionOrdersOptimizerOptimizeresult.TotalPrice = productionOrdersOptimizerOptimizeresult.ObjectiveValue = null;
		}

		// A missing solution counts as infeasible, and if neither check matches, Token is left as
		// it was.
		if (solverSolution == null || solverSolution.Status == SolverStatus.Infeasible)
		{
			productionOrdersOptimizerOptimizeresult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible);
		}
		else if (optimizer.IsSubOptimal(model, solverSolution))
		{
			productionOrdersOptimizerOptimizeresult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSubOptimal);
		}
	}
}
