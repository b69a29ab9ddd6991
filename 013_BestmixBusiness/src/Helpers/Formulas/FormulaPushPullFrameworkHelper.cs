/*
 * Applies a push/pull command from a framework formula to a target formula's material,
 * consolidated material, external material and nutrient constraints and its parameter values.
 * ExecutePushPullCommand is the entry point: it builds a product-master-to-active-product map,
 * optionally adds missing material constraints, and then calls the ApplyPushPull overload for each
 * group the settings enable. Each overload first unlinks and possibly erases previously pushed
 * values, then copies or links the pushed values through ExecutePushPullLogic or the parameter
 * branch. A link is recorded as a command id plus an IsFrameworkValueOverwritten flag on the
 * target entry. HasPushPullData and ClearFrameworkReferences read and remove those links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Formulas
{
    /// <summary>
    /// Stateless extension and helper methods; all state lives in the formula collections and
    /// command objects passed in.
    /// </summary>
    public static class FormulaPushPullFrameworkHelper
    {
        /// <summary>
        /// The settings flags choose which groups are processed. When either FFId pair collection
        /// is null, its per-group lists reach the overloads as null through the ?. operator.
        /// </summary>
        public static void ExecutePushPullCommand(this Formula targetFormula, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, ParameterCalculator parameterCalculator, ConstraintFFIdPairCollections ffidsForPushedConstraints, ConstraintFFIdPairCollections ffidsForTargetConstraints, bool useRecipeVersions, string? reasonForChange = null)
        {
            // The command id is written into target entries as their link id, and
            // ClearFrameworkReferences later matches on it, so it must be a positive value.
            Ensure.That(command.Id > 0, "We need a valid command id in order to correctly update the target formula.");
            
            if (settings.SetCompositionConstraints)
            {
                // The map translates a pushed ProductMaster id into the id of the target's active
                // Product version. GetMaterialConstraint is the only method that reads it.
                Dictionary<int, int> activeProductIdByProductMasterId;
                // The map is built only when the target has at least one non-historical Product
                // constraint. Otherwise it stays empty, and ProductMaster lookups fall back to
                // plain typed-id matching.
                if (targetFormula.MaterialConstraints.Any(x => x.DomainType == BestmixDomainType.Product && !x.IsHistoricalProduct))
                {
                    // Ensure stops the push here when IncludedSubProducts is null, which makes the
                    // null-forgiving access below valid.
                    Ensure.NotNull(targetFormula.IncludedSubProducts, "IncludedSubProducts are needed to create a mapping between product master id and product id.");

                    var activeProducts = targetFormula.IncludedSubProducts!.Where(x => x.ActiveVersion).ToList();

                    // Every non-historical Product constraint in the target must appear among the
                    // active sub-products. A missing one fails the Ensure rather than being
                    // skipped.
                    foreach (var materialConstraint in targetFormula.MaterialConstraints.Where(x => x.DomainType == BestmixDomainType.Product && !x.IsHistoricalProduct))
                    {
                        Ensure.That(activeProducts.Select(x => x.Id).Contains(materialConstraint.Id), $"The product with id {materialConstraint.Id} is not present in the active IncludedSubProducts. This is needed to create a mapping between product master id and product id.");
                    }

                    // Distinct only removes identical (ProductMasterId, Id) pairs. If two active
                    // products share a master id but have different ids, ToDictionary throws on
                    // the duplicate key.
                    activeProductIdByProductMasterId = activeProducts
                        .Select(x => new { x.ProductMasterId, x.Id })
                        .Distinct()
                        .ToDictionary(x => x.ProductMasterId, x => x.Id);
                }
                else
                {
                    activeProductIdByProductMasterId = new Dictionary<int, int>();
                }

                // Missing materials are added before ApplyPushPull runs, so the newly created
                // empty constraints are found there and receive the pushed values.
                if (settings.AddMissingMaterials)
                {
                    targetFormula.MaterialConstraints.AddMissingMaterials(command, activeProductIdByProductMasterId);
                }

                // Only the material overload takes the product map. The consolidated and external
                // overloads match on their own keys and create missing entries themselves.
                targetFormula.MaterialConstraints.ApplyPushPull(command, commandFrameworkFormulaInfo, settings, useRecipeVersions, activeProductIdByProductMasterId, ffidsForTargetConstraints?.MaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.MaterialConstraintIdsWithFFIds);
                targetFormula.ConsolidatedMaterialConstraints.ApplyPushPull(command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.ConsolidatedMaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.ConsolidatedMaterialConstraintIdsWithFFIds);
                targetFormula.ExternalMaterialConstraints.ApplyPushPull(command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.ExternalMaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.ExternalMaterialConstraintIdsWithFFIds);
            }

            if (settings.SetAnalysisConstraints)
            {
                targetFormula.NutrientConstraints.ApplyPushPull(command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.NutrientConstraintIdsWithFFIds, ffidsForPushedConstraints?.NutrientConstraintIdsWithFFIds);
            }

            if (settings.SetParameters)
            {
                targetFormula.ParameterValues.ApplyPushPull(command, commandFrameworkFormulaInfo, settings, useRecipeVersions, parameterCalculator, ffidsForTargetConstraints?.ParameterIdsWithFrameworkFormulaIds, ffidsForPushedConstraints?.ParameterIdsWithFrameworkFormulaIds);
            }

            // The Recipe flags are set only after all collections have been changed. Any other
            // Formula subtype reaches the ArgumentException with its collections already modified.
            if (targetFormula is Recipe recipe)
            {
                recipe.ReasonForChange = reasonForChange;
                recipe.HasPushPullData = true;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Adds one empty, used constraint for each pushed material that GetMaterialConstraint
        /// cannot match. The values are filled in afterwards by the material ApplyPushPull.
        /// </summary>
        public static void AddMissingMaterials(this MaterialConstraintCollection materialConstraintCollection, PushPullCommand command, Dictionary<int, int> activeProductIdByProductMasterId)
        {
            // If the collection holds any historical product, nothing at all is added.
            if (materialConstraintCollection.Any(x => x.IsHistoricalProduct)) return;

            foreach (var pushedConstraint in command.MaterialConstraints)
            {
                var targetMaterialConstraint = GetMaterialConstraint(pushedConstraint, materialConstraintCollection, activeProductIdByProductMasterId);
                if (targetMaterialConstraint == null)
                {
                    var constraintToAdd = new MaterialConstraint(pushedConstraint.MaterialTypedId, pushedConstraint.IsConcentrate)
                    {
                        Use = true,
                    };
                    materialConstraintCollection.Add(constraintToAdd);
                }
            }
        }

        /// <summary>
        /// Unlike the consolidated and external overloads, this overload creates no missing
        /// targets. A pushed constraint with no match is skipped unless AddMissingMaterials ran
        /// first.
        /// </summary>
        public static void ApplyPushPull(this MaterialConstraintCollection materialConstraintCollection, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, Dictionary<int, int> activeProductIdByProductMasterId, List<MaterialConstraintFrameworkFormulaIdPair> targetMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair> pushedMaterialConstraintIdsWithFFIds)
        {
            // The mode comes from the composition limits and min/max flags. The branches below run
            // for Limits, for MinMax, or for both when the mode is LimitsMinMax.
            var pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            // Clearing must come first. ExecutePushPullLogic skips any target whose command id is
            // still set, so stale links from the same framework formula would otherwise block the
            // new values.
            materialConstraintCollection.ClearFrameworkValues(command.MaterialConstraints, commandFrameworkFormulaInfo, settings, targetMaterialConstraintIdsWithFFIds, pushedMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            foreach (var pushedConstraint in command.MaterialConstraints)
            {
                var targetConstraint = GetMaterialConstraint(pushedConstraint, materialConstraintCollection, activeProductIdByProductMasterId);
                if (targetConstraint != null)
                {
                    if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                    {
                        // The target's current limits are passed as evidence of local values. Each
                        // call handles a single mode, so Limits and MinMax get separate link ids
                        // and flags.
                        ExecutePushPullLogic(targetConstraint, targetConstraint.LowerLimit, targetConstraint.UpperLimit, pushedConstraint, targetConstraint.LimitsCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.Limits);
                    }

                    if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                    {
                        ExecutePushPullLogic(targetConstraint, targetConstraint.Minimum, targetConstraint.Maximum, pushedConstraint, targetConstraint.MinMaxCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.MinMax);
                    }
                }
            }
        }

        public static void ApplyPushPull(this ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, List<MaterialConstraintFrameworkFormulaIdPair>? targetConsolidatedMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair>? pushedConsolidatedMaterialConstraintIdsWithFFIds)
        {
            var pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            consolidatedMaterialConstraints.ClearFrameworkValues(command.ConsolidatedMaterialConstraints, commandFrameworkFormulaInfo, settings, targetConsolidatedMaterialConstraintIdsWithFFIds, pushedConsolidatedMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            foreach (var pushedConstraint in command.ConsolidatedMaterialConstraints)
            {
                // Consolidated entries are matched on typed id and concentrate flag together. A
                // concentrate and a non-concentrate entry for the same material are therefore
                // separate targets.
                var targetConstraint = consolidatedMaterialConstraints
                    .FirstOrDefault(x => x.MaterialTypedId == pushedConstraint.MaterialTypedId && x.IsConcentrate == pushedConstraint.IsConcentrate);

                if (targetConstraint == null)
                {
                    // The new entry starts without values or links, so ExecutePushPullLogic will
                    // overwrite it rather than only link it.
                    targetConstraint = new ConsolidatedMaterialConstraint(pushedConstraint.MaterialTypedId.DomainTypeName, pushedConstraint.MaterialTypedId.Id, pushedConstraint.IsConcentrate)
                    {
                        Use = true,
                    };
                    consolidatedMaterialConstraints.Add(targetConstraint);
                }

                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.LowerLimit, targetConstraint.UpperLimit, pushedConstraint, targetConstraint.LimitsCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.Limits);
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.Minimum, targetConstraint.Maximum, pushedConstraint, targetConstraint.MinMaxCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.MinMax);
                }
            }
        }
        
        public static void ApplyPushPull(this ExternalMaterialConstraintCollection externalMaterialConstraints, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, List<MaterialConstraintFrameworkFormulaIdPair>? targetExternalMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair>? pushedExternalMaterialConstraintIdsWithFFIds)
        {
            var pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            externalMaterialConstraints.ClearFrameworkValues(command.ExternalMaterialConstraints, commandFrameworkFormulaInfo, settings, targetExternalMaterialConstraintIdsWithFFIds, pushedExternalMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            foreach (var pushedConstraint in command.ExternalMaterialConstraints)
            {
                // External constraints are matched on Id alone.
                var targetConstraint = externalMaterialConstraints.FirstOrDefault(x => x.Id == pushedConstraint.Id);
                if (targetConstraint == null)
                {
                    targetConstraint = new ExternalMaterialConstraint()
                    {
                        Id = pushedConstraint.Id,
                        Use = true,
                    };
                    externalMaterialConstraints.Add(targetConstraint);
                }

                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.LowerLimit, targetConstraint.UpperLimit, pushedConstraint, targetConstraint.LimitsCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.Limits);
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.Minimum, targetConstraint.Maximum, pushedConstraint, targetConstraint.MinMaxCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.MinMax);
                }
            }
        }

        /// <summary>
        /// Mirrors the generic material ClearFrameworkValues, but keys the entries by
        /// NutrientTypedId and matches the push target by NutrientId plus ConstraintTypeName.
        /// </summary>
        public static void ApplyPushPull(this NutrientConstraintCollection nutrientConstraints, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, List<NutrientConstraintFrameworkFormulaIdPair>? targetNutrientConstraintIdsWithFFIds, List<NutrientConstraintFrameworkFormulaIdPair>? pushedNutrientConstraintIdsWithFFIds)
        {
            // The nutrient mode comes from the analysis flags, not from the composition flags.
            var pushPullMode = settings.SetAnalysisLimits.DeterminePushPullMode(settings.SetAnalysisMinMax);

            List<NutrientConstraint> limitConstraintsToClear = [];
            List<NutrientConstraint> minMaxConstraintsToClear = [];

            // TheseFrameworkValues clears two kinds of target entry. The first is an entry
            // previously linked to this command's framework formula. The second is an entry for
            // which the pushed constraint carries a link from another framework formula and is
            // marked overwritten.
            if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
            {
                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    // The Func selects which framework info, limits or min/max, is compared
                    // against the command's framework formula.
                    limitConstraintsToClear = GetNutrientConstraintsValuesToClear(x => x.LimitsFrameworkFormulaInfo).ToList();
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    minMaxConstraintsToClear = GetNutrientConstraintsValuesToClear(x => x.MinMaxFrameworkFormulaInfo).ToList();
                }

                foreach (var pushedConstraint in command.NutrientConstraints)
                {
                    // SingleOrDefault throws if the pushed FFId list holds the same typed id more
                    // than once.
                    var targetConstraintIdsWithFFIds = pushedNutrientConstraintIdsWithFFIds.SingleOrDefault(x => x.ConstraintTypedId == pushedConstraint.NutrientTypedId);

                    if (targetConstraintIdsWithFFIds != null)
                    {
                        if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                        {
                            AddNutrientConstraintToClearIfNeeded(pushedConstraint.LimitsCommandId, targetConstraintIdsWithFFIds.LimitsFrameworkFormulaInfo, pushedConstraint.IsLimitsFrameworkValueOverwritten, pushedConstraint.NutrientTypedId, limitConstraintsToClear);
                        }

                        if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                        {
                            AddNutrientConstraintToClearIfNeeded(pushedConstraint.MinMaxCommandId, targetConstraintIdsWithFFIds.MinMaxFrameworkFormulaInfo, pushedConstraint.IsMinMaxFrameworkValueOverwritten, pushedConstraint.NutrientTypedId, minMaxConstraintsToClear);
                        }
                    }
                }
            }
            else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
            {
                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    limitConstraintsToClear = nutrientConstraints.Where(x => x.LimitsCommandId.HasValue).ToList();
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    minMaxConstraintsToClear = nutrientConstraints.Where(x => x.MinMaxCommandId.HasValue).ToList();
                }
            }

            // This call unlinks every listed entry. Values are erased only when the entry was not
            // locally overwritten or when OverwriteLocalValues is set.
            ClearFrameworkValues(limitConstraintsToClear, minMaxConstraintsToClear, settings.OverwriteLocalValues);

            foreach (var pushedConstraint in command.NutrientConstraints)
            {
                // Matching uses NutrientId and ConstraintTypeName, while the clearing above keys
                // on NutrientTypedId.
                var targetConstraint = nutrientConstraints.FirstOrDefault(x => x.NutrientId == pushedConstraint.NutrientId && x.ConstraintTypeName == pushedConstraint.ConstraintTypeName);

                if (targetConstraint == null)
                {
                    targetConstraint = new NutrientConstraint()
                    {
                        NutrientId = pushedConstraint.NutrientId,
                        ConstraintTypeName = pushedConstraint.ConstraintTypeName,
                        Use = true,
                    };
                    nutrientConstraints.Add(targetConstraint);
                }

                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.LowerLimit, targetConstraint.UpperLimit, pushedConstraint, targetConstraint.LimitsCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.Limits);
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    ExecutePushPullLogic(targetConstraint, targetConstraint.Minimum, targetConstraint.Maximum, pushedConstraint, targetConstraint.MinMaxCommandId, settings.OverwriteLocalValues, command.Id, FormulaPushPullMode.MinMax);
                }
            }
            // The explicit return separates the method body from the local functions that follow,
            // which capture useRecipeVersions, commandFrameworkFormulaInfo and the FFId lists.
            return;

            // Returns the target entries whose recorded framework formula equals the command's.
            // For example, with useRecipeVersions false and command FrameworkFormulaId 12, only
            // pairs recorded with id 12 match.
            IEnumerable<NutrientConstraint> GetNutrientConstraintsValuesToClear(Func<NutrientConstraintFrameworkFormulaIdPair, FrameworkFormulaInfo> frameworkFormulaInfoFactory)
            {
                // With recipe versions on, the comparison uses FrameworkFormulaMasterGuid, so
                // pairs recorded against any formula with the same master guid match. A null
                // framework info compares as null and fails to match a non-null command value.
                Func<NutrientConstraintFrameworkFormulaIdPair, bool> predicate = x => useRecipeVersions switch
                {
                    false => frameworkFormulaInfoFactory(x)?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId,
                    true => frameworkFormulaInfoFactory(x)?.FrameworkFormulaMasterGuid == commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                };
                var constraintIdsToClear = targetNutrientConstraintIdsWithFFIds.Where(predicate).Select(x => x.ConstraintTypedId).ToHashSet();

                return nutrientConstraints.Where(x => constraintIdsToClear.Contains(x.NutrientTypedId)).ToList();
            }

            void AddNutrientConstraintToClearIfNeeded(int? commandId, FrameworkFormulaInfo? pushedConstraintFFInfo, bool isFrameworkValueOverwritten, NutrientTypedId nutrientTypedId, List<NutrientConstraint> constraintsToClear)
            {
                // This is the reverse test of the predicate above: true when the pushed entry's
                // framework info differs from the command's, including when that info is null.
                bool isDifferentFrameworkFormula = useRecipeVersions switch
                {
                    false => pushedConstraintFFInfo?.FrameworkFormulaId != commandFrameworkFormulaInfo.FrameworkFormulaId,
                    true => pushedConstraintFFInfo?.FrameworkFormulaMasterGuid != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                };

                // The entry is cleared only when all three conditions hold. A pushed value with no
                // link id, the same framework formula, or no local overwrite leaves the target
                // untouched.
                if (commandId.HasValue && isDifferentFrameworkFormula && isFrameworkValueOverwritten)
                {
                    // SingleOrDefault throws if the target holds two nutrient constraints with the
                    // same typed id.
                    var nutrientConstraintToClear = nutrientConstraints.SingleOrDefault(x => x.NutrientTypedId == nutrientTypedId);
                    if (nutrientConstraintToClear != null)
                    {
                        constraintsToClear.Add(nutrientConstraintToClear);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes pushedCommand parameterValues to targetFormula parameterValues. This function must be executed before CalculateExpressions. CalculateExpressions MUST run after this method.
        /// </summary>
        public static void ApplyPushPull(this ParameterValueCollection parameterValues, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, ParameterCalculator? parameterCalculator, List<ParameterValueFrameworkFormulaIdPair>? targetParameterIdsWithFFIds, List<ParameterValueFrameworkFormulaIdPair>? pushedParameterIdsWithFFIds)
        {
            // Follows the same clear-then-apply pattern as the constraint overloads, but uses a
            // single PushPullCommandId and overwrite flag instead of separate limits and min/max
            // links.
            List<ParameterValue> parameterValuesToClear = [];

            if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
            {
                // The predicate selects target FFId pairs whose framework formula matches the
                // command's, compared by id or by master guid depending on useRecipeVersions.
                Func<ParameterValueFrameworkFormulaIdPair, bool> predicate = x => useRecipeVersions switch
                {
                    false => x.FrameworkFormulaInfo?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId,
                    true => x.FrameworkFormulaInfo?.FrameworkFormulaMasterGuid == commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                };

                var parameterIdsToClear = targetParameterIdsWithFFIds.Where(predicate).Select(x => x.ParameterId).ToHashSet();
                parameterValuesToClear = parameterValues.Where(x => parameterIdsToClear.Contains(x.ParameterId)).ToList();

                foreach (var pushedConstraint in command.ParameterValues)
                {
                    var targetConstraintIdsWithFFIds = pushedParameterIdsWithFFIds.SingleOrDefault(x => x.ParameterId == pushedConstraint.ParameterId);

                    if (targetConstraintIdsWithFFIds != null)
                    {
                        bool isDifferentFrameworkFormula = useRecipeVersions switch
                        {
                            false => targetConstraintIdsWithFFIds.FrameworkFormulaInfo?.FrameworkFormulaId != commandFrameworkFormulaInfo.FrameworkFormulaId,
                            true => targetConstraintIdsWithFFIds.FrameworkFormulaInfo?.FrameworkFormulaMasterGuid != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                        };

                        // The same three-way test as the nutrient local function. Only pushed
                        // values linked elsewhere and marked overwritten cause a matching target
                        // value to be cleared.
                        if (pushedConstraint.PushPullCommandId.HasValue && isDifferentFrameworkFormula && pushedConstraint.IsFrameworkValueOverwritten)
                        {
                            var parameterValueToClear = parameterValues.SingleOrDefault(x => x.ParameterId == pushedConstraint.ParameterId);
                            if (parameterValueToClear != null)
                            {
                                parameterValuesToClear.Add(parameterValueToClear);
                            }
                        }
                    }
                }
            }
            else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
            {
                // Every linked parameter value is unlinked, regardless of which framework formula
                // it came from.
                parameterValuesToClear = parameterValues.Where(x => x.PushPullCommandId.HasValue).ToList();
            }

            // PushPullCommandId is always removed here. The four persisted values are erased and
            // the overwrite flag is reset only when the value was not locally overwritten or when
            // OverwriteLocalValues is set.
            foreach (var parameterValueToClear in parameterValuesToClear)
            {
                parameterValueToClear.PushPullCommandId = null;
                if (!parameterValueToClear.IsFrameworkValueOverwritten || settings.OverwriteLocalValues)
                {
                    Map(parameterValueToClear, null);
                    parameterValueToClear.IsFrameworkValueOverwritten = false;
                }
            }

            foreach (var pushedParameterValue in command.ParameterValues)
            {
                var targetParameter = parameterValues.FirstOrDefault(x => x.ParameterId == pushedParameterValue.ParameterId);
                if (targetParameter == null)
                {
                    targetParameter = new ParameterValue(pushedParameterValue.ParameterId);
                    parameterValues.Add(targetParameter);
                }

                // Parameters still linked after clearing are left as they are, both in value and
                // in link.
                if (targetParameter.PushPullCommandId == null)
                {
                    // This check reads Value rather than PersistedValue. When any of these four
                    // values is present and local values are kept, the parameter is only linked,
                    // and its overwrite flag is set to true.
                    if ((targetParameter.MaximumPersistedValue != null || targetParameter.MinimumPersistedValue != null || targetParameter.TargetPersistedValue != null || targetParameter.Value != null) && (!settings.OverwriteLocalValues)) //This is the case where we do not overwrite local values
                    {
                        // LinkFrameworkConstraintIfNeeded returns without linking when the pushed
                        // value has no persisted values, so an empty push leaves the target
                        // unlinked.
                        LinkFrameworkConstraintIfNeeded(command.Id, pushedParameterValue, targetParameter, true);
                    }
                    else
                    {
                        Map(targetParameter, pushedParameterValue);
                        LinkFrameworkConstraintIfNeeded(command.Id, pushedParameterValue, targetParameter);
                    }

                    // With no calculator, expressionCalc stays null and
                    // UpdateParameterValuesAffectedByExpressions returns at once. Expressions are
                    // evaluated after each parameter, not once at the end.
                    List<int>? expressionCalc = null;

                    parameterCalculator?.CalculateExpressions(targetParameter.Parameter, out expressionCalc);
                    UpdateParameterValuesAffectedByExpressions(expressionCalc, parameterValues);
                }
            }
        }

        /// <summary>
        /// Marks linked parameters whose values were recalculated from expressions as overwritten.
        /// Unlinked parameters and ids not found in the collection are ignored. A null list means
        /// nothing was recalculated.
        /// </summary>
        public static void UpdateParameterValuesAffectedByExpressions(List<int>? parameterIdsAfterRecalculatingExpressions, ParameterValueCollection parameterValues)
        {
            if (parameterIdsAfterRecalculatingExpressions == null)
            {
                return;
            }

            foreach (var affectedParameterId in parameterIdsAfterRecalculatingExpressions)
            {
                // SingleOrDefault throws if two parameter values share a ParameterId.
                if (parameterValues.SingleOrDefault(x => x.ParameterId == affectedParameterId) is { } affectedParameter && affectedParameter.PushPullCommandId != null)
                {
                    affectedParameter.IsFrameworkValueOverwritten = true;
                }
            }
        }

        /// <summary>
        /// True as soon as any constraint in any of the five collections carries a limits, min/max
        /// or parameter command id.
        /// </summary>
        public static bool HasPushPullData(Formula formula) =>
            formula.MaterialConstraints.Any(x => x.LimitsCommandId != null || x.MinMaxCommandId != null)
            || formula.ConsolidatedMaterialConstraints.Any(x => x.LimitsCommandId != null || x.MinMaxCommandId != null)
            || formula.ExternalMaterialConstraints.Any(x => x.LimitsCommandId != null || x.MinMaxCommandId != null)
            || formula.NutrientConstraints.Any(x => x.LimitsCommandId != null || x.MinMaxCommandId != null)
            || formula.ParameterValues.Any(x => x.PushPullCommandId != null);

        /// <summary>
        /// A pushed ProductMaster constraint whose id appears in the map is matched to the target's
        /// Product constraint with the mapped id and the same concentrate flag. For example, with
        /// the map {7→42}, master 7 matches Product 42. An unmapped master falls through to the
        /// typed-id match.
        /// </summary>
        private static MaterialConstraint? GetMaterialConstraint(MaterialConstraint pushedConstraint, MaterialConstraintCollection targetMaterialConstraints, Dictionary<int, int> activeProductIdByProductMasterId)
        {
            if (pushedConstraint.DomainType.Name == BestmixDomainType.ProductMaster.Name &&
                activeProductIdByProductMasterId.TryGetValue(pushedConstraint.Id, out var productId))
            {
                return targetMaterialConstraints.FirstOrDefault(x => x.DomainType == BestmixDomainType.Product && x.Id == productId && x.IsConcentrate == pushedConstraint.IsConcentrate);
            }

            return targetMaterialConstraints
                .FirstOrDefault(x => x.MaterialTypedId == pushedConstraint.MaterialTypedId && x.IsConcentrate == pushedConstraint.IsConcentrate);
        }

        /// <summary>
        /// With a commandId, only entries linked to that command are unlinked, and a null link
        /// becomes 0 through GetValueOrDefault. Without one, every linked entry is unlinked. The
        /// return value reports whether anything was unlinked.
        /// </summary>
        public static bool ClearFrameworkReferences<T>(BlobValueCollection<T> constraintCollection, int? commandId = null, bool canRemoveFrameworkValues = false)
            where T : BlobValue, IHasPushPullFrameworkConstraintValue, new()
        {
            var limitConstraintsToClear = constraintCollection
                .Where(x => commandId != null ? x.LimitsCommandId.GetValueOrDefault() == commandId : x.LimitsCommandId.HasValue).ToList();

            foreach (var limitConstraintToClear in limitConstraintsToClear)
            {
                // Values are erased only when removal is allowed and the entry was not locally
                // overwritten. Otherwise the values stay as plain local values and the overwrite
                // flag is reset to false.
                if (canRemoveFrameworkValues && limitConstraintToClear.IsLimitsFrameworkValueOverwritten == false)
                {
                    limitConstraintToClear.Map(null, FormulaPushPullMode.Limits);
                    limitConstraintToClear.LimitsCommandId = null;
                }
                else
                {
                    limitConstraintToClear.LimitsCommandId = null;
                    limitConstraintToClear.IsLimitsFrameworkValueOverwritten = false;
                }
            }

            var minMaxConstraintsToClear = constraintCollection
                .Where(x => commandId != null ? x.MinMaxCommandId.GetValueOrDefault() == commandId : x.MinMaxCommandId.HasValue).ToList();

            foreach (var minMaxConstraintToClear in minMaxConstraintsToClear)
            {
                // The same rule as for limits, applied independently to the min/max link, so one
                // entry can lose one link and keep the other.
                if (canRemoveFrameworkValues && minMaxConstraintToClear.IsMinMaxFrameworkValueOverwritten == false)
                {
                    minMaxConstraintToClear.Map(null, FormulaPushPullMode.MinMax);
                    minMaxConstraintToClear.MinMaxCommandId = null;
                }
                else
                {
                    minMaxConstraintToClear.MinMaxCommandId = null;
                    minMaxConstraintToClear.IsMinMaxFrameworkValueOverwritten = false;
                }
            }

            return limitConstraintsToClear.Count > 0 || minMaxConstraintsToClear.Count > 0;
        }

        /// <summary>
        /// The parameter counterpart of the generic overload. Map(null) erases all four persisted
        /// values at once.
        /// </summary>
        public static bool ClearFrameworkReferences(ParameterValueCollection parameterValues, int? commandId = null, bool canRemoveFrameworkValues = false)
        {
            var constraintsToClear = parameterValues.Where(x => commandId != null ? x.PushPullCommandId.GetValueOrDefault() == commandId : x.PushPullCommandId.HasValue).ToList();

            foreach (var constraintToClear in constraintsToClear)
            {
                if (canRemoveFrameworkValues && constraintToClear.IsFrameworkValueOverwritten == false)
                {
                    constraintToClear.Map(null);
                    constraintToClear.PushPullCommandId = null;
                }
                else
                {
                    constraintToClear.PushPullCommandId = null;
                    constraintToClear.IsFrameworkValueOverwritten = false;
                }
            }

            return constraintsToClear.Count > 0;
        }

        /// <summary>
        /// This function is used to update the target constraint based on the framework constraint
        /// </summary>
        public static void ApplyFrameworkConstraint(int commandId, IHasPushPullFrameworkConstraintValue frameworkConstraint, IHasPushPullFrameworkConstraintValue targetConstraint, FormulaPushPullMode pushPullMode)
        {
            // Unlike ExecutePushPullLogic, this ignores existing links and local values. It
            // overwrites whenever the framework constraint has a value in the mode. Only a mode
            // with no framework values leaves the target unchanged.
            if (HasConstraintValue(frameworkConstraint, pushPullMode))
            {
                OverwriteTargetConstraint(frameworkConstraint, targetConstraint, pushPullMode);
                LinkFrameworkConstraintIfNeeded(commandId, frameworkConstraint, targetConstraint, pushPullMode);
            }
        }

        /// <summary>
        /// Returns early when the target is already linked in this mode or the pushed constraint
        /// has no value in it. For example, with a target LowerLimit of 2 and OverwriteLocalValues
        /// false, the target keeps 2, is linked, and is flagged overwritten. With
        /// OverwriteLocalValues true, the pushed limits replace it and the flag becomes false.
        /// </summary>
        private static void ExecutePushPullLogic(IHasPushPullFrameworkConstraintValue targetConstraint, double? targetConstraintValue1, double? targetConstraintValue2, IHasPushPullFrameworkConstraintValue pushedConstraint, int? existingCommandId, bool overwriteLocalValues, int commandId, FormulaPushPullMode pushPullMode)
        {
            if (existingCommandId != null || !HasConstraintValue(pushedConstraint, pushPullMode))
            {
                return;
            }

            if ((targetConstraintValue1 != null || targetConstraintValue2 != null) && (!overwriteLocalValues)) //This is the case where we do not overwrite local values
            {
                LinkFrameworkConstraintIfNeeded(commandId, pushedConstraint, targetConstraint, pushPullMode, true);
            }
            else
            {
                OverwriteTargetConstraint(pushedConstraint, targetConstraint, pushPullMode);
                LinkFrameworkConstraintIfNeeded(commandId, pushedConstraint, targetConstraint, pushPullMode);
            }
        }

        private static void OverwriteTargetConstraint(IHasPushPullFrameworkConstraintValue frameworkConstraint, IHasPushPullFrameworkConstraintValue targetconstraint, FormulaPushPullMode pushPullMode)
        {
            // The constraint type name is copied too, so a pushed change of constraint type
            // reaches the target together with the values.
            targetconstraint.Map(frameworkConstraint, pushPullMode);
            targetconstraint.ConstraintTypeName = frameworkConstraint.ConstraintTypeName;
        }

        /// <summary>
        /// Each enabled mode gets its own link id and flag. altIsFrameworkValueOverwritten is true
        /// only when local values were kept instead of being copied.
        /// </summary>
        private static void LinkFrameworkConstraintIfNeeded(int commandId, IHasPushPullFrameworkConstraintValue frameworkConstraint, IHasPushPullFrameworkConstraintValue targetConstraint, FormulaPushPullMode pushPullMode, bool altIsFrameworkValueOverwritten = false)
        {
            if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
            {
                // Keeps the pushed entry's own link unless it was locally overwritten. For
                // example, with command 9: a pushed LimitsCommandId of 5 that is not overwritten
                // gives 5, an overwritten one gives 9, and a null one gives 9.
                int realCommandId = frameworkConstraint.IsLimitsFrameworkValueOverwritten ? commandId : frameworkConstraint.LimitsCommandId.GetValueOrDefault(commandId);
                targetConstraint.LimitsCommandId = realCommandId;
                targetConstraint.IsLimitsFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
            }

            if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
            {
                int realCommandId = frameworkConstraint.IsMinMaxFrameworkValueOverwritten ? commandId : frameworkConstraint.MinMaxCommandId.GetValueOrDefault(commandId);
                targetConstraint.MinMaxCommandId = realCommandId;
                targetConstraint.IsMinMaxFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
            }
        }

        private static void LinkFrameworkConstraintIfNeeded(int commandId, ParameterValue frameworkConstraint, ParameterValue targetConstraint, bool altIsFrameworkValueOverwritten = false)
        {
            // A pushed parameter with no persisted values links nothing, so the target's existing
            // link and flag are left as they were.
            if (!HasConstraintValue(frameworkConstraint))
            {
                return;
            }

            // Uses the same origin rule as the constraint overload: it inherits the pushed link id
            // unless the pushed value was overwritten or unlinked, in which case the current
            // command id is used.
            int realCommandId = frameworkConstraint.IsFrameworkValueOverwritten ? commandId : frameworkConstraint.PushPullCommandId.GetValueOrDefault(commandId);
            targetConstraint.PushPullCommandId = realCommandId;
            targetConstraint.IsFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
        }

        /// <summary>
        /// Selects which material-type entries to unlink before the push. It applies the
        /// TheseFrameworkValues or AllFrameworkValues rule to each enabled mode, then delegates to
        /// the non-generic ClearFrameworkValues.
        /// </summary>
        private static void ClearFrameworkValues<T>(this BlobValueCollection<T> constraintCollection, BlobValueCollection<T> commandConstraintCollection, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, List<MaterialConstraintFrameworkFormulaIdPair>? targetConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair>? pushedConstraintIdsWithFFIds, FormulaPushPullMode pushPullMode, bool useRecipeVersions) where T : BlobValue, IHasPushPullFrameworkMaterialConstraintValue, new()
        {
            List<T> limitConstraintsToClear = [];
            List<T> minMaxConstraintsToClear = [];

            if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
            {
                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    limitConstraintsToClear = GetConstraintsValuesToClear(x => x.LimitsFrameworkFormulaInfo);
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    minMaxConstraintsToClear = GetConstraintsValuesToClear(x => x.MinMaxFrameworkFormulaInfo);
                }

                foreach (var pushedConstraint in commandConstraintCollection)
                {
                    // SingleOrDefault throws if the pushed FFId list repeats a typed id.
                    var targetConstraintIdsWithFFIds = pushedConstraintIdsWithFFIds.SingleOrDefault(x => x.ConstraintTypedId == pushedConstraint.MaterialTypedId);

                    if (targetConstraintIdsWithFFIds != null)
                    {
                        if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                        {
                            AddConstraintToClearIfNeeded(pushedConstraint.LimitsCommandId, targetConstraintIdsWithFFIds.LimitsFrameworkFormulaInfo, pushedConstraint.IsLimitsFrameworkValueOverwritten, pushedConstraint.MaterialTypedId, limitConstraintsToClear);
                        }

                        if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                        {
                            AddConstraintToClearIfNeeded(pushedConstraint.MinMaxCommandId, targetConstraintIdsWithFFIds.MinMaxFrameworkFormulaInfo, pushedConstraint.IsMinMaxFrameworkValueOverwritten, pushedConstraint.MaterialTypedId, minMaxConstraintsToClear);
                        }
                    }
                }
            }
            else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
            {
                if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
                {
                    limitConstraintsToClear = constraintCollection.Where(x => x.LimitsCommandId.HasValue).ToList();
                }

                if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
                {
                    minMaxConstraintsToClear = constraintCollection.Where(x => x.MinMaxCommandId.HasValue).ToList();
                }
            }

            ClearFrameworkValues(limitConstraintsToClear, minMaxConstraintsToClear, settings.OverwriteLocalValues);
            return;

            List<T> GetConstraintsValuesToClear(Func<MaterialConstraintFrameworkFormulaIdPair, FrameworkFormulaInfo> frameworkFormulaInfoFactory)
            {
                Func<MaterialConstraintFrameworkFormulaIdPair, bool> predicate = x => useRecipeVersions switch
                {
                    false => frameworkFormulaInfoFactory(x)?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId,
                    true => frameworkFormulaInfoFactory(x)?.FrameworkFormulaMasterGuid == commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                };

                // The hash set holds only typed ids, so all target entries with a matching
                // MaterialTypedId are selected, whatever their concentrate flag.
                var constraintIdsToClear = targetConstraintIdsWithFFIds.Where(predicate).Select(x => x.ConstraintTypedId).ToHashSet();

                return constraintCollection.Where(x => constraintIdsToClear.Contains(x.MaterialTypedId)).ToList();
            }

            void AddConstraintToClearIfNeeded(int? commandId, FrameworkFormulaInfo? frameworkFormulaInfo, bool isFrameworkValueOverwritten, NorrorelTypedId materialTypedId, List<T> constraintsToClear)
            {
                bool isDifferentFrameworkFormula = useRecipeVersions switch
                {
                    false => frameworkFormulaInfo?.FrameworkFormulaId != commandFrameworkFormulaInfo.FrameworkFormulaId,
                    true => frameworkFormulaInfo?.FrameworkFormulaMasterGuid != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                };

                if (commandId.HasValue && isDifferentFrameworkFormula && isFrameworkValueOverwritten)
                {
                    // Unlike the nutrient version, this adds every target entry with the typed id,
                    // for example both a concentrate and a non-concentrate entry.
                    foreach (var materialConstraintToClear in constraintCollection.Where(x => x.MaterialTypedId == materialTypedId))
                    {
                        constraintsToClear.Add(materialConstraintToClear);
                    }
                }
            }
        }

        /// <summary>
        /// The command id is always removed. Values are erased only when not locally overwritten or
        /// when overwriting is allowed. For example, an overwritten entry with OverwriteLocalValues
        /// false keeps its values and flag but loses its link, which lets ExecutePushPullLogic
        /// process it again.
        /// </summary>
        private static void ClearFrameworkValues(IEnumerable<IHasPushPullFrameworkConstraintValue> limitConstraintsToClear, IEnumerable<IHasPushPullFrameworkConstraintValue> minMaxConstraintsToClear, bool overwriteLocalValues)
        {
            foreach (var constraint in limitConstraintsToClear)
            {
                constraint.LimitsCommandId = null;
                if (!constraint.IsLimitsFrameworkValueOverwritten || overwriteLocalValues)
                {
                    constraint.Map(null, FormulaPushPullMode.Limits);
                    constraint.IsLimitsFrameworkValueOverwritten = false;
                }
            }

            foreach (var constraint in minMaxConstraintsToClear)
            {
                constraint.MinMaxCommandId = null;
                if (!constraint.IsMinMaxFrameworkValueOverwritten || overwriteLocalValues)
                {
                    constraint.Map(null, FormulaPushPullMode.MinMax);
                    constraint.IsMinMaxFrameworkValueOverwritten = false;
                }
            }
        }

        /// <summary>
        /// Copies only the pair or pairs belonging to the mode. A null source sets those fields to
        /// null, which is how the clearing code erases values.
        /// </summary>
        private static void Map(this IHasMinMaxLowerUpperLimit target, IHasMinMaxLowerUpperLimit? source, FormulaPushPullMode pushPullMode)
        {
            if (pushPullMode is FormulaPushPullMode.MinMax or FormulaPushPullMode.LimitsMinMax)
            {
                target.Minimum = source?.Minimum;
                target.Maximum = source?.Maximum;
            }

            if (pushPullMode is FormulaPushPullMode.Limits or FormulaPushPullMode.LimitsMinMax)
            {
                target.LowerLimit = source?.LowerLimit;
                target.UpperLimit = source?.UpperLimit;
            }
        }

        private static void Map(this ParameterValue target, ParameterValue? source)
        {
            // All four persisted values are copied or nulled together. No single field is ever
            // mapped alone.
            target.PersistedValue = source?.PersistedValue;
            target.TargetPersistedValue = source?.TargetPersistedValue;
            target.MaximumPersistedValue = source?.MaximumPersistedValue;
            target.MinimumPersistedValue = source?.MinimumPersistedValue;
        }

        /// <summary>
        /// True when at least one bound of the mode is set. Any mode other than the three handled
        /// here throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool HasConstraintValue(IHasMinMaxLowerUpperLimit iHasMinMaxLowerUpperLimit, FormulaPushPullMode pushPullMode) => pushPullMode switch
        {
            FormulaPushPullMode.Limits => iHasMinMaxLowerUpperLimit.LowerLimit != null || iHasMinMaxLowerUpperLimit.UpperLimit != null,
            FormulaPushPullMode.MinMax => iHasMinMaxLowerUpperLimit.Minimum != null || iHasMinMaxLowerUpperLimit.Maximum != null,
            FormulaPushPullMode.LimitsMinMax => iHasMinMaxLowerUpperLimit.LowerLimit != null || iHasMinMaxLowerUpperLimit.UpperLimit != null || iHasMinMaxLowerUpperLimit.Minimum != null || iHasMinMaxLowerUpperLimit.Maximum != null,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullMode is not supported is this context")
        };

        private static bool HasConstraintValue(ParameterValue parameterValue)
        {
            var hasMinimum = parameterValue.MinimumPersistedValue != null;
            var hasMaximum = parameterValue.MaximumPersistedValue != null;
            var hasTarget = parameterValue.TargetPersistedValue != null;
            var hasValue = parameterValue.PersistedValue != null;
            // True when any one of the four persisted values is set.
            return hasMinimum || hasMaximum || hasTarget || hasValue;
        }
    }
}
