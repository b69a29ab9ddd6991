/*
 * Turns step constraints into solver step values for production orders and builds per-lot usage
 * binaries. Step sizes come from a material constraint's StepValue or from a lot's packaging
 * weight. Each size is divided by the order's TotalWeight and multiplied by the main order's
 * NrOfBatches, so it is expressed per total rather than in weight. TotalWeight on the shared
 * ProductionOrderCanOptimize is overwritten only for the ApplyStepValue call and restored
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
	public partial class ProductionOrdersOptimizer
	{
		/// <summary>
		/// Applies the step value of constraint x only to the current columns of lots whose linked
		/// material is x's material.
		/// </summary>
		private void AddValuesToSolverMatrix_ApplySteps(Bestmix.Business.Solver.Optimizer optimizer, Bestmix.Domain.Dtos.Solver.SolverModel model, Bestmix.Domain.Dtos.Solver.SolverSubModel subModel, ProductionOrderCanOptimize mainProductionOrderCanOptimize, ProductionOrderCanOptimize productionOrderCanOptimizeCurrent, List<Bestmix.Domain.DomainObjects.Procision.Lot> lots, Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper, List<Bestmix.Domain.Dtos.Solver.SolverColumn> solverColumnsCurrent, bool relative, Bestmix.Domain.Blobs.MaterialConstraint x)
		{
			// Takes lots under used lot constraints, keeps those mapped to x's material, and then
			// takes the current solver columns with the same material.
			var lotSolverColumns = productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderLotConstraints.Where(a => a.Use)
				.Join(lots, y => y.MaterialTypedId, y => y.MaterialTypedId, (materialConstraint, lot) => lot)
				.Where(y => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId)
				.Join(solverColumnsCurrent, y => y.MaterialTypedId, y => y.MaterialConstraint.MaterialTypedId, (lot, column) => column)
				.ToList();
			// Kept so the temporary TotalWeight below can be restored after ApplyStepValue.
			var batchWeight = productionOrderCanOptimizeCurrent.TotalWeight;
			if (relative)
			{
				// In relative mode the divisor becomes formula batch weight times the main order's
				// batch count. The cast requires Product to be a Formula, and NrOfBatches must
				// have a value.
				productionOrderCanOptimizeCurrent.TotalWeight = ((Formula)productionOrderCanOptimizeCurrent.Product).BatchWeight * mainProductionOrderCanOptimize.ProductionOrder.NrOfBatches.Value;
			}
			// A null or zero total would divide by zero, so 1 is used instead and the step stays
			// in absolute units.
			if ((productionOrderCanOptimizeCurrent.TotalWeight ?? 0) == 0)
			{
				productionOrderCanOptimizeCurrent.TotalWeight = 1;
			}
			// For example, StepValue 50, TotalWeight 1000 and 4 batches give 50 / 1000 * 4 = 0.2.
			// The name passed is the material type name followed by the constraint id.
			optimizer.ApplyStepValue(model, subModel, mainProductionOrderCanOptimize, productionOrderCanOptimizeCurrent, null, solverColumnsCurrent, lotSolverColumns, x.StepValue.Value / productionOrderCanOptimizeCurrent.TotalWeight.Value * mainProductionOrderCanOptimize.ProductionOrder.NrOfBatches.Value, $"{x.MaterialTypeName}{x.Id}", "", relative);
			// Restores the caller's value, which was possibly null or zero.
			productionOrderCanOptimizeCurrent.TotalWeight = batchWeight;
		}

		private static bool IsLotInPackagings(Bestmix.Domain.DomainObjects.Procision.Lot x, HashSet<int> packagingIds)
		{
			// Lots with no packaging id are never counted as in a packaging.
			return x.LotPackagingId != null && packagingIds.Contains(x.LotPackagingId.Value);
		}

		/// <summary>
		/// Uses each lot's packaging weight as a step value on that lot's column within one
		/// production order.
		/// </summary>
		private void AddValuesToSolverMatrix_ApplyStepValueForLotsInLotPackagings(Dictionary<int, Bestmix.Domain.DomainObjects.LotPackaging> fullPackagingsById, List<Bestmix.Domain.Dtos.Solver.SolverColumn> allSolverColumns, Bestmix.Business.Solver.Optimizer optimizer, Bestmix.Domain.Dtos.Solver.SolverModel model, Bestmix.Domain.Dtos.Solver.SolverSubModel subModel, ProductionOrderCanOptimize mainProductionOrderCanOptimize, Dictionary<int, HashSet<int>> ignoreFullPackagingsByProductionOrderId, List<Bestmix.Domain.DomainObjects.Procision.Lot> lotsWithPackings, (NorrorelTypedId, List<Bestmix.Domain.Dtos.Solver.SolverColumn>) dataPerProductionOrder)
		{
			ProductionOrderCanOptimize productionOrderCanOptimize = null;
			List<Bestmix.Domain.Dtos.Solver.SolverColumn> solverColumns = null;
			var entityTypedId = dataPerProductionOrder.Item1;
			// With no entry for the order, nothing is ignored. The set is matched against lot ids.
			var ignoreFullPackagings = ignoreFullPackagingsByProductionOrderId.GetValueForKey(entityTypedId.Id) ?? new HashSet<int>();
			// This yields one pair for each column whose material matches the lot's material.
			lotsWithPackings.Where(lot => !ignoreFullPackagings.Contains(lot.Id)).Join(dataPerProductionOrder.Item2, lot => lot.MaterialTypedId, solverColumn => solverColumn.MaterialTypedId, (lot, column) => (lot, column)).ForEach(x =>
			{
				// The average packaging weight is preferred, with the packaging's Size as
				// fallback. A null or non-positive weight skips the lot. The fallback reads
				// LotPackagingId.Value, so that id must be set whenever the average is null.
				if (((x.lot.AveragePackagingWeight ?? fullPackagingsById.GetValueForKey(x.lot.LotPackagingId.Value)?.Size)) > 0)
				{
					// Resolved once, and only if at least one lot qualifies.
					if (productionOrderCanOptimize == null)
					{
						productionOrderCanOptimize = mainProductionOrderCanOptimize.GetSelfOrInclude(entityTypedId) as ProductionOrderCanOptimize;
					}
					if (solverColumns == null)
					{
						// These are the columns whose entity tree contains this production order.
						solverColumns = allSolverColumns.Where(i => i.EntityIdTree.Any(y => y.Item2 == entityTypedId)).ToList();
					}
					var totalWeight = productionOrderCanOptimize.TotalWeight;
					if ((productionOrderCanOptimize.TotalWeight ?? 0) == 0)
					{
						productionOrderCanOptimize.TotalWeight = 1;
					}

					// For example, packaging weight 25, TotalWeight 500 and 2 batches give 25 /
					// 500 * 2 = 0.1. Relative mode is always off here.
					optimizer.ApplyStepValue(model, subModel, mainProductionOrderCanOptimize, productionOrderCanOptimize, null, solverColumns, [x.column], (double)(x.lot.AveragePackagingWeight ?? fullPackagingsById.GetValueForKey(x.lot.LotPackagingId.Value)?.Size) / (double)productionOrderCanOptimize.TotalWeight * mainProductionOrderCanOptimize.ProductionOrder.NrOfBatches.Value, $"{x.lot.MaterialTypeName}{x.lot.Id}", "", false);
					productionOrderCanOptimize.TotalWeight = totalWeight;
				}
			});
		}

		private static bool IsExhaustiveLot(Bestmix.Domain.DomainObjects.Procision.Lot x, HashSet<int> exhaustiveLots)
		{
			return exhaustiveLots.Contains(x.Id);
		}

		/// <summary>
		/// For one lot's column group, builds the binary for this order, the full-use cumulative
		/// binary and the cumulative usage binary.
		/// </summary>
		private (Bestmix.Domain.DomainObjects.Procision.Lot, List<Bestmix.Domain.Dtos.Solver.SolverColumn>, Bestmix.Optimization.Solvers.SolverVariable, Bestmix.Optimization.Solvers.SolverVariable, Bestmix.Optimization.Solvers.SolverVariable) LotsUsedInProductionOrdersCumulBinaries(Bestmix.Optimization.Solvers.ISolverMatrix solverMatrix, Dictionary<(int lotId, int materialId), Bestmix.Optimization.Solvers.SolverVariable> usedInProductionOrdersBinaries, Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder, Dictionary<int, Bestmix.Domain.Blobs.MaterialConstraint> productionOrderLotConstraintsDic, double toleranceOnTotal, double totalWeightUntilNow, Dictionary<int, List<Bestmix.Optimization.Solvers.SolverVariable>> lotUsedInProductionOrdersExhaustive, Dictionary<int, List<Bestmix.Optimization.Solvers.SolverVariable>> lotUsedInProductionOrdersBinariesExhaustive, IGrouping<Bestmix.Domain.DomainObjects.Procision.Lot, Bestmix.Domain.Dtos.Solver.SolverColumn> group)
		{
			var lot = group.Key;
			var solverColumns = group.ToList();
			var binaryLotUsedInProductionOrderMaterialExhaustive = LotUsedInProductionOrderBinary(solverMatrix, usedInProductionOrdersBinaries, productionOrder, productionOrderLotConstraintsDic, lot, solverColumns, toleranceOnTotal);

			SolverVariable fullCumulLotUsed = LotFullUsedInProductionOrdersCumulBinary(solverMatrix, totalWeightUntilNow, lotUsedInProductionOrdersExhaustive, productionOrder, productionOrderLotConstraintsDic, lot, solverColumns);

			// The list is shared across calls by lot id, so binaries from earlier orders
			// accumulate. The add must happen before the cumulative binary is built so that this
			// order is included.
			List<SolverVariable> binariesByMaterialConstraint = lotUsedInProductionOrdersBinariesExhaustive.GetOrAddValueForKey(lot.Id, () => new List<SolverVariable>());
			binariesByMaterialConstraint.Add(binaryLotUsedInProductionOrderMaterialExhaustive);

			SolverVariable cumulLotUsed = LotUsedInProductionOrdersCumulBinary(solverMatrix, productionOrder, lot, binariesByMaterialConstraint, "UseCumul");

			return (lot, solverColumns, binaryLotUsedInProductionOrderMaterialExhaustive, fullCumulLotUsed, cumulLotUsed);
		}
	}
}
