/*
 * Builds solver rows for one material constraint of an entity and adds them to a sub-model, and
 * computes a big-M value for percentual formulations. CreateMaterialConstraint first settles the
 * lower and upper limit. For a fixed composition it derives one ratio from the entity's current
 * amounts; otherwise it takes the configured limits and, for Amount constraints, combines them
 * with a matching swing constraint, which it then removes from the caller's dictionary. It then
 * picks, by unit type name, the reference nutrient, column sets and factor delegates to pass to
 * AddConstraintToModel. Finally it binds slack variables and, when restart dictionaries are
 * supplied, records the response so infeasible runs can be restarted.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace Bestmix.Business.Solver
{
    /// <summary>
    /// A LinearProgramming solver for linear programming equations (OPT)
    /// </summary>
    public sealed partial class Optimizer
    {
        #region CreateMaterialConstraint

        /// <summary>
        /// Adds nothing and returns early when a main constraint meets evaporation-till on a sub
        /// level; then it sets subModel.Error instead. It changes state shared with the caller: the
        /// swing dictionary loses the entry it uses, the slack entry receives its solver variables,
        /// and the restart dictionaries gain entries.
        /// </summary>
        private void CreateMaterialConstraint(
           SolverSubModel subModel,
           List<SolverColumn> allSolverColumnsForEntity,
           List<SolverColumn> solverColumns,
           ICanOptimize mainEntity,
           ICanOptimize entity,
           int? mappedDimensionId,
           string prefix,
           string postfix,
           bool relative,
           SubOptimal subOptimal,
           Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
           bool isMainEntity,
           string entityIds,
           bool hasAbsoluteComposition,
           MaterialConstraint materialConstraint,
           Dictionary<NorrorelTypedId, SwingMaterialConstraint>? swingMaterialConstraintsByMaterialTypedId,
           IHasMaterialConstraint hasMaterialConstraint,
           bool isFixed,
           int fixedCompositionScaleFactor,
           bool hasEvaporationTill,
           bool hasEvaporationTillSub,
           bool isSwingOnlyConstraint,
           Dictionary<MaterialConstraint, SlackMaterialConstraint>? slackMaterialConstraintsDic,
           // For automatically solve infeasible optmizations
           ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData>? restartLocalMaterialDatas = null,
           ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData>? restartLocalMaterialSwingDatas = null
           )
        {
            // Holds a constraint type, not a number. For a fixed composition it is Absolute only
            // when the main entity has an absolute composition, formulates as concentrate and the
            // entity is the main one; otherwise it is AmountRecipe. A non-fixed constraint uses
            // its configured type.
            var lowerBound = isFixed
                ? mainEntity.HasAbsoluteComposition && mainEntity.FormulateAsConcentrate && mainEntity.IsMain(entity) ? BestmixFormulaMaterialConstraintType.Absolute : BestmixFormulaMaterialConstraintType.AmountRecipe
                : hasMaterialConstraint.ConstraintType;

            // Every later branch compares this name string against the Name of a constraint type,
            // so a type whose name matches none of the branches adds no row.
            var uomTypeName = isFixed
                ? lowerBound.Name
                : hasMaterialConstraint.ConstraintTypeName;

            // A null limit means that side is unbounded; when both stay null no row is created.
            double? actualMinimum;
            double? actualMaximum;
            // Only the fixed relative case turns relaxing off, so the row cannot be loosened by
            // slack or swing.
            bool relaxAllowed = true;
            // Stays 1 unless the composition is fixed and relative. It is passed twice to
            // AddConstraintToModel, and the restart data copies it.
            double invEvaporationFactor = 1;
            var mainEntityTypedId = mainEntity.GetTypedId();
            var entityTypedId = entity.GetTypedId();

            // These stay default or null for fixed compositions and whenever no restart dictionary
            // is passed, so nothing is recorded for a restart in those cases.
            RestartLocalMaterialKey restartLocalMaterialKey = default;
            RestartLocalMaterialData restartLocalMaterialData = null;
            RestartLocalSwingData? restartLocalMaterialSwingData = null;

            if (isFixed)
            {
                double totalAbsolute;

                // With an absolute unit the divisor is 1, so the ratio below equals the material's
                // absolute amount. Otherwise the divisor is the recipe total, which counts only
                // amounts whose magnitude exceeds _tol.
                if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
                {
                    // Relevant composition
                    totalAbsolute = 1;
                }
                else
                {
                    // Recipe composition
                    totalAbsolute = entity.Composition.Sum(x => Math.Abs(x.AmountAbsolute ?? 0) > _tol ? x.AmountAbsolute ?? 0 : 0);
                }

                // Worked example: recipe amounts 30, 50 and 20 give a total of 100; a material
                // amount of 30 gives 30 / 100 = 0.3. A material missing from the composition
                // yields null.
                var materialValueAbsolute = entity.Composition.GetByDomainKey(materialConstraint.DomainKey)?.AmountAbsolute;

                // Guards the division. A near-zero total, or a missing or near-zero material
                // amount, gives a minimum of 0 instead of a division by zero or a null.
                if (Math.Abs(totalAbsolute) < _tol || Math.Abs(materialValueAbsolute.GetValueOrDefault()) < _tol)
                {
                    actualMinimum = 0;
                }
                else
                {
                    actualMinimum = materialValueAbsolute / totalAbsolute;
                }

                // Equal limits make the row an equality that pins the material to its current
                // share.
                actualMaximum = actualMinimum;

                if (relative)
                {
                    // A relative fixed row is scaled by fixedCompositionScaleFactor instead of 1
                    // and may not be relaxed.
                    invEvaporationFactor = fixedCompositionScaleFactor;
                    relaxAllowed = false;
                }
            }
            else
            {
                // The configured limits come from the shared limit helper; either limit may come
                // back null.
                actualMinimum = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(hasMaterialConstraint);

                actualMaximum = _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(hasMaterialConstraint);

                if (restartLocalMaterialDatas != null)
                {
                    // The key is the triple of main entity, entity and material, so a later
                    // constraint with the same triple is not stored again by TryAdd.
                    restartLocalMaterialKey = new RestartLocalMaterialKey(mainEntityTypedId, entityTypedId, materialConstraint.MaterialTypedId);
                    restartLocalMaterialData = new RestartLocalMaterialData(invEvaporationFactor);
                }

                // Swing limits apply only to Amount constraints, and only when the caller supplies
                // a swing dictionary.
                if (swingMaterialConstraintsByMaterialTypedId != null &&
                    uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
                {
                    if (swingMaterialConstraintsByMaterialTypedId.GetValueForKey(materialConstraint.MaterialTypedId) is SwingMaterialConstraint swingMaterialConstraint)
                    {
                        // Swing restart data is kept only when restart data exists and the swing
                        // entry has at least one limit.
                        if (restartLocalMaterialSwingDatas != null && restartLocalMaterialData != null && (swingMaterialConstraint.Minimum != null || swingMaterialConstraint.Maximum != null))
                        {
                            restartLocalMaterialSwingData = new RestartLocalSwingData(swingMaterialConstraint.Minimum, swingMaterialConstraint.Maximum);
                        }

                        // The helper merges the configured limits with the swing limits; the
                        // merged values are what the row uses.
                        actualMinimum = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(actualMinimum, swingMaterialConstraint.Minimum);
                        actualMaximum =
                            _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(actualMaximum, swingMaterialConstraint.Maximum);

                        // Consumes the swing entry. A later lookup for this material in the same
                        // dictionary finds nothing, so the swing limits are merged only once.
                        swingMaterialConstraintsByMaterialTypedId.Remove(materialConstraint.MaterialTypedId);
                    }
                }
            }


            if (actualMinimum != null || actualMaximum != null)
            {
                var isMainConstraint = hasMaterialConstraint is MainMaterialConstraint;

                // Combining a main constraint with evaporation-till on a sub level is reported as
                // a sub-model error. The method stops before any row, slack binding or restart
                // record is made.
                if ((actualMinimum != null || actualMaximum != null) && isMainConstraint && hasEvaporationTillSub)
                {
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMainConstraintAndEvaporationTill);
                    return;
                }

                // Tags the row id with the material kind: Ing for ingredients, Lot for lots, RC
                // for anything else.
                var materialCode = materialConstraint.IsIngredient
                    ? "Ing"
                    : materialConstraint.IsLot
                    ? "Lot"
                    : "RC";

                // Example: an empty prefix and postfix, entity Id 5, an ingredient, uom "Amount"
                // and constraint Id 7 give "RC5IngAmount7". Rows stay distinct only through prefix
                // and postfix when the same entity appears in several contexts.
                var constraintId = $"{prefix}RC{entity.Id}{postfix}{materialCode}{uomTypeName}{materialConstraint.Id}";

                // The primary columns are only those of this material, taken from solverColumns
                // rather than from all of the entity's columns.
                IEnumerable<SolverColumn> variableNames;

                // Columns are matched by the material of the constraint.
                variableNames = solverColumns.Where(x => x.MaterialTypedId == materialConstraint.MaterialTypedId);

                // Main-constraint types use all of the entity's columns as the second column set
                // in the longer AddConstraintToModel calls; other types use the passed
                // solverColumns.
                var solverColumnForConstraint = lowerBound.IsMainConstraint() ? allSolverColumnsForEntity : solverColumns;

                // A slack entry for this constraint takes precedence when the relax type is
                // chosen, and its variables are bound after the row exists.
                var slackMaterialConstraint = slackMaterialConstraintsDic?.GetValueForKey(materialConstraint);

                // Relax type order: Slack when a slack entry exists, else Swing when the sub-model
                // allows input swing, else None.
                var defaultRelaxType = slackMaterialConstraint != null
                    ? RelaxType.Slack
                    : subModel.SubOptimal.Contains(SubOptimal.AllowInputSwing)
                    ? RelaxType.Swing
                    : RelaxType.None;

                // Stays null when no branch applies, for example when a needed reference nutrient
                // is null, an external-sum row has no reference id, or the unit type name is not
                // handled. Then no post-processing or restart record happens.
                ConstraintResponse constraintResponse = null;

                if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name ||
                    (!isMainEntity && uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name))
                {
                    // The short form uses only this material's columns. It applies to Absolute
                    // always; to Amount unless it is a non-main relative row, and only when the
                    // main entity has neither an absolute composition nor evaporation-till; and to
                    // any listed type when the composition is neither absolute nor relative.
                    if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ||
                        (uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name && !(!isMainConstraint && relative) && !mainEntity.HasAbsoluteComposition && !mainEntity.HasEvaporationTill) ||
                        (!hasAbsoluteComposition && !relative))
                    {
                        Func<SolverColumn, ICanOptimize, string?, string?, object, double> invEvaporationFactorAction;

                        // Absolute rows resolve the evaporation factor through the lower levels of
                        // the entity tree; the other types use the plain resolver.
                        if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactorLowerLevels;
                        }
                        else
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactor;
                        }

                        // The entity passed for detail info is the entity itself when the
                        // constraint object is its own material constraint and the entity is not a
                        // concentrate; otherwise it is the main entity.
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            ReferenceEquals(hasMaterialConstraint, materialConstraint) && !entity.IsConcentrate ? entity : mainEntity,
                            materialConstraint.DomainKey,
                            null,
                            variableNames,
                            invEvaporationFactorAction,
                            restrictionSensitivity: materialConstraint,
                            false,
                            false);
                    }
                    else
                    {
                        Func<SolverColumn, ICanOptimize, string?, string?, object, double> invEvaporationFactorAction;

                        bool rebalanceNutrientValues;

                        // Absolute recipe and concentrate types use the lower-level resolver. The
                        // other types use the plain resolver and drop slack columns from the
                        // second column set.
                        if (uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name ||
                            uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactorLowerLevels;
                            rebalanceNutrientValues = true;
                        }
                        else
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactor;
                            rebalanceNutrientValues = true;
                            // Builds a new filtered list, so the caller's column list keeps its
                            // slack columns.
                            solverColumnForConstraint = new List<SolverColumn>(solverColumnForConstraint.Where(x => !x.IsSlack));
                        }

                        // The long form adds a second column set, scored with
                        // ResolveInvEvaporationFactor and without evaporation slack. Unlike the
                        // short form, the entity is chosen without a concentrate check.
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            ReferenceEquals(hasMaterialConstraint, materialConstraint) ? entity : mainEntity,
                            materialConstraint.DomainKey,
                            null,
                            variableNames,
                            invEvaporationFactorAction,
                            null,
                            solverColumnForConstraint,
                            ResolveInvEvaporationFactor,
                            includeEvapSlack: false,
                            restrictionSensitivity: materialConstraint,
                            null,
                            null,
                            false,
                            false,
                            null);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name)
                {

                    // AbsoluteDM measures against the dry-matter nutrient, and AbsoluteRef against
                    // the main entity's reference nutrient.
                    var referenceNutrientId = uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name
                        ? _nutrientDryMatterId
                        : mainEntity.ReferenceNutrientId;

                    // Without a reference nutrient no row is added, and constraintResponse stays
                    // null.
                    if (referenceNutrientId != null)
                    {
                        // Material columns are scored by their value of the reference nutrient,
                        // passed as a string id.
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            entity,
                            materialConstraint.DomainKey,
                            referenceNutrientId.ToString(),
                            variableNames,
                            ResolveNutrientValueFactor,
                            restrictionSensitivity: materialConstraint,
                            false,
                            false);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
                {
                    // Dry-matter types use the dry-matter nutrient. AmountRefRecipe uses the
                    // entity's own reference nutrient, and AmountRef uses the main entity's.
                    int? referenceNutrientId;

                    if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name ||
                        uomTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name)
                    {
                        referenceNutrientId = _nutrientDryMatterId;
                    }
                    else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
                    {
                        referenceNutrientId = entity.ReferenceNutrientId;
                    }
                    else
                    {
                        referenceNutrientId = mainEntity.ReferenceNutrientId;
                    }

                    if (referenceNutrientId != null)
                    {
                        // Both column sets are scored with ResolveNutrientValueFactor for the same
                        // reference nutrient.
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            entity,
                            materialConstraint.DomainKey,
                            referenceNutrientId.ToString(),
                            variableNames,
                            ResolveNutrientValueFactor,
                            referenceNutrientId.ToString(),
                            solverColumnForConstraint,
                            ResolveNutrientValueFactor,
                            includeEvapSlack: false,
                            restrictionSensitivity: materialConstraint,
                            null,
                            null,
                            false,
                            false,
                            null);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name &&
                    _referenceExternalConstraintId != null)
                {
                    var externalConstraint = _externalConstraintsById[_referenceExternalConstraintId.Value];

                    // The external constraint id takes the place of the material domain key. The
                    // second column set is scored by the external-constraint factor, which also
                    // applies the lower-level evaporation factor.
                    constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                        subModel,
                        mainEntity,
                        mappedDimensionId,
                        constraintId,
                        isFixed,
                        actualMinimum,
                        actualMaximum,
                        invEvaporationFactor,
                        invEvaporationFactor,
                        relaxAllowed,
                        defaultRelaxType,
                        dontRelaxByFormulaTypedId,
                        materialConstraint.GetConstraintDetailInfo,
                        entity,
                        _referenceExternalConstraintId.Value.ToString(),
                        null,
                        variableNames,
                        ResolveInvEvaporationFactorLowerLevels,
                        null,
                        solverColumnForConstraint,
                        ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels,
                        includeEvapSlack: false,
                        restrictionSensitivity: materialConstraint,
                        null,
                        null,
                        false,
                        false,
                        null);
                }

                if (constraintResponse != null)
                {
                    if (slackMaterialConstraint != null)
                    {
                        // The slack variables are taken from the response's relax entries; each is
                        // then bounded by the slack entry's minimum and maximum.
                        slackMaterialConstraint.SlackSolverVariables = constraintResponse.Relax.Select(x => x.Variable).ToList();
                        foreach (var slackSolverVariable in slackMaterialConstraint.SlackSolverVariables)
                        {
                            subModel.SolverMatrix.SetVariableBound(slackSolverVariable, slackMaterialConstraint.Minimum, slackMaterialConstraint.Maximum);
                        }
                    }

                    // The swing-only flag is stored on the response for whoever reads it after
                    // this call.
                    constraintResponse.IsSwingOnlyConstraint = isSwingOnlyConstraint;
                }

                // Remember for automatically solving infeasible optmizations
                if (constraintResponse != null && restartLocalMaterialData != null)
                {
                    // TryAdd keeps an existing entry, so the first response stored for a key wins.
                    // Swing restart data is stored only together with the material restart data.
                    restartLocalMaterialData.ConstraintResponse = constraintResponse;
                    restartLocalMaterialDatas.TryAdd(restartLocalMaterialKey, restartLocalMaterialData);
                    if (restartLocalMaterialSwingData != null)
                    {
                        restartLocalMaterialSwingDatas.TryAdd(restartLocalMaterialKey, restartLocalMaterialSwingData);
                    }
                }
            }
        }

        #endregion

        #region DetermineBigM

        /// <summary>
        /// Determines the big M.
        /// </summary>
        /// <param name="mainEntity">The main entity.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="solverColumns">The solver columns.</param>
        private double DetermineBigM(SolverModel model, ICanOptimize mainEntity, ICanOptimize entity, List<SolverColumn> solverColumns)
        {
            // In principle 1000 is big enough (can't assume 100% from 10% in brochure formulation)
            double bigM = _bigM;
            // Only percentual main entities that do not optimize minimum price per reference
            // nutrient get a computed value; all others keep _bigM.
            if (mainEntity.IsPercentual && !model.OptimizeMinPricePerRefNutr)
            {
                // Restarts from 0 so the result is the largest column factor. With no columns the
                // result stays 0, even after weight scaling.
                bigM = 0;
                solverColumns.ForEach(solverColumn =>
                {
                    double factor = 1;

                    // A column's factor is the product of one factor per level of its entity tree.
                    foreach (var entityIdTree in solverColumn.EntityIdTree)
                    {
                        // The second tuple item picks the level, either the main entity itself or
                        // one of its includes.
                        var tmpOptimized = mainEntity.GetSelfOrInclude(entityIdTree.Item2);

                        if (tmpOptimized.HasEvaporationTill)
                        {
                            var dmAmount = ResolveNutrientValueFactor(solverColumn, entity, null, _nutrientDryMatterId.ToString());

                            if (dmAmount != 0)
                            {
                                // Example: EvaporationTill 0.9 and a dry-matter amount of 0.45
                                // multiply the factor by 2.
                                factor *= tmpOptimized.EvaporationTill.Value / dmAmount;
                            }
                            else
                            {
                                // Zero dry matter cannot be divided by, so the factor is doubled
                                // instead.
                                factor *= 2; // garantuee fill if 
                            }
                        }
                        else
                        {
                            // Levels without evaporation-till use the reciprocal of the inverse
                            // evaporation factor.
                            factor *= 1 / ResolveInvEvaporationFactor(solverColumn, entity, null, _nutrientDryMatterId.ToString());
                        }
                    }

                    bigM = Math.Max(bigM, factor);
                }
                );

                // Absolute compositions with a known total weight scale the value: a factor of 2
                // and a weight of 1000 give 2000.
                if (mainEntity.HasAbsoluteComposition)
                {
                    if (mainEntity.TotalWeight != null)
                    {
                        bigM *= mainEntity.TotalWeight.Value;
                    }
                }
            }

            return bigM;
        }
        #endregion

    }
}
