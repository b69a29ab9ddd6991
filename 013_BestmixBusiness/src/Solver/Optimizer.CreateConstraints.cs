/*
 * Builds the solver rows for one entity of an optimization into a sub-model: a material step that
 * always runs, then, for entities that are not fixed, production, general, consolidated, internal,
 * external, nutrient, dry-matter and concentrate constraint groups in a fixed order.
 * CreateConstraints drives the sequence, and the three material-loop helpers feed production
 * minimum, step value and capacity rules to their Apply methods. Failures are reported through
 * subModel.Error or a false return from a builder, and the sequence stops at the next check. Every
 * builder shares the name prefix, the dontRelaxByFormulaTypedId map and, where passed, the slack
 * and restart dictionaries, so the rows of nested entities stay apart.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        #region Constraints
        /// <summary>
        /// Adds every constraint group for one entity, which is either the main entity itself or an
        /// entity nested under it, as parentEntityIds shows. Most groups read only solverColumns,
        /// while the production-parameter groups look up their columns in
        /// allSolverColumnsForEntity. The same subModel.SubOptimal value goes to most builders, so
        /// their rows follow one relaxation mode. The method has no return value: a caller learns
        /// of a failure only by checking subModel.Error afterwards, and an early return from a
        /// false builder result leaves no error set here.
        /// </summary>
        private void CreateConstraints(SolverModel model,
            SolverSubModel subModel,
            List<SolverColumn> allSolverColumnsForEntity,
            List<SolverColumn> solverColumns,
            ICanOptimize mainEntity,
            string parentEntityIds,
            ICanOptimize entity,
            int? mappedDimensionId,
            Dictionary<NorrorelTypedId, SwingMaterialConstraint> swingMaterialConstraintsByMaterialTypedId,
            bool isConcentrate,
            bool relative,
            bool isBlocked,
            bool hasEvaporationTill,
            bool hasEvaporationTillSub,
            bool applyIntegerConstraintsDuringOptimization,
            bool applyProductionParameters,
            bool addPrefix,
            string dimensionPrefix,
            Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic,
            ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData> restartLocalMaterialDatas,
            ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData> restartLocalMaterialSwingDatas,
            ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> restartLocalConsolidatedMaterialDatas,
            ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData> restartLocalNutrientDatas,
            ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData> restartLocalNutrientSwingDatas,
            bool applySwingConstraints,
            SwingDeviations swingDeviations,
            Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
            int fixedCompositionScaleFactor)
        {
            // Identity is compared by reference, so an equal but separate instance of the main
            // entity still counts as nested.
            bool isMain = ReferenceEquals(entity, mainEntity);

            // The compound assignment can only turn relative on: a caller's true stays true, and a
            // false is replaced only for nested entities.
            relative |= !isMain;  // relatif si la recette n'est pas ROOT

            // When isFixed is true, only the material constraints below are created; every later
            // group sits inside the !isFixed block.
            bool isFixed = IsFixed(BestmixFormulaOptimizationOn.OptimizationOnTotal,
                false,
                mainEntity,
                entity,
                isBlocked);

            // A nested entity that is neither fixed nor percentual cannot be modelled as a share
            // of its parent. The method therefore stops before any row is added. This check uses
            // mainEntity.IsMain rather than the reference test above.
            if (!isFixed && !mainEntity.IsMain(entity) && !entity.IsPercentual)
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeAbsoluteIncludeNotFixed);
                return;
            }

            // The prefix keeps row names of the same entity apart when it appears under different
            // parents or dimensions.
            string prefix = dimensionPrefix;
            // Example: dimensionPrefix "D1_" and parentEntityIds "|Recipe:12|Ration:5" become
            // "_RC_12_RA_5" after the replacements. The range [1..] drops the leading underscore,
            // and the final prefix is "D1_RC_12_RA_5_". The whitespace guard also keeps the range
            // from being applied to an empty string.
            if (addPrefix && !string.IsNullOrWhiteSpace(parentEntityIds))
            {
                prefix += parentEntityIds.Replace("|Recipe:", "_RC_").Replace("|Ration:", "_RA_").Replace("|Product:", "_PR_")[1..] + "_";
            }

            // Material constraints come first and are created even for fixed entities; they
            // receive an empty name suffix and the slack and restart material dictionaries.
            CreateMaterialConstraints(subModel,
                allSolverColumnsForEntity,
                solverColumns,
                mainEntity,
                parentEntityIds,
                entity,
                mappedDimensionId,
                swingMaterialConstraintsByMaterialTypedId,
                prefix,
                "",
                isConcentrate,
                relative,
                subModel.SubOptimal,
                dontRelaxByFormulaTypedId,
                isBlocked,
                hasEvaporationTill,
                hasEvaporationTillSub,
                slackMaterialConstraintsDic,
                restartLocalMaterialDatas,
                restartLocalMaterialSwingDatas,
                fixedCompositionScaleFactor);

            // If the material step reported an error, none of the dependent groups are built on
            // top of it.
            if (subModel.Error != null) return;

            if (!isFixed)
            {
                // Production parameters apply only outside root optimization. Capacity needs just
                // that condition, while production minima and step values also require integer
                // constraints. Both operands of & are plain booleans, so the result equals the &&
                // form.
                if (!_isRootOptimization & applyProductionParameters)
                {
                    if (applyIntegerConstraintsDuringOptimization)
                    {
                        CreateProductionMinimaConstraints(model,
                            subModel,
                            allSolverColumnsForEntity,
                            solverColumns,
                            mainEntity,
                            parentEntityIds,
                            entity,
                            mappedDimensionId,
                            prefix,
                            relative,
                            isBlocked,
                            slackMaterialConstraintsDic,
                            dontRelaxByFormulaTypedId);
                        CreateStepValueConstraints(model,
                            subModel,
                            allSolverColumnsForEntity,
                            solverColumns,
                            mainEntity,
                            parentEntityIds,
                            entity,
                            mappedDimensionId,
                            prefix,
                            relative,
                            isBlocked,
                            dontRelaxByFormulaTypedId);
                    }

                    CreateCapacityConstraints(model,
                        subModel,
                        allSolverColumnsForEntity,
                        solverColumns,
                        mainEntity,
                        parentEntityIds,
                        entity,
                        mappedDimensionId,
                        prefix,
                        relative,
                        isBlocked,
                        slackMaterialConstraintsDic,
                        dontRelaxByFormulaTypedId);
                }

                // Error is checked again, so a failure from the production-parameter step ends the
                // build before the general constraints.
                if (subModel.Error != null) return;

                // General constraints receive solverColumns only and no relax or restart data.
                CreateGeneralConstraints(model,
                    subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    prefix,
                    relative);


                // Consolidated material constraints are the only group after the material step
                // that gets a restart dictionary, restartLocalConsolidatedMaterialDatas.
                CreateConsolidatedMaterialConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    dontRelaxByFormulaTypedId,
                    restartLocalConsolidatedMaterialDatas);

                // The internal sum group runs twice, first with FilterSolverColumnsOnGroup here
                // and later with FilterSolverColumnsOnGroupOnMain. Each pass carries its own
                // constraint type and RelaxType, so dontRelaxByFormulaTypedId can exclude them
                // separately.
                CreateInternalMaterialSumConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    FilterSolverColumnsOnGroup,
                    BestmixInternalMaterialConstraintType.Sum,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    RelaxType.Sum,
                    dontRelaxByFormulaTypedId);

                // Ratio variants, both the group one and the main one, are skipped in root
                // optimization; the sum variants are not.
                if (!_isRootOptimization)
                {
                    CreateInternalMaterialRatioConstraints(subModel,
                        solverColumns,
                        mainEntity,
                        entity,
                        mappedDimensionId,
                        FilterSolverColumnsOnGroup,
                        BestmixInternalMaterialConstraintType.Ratio,
                        prefix,
                        relative,
                        subModel.SubOptimal,
                        RelaxType.Ratio,
                        dontRelaxByFormulaTypedId);
                }

                // This is the main-level counterpart of the sum group above: the same builder with
                // FilterSolverColumnsOnGroupOnMain and the MainSum type and relax kind.
                CreateInternalMaterialSumConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    FilterSolverColumnsOnGroupOnMain,
                    BestmixInternalMaterialConstraintType.MainSum,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    RelaxType.MainSum,
                    dontRelaxByFormulaTypedId);

                if (!_isRootOptimization)
                {
                    CreateInternalMaterialRatioConstraints(subModel,
                        solverColumns,
                        mainEntity,
                        entity,
                        mappedDimensionId,
                        FilterSolverColumnsOnGroupOnMain,
                        BestmixInternalMaterialConstraintType.MainRatio,
                        prefix,
                        relative,
                        subModel.SubOptimal,
                        RelaxType.MainRatio,
                        dontRelaxByFormulaTypedId);
                }

                // Nutrient contribution rows are built from the main-level filter only, and unlike
                // the sum and ratio calls they are given no relative flag.
                CreateInternalMaterialNutrientContributionConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    FilterSolverColumnsOnGroupOnMain,
                    BestmixInternalMaterialConstraintType.MainNutrientContribution,
                    prefix,
                    subModel.SubOptimal,
                    RelaxType.MainNutrientContribution,
                    dontRelaxByFormulaTypedId);

                // Because of &&, the comb builder is only called when integer constraints are
                // applied. A false result ends the build at this point, before the external,
                // nutrient and concentrate groups.
                if (applyIntegerConstraintsDuringOptimization && !CreateInternalMaterialCombConstraints(model,
                    subModel,
                    mappedDimensionId,
                    solverColumns,
                    mainEntity,
                    entity,
                    FilterSolverColumnsOnGroupOnMain,
                    BestmixInternalMaterialConstraintType.MainComb,
                    prefix,
                    subModel.SubOptimal,
                    dontRelaxByFormulaTypedId))
                {
                    return;
                }

                // Only external constraints with an actual min, max or limit restriction are
                // checked. If any of them lacks read permission, no external row is created and
                // the error is set instead.
                if (entity.ExternalMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction).Any(x => !x.ExternalConstraint.HasReadPermission))
                {
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeExternalConstraintsInsufficientPermissions);
                    return;
                }

                // The external sum group is the only external group that receives the swing flag
                // and deviations.
                CreateExternalMaterialSumConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    applySwingConstraints,
                    swingDeviations,
                    mappedDimensionId,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    dontRelaxByFormulaTypedId);

                CreateExternalMaterialRatioConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    dontRelaxByFormulaTypedId);

                // Comb rows for external constraints, like the internal ones, need integer
                // constraints. Here the builder's result does not end the build.
                if (applyIntegerConstraintsDuringOptimization)
                {
                    CreateExternalMaterialCombConstraints(model,
                        subModel,
                        mappedDimensionId,
                        solverColumns,
                        mainEntity,
                        entity,
                        prefix,
                        subModel.SubOptimal,
                        dontRelaxByFormulaTypedId);
                }

                // The allowed deviation is passed only when the main entity optimizes to a Target;
                // for every other type the nutrient builders receive null.
                double? allowedDeviation = mainEntity.OptimizationType == BestmixFormulaOptimizationType.Target ? entity.AllowedDeviation : null;

                // Swing nutrient constraints are used only for the main entity itself (reference
                // equality through the interface) and only when swing constraints are switched on.
                // The null-conditional operator yields null when the entity has no
                // SwingConstraints.
                List<SwingNutrientConstraint>? swingNutrientConstraints = entity == mainEntity && applySwingConstraints
                    ? entity.SwingConstraints?.NutrientConstraints
                    : null;

                // Only swing constraints whose nutrient has an entry in NutrientDeviations are
                // kept. When swingDeviations is null, the list passes through unfiltered.
                if (swingNutrientConstraints != null && swingDeviations != null)
                {
                    swingNutrientConstraints = swingNutrientConstraints.Where(x => HasSwingDeviation(x, swingDeviations)).ToList();
                }

                // Maps the constraint type name of a nutrient row to its relax kind. For example
                // "OnDM" becomes RelaxType.OnDM, and any name not listed falls back to
                // RelaxType.SolverDefault.
                Func<string, RelaxType> translateNutrientRelaxType = constraintTypeName =>
                {
                    var result = RelaxType.SolverDefault;
                    switch (constraintTypeName)
                    {
                        case "Absolute": result = RelaxType.Absolute; break;
                        case "OnProduct": result = RelaxType.OnProduct; break;
                        case "OnDM": result = RelaxType.OnDM; break;
                        case "OnRef": result = RelaxType.OnRef; break;
                        case "InConcentrate": result = RelaxType.InConcentrate; break;
                    }
                    return result;
                };

                // Normal nutrient constraints (excluding InConcentrate — those are handled by dedicated block below)
                if (!CreateNutrientConstraints<NutrientWithTotalConstraint>(subModel,
                        solverColumns,
                        mainEntity,
                        entity,
                        mappedDimensionId,
                        entity.NutrientConstraints.Where(x => x.ConstraintTypeName != BestmixFormulaNutrientValueType.InConcentrate.Name).ToList(),
                        swingNutrientConstraints,
                        prefix,
                        "",
                        relative,
                        subModel.SubOptimal,
                        translateNutrientRelaxType,
                        dontRelaxByFormulaTypedId,
                        allowedDeviation,
                        restartLocalNutrientDatas,
                        restartLocalNutrientSwingDatas))
                {
                    // A false result from the normal nutrient constraints stops the build before
                    // the dry-matter, basis, concentrate and concentrate-ratio rows are added.
                    return;
                }


                // The entity's own HasEvaporationTill property is tested here, not the
                // hasEvaporationTill parameter. The code assumes EvaporationTill has a value
                // whenever this property is true, since .Value throws on a null nullable.
                if (entity.HasEvaporationTill)
                {
                    // In relative mode, the columns are passed a second time together with
                    // ResolveInvEvaporationFactor as a second resolver. Outside relative mode,
                    // both of these arguments are null.
                    var dmTillNutrientColumns = relative ? solverColumns : null;
                    Func<SolverColumn, ICanOptimize, string, string, object, double> resolveDmTillNutValue = relative
                        ? (Func<SolverColumn, ICanOptimize, string, string, object, double>)ResolveInvEvaporationFactor
                        : null;
                    // One row on the dry-matter nutrient named "{prefix}RC{Id}DMTill"; for
                    // example, prefix "D1_" and entity Id 7 give "D1_RC7DMTill".
                    // EvaporationTill.Value is passed for both adjacent bound arguments, with
                    // factors of 1.0. The relax kind is always SolverDefault.
                    AddConstraintToModel<WithConstraint>(subModel,
                        mainEntity,
                        mappedDimensionId,
                        $"{prefix}RC{entity.Id}DMTill",
                        false,
                        entity.EvaporationTill.Value,
                        entity.EvaporationTill.Value,
                        1.0,
                        1.0,
                        true,
                        RelaxType.SolverDefault,
                        dontRelaxByFormulaTypedId,
                        null,
                        entity,
                        null,
                        _nutrientDryMatterId.ToString(),
                        solverColumns,
                        ResolveNutrientValueFactor,
                        null,
                        dmTillNutrientColumns,
                        resolveDmTillNutValue,
                        true,
                        null,
                        null,
                        null,
                        false,
                        false,
                        null);
                }

                // The basis, concentrate and InConcentrate nutrient groups exist only for entities
                // formulated as a concentrate. This is also the only path that builds
                // InConcentrate rows, because the normal nutrient call excluded them.
                if (entity.FormulateAsConcentrate)
                {
                    // Basis nutrient constraints are skipped when optimizing on the concentrate.
                    var skipBasis = OptimizationOn(mainEntity) == BestmixFormulaOptimizationOn.OptimizationOnConcentrate;

                    // Basis nutrient constraints (only the columns that are not concentrate).
                    if (!skipBasis && entity.BasisNutrientConstraints.Any())
                    {
                        // Maps type names to the Basis relax kinds, such as "OnRef" to BasisOnRef.
                        // InConcentrate and unknown names fall back to SolverDefault.
                        Func<string, RelaxType> basisCostRelaxType = constraintTypeName =>
                        {
                            var result = RelaxType.SolverDefault;
                            switch (constraintTypeName)
                            {
                                case "Absolute": result = RelaxType.BasisAbsolute; break;
                                case "OnProduct": result = RelaxType.BasisOnProduct; break;
                                case "OnDM": result = RelaxType.BasisOnDM; break;
                                case "OnRef": result = RelaxType.BasisOnRef; break;
                            }
                            return result;
                        };
                        // Basis rows see only the non-concentrate columns and carry the "Basis"
                        // suffix. The sub-optimal mode is kept only if it contains Relax and is
                        // otherwise replaced by Calibrate. The builder's result is not checked.
                        CreateNutrientConstraints<NutrientWithBasisConstraint>(subModel,
                            solverColumns.Where(x => !x.IsConcentrate).ToList(),
                            mainEntity,
                            entity,
                            mappedDimensionId,
                            entity.BasisNutrientConstraints,
                            null,
                            prefix,
                            "Basis",
                            relative,
                            subModel.SubOptimal.Contains(SubOptimal.Relax) ? subModel.SubOptimal : SubOptimal.Calibrate,
                            basisCostRelaxType,
                            dontRelaxByFormulaTypedId,
                            allowedDeviation,
                            null,
                            null);
                    }

                    // When optimizing on the basis, both the concentrate rows and the
                    // InConcentrate rows are left out. Basis rows are still built, because only
                    // the concentrate mode skips them.
                    if (OptimizationOn(mainEntity) != BestmixFormulaOptimizationOn.OptimizationOnBasis)
                    {
                        // Concentrate nutrient constraints (solver columns are in concentrate mode there)
                        var concentrateSolverColumns = solverColumns.Where(x => x.IsConcentrate).ToList();
                        // The same name mapping as for basis rows, but giving the Concentrate
                        // relax kinds; names not listed again fall back to SolverDefault.
                        Func<string, RelaxType> concentrateCostRelaxType = constraintTypeName =>
                        {
                            var result = RelaxType.SolverDefault;
                            switch (constraintTypeName)
                            {
                                case "Absolute": result = RelaxType.ConcentrateAbsolute; break;
                                case "OnProduct": result = RelaxType.ConcentrateOnProduct; break;
                                case "OnDM": result = RelaxType.ConcentrateOnDM; break;
                                case "OnRef": result = RelaxType.ConcentrateOnRef; break;
                            }
                            return result;
                        };
                        // Concentrate rows use only columns flagged IsConcentrate and the
                        // "Concentrate" suffix. They use the same Relax-or-Calibrate rule for the
                        // sub-optimal mode as the basis rows.
                        CreateNutrientConstraints<NutrientWithConcentrateConstraint>(subModel,
                            concentrateSolverColumns,
                            mainEntity,
                            entity,
                            mappedDimensionId,
                            entity.ConcentrateNutrientConstraints,
                            null,
                            prefix,
                            "Concentrate",
                            relative,
                            subModel.SubOptimal.Contains(SubOptimal.Relax) ? subModel.SubOptimal : SubOptimal.Calibrate,
                            concentrateCostRelaxType,
                            dontRelaxByFormulaTypedId,
                            allowedDeviation,
                            null,
                            null);

                        // InConcentrate nutrient constraints on the concentrate columns.
                        Func<string, RelaxType> inConcentrateCostRelaxType = constraintTypeName =>
                        {
                            // Every row in this group is InConcentrate by the filter below, so the
                            // relax kind is a constant and the type name is ignored.
                            return RelaxType.InConcentrate;
                        };
                        // These are the InConcentrate rows held back from the normal nutrient
                        // call, now built over the concentrate columns with an empty suffix and
                        // without restart data.
                        CreateNutrientConstraints<NutrientWithTotalConstraint>(subModel,
                            concentrateSolverColumns,
                            mainEntity,
                            entity,
                            mappedDimensionId,
                            entity.NutrientConstraints.Where(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.InConcentrate.Name).ToList(),
                            null,
                            prefix,
                            "",
                            relative,
                            subModel.SubOptimal.Contains(SubOptimal.Relax) ? subModel.SubOptimal : SubOptimal.Calibrate,
                            inConcentrateCostRelaxType,
                            dontRelaxByFormulaTypedId,
                            allowedDeviation,
                            null,
                            null);
                    }
                }

                // Concentrate ratio rows are requested for every entity that is not fixed, whether
                // or not it is formulated as a concentrate.
                CreateConcentrateRatioConstraints(subModel,
                    solverColumns,
                    mainEntity,
                    entity,
                    mappedDimensionId,
                    prefix,
                    relative,
                    subModel.SubOptimal,
                    dontRelaxByFormulaTypedId);
            }
        }

        /// <summary>
        /// Each used material constraint of the entity with a production minimum gets the
        /// either-nothing-or-at-least-the-minimum rule on the columns of that material.
        /// </summary>
        private void CreateProductionMinimaConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> allSolverColumnsForEntity, List<SolverColumn> solverColumns,
            ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity, int? mappedDimensionId, string prefix, bool relative, bool isBlocked,
            Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
        {
            // A null ProductionMinimum fails the > 0 test, so the ! on ProductionMinimum below
            // always meets a value. The constraint's own Minimum and Capacity are also passed, so
            // ApplyProductionMinimum can use them together with the production minimum.
            foreach (var materialConstraint in entity.MaterialConstraints.Where(x => x.Use && x.ProductionMinimum > 0))
            {
                // Columns are looked up in allSolverColumnsForEntity rather than solverColumns,
                // with slack columns excluded and matched to this material constraint by ==. A
                // constraint without such columns is skipped with no error.
                var productionSolverColumns = allSolverColumnsForEntity.Where(x => !x.IsSlack && x.MaterialConstraint == materialConstraint).ToList();
                if (productionSolverColumns.Any())
                    ApplyProductionMinimum(model, subModel, mainEntity, entity, mappedDimensionId, solverColumns, productionSolverColumns, materialConstraint.Minimum, materialConstraint.ConstraintType,
                        SolverColumn.eConstraintAsBound.No, materialConstraint.ProductionMinimum!.Value, materialConstraint.Capacity, $"{materialConstraint.MaterialTypeName}{materialConstraint.Id}", prefix, relative,
                        slackMaterialConstraintsDic, materialConstraint.DomainKey, null, dontRelaxByFormulaTypedId);
            }
        }

        /// <summary>
        /// For each used material constraint with a positive step value, ApplyStepValue gets the
        /// non-slack columns of that constraint from allSolverColumnsForEntity. The rows are named
        /// "{MaterialTypeName}{Id}" after the prefix. A null StepValue fails the &gt; 0 filter,
        /// which is why the ! before .Value always meets a value. Unlike production minima and
        /// capacity, no slack dictionary is passed.
        /// </summary>
        private void CreateStepValueConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> allSolverColumnsForEntity, List<SolverColumn> solverColumns,
            ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity, int? mappedDimensionId, string prefix, bool relative, bool isBlocked,
            Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
        {
            foreach (var materialConstraint in entity.MaterialConstraints.Where(x => x.Use && x.StepValue > 0))
            {
                var stepValueSolverColumns = allSolverColumnsForEntity.Where(x => !x.IsSlack && x.MaterialConstraint == materialConstraint).ToList();
                if (stepValueSolverColumns.Any())
                    ApplyStepValue(model, subModel, mainEntity, entity, mappedDimensionId, solverColumns, stepValueSolverColumns, materialConstraint.StepValue!.Value,
                        $"{materialConstraint.MaterialTypeName}{materialConstraint.Id}", prefix, relative, materialConstraint.DomainKey, null, dontRelaxByFormulaTypedId);
            }
        }

        /// <summary>
        /// For each used material constraint with a positive capacity, ApplyCapacity gets its
        /// non-slack columns together with the constraint's Maximum and type. The rows are named as
        /// in the other two loops, and the capacity is passed with eConstraintAsBound.No. This
        /// group is built outside root optimization even when integer constraints are off, unlike
        /// production minima and step values.
        /// </summary>
        private void CreateCapacityConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> allSolverColumnsForEntity, List<SolverColumn> solverColumns,
            ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity, int? mappedDimensionId, string prefix, bool relative, bool isBlocked,
            Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
        {
            // A null Capacity fails the > 0 filter, so Capacity!.Value below always meets a value.
            foreach (var materialConstraint in entity.MaterialConstraints.Where(x => x.Use && x.Capacity > 0))
            {
                var capacitySolverColumns = allSolverColumnsForEntity.Where(x => !x.IsSlack && x.MaterialConstraint == materialConstraint).ToList();
                if (capacitySolverColumns.Any())
                    ApplyCapacity(model, subModel, mainEntity, entity, mappedDimensionId, solverColumns, capacitySolverColumns, materialConstraint.Maximum, materialConstraint.ConstraintType,
                        SolverColumn.eConstraintAsBound.No, materialConstraint.Capacity!.Value, $"{materialConstraint.MaterialTypeName}{materialConstraint.Id}", prefix, relative,
                        slackMaterialConstraintsDic, materialConstraint.DomainKey, null, dontRelaxByFormulaTypedId);
            }
        }

        /// <summary>
        /// Decides whether a swing nutrient constraint is kept, by matching NutrientId against the
        /// nutrient deviations.
        /// </summary>
        private static bool HasSwingDeviation(SwingNutrientConstraint swingNutrientConstraint, SwingDeviations swingDeviations)
        {
            // The comparison with true turns a null NutrientDeviations list into false, so the
            // constraint is dropped instead of causing an exception.
            return swingDeviations.NutrientDeviations?.Any(x => x.NutrientId == swingNutrientConstraint.NutrientId) == true;
        }
        #endregion
    }
}
