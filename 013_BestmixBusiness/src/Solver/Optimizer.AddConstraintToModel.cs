/*
 * Builds solver constraints for bounded metric rules and records them on a solver sub-model. The
 * main overload turns either a bound on a weighted sum of numerator columns, or a bound on a
 * numerator/denominator ratio, into linear constraints. It can also add relaxation variables,
 * which are switched on or off per entity through an exclusion map. Each call fills a
 * ConstraintResponse with the bounds, the denominator data, the created constraints and the relax
 * variables, and may append a WithConstraint entry of type T to the sub-model. The two other
 * overloads either omit the denominator or take a prebuilt term, and the declaration helpers fit
 * the column-factor delegate those overloads use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Solver
{
	/// <summary>
	/// Metric properties optimization entry point and execution controller.
	/// </summary>
	public sealed partial class Optimizer
	{
		/// <summary>
		/// Resolves the non-rehydrated participation factor for concentration declarations.
		/// The result is the sum of non-rehydrated participations multiplied by the inverse
		/// of the evaporation factor.
		/// </summary>
		private double ResolveDenominatorDeclarationNonRehydratedFactorRelative(SolverColumn column, ICanOptimize entity,
			string domainKeyRow, string domainKeyColumn, object customData, bool includeWater)
		{
			// Slack columns skip the calculation below and contribute 0.
			var factor = 0d;
			if (!column.IsSlack)
			{
				// customData must be a List<DeclarationConstraint>. Only top-level declarations
				// count, and water declarations count only when includeWater is set.
				// DefaultIfEmpty makes the sum 0 when nothing matches; for example, participations
				// of 0.3 and 0.2 for the column's DeclarationKey sum to 0.5.
				factor += ((List<DeclarationConstraint>)customData).Where(x => x.TopLevel && (includeWater || !x.Water)).Select(x => x.MaterialsParticipationNonRehydrated.GetValueForKey(column.DeclarationKey)).DefaultIfEmpty().Sum();

				// Here we need to multiply with the evaporation factor but this time the inverted value
				if (factor != 0d)
				{
					// Reached only for a non-zero sum, so the inverse evaporation factor is
					// resolved only for contributing columns; for example, 0.5 times an inverse
					// factor of 1.25 gives 0.625.
					factor *= ResolveInvEvaporationFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
				}
			}

			return factor;
		}

		/// <summary>
		/// Fixes includeWater to false, so with customData optional the method fits the
		/// five-argument column-factor delegate that AddConstraintToModel expects.
		/// </summary>
		private double ResolveDenominatorDeclarationNonRehydratedFactorWithoutWaterRelative(SolverColumn column,
			ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object customData = null)
		{
			return ResolveDenominatorDeclarationNonRehydratedFactorRelative(column, entity, domainKeyRow,
				domainKeyColumn, customData, false);
		}

		/// <summary>
		/// Numerator-only form: it passes no denominator key, columns, resolver, basis values or
		/// custom data and disables evaporation slack, so the main overload takes the plain range
		/// branch.
		/// </summary>
		private ConstraintResponse AddConstraintToModel<T>(SolverSubModel subModel, ICanOptimize mainEntity,
			int? mappedDimensionId, string constraintName, bool isFixed, double? minimum, double? maximum,
			double factorNumerator, double factorDenominator, bool scale, RelaxType relaxType,
			Dictionary<NorrorelTypedId,
				HashSet<(RelaxType relaxType, string domainKeyConstraint)>>
				dontRelaxByFormulaTypedId, Func<string> getConstraintDetailInfo,
			ICanOptimize entity, string domainKeyConstraint, string domainKeyNumerator,
			IEnumerable<SolverColumn> columnsNumerator, Func<SolverColumn, ICanOptimize, string, string, object, double>
				resolveFactorNumerator, IHasRestrictionSensitivity restrictionSensitivity = null,
			bool ignoreWhenAllNumeratorMaterialsFixed = false, bool ignoreWhenAllDenominatorMaterialsFixed = false)
			where T : WithConstraint, new()
		{
			return AddConstraintToModel<T>(subModel, mainEntity, mappedDimensionId, constraintName, isFixed, minimum,
				maximum, factorNumerator, factorDenominator, scale, relaxType, dontRelaxByFormulaTypedId,
				getConstraintDetailInfo, entity, domainKeyConstraint, domainKeyNumerator, columnsNumerator,
				resolveFactorNumerator, null, null, null, false, restrictionSensitivity, null, null,
				ignoreWhenAllNumeratorMaterialsFixed, ignoreWhenAllDenominatorMaterialsFixed);
		}

		/// <summary>
		/// Returns the response even when no constraint is created, for example when both bounds
		/// are null or the ignore flags cleared them. Both column sequences are materialized once
		/// because they are enumerated several times below.
		/// </summary>
		private ConstraintResponse AddConstraintToModel<T>(SolverSubModel subModel, ICanOptimize mainEntity,
			int? mappedDimensionId, string constraintName, bool isFixed, double? minimum, double? maximum,
			double factorNumerator, double factorDenominator, bool scale, RelaxType relaxType,
			Dictionary<NorrorelTypedId,
				HashSet<(RelaxType relaxType, string domainKeyConstraint)>>
				dontRelaxByFormulaTypedId, Func<string> getConstraintDetailInfo,
			ICanOptimize entity, string domainKeyConstraint, string domainKeyNumerator,
			IEnumerable<SolverColumn> columnsNumerator, Func<SolverColumn, ICanOptimize, string, string, object, double>
				resolveFactorNumerator, string domainKeyDenominator, IEnumerable<SolverColumn> columnsDenominator,
			Func<SolverColumn, ICanOptimize, string, string, object, double> resolveFactorDenominator,
			bool includeEvapSlack, IHasRestrictionSensitivity restrictionSensitivity, double? numeratorBasisValue = null,
			double? denominatorBasisValue = null, bool ignoreWhenAllNumeratorMaterialsFixed = false,
			bool ignoreWhenAllDenominatorMaterialsFixed = false, object customData = null)
			where T : WithConstraint, new()
		{
			var columns = columnsNumerator?.ToList();
			var columns1 = columnsDenominator?.ToList();
			var constraintResponse = new ConstraintResponse
			{
				Minimum = minimum,
				Maximum = maximum,
				Entity = entity,
				DomainKeyConstraint = domainKeyConstraint,
				DomainKeyDenominator = domainKeyDenominator,
				CustomData = customData,
				ColumnsDenominator = columns1,
				ResolveFactorDenominator = resolveFactorDenominator,
				DenominatorBasisValue = denominatorBasisValue ?? 0,
				Constraints = new List<SolverConstraint>(),
				IsFixed = isFixed
			};

			Action<SolverConstraint> addConstraint = solverConstraint =>
			{
				// Null results from AddConstraint are not recorded in the response.
				if (solverConstraint != null)
				{
					constraintResponse.Constraints.Add(solverConstraint);
				}
			};

			if ((minimum.HasValue || maximum.HasValue) &&
				(ignoreWhenAllNumeratorMaterialsFixed || ignoreWhenAllDenominatorMaterialsFixed))
			{
				// The numerator ignore flag is kept only if at least one numerator column's entity
				// is fixed for mainEntity.
				if (ignoreWhenAllNumeratorMaterialsFixed)
					ignoreWhenAllNumeratorMaterialsFixed = columns.Any(x => IsFixed(mainEntity, x.EntityTypedId));

				if (ignoreWhenAllDenominatorMaterialsFixed && !ignoreWhenAllNumeratorMaterialsFixed)
				{
					// The denominator check never disables a rule by itself; it only adds a
					// further condition on top of a passing numerator check.
					ignoreWhenAllDenominatorMaterialsFixed = false;
				}

				// Only columns with a non-zero numerator factor are checked; if none is non-zero,
				// All is true and the numerator counts as fully fixed. When the denominator flag
				// is set and denominator columns exist, their non-zero columns must also all be
				// fixed before both bounds are cleared.
				if (ignoreWhenAllNumeratorMaterialsFixed &&
					columns.Where(column => resolveFactorNumerator(column, entity, domainKeyConstraint,
							domainKeyNumerator, customData) != 0d)
						.All(x => IsFixed(mainEntity, x.EntityTypedId)))
				{
					//We want all denominators to be fixed
					if (ignoreWhenAllDenominatorMaterialsFixed && columns1 != null)
					{
						//In case the denominators are fixed and the numerator too (+ ignore flag), then there won't be any optimization for this rule, disable it
						if (columns1.Where(column =>
								resolveFactorDenominator(column, entity, domainKeyConstraint,
									domainKeyDenominator, customData) != 0d).All(x => IsFixed(mainEntity, x.EntityTypedId)))
						{
							minimum = null;
							maximum = null;
						}
					}
					else
					{
						// Without the denominator condition, a fully fixed numerator alone
						// disables the rule.
						minimum = null;
						maximum = null;
					}
				}
			}

			if (minimum != null || maximum != null)
			{
				// The numerator term weights each column's resolved factor by factorNumerator and
				// is reused for every constraint built below.
				var term = CreateLinearTerm(subModel, entity, domainKeyConstraint, domainKeyNumerator, columns,
					factorNumerator, customData, resolveFactorNumerator);

				// With no denominator resolver or columns, the rule becomes a single range
				// constraint on the numerator term.
				if (resolveFactorDenominator == null || columns1 == null)
				{
					// The relax term is added before the constraint is built, so the relaxation
					// becomes part of the constrained expression. Relax decides whether its
					// variables are active.
					if (relaxType != default)
					{
						SolverTerm.Add(ref term,
							CreateRelaxTerm(subModel, term, minimum, maximum, constraintName, constraintResponse,
								relaxType, Relax(dontRelaxByFormulaTypedId, entity, relaxType, domainKeyConstraint)));
					}

					addConstraint(AddConstraint(subModel, constraintName, minimum <= term <= maximum, true, scale));
				}
				else
				{
					if (!includeEvapSlack)
					{
						// Evaporation slack columns leave the denominator unless includeEvapSlack
						// is set, which also changes the basisDelta average below.
						columns1 = columns1.Where(x => !x.IsSlack).ToList();
					}

					double basisDelta;
					if (relaxType != default && columns1.Any())
					{
						// basisDelta is the mean denominator factor and scales the relax bounds
						// into the units of the linearized constraint. For example, factors 2 and
						// 4 give 3, so a minimum of 0.1 gives a relax lower bound of 0.3.
						basisDelta = 0;
						foreach (var denominatorLinear in columns1)
						{
							basisDelta +=
								resolveFactorDenominator(denominatorLinear, entity, domainKeyConstraint,
									domainKeyDenominator, customData);
						}

						basisDelta /= columns1.Count();
					}
					else
					{
						basisDelta = 0;
					}

					// A mean within _tol of zero, or the no-relax or empty-denominator case, falls
					// back to 1, leaving the relax bounds at the raw minimum and maximum.
					if (Math.Abs(basisDelta) < _tol)
					{
						basisDelta = 1;
					}

					// Transform the minimum/maximum expression into a single linear term:
					//    target = ∑Numerator(x)
					//    weight = ∑Denominator(y)
					//    Result= target / weight - 100% ?> Minimum ?< maximum
					//    =>
					//    -weight * Minimum >? target - weight
					//    weight * Maximum <? target - weight
					//    => weight * (Minimum or Maximum) <? target - Numerator
					var denominatorTerm = CreateLinearTerm(subModel, entity,
						domainKeyConstraint, domainKeyDenominator, columns1, factorDenominator, customData,
						resolveFactorDenominator);
					// Right-hand sides are shifted by the basis values. For example, minimum 0.2,
					// factorDenominator 1, denominatorBasisValue 100, factorNumerator 1 and
					// numeratorBasisValue 10 give 0.2*100 - 10 = 10, so numerator -
					// 0.2*denominator >= 10. Missing basis values count as 0.
					var minimumTransformed = minimum == null
						? 0
						: factorDenominator * minimum.Value * denominatorBasisValue.GetValueOrDefault() -
						  factorNumerator * numeratorBasisValue.GetValueOrDefault();
					var maximumTransformed = maximum == null
						? 0
						: factorDenominator * maximum.Value * denominatorBasisValue.GetValueOrDefault() -
						  factorNumerator * numeratorBasisValue.GetValueOrDefault();

					// Equal bounds can only mean both are set here, and they give one two-sided
					// constraint under the plain name. Otherwise each bound gets its own one-sided
					// constraint, with the suffix Min or Max.
					if (minimum == maximum)
					{
						var term1 = term - minimum * denominatorTerm;
						if (relaxType != default)
						{
							SolverTerm.Add(ref term1,
								CreateRelaxTerm(subModel, term1, minimum * basisDelta,
									maximum * basisDelta, constraintName, constraintResponse, relaxType,
									Relax(dontRelaxByFormulaTypedId, entity, relaxType, domainKeyConstraint)));
						}

						addConstraint(AddConstraint(subModel, constraintName,
							minimumTransformed <= term1 <= maximumTransformed, true, scale));
					}
					else
					{
						if (minimum != null)
						{
							// Lower side: numerator minus minimum times denominator must reach the
							// transformed minimum, and the relax term receives only a lower bound.
							var term1 = term - minimum * denominatorTerm;
							if (relaxType != RelaxType.None)
							{
								SolverTerm.Add(ref term1,
									CreateRelaxTerm(subModel, term1, minimum * basisDelta, null,
										constraintName,
										constraintResponse, relaxType,
										Relax(dontRelaxByFormulaTypedId, entity, relaxType, domainKeyConstraint)));
							}

							var constraintName1 = constraintName + "Min";
							addConstraint(AddConstraint(subModel, constraintName1,
								minimumTransformed <= term1, true, scale));
						}

						if (maximum != null)
						{
							// Upper side, mirroring the lower one with maximum and an upper relax
							// bound only.
							var term1 = term - maximum * denominatorTerm;
							if (relaxType != RelaxType.None)
							{
								SolverTerm.Add(ref term1,
									CreateRelaxTerm(subModel, term1, null, maximum * basisDelta,
										constraintName,
										constraintResponse, relaxType,
										Relax(dontRelaxByFormulaTypedId, entity, relaxType, domainKeyConstraint)));
							}

							var constraintName1 = constraintName + "Max";
							addConstraint(AddConstraint(subModel, constraintName1, term1 <= maximumTransformed,
								true, scale));
						}
					}
				}
			}

			if (restrictionSensitivity != null &&
				constraintResponse.Constraints.Any() == true ||
				constraintResponse.Relax?.Any() == true)
			{
				// An entry is added when a sensitivity is given and constraints exist, or whenever
				// relax variables were created, because && binds tighter than ||. The detail-info
				// callback runs only for relax types that RelaxIsSubOptimal accepts.
				subModel.WithConstraint.Add(new T
				{
					MainEntityTypedId = mainEntity.GetTypedId(),
					MappedDimensionId = mappedDimensionId,
					ConstraintResponse = constraintResponse,
					RestrictionSensitivity = restrictionSensitivity,
					ConstraintDetailInfo = RelaxIsSubOptimal(relaxType) ? getConstraintDetailInfo() : null
				});
			}

			return constraintResponse;
		}

		/// <summary>
		/// Wraps a caller-built term. Relaxation uses relaxMinimum and relaxMaximum, separate from
		/// the hard bounds. The method adds exactly one constraint with scaling on and passes
		/// transformForObjectiveDenominator to AddConstraint. The response carries no denominator
		/// data, and IsFixed is false.
		/// </summary>
		private ConstraintResponse AddConstraintToModel<T>(SolverSubModel subModel, ICanOptimize mainEntity,
			ICanOptimize entity, int? mappedDimensionId, string constraintName, double? minimum, double? maximum,
			double? relaxMinimum, double? relaxMaximum,
			RelaxType relaxType, Dictionary<NorrorelTypedId,
				HashSet<(RelaxType relaxType, string domainKeyConstraint)>>
				dontRelaxByFormulaTypedId, Func<string> getConstraintDetailInfo, string domainKeyConstraint,
			SolverTerm term,
			IHasRestrictionSensitivity restrictionSensitivity = null, object customData = null,
			bool transformForObjectiveDenominator = true)
			where T : WithConstraint, new()
		{
			var constraintResponse = new ConstraintResponse
			{
				Minimum = minimum,
				Maximum = maximum,
				Entity = entity,
				DomainKeyConstraint = domainKeyConstraint,
				DomainKeyDenominator = null,
				CustomData = customData,
				ColumnsDenominator = null,
				ResolveFactorDenominator = null,
				DenominatorBasisValue = 0,
				Constraints = new List<SolverConstraint>(),
				IsFixed = false
			};

			#region Relax

			if (relaxType != RelaxType.None)
			{
				// Relaxation is attached to the term before the constraint is created from it.
				SolverTerm.Add(ref term,
					CreateRelaxTerm(subModel, term, relaxMinimum, relaxMaximum, constraintName,
						constraintResponse,
						relaxType, Relax(dontRelaxByFormulaTypedId, entity, relaxType, domainKeyConstraint)));
			}

			#endregion

			SolverConstraint constraint =
				AddConstraint(subModel, constraintName, minimum <= term <= maximum, transformForObjectiveDenominator, true);
			constraintResponse.Constraints.Add(constraint);

			if (restrictionSensitivity != null &&
				constraintResponse.Constraints.Any() == true ||
				constraintResponse.Relax?.Any() == true)
			{
				// The same registration rule as the main overload applies here.
				subModel.WithConstraint.Add(new T
				{
					MainEntityTypedId = mainEntity.GetTypedId(),
					MappedDimensionId = mappedDimensionId,
					ConstraintResponse = constraintResponse,
					RestrictionSensitivity = restrictionSensitivity,
					ConstraintDetailInfo = RelaxIsSubOptimal(relaxType) ? getConstraintDetailInfo() : null
				});
			}

			return constraintResponse;
		}

		private bool Relax(Dictionary<NorrorelTypedId, HashSet<(RelaxType relaxType, string domainKeyConstraint)>>
				dontRelaxByFormulaTypedId,
			ICanOptimize entity, RelaxType relaxType, string domainKeyConstraint)
		{
			// Returns true, meaning relaxation is active, when no exclusion map is given or the
			// entity's set lacks this relax type and constraint key pair. An entity missing from
			// the map counts as active.
			return
				dontRelaxByFormulaTypedId.IsNullOrEmpty() ||
				dontRelaxByFormulaTypedId.GetValueOrDefault(entity.GetTypedId())
					?.Contains((relaxType, domainKeyConstraint)) != true;
		}

		private SolverTerm CreateRelaxTerm(SolverSubModel subModel, SolverTerm constraintTerm, double? minimum,
			double? maximum, string constraintName, ConstraintResponse constraintResponse, RelaxType relaxType,
			bool active)
		{
			// Collects whatever relax variables the inner overload creates for this constraint.
			var relax = new List<SolverVariable>();
			var term = CreateRelaxTerm(subModel, constraintTerm, minimum, maximum, true,
				constraintName, 0, relax, active);
			// The response's Relax list is created only when first needed, and each new variable
			// is paired with its relax type.
			if (relax.Any())
			{
				constraintResponse.Relax ??= new List<(Bestmix.Optimization.Solvers.SolverVariable, RelaxType)>();
				constraintResponse.Relax.AddRange(relax.Select(x => (x, relaxType)));
			}

			return term;
		}
	}
}
