/*
 * Computes sensitivity figures from an optimal solver solution, writes them onto the domain's
 * material constraints and restriction objects, and clears figures left on objects not reached in
 * the current pass. GetMaterialsSensitivity walks the main entity's non-slack columns, takes
 * per-variable duals and objective ranges from GetMaterialSensitivity, and then runs the
 * restriction pass over material-level constraints to add entries that only a constraint dual
 * produced. The restriction pass reads constraint duals through GetConstraintSensitivity, which
 * rescales ratio constraints by their current denominator. Hash sets record which objects were
 * written during a call, and the cleanup methods null the values on the others in the main entity
 * and its includes. IsSubOptimal separately reports whether any relaxation variable is active.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Solver;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Solver
{
	public sealed partial class Optimizer
	{

		/// <summary>
		/// Returns at most one entry per distinct material constraint that received a unit cost or
		/// a price range, plus entries for constraints that only received a restriction-level dual.
		/// </summary>
		public List<MaterialSensitivity> GetMaterialsSensitivity(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, SolverSolution solverSolution, double costFactor, bool calculateObjectiveRanges = true)
		{
			var result = new List<MaterialSensitivity>();
			var mainTypedId = mainEntity.GetTypedId();

			var materialConstraints = new HashSet<MaterialConstraint>();
			var materialConstraintWithCost = new HashSet<MaterialConstraint>();

			// Slack columns are skipped, so only real material variables contribute duals and
			// price ranges.
			foreach (var column in model.ColumnsForMainEntity(mappedDimensionId, mainTypedId)
				.Where(x => !x.IsSlack))
			{
				(var DualValue, var DualValueFrom, var DualValueTill, var FromValue, var LowerPrice, var UpperPrice) = GetMaterialSensitivity(model, solverSolution, column.SolverVariable, column.IsFixed, column.Factor, column.PriceCorrection, calculateObjectiveRanges);

				var materialConstraint = column.MaterialConstraint;

				// Only the unit cost is scaled by costFactor; CostFrom and CostTill keep the
				// quantity-based range returned for the variable.
				materialConstraint.CostUnit = DualValue * costFactor;
				materialConstraint.CostFrom = DualValueFrom;
				materialConstraint.CostTill = DualValueTill;
				materialConstraint.FromValue = FromValue;
				if (materialConstraint.CostUnit.HasValue)
					materialConstraintWithCost.Add(materialConstraint);

				materialConstraint.LowerPrice = LowerPrice;
				materialConstraint.UpperPrice = UpperPrice;
				// Add returns false when another column already mapped to the same constraint, so
				// each constraint is listed once even though its fields are assigned again.
				if (materialConstraints.Add(materialConstraint))
					if (materialConstraint.CostUnit.HasValue || materialConstraint.LowerPrice.HasValue || materialConstraint.UpperPrice.HasValue)
						result.Add(new MaterialSensitivity(column.EntityTypedId, materialConstraint));
			}

			// materialConstraintWithCost becomes the restriction pass's written-set, so a
			// swing-only constraint cannot overwrite a cost already taken from a column dual, and
			// that pass's cleanup keeps those values.
			var restrictionSensitivities = GetRestrictionSensitivity(model, mappedDimensionId, mainEntity, solverSolution, costFactor, model.WithConstraintForMainEntity(mainTypedId, mappedDimensionId).OfType<MaterialWithConstraint>(), o => o.MaterialConstraints, materialConstraintWithCost);
			if (restrictionSensitivities.Any())
			{
				// ToDictionary cannot meet a duplicate key here because the Add check above lists
				// each constraint only once.
				var dictKaartJson = result.ToDictionary(x => x.MaterialConstraint);

				foreach (var restrictionSensitivity in restrictionSensitivities)
				{
					var materialConstraint = (MaterialConstraint)restrictionSensitivity.Restriction;
					var materialSensitivity = dictKaartJson.GetValueForKey(materialConstraint);
					if (materialSensitivity == null)
						result.Add(materialSensitivity = new MaterialSensitivity(restrictionSensitivity.FormulaTypedId, materialConstraint));
				}
			}

			// Price ranges and FromValue on constraints of the main entity or its includes that no
			// column touched in this call are cleared, so figures from an earlier solve do not
			// linger.
			CleanupMaterialPriceSensititivity(mainEntity.MaterialConstraints, materialConstraints);

			foreach (var include in mainEntity.Includes)
				CleanupMaterialPriceSensititivity(include.MaterialConstraints, materialConstraints);

			return result;
		}

		/// <summary>
		/// Every output stays null unless the solution is optimal and the variable exists and is
		/// not fixed. Example: factor 2 and a variable dual of 3 give DualValue 6, with the dual
		/// range divided back by 2; a VariableLower of 120, ObjectiveFactor 100 and priceCorrection
		/// 0.2 give LowerPrice 1.0.
		/// </summary>
		public (double? DualValue, double? DualValueFrom, double? DualValueTill, double? FromValue, double? LowerPrice, double? UpperPrice) GetMaterialSensitivity(SolverModel model, SolverSolution solverSolution, SolverVariable solverVariable, bool isFixed = false, double factor = 1, double priceCorrection = 0, bool calculateObjectiveRanges = true)
		{
			double? DualValue = null;
			double? DualValueFrom = null;
			double? DualValueTill = null;
			double? FromValue = null;
			double? LowerPrice = null;
			double? UpperPrice = null;

			if (solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
			{
				if ((!isFixed) && solverVariable != null)
				{
					// A variable at zero within tolerance gets no dual, only the value from which
					// it would enter the mix; a used variable gets its dual instead.
					if (Math.Abs(solverSolution.VariableValue(solverVariable)) < _tol)
					{
						DualValue = null;
						FromValue = solverSolution.VariableFromValue(solverVariable);
					}
					else
						DualValue = solverSolution.VariableDual(solverVariable);
					if (DualValue.HasValue)
					{
						DualValue = DualValue * factor;
						// Integer models give no dual range; with price-per-reference optimisation
						// the range collapses to the variable's Minimum for a positive dual,
						// otherwise its Maximum.
						if (!model.HasInteger)
							if (model.OptimizeMinPricePerRefNutr)
								DualValueFrom = DualValueTill = (DualValue > 0 ? solverVariable.Minimum : solverVariable.Maximum) / factor;
							else
							{
								DualValueFrom = solverSolution.VariableDualFrom(solverVariable) / factor;
								DualValueTill = solverSolution.VariableDualTill(solverVariable) / factor;
							}
					}

					if (calculateObjectiveRanges)
					{
						LowerPrice = (solverSolution.VariableLower(solverVariable) / model.ObjectiveFactor) - priceCorrection;
						UpperPrice = (solverSolution.VariableUpper(solverVariable) / model.ObjectiveFactor) - priceCorrection;
					}
				}
			}

			return (DualValue, DualValueFrom, DualValueTill, FromValue, LowerPrice, UpperPrice);
		}

		/// <summary>
		/// Only constraints carrying a price range or FromValue are inspected, and those absent
		/// from the hash lose all three values.
		/// </summary>
		private void CleanupMaterialPriceSensititivity(MaterialConstraintCollection materialConstraints, HashSet<MaterialConstraint> materialConstraintsHash)
		{
			foreach (var materialConstraint in materialConstraints.Where(x => x.LowerPrice.HasValue || x.UpperPrice.HasValue || x.FromValue.HasValue))
			{
				if (!materialConstraintsHash.Contains(materialConstraint))
				{
					materialConstraint.LowerPrice = null;
					materialConstraint.UpperPrice = null;
					materialConstraint.FromValue = null;
				}
			}
		}

		#region RestrictionSensitivity

		/// <summary>
		/// Starts with an empty written-set, so every matching swing-only constraint may write, and
		/// cleanup clears any cost left on objects not reached here.
		/// </summary>
		public List<RestrictionSensitivity> GetRestrictionSensitivity<T>(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, SolverSolution solverSolution, double costFactor, IEnumerable<WithConstraint> withConstraints, Func<ICanOptimize, IEnumerable<T>> getHasRestrictionSensitivity) where T : IHasRestrictionSensitivity
		{
			var hasRestrictionSensitivityHash = new HashSet<T>();

			return GetRestrictionSensitivity<T>(model, mappedDimensionId, mainEntity, solverSolution, costFactor, withConstraints, getHasRestrictionSensitivity, hasRestrictionSensitivityHash);
		}

		private List<RestrictionSensitivity> GetRestrictionSensitivity<T>(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, SolverSolution solverSolution, double costFactor, IEnumerable<WithConstraint> withConstraints, Func<ICanOptimize, IEnumerable<T>> getHasRestrictionSensitivity, HashSet<T> hasRestrictionSensitivityHash) where T : IHasRestrictionSensitivity
		{
			var result = new List<RestrictionSensitivity>();

			if (solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
			{
				// Only constraints in the requested dimension that are not fixed and have a target
				// object to write to are considered.
				foreach (var withConstraint in withConstraints.Where(x => x.MappedDimensionId == mappedDimensionId
					&& (!x.ConstraintResponse.IsFixed)
					&& x.RestrictionSensitivity != null))
				{
					GetConstraintSensitivity(model, mappedDimensionId, mainEntity, solverSolution, withConstraint.ConstraintResponse, out var dual, out var dualFrom, out var dualTill);

					if (dual.HasValue)
					{
						dual = dual * costFactor;

						// Non-swing constraints always write their cost; a swing-only constraint
						// writes only if nothing has written that target yet, so the first one
						// wins.
						if ((!withConstraint.ConstraintResponse.IsSwingOnlyConstraint || !hasRestrictionSensitivityHash.Contains((T)withConstraint.RestrictionSensitivity)))
						{
							withConstraint.RestrictionSensitivity.CostUnit = dual;
							withConstraint.RestrictionSensitivity.CostFrom = dualFrom;
							withConstraint.RestrictionSensitivity.CostTill = dualTill;

							hasRestrictionSensitivityHash.Add((T)withConstraint.RestrictionSensitivity);

							if (dual.HasValue)
								result.Add(new RestrictionSensitivity(withConstraint.ConstraintResponse.Entity.GetTypedId(), withConstraint.RestrictionSensitivity));
						}
					}

				}
			}

			// Cleanup also runs when the solution is missing or not optimal, so all previously
			// written costs are then cleared.
			CleanupRestrictionSensititivity(mainEntity, getHasRestrictionSensitivity, hasRestrictionSensitivityHash);

			return result;
		}

		public void CleanupRestrictionSensititivity<T>(ICanOptimize mainEntity, Func<ICanOptimize, IEnumerable<T>> getHasRestrictionSensitivity, HashSet<T> hasRestrictionSensitivityHash) where T : IHasRestrictionSensitivity
		{
			CleanupRestrictionSensititivity(getHasRestrictionSensitivity(mainEntity), hasRestrictionSensitivityHash);

			foreach (var include in mainEntity.Includes)
				CleanupRestrictionSensititivity(getHasRestrictionSensitivity(include), hasRestrictionSensitivityHash);
		}

		/// <summary>
		/// A null hash means nothing is protected, so every object carrying a cost value is
		/// cleared.
		/// </summary>
		private void CleanupRestrictionSensititivity<T>(IEnumerable<T> hasRestrictionSensitivities, HashSet<T> hasRestrictionSensitivitiesHash) where T : IHasRestrictionSensitivity
		{
			if (hasRestrictionSensitivities != null)
			{
				foreach (var hasRestrictionSensitivity in hasRestrictionSensitivities.Where(x => x.CostUnit.HasValue || x.CostFrom.HasValue || x.CostTill.HasValue))
					if (hasRestrictionSensitivitiesHash == null || !hasRestrictionSensitivitiesHash.Contains(hasRestrictionSensitivity))
						hasRestrictionSensitivity.CostUnit = hasRestrictionSensitivity.CostFrom = hasRestrictionSensitivity.CostTill = null;
			}
		}

		/// <summary>
		/// Uses the dual of the first solver constraint of the response that reports one; for ratio
		/// constraints the dual is rescaled and the range is rebuilt around the bound that is
		/// binding.
		/// </summary>
		private void GetConstraintSensitivity(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, SolverSolution solverSolution, ConstraintResponse constraintResponse, out double? dual, out double? dualFrom, out double? dualTill)
		{
			var useSimplexRangs = false;
			dual = null;
			dualFrom = null;
			dualTill = null;

			if (!constraintResponse.IsFixed)
			{
				foreach (var solverConstraint in constraintResponse.Constraints)
				{
					dual = solverSolution?.ConstraintDual(solverConstraint);
					if (dual.HasValue)
					{
						// Integer models keep the dual but get no range.
						if (model.HasInteger)
							break;

						dualFrom = solverSolution.ConstraintDualFrom(solverConstraint);
						dualTill = solverSolution.ConstraintDualTill(solverConstraint);

						break;
					}
				}

				// For a ratio constraint the dual is multiplied by the current denominator: values
				// 3 and 5 with factors 1 and 1 and a basis of 0 give 8, turning a dual of 0.5 into
				// 4.
				if (dual.HasValue && constraintResponse.ResolveFactorDenominator != null && constraintResponse.ColumnsDenominator != null)
				{
					var useSameDenominator = true;
					double? sameDenominator = null;
					var denominator = 0.0;

					foreach (var column in constraintResponse.ColumnsDenominator)
					{
						var factor = constraintResponse.ResolveFactorDenominator.Invoke(column, constraintResponse.Entity, constraintResponse.DomainKeyConstraint, constraintResponse.DomainKeyDenominator, constraintResponse.CustomData);
						// Tracks whether every denominator column has the same factor; the first
						// factor seeds the comparison.
						if (useSameDenominator)
						{
							if (!sameDenominator.HasValue)
								sameDenominator = factor;
							else
								useSameDenominator = factor == sameDenominator;
						}

						if (factor != 0.0)
							denominator += solverSolution.VariableValue(column.SolverVariable) * factor;
					}

					denominator += constraintResponse.DenominatorBasisValue;

					// A zero denominator cannot scale the dual, so all three outputs are cleared.
					if (denominator != 0.0)
					{
						dual *= denominator;

						// When the main entity is percentual, the factors are uniform and the
						// denominator spans all of its columns, the range is shifted from the
						// binding bound: Minimum 10, dualFrom -16 and denominator 8 give 8.
						if (mainEntity.IsPercentual && useSameDenominator && constraintResponse.ColumnsDenominator.Count == model.ColumnsForMainEntity(mappedDimensionId, mainEntity.GetTypedId()).Count)
						{
							var use3701_30 = dual > 0 ? constraintResponse.Minimum : constraintResponse.Maximum;

							if (dualFrom.HasValue)
								dualFrom = use3701_30 + dualFrom / denominator;

							if (dualTill.HasValue)
								dualTill = use3701_30 + dualTill / denominator;
						}
						else
							useSimplexRangs = true;
					}
					else
						dualTill = dualFrom = dual = null;

				}

				// In other rescaled cases, or with price-per-reference optimisation, both range
				// ends collapse to the binding bound: Minimum for a positive dual, otherwise
				// Maximum.
				if (dual.HasValue && !model.HasInteger && (useSimplexRangs || model.OptimizeMinPricePerRefNutr))
				{
					var use3701 = dual > 0 ? constraintResponse.Minimum : constraintResponse.Maximum;
					dualTill = dualFrom = use3701;
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns true as soon as any relaxation variable with a requested relax type has a value
		/// above tolerance; a null or infeasible solution, or a model with SubOptimal None, yields
		/// false.
		/// </summary>
		public bool IsSubOptimal(SolverModel model, SolverSolution solverSolution, ICanOptimize mainEntity = null, int? mappedDimensionId = null)
		{
			if (solverSolution != null && solverSolution.Status != SolverStatus.Infeasible)
				if (model.SubOptimal != SubOptimal.None)
				{
					var mainEntityTypedId = mainEntity?.GetTypedId();
					// Without a main entity all of the model's with-constraints are scanned, but
					// the dimension filter still applies, so a null mappedDimensionId matches only
					// constraints with no dimension.
					foreach (var (withConstraint, (solverVariable, relaxType)) in (mainEntity == null ? model.WithConstraint : model.WithConstraintForMainEntity(mainEntityTypedId, mappedDimensionId))
						.Where(x => x.MappedDimensionId == mappedDimensionId && x.RestrictionSensitivity != null && x.ConstraintResponse.Relax != null)
						.SelectMany(x => x.ConstraintResponse.Relax.Select(y => (x, y)))
						.Where(x => x.y.RequestType != RelaxType.None)
						.ToList())
					{
						if (solverSolution.VariableValue(solverVariable) > _tol)
							return true;
					}
				}

			return false;
		}
	}
}
