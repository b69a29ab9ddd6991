/*
 * Turns an entity's general constraints and consolidated material constraints into solver
 * restrictions. General constraints that have a restriction are first filtered by whether
 * optimization runs on the basis or the concentrate. Silo constraints become combination
 * constraints through CreateCombConstraint. All other general constraints go to
 * CreateMaterialsRestriction, with numerator and denominator column sets chosen from the
 * constraint type. Consolidated material constraints have their type and bounds rewritten in place
 * before their restriction is created, and are then restored. When a restart dictionary is
 * supplied, each created restriction is recorded in it together with the evaporation factor that
 * was used.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;

// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable HeuristicUnreachableCode
#pragma warning disable CS0162 
namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    #region Constraints 

        #region Quantity - DM Quantity - DM Percentage - Amount - Percentage (Amount Basis)
		
		/// <summary>
		/// Only runs when entity.GeneralConstraints is non-null. Nothing is returned; all results
		/// go into subModel or model through the two builder calls.
		/// </summary>
		private void CreateGeneralConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, string prefix, bool relative)
		{
			if (entity.GeneralConstraints != null)
			{
				// Passed as hasAbsoluteComposition for every non-silo constraint of this entity,
				// whatever the constraint type.
				var hasConsolidatedAmountMaterial = entity.HasAbsoluteComposition || entity.HasEvaporationTill;

				// Keeps constraints that have a min, max or limit. When optimizing on basis,
				// concentrate constraints are dropped. When optimizing on concentrate, basis
				// constraints are dropped. In any other mode both kinds are kept.
				var generalConstraintsWithRestriction = entity.GeneralConstraints.Where(x => _hasMinMaxLowerUpperLimit.HasRestriction(x)
				                                                                             && (
					                                                                                (OptimizationOn(mainEntity) != BestmixFormulaOptimizationOn.OptimizationOnBasis || !x.IsConcentrateConstraint)
					                                                                                && (OptimizationOn(mainEntity) != BestmixFormulaOptimizationOn.OptimizationOnConcentrate || !x.IsBasisConstraint)
				                                                                                )
				);

				// Non-silo constraints become ratio or quantity restrictions over solver columns.
				foreach (var constraint in generalConstraintsWithRestriction.Where(x => !x.IsSiloConstraint))
				{
					// With an empty prefix, entity Id 5, constraint Id 7 and type name X, the name
					// is "RC5GeneralX7".
					var name = $"{prefix}RC{entity.Id}General{constraint.GeneralConstraintTypeName}{constraint.Id}";

					// Defaults: the numerator covers every column, there is no denominator (an
					// absolute restriction), and the denominator nutrient factor is the inverse
					// evaporation factor.
					IEnumerable<SolverColumn> solverColumnsSpec = solverColumns;
					IEnumerable<SolverColumn> solverColumnsTotal = null;
					Func<SolverColumn, ICanOptimize, string, string, object, double> resolveGeneralConstraintItemFactor = ResolveInvEvaporationFactorLowerLevels;

					if (constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name)
					{
						// Basis types count only columns that are not concentrate.
						solverColumnsSpec = solverColumns.Where(x => x.IsConcentrate == false);
					}
					else if (constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name)
					{
						// Concentrate types count only concentrate columns. A type in neither
						// list, such as DMPercentageTotal, keeps every column in the numerator.
						solverColumnsSpec = solverColumns.Where(x => x.IsConcentrate);
					}

					if (constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name)
					{
						// For a DM percentage within one side, the denominator is the same subset,
						// so the value is a share of that side alone.
						solverColumnsTotal = solverColumnsSpec;
					}
					else if (constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name
						|| constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name)
					{
						// These types divide by the whole mix. For example, PercentageConcentrate
						// becomes concentrate columns over all columns.
						solverColumnsTotal = solverColumns;
					}

					// For an include, or a main entity with absolute composition or evaporation
					// till, amount constraints get every column as their denominator. Otherwise
					// they stay absolute.
					if (mainEntity.HasAbsoluteComposition || mainEntity.HasEvaporationTill || entity != mainEntity)
					{

						if ((constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name
						    || constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name))
						{
							solverColumnsTotal = solverColumns;
						}
					}

					if (constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name)
					{
						// Only for this type is the denominator weighted by nutrient value instead
						// of by the inverse evaporation factor.
						resolveGeneralConstraintItemFactor = ResolveNutrientValueFactor;
					}

					// Both lists are materialized here, and the denominator list stays null when
					// no denominator was chosen.
					CreateMaterialsRestriction<GeneralWithConstraint, GeneralConstraint>(subModel: subModel,
						allSolverColumnsForEntity: solverColumns,
						mainEntity: mainEntity,
						entity: entity,
						mappedDimensionId: mappedDimensionId,
						relative: relative,
						relaxType: RelaxType.None,
						hasAbsoluteComposition: hasConsolidatedAmountMaterial,
						restriction: constraint,
						swingMinimum: null,
						swingMaximum: null,
						constraintName: name,
						isSwingOnlyConstraint: false,
						numeratorColumns: solverColumnsSpec.ToList(),
						
						resolveRestrictionFactorNumerator: ResolveInvEvaporationFactorLowerLevels,
						resolveRestrictionWithNutrientFactorNumerator: ResolveNutrientValueFactor,
						denominatorColumns: solverColumnsTotal?.ToList(),
						resolveRestrictionFactorDenominator: ResolveInvEvaporationFactorLowerLevels,
						resolveRestrictionWithNutrientFactorDenominator: resolveGeneralConstraintItemFactor,
						dontRelaxByFormulaTypedId: null,
						ignoreWhenAllNumeratorMaterialsFixed: false,
						ignoreWhenAllDenominatorMaterialsFixed: false);
						
				}

				// Silo constraints restrict combinations of materials rather than column sums.
				foreach (var constraint in generalConstraintsWithRestriction.Where(x => x.IsSiloConstraint))
				{
					// A concentrate exists only when the entity is formulated as one. It is the
					// first included item marked as concentrate, otherwise null, which makes
					// concentrateTypedId null too.
					var concentrate = entity.FormulateAsConcentrate ? entity.Includes.FirstOrDefault(x => x.IsConcentrate) : null;
					var concentrateTypedId = concentrate?.GetTypedId();

					// SilosBasis takes the entity's material constraints that are in use and
					// excludes the concentrate's own material. Other silo types take the
					// concentrate's material constraints, which are null when there is no
					// concentrate.
					var materialConstraints =
						constraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosBasis.Name ? entity.MaterialConstraints.Where(x => x.Use && x.MaterialTypedId != concentrateTypedId)
						: concentrate?.MaterialConstraints;

					// Without material constraints the silo constraint creates nothing.
					if (materialConstraints != null)
					{
						// Only Id, type name and concentrate flag are passed on, as tuples.
						var matConstraints = materialConstraints.Select(x => (x.Id, x.MaterialTypeName, x.IsConcentrate)).ToList();
						// Adding 0.1 before truncating guards against float error: 2.999 becomes
						// 3.099 and then 3, while 2.5 becomes 2.6 and then 2.
						CreateCombConstraint(
							model: model,
							subModel: subModel,
							combinationMaterials: matConstraints,
							prefix: prefix,
							mappedDimensionId: mappedDimensionId,
							filterSolverColumns: FilterSolverColumnsOnGroupOnMain,
							allSolverColumnsForEntity: solverColumns,
							solverColumns: solverColumns,
							mainEntity: mainEntity,
							entity: entity,
							separateBasisComplement: true,
							minimum: constraint.Minimum == null ? null : (int)(constraint.Minimum + 0.1),
							maximum: constraint.Maximum == null ? null : (int)(constraint.Maximum + 0.1),
							name: $"RC{entity.Id}{constraint.GeneralConstraintTypeName}",
							materialName: "Main",
							ignoreWhenAllMaterialsFixed: false,
							relaxType: RelaxType.None,
							dontRelaxByFormulaTypedId: null,
							domainKeyConstraint: constraint.DomainKey,
							getConstraintDetailInfo: () => null);
					}
				}
			}
		}
		
		#endregion
		
		#region Material consolidated constraints
		
        /// <summary>
		/// Set material constraint for a specified entity with mainEntity values.
		/// </summary>
		/// <param name="subModel">Sub model</param>
		/// <param name="allSolverColumnsForEntity">All solver columns for entity</param>
		/// <param name="entity">Entity to get values for (mainEntity or include)</param>
		private void CreateConsolidatedMaterialConstraints(
			SolverSubModel subModel, 
			List<SolverColumn> allSolverColumnsForEntity,
			ICanOptimize mainEntity,
			ICanOptimize entity, 
			int? mappedDimensionId,
			string prefix,
			bool relative,
			SubOptimal subOptimal,
			Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
			ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> restartLocalConsolidatedMaterialDatas
		)
		{
			var entityTypedId = entity.GetTypedId();
			
			// Relaxation applies only when the sub-optimal mode requests removing mathematical
			// infeasibility.
			var relaxType = subOptimal.Contains(SubOptimal.RemoveMathematicalInfeasibility) ? RelaxType.RemoveMathematicalInfeasibility : RelaxType.None;
			
			// Consolidated constraints without any restriction are skipped entirely.
			foreach (var consolidatedMaterialConstraint in entity.ConsolidatedMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction))
			{
				// The numerator is the single material this constraint refers to, identified by
				// its type name and Id.
				var hashset = new HashSet<NorrorelTypedId>(new List<NorrorelTypedId>{new() {DomainTypeName = consolidatedMaterialConstraint.MaterialTypeName, Id = consolidatedMaterialConstraint.Id}});
				// The name includes "Conc" or "Basis", so the same material constrained on both
				// sides gets distinct names.
				var name = $"{prefix}RC{entity.Id}ConIng{BasisConcentrate(consolidatedMaterialConstraint.IsConcentrate)}{consolidatedMaterialConstraint.ConstraintTypeName}{consolidatedMaterialConstraint.Id}";

				// The originals are saved because the block below overwrites the constraint object
				// in place.
				var constraintTypeName = consolidatedMaterialConstraint.ConstraintTypeName;
					
				var min = consolidatedMaterialConstraint.Minimum;
				var max = consolidatedMaterialConstraint.Maximum;
				var lowerLimit = consolidatedMaterialConstraint.LowerLimit;
				var upperLimit = consolidatedMaterialConstraint.UpperLimit;
				var rootMin = consolidatedMaterialConstraint.RootMinimum;
				var rootMax = consolidatedMaterialConstraint.RootMaximum;
					
				//find EvaporationFactor
				var evaporationFactor = 1d;
				// An amount constraint on a percentual main entity without absolute composition or
				// evaporation till becomes absolute, and its bounds are scaled. For example, a
				// minimum of 10 with an evaporation factor of 0.9 becomes 9.
				if (consolidatedMaterialConstraint.IsAmountMain && entity == mainEntity && mainEntity.IsPercentual && !mainEntity.HasAbsoluteComposition && !mainEntity.HasEvaporationTill)
				{
					evaporationFactor = entity.EvaporationFactor;
					
					consolidatedMaterialConstraint.ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name;
					
					consolidatedMaterialConstraint.Minimum = consolidatedMaterialConstraint.Minimum * evaporationFactor;
					consolidatedMaterialConstraint.Maximum = consolidatedMaterialConstraint.Maximum * evaporationFactor;
					consolidatedMaterialConstraint.LowerLimit = consolidatedMaterialConstraint.LowerLimit * evaporationFactor;
					consolidatedMaterialConstraint.UpperLimit = consolidatedMaterialConstraint.UpperLimit * evaporationFactor;
					consolidatedMaterialConstraint.RootMinimum = consolidatedMaterialConstraint.RootMinimum * evaporationFactor;
					consolidatedMaterialConstraint.RootMaximum = consolidatedMaterialConstraint.RootMaximum * evaporationFactor;
				}
						
				// The key stays default and the data stays null when no restart dictionary is
				// supplied. This makes the store step at the end a no-op.
				RestartLocalConsolidatedMaterialKey restartLocalConsolidatedMaterialKey = default;
				RestartLocalConsolidatedMaterialData restartLocalConsolidatedMaterialData = null;
				if (restartLocalConsolidatedMaterialDatas != null)
				{
					restartLocalConsolidatedMaterialKey = new RestartLocalConsolidatedMaterialKey(entityTypedId, consolidatedMaterialConstraint.MaterialTypedId);
					// Records the factor actually applied, which is 1 unless the bounds were
					// scaled above.
					restartLocalConsolidatedMaterialData = new RestartLocalConsolidatedMaterialData(evaporationFactor);
				}
					
				// The full column list is given as solverColumns, while allSolverColumnsForEntity
				// is narrowed to columns on the constraint's own basis or concentrate side.
				// Absolute constraint types get no denominator factor.
				var emr = CreateMaterialsRestriction<WithConstraint, ConsolidatedMaterialConstraint>(
					subModel: subModel,
					solverColumns: allSolverColumnsForEntity,
					allSolverColumnsForEntity: allSolverColumnsForEntity.Where(x => IsConcentrate(entity, x) ==  consolidatedMaterialConstraint.IsConcentrate).ToList(),
					mainEntity: mainEntity,
					entity: entity,
					mappedDimensionId: mappedDimensionId,
					filterSolverColumns: FilterSolverColumnsOnGroup,
					relative: relative,
					relaxType: relaxType,
					dontRelaxByFormulaTypedId: dontRelaxByFormulaTypedId,
					hasAbsoluteComposition: true,
					restriction: consolidatedMaterialConstraint,
					swingMinimum: null,
					swingMaximum: null,
					constraintName: name,
					numeratorMaterials: hashset,
					resolveRestrictionFactorNumerator: ResolveConsolidatedMaterialConstraintFactorWithInvEvaporationFactorLowerLevels,
					resolveRestrictionWithNutrientFactorNumerator: ResolveConsolidatedMaterialConstraintWithNutrientFactor,
					resolveRestrictionFactorDenominator: consolidatedMaterialConstraint.ConstraintType.IsAbsoluteConstraint() ? null : ResolveInvEvaporationFactorLowerLevels,
					isSwingOnlyConstraint: false);
				
				// Restore values after creation of restriction
				consolidatedMaterialConstraint.ConstraintTypeName = constraintTypeName;

				// The restore runs after the restriction is built. Without it, the scaled bounds
				// and the rewritten type would stay on the entity and affect later runs.
				consolidatedMaterialConstraint.Minimum = min;
				consolidatedMaterialConstraint.Maximum = max;
				consolidatedMaterialConstraint.LowerLimit = lowerLimit;
				consolidatedMaterialConstraint.UpperLimit = upperLimit;
				consolidatedMaterialConstraint.RootMinimum = rootMin;
				consolidatedMaterialConstraint.RootMaximum = rootMax;
				
				// Stored only when a restriction was created. TryAdd keeps the first entry if the
				// same entity and material key is seen again.
				if (emr != null && restartLocalConsolidatedMaterialData != null)
				{
					restartLocalConsolidatedMaterialData.ConstraintResponse = emr;
					restartLocalConsolidatedMaterialDatas.TryAdd(restartLocalConsolidatedMaterialKey, restartLocalConsolidatedMaterialData);
				}
            }
		}
		
		#endregion
		
		/// <summary>
		/// Supplies the side tag used in consolidated constraint names.
		/// </summary>
		private string BasisConcentrate(bool isConcentrate) => isConcentrate ? "Conc" : "Basis";
        #endregion
}
#pragma warning restore CS0162
