/*
 * Adds material constraints for one entity to a solver sub-model as part of the partial Optimizer
 * class. It first decides whether the entity is fixed and, from the entity's non-slack solver
 * columns, which constraints already act as lower or equality bounds. It then pairs each usable
 * material constraint with any matching main-entity override. Each pair is passed to
 * CreateMaterialConstraint once, twice or not at all, depending on that bound type. Afterwards it
 * adds Amount constraints for materials that also carry swing constraints.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.ExessApiClient;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Exceptions;
using Bestmix.Optimization;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        private void CreateMaterialConstraints(SolverSubModel subModel
            , List<SolverColumn> allSolverColumnsForEntity
            , List<SolverColumn> solverColumns
            , ICanOptimize mainEntity
            , string parentEntityIds
            , ICanOptimize entity
            , int? mappedDimensionId
            , Dictionary<NorrorelTypedId, SwingMaterialConstraint> swingMaterialConstraintsByMaterialTypedId
            , string prefix
            , string postfix
            , bool isConcentrate
            , bool relative
            , SubOptimal subOptimal
            , Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId
            , bool isBlocked
            , bool hasEvaporationTill
            , bool hasEvaporationTillSub
            , Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic
            , ConcurrentDictionary<RestartLocalMaterialKey,RestartLocalMaterialData> restartLocalMaterialDatas=null
            , ConcurrentDictionary<RestartLocalMaterialKey,RestartLocalSwingData> restartLocalMaterialSwingDatas=null
            , int fixedCompositionScaleFactor = 1)
        {
            var isMain = entity == mainEntity;
            var entityTypedId = entity.GetTypedId();
            // A concentrate is treated as its own main entity, so its columns are matched against
            // its own typed id rather than the main entity's.
            var mainEntityTypedId = entity.IsConcentrate ? entityTypedId : mainEntity.GetTypedId();
            // Builds a path key by appending this entity to its ancestors, for example "A|B"
            // becomes "A|B|" followed by the entity's typed id.
            var id = parentEntityIds + '|' + entityTypedId;

            var fixRelationToMainEntity = (entity.HasAbsoluteComposition || entity.HasEvaporationTill) && mainEntity.IsMain(entity);
            
            var isFixed = this.IsFixed(OptimizationOn(mainEntity), isConcentrate, mainEntity, entity, isBlocked);
            // Maps each material constraint to the bound its column already expresses. For columns
            // of a non-main entity that have no main constraint but do have phytase columns, the
            // bound is forced to LB when the entity is free and to EQ when it is fixed.
            var columnsConstraints = allSolverColumnsForEntity
                .Where(x=>!x.IsSlack  
                          && (x.ConstraintAsBound != SolverColumn.eConstraintAsBound.Na
                              || (x.EntityTypedId != mainEntityTypedId
                                  && x.MainMaterialConstraint == null
                                  && x.PhytaseColumns != null)))
                .Select(x => (x.MaterialConstraint, x.EntityTypedId == mainEntityTypedId || x.MainMaterialConstraint != null || x.PhytaseColumns==null ? x.ConstraintAsBound : !isFixed ? SolverColumn.eConstraintAsBound.LB : SolverColumn.eConstraintAsBound.EQ ))
                .Distinct()
                .ToDictionary(x => x.MaterialConstraint, x => x.Item2);

            // Fixed entities ignore main-entity overrides, so the left join below finds nothing to
            // replace their own constraints.
            var mainMaterialConstraints = isFixed
                ? new MainMaterialConstraintCollection()
                : mainEntity.MainMaterialConstraints;
            // Left-joins the entity's constraints to the main constraints by domain key.
            // Constraint is the matching main constraint when one exists, otherwise the material
            // constraint itself. Fixed entities keep every constraint, while others keep only
            // those marked Use and AvailableForOptimizer.
            var constraintList = entity.MaterialConstraints
                .Where(x => isFixed || x is{Use:true, AvailableForOptimizer: true})
                .GroupJoin(mainMaterialConstraints, materialConstraint => new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, entity.GetTypedId().DomainTypeName, entity.Id).DomainKey, mainConstraint => mainConstraint.DomainKey, (materialConstraint, leftJoined) => new { materialConstraint, leftJoined })
                .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, mainConstraint) => new { a, mainConstraint })
                .Select(a => new { a, constraint = (IHasMaterialConstraint)a.mainConstraint ?? a.a.materialConstraint })
                .Select(a => new { MaterialConstraint = a.a.a.materialConstraint, Constraint = a.constraint })
                .ToList();
            

            {
                foreach (var x in constraintList)
                {
                    // The bound type chooses which of the two CreateMaterialConstraint calls below
                    // run, so a single constraint may produce zero, one or two calls.
                    var constraintType = columnsConstraints.GetValueForKey(x.MaterialConstraint);
                    if (constraintType != SolverColumn.eConstraintAsBound.LB)
                    {
                        // For a fixed entity this call runs only when an override replaced the
                        // entity's own constraint.
                        if(!isFixed || x.Constraint != x.MaterialConstraint)
                        {
                            this.CreateMaterialConstraint(subModel, allSolverColumnsForEntity, solverColumns, mainEntity, entity, mappedDimensionId
                                , prefix, postfix, relative, subOptimal, dontRelaxByFormulaTypedId, isMain, id, fixRelationToMainEntity, x.MaterialConstraint
                                , swingMaterialConstraintsByMaterialTypedId
                                , x.Constraint , false, fixedCompositionScaleFactor, hasEvaporationTill,hasEvaporationTillSub, false, slackMaterialConstraintsDic
                                , restartLocalMaterialDatas, restartLocalMaterialSwingDatas);
                        }
                    }

                    // Fixed entities get a second call with SubOptimal.Na and the flag set to
                    // true. This call omits the restart dictionaries.
                    if (constraintType != SolverColumn.eConstraintAsBound.EQ)
                    {
                        if(isFixed)
                        {
                            this.CreateMaterialConstraint(subModel, allSolverColumnsForEntity, solverColumns, mainEntity, entity, mappedDimensionId
                                , prefix, postfix, relative, SubOptimal.Na, dontRelaxByFormulaTypedId, isMain, id, fixRelationToMainEntity, x.MaterialConstraint
                                , swingMaterialConstraintsByMaterialTypedId
                                , x.Constraint, true, fixedCompositionScaleFactor, hasEvaporationTill, hasEvaporationTillSub, false, slackMaterialConstraintsDic);
                        }
                    }

                }
            }

            //Swing constraints for materials matching the composite constraints
            if (swingMaterialConstraintsByMaterialTypedId != null
                && !isFixed)
            {
                // Iterates a copy of the keys, so the loop does not enumerate the dictionary
                // itself while CreateMaterialConstraint, which receives that dictionary, runs.
                foreach (var materialTypedId in swingMaterialConstraintsByMaterialTypedId.Keys.ToList())
                {
                    // Only materials that appear among this entity's usable constraints get a
                    // swing constraint. Any other key in the dictionary is skipped.
                    var compositeConstraint = constraintList.FirstOrDefault(x =>
                        x.MaterialConstraint.MaterialTypedId == materialTypedId)?.MaterialConstraint;
                    if (compositeConstraint != null) 
                    {
                        // Builds a fresh Amount-typed constraint for the swing material, marked
                        // Use and taking its concentrate setting from the matching constraint.
                        var swingConstraint = new MaterialConstraint(materialTypedId, compositeConstraint.IsConcentrate)
                        {
                            Use = true
                            , ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name
                        };
                        // The matching constraint is passed as the material constraint and the new
                        // Amount constraint as the constraint. The final flag is true, unlike in
                        // the calls made in the loop above.
                        this.CreateMaterialConstraint(subModel, allSolverColumnsForEntity, solverColumns, mainEntity, entity, mappedDimensionId
                            , prefix, postfix, relative, subOptimal, dontRelaxByFormulaTypedId, isMain, id, fixRelationToMainEntity, compositeConstraint,
                            swingMaterialConstraintsByMaterialTypedId,
                             swingConstraint,
                            false,fixedCompositionScaleFactor, hasEvaporationTill, hasEvaporationTillSub, true, slackMaterialConstraintsDic);
                    }
                }
            }
        }
    }
}
