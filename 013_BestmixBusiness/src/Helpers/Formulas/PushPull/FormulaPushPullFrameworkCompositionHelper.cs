/*
 * Copies framework-formula composition values (limits and minimum/maximum) from a push/pull
 * command into a target formula's material, consolidated and external constraint collections.
 * GetActiveProductIdByProductMasterId builds a map from product master id to active product id,
 * and GetMaterialConstraint uses it so that a pushed ProductMaster constraint finds its Product
 * counterpart on the target. AddMissingMaterials can add unmatched material constraints. Each
 * ApplyPushPull overload derives a flags mode from the settings and calls ClearFrameworkValues to
 * clear earlier framework values. It then runs the generic helper once per enabled mode for each
 * pushed constraint, passing object-typed adapters that cast to
 * IHasPushPullFrameworkMaterialConstraintValue. The consolidated and external overloads create
 * missing targets themselves; the material overload only updates constraints it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Formulas.PushPull
{
    internal static class FormulaPushPullFrameworkCompositionHelper
    {
        /// <summary>
        /// The map is built only when the target has at least one non-historical Product
        /// constraint; otherwise it stays empty. For example, included products {Id 5, master 2,
        /// active} and {Id 4, master 2, inactive} give {2: 5}, provided every non-historical
        /// Product constraint id on the target is 5.
        /// </summary>
        public static Dictionary<int, int> GetActiveProductIdByProductMasterId(Formula targetFormula)
        {
            Dictionary<int, int> activeProductIdByProductMasterId;

            if (targetFormula.MaterialConstraints.Any(x => x.DomainType == BestmixDomainType.Product && x.IsHistoricalProduct == false))
            {
                Ensure.NotNull(targetFormula.IncludedSubProducts, "IncludedSubProducts are needed to create a mapping between product master id and product id.");
                // Only active versions are kept, so each master id points at its active product
                // and never at an older version.
                List<Domain.DomainObjects.Formulas.Product> activeIncludedProducts = targetFormula.IncludedSubProducts.Where(x => x.ActiveVersion).ToList();

                // Validation to ensure that every target MaterialConstraint is present
                foreach (MaterialConstraint targetConstraint in targetFormula.MaterialConstraints.Where(x => x.DomainType == BestmixDomainType.Product && x.IsHistoricalProduct == false))
                {
                    // The id list is projected again for each constraint; a constraint id missing
                    // from the active products hands Ensure.That a false condition and the message
                    // naming that id.
                    Ensure.That(activeIncludedProducts.Select(x => x.Id).Contains(targetConstraint.Id), $"The product with id {targetConstraint.Id} is not present in the active IncludedSubProducts. This is needed to create a mapping between product master id and product id.");
                }

                // Distinct removes repeated identical (master, id) pairs. Two active products with
                // the same master id but different ids still collide, and ToDictionary throws
                // ArgumentException on the duplicate key.
                activeProductIdByProductMasterId = activeIncludedProducts.Select(x => new { x.ProductMasterId, Id = x.Id })
                    .Distinct()
                    .ToDictionary(x => x.ProductMasterId, x => x.Id);
            }
            else
            {
                // With an empty map, GetMaterialConstraint falls back to plain typed-id matching
                // for every pushed constraint.
                activeProductIdByProductMasterId = new Dictionary<int, int>();
            }

            return activeProductIdByProductMasterId;
        }

        /// <summary>
        /// Adds only identity for pushed constraints that have no match; limit and min/max values
        /// are left for ApplyPushPull. Matching uses the same product-master mapping as
        /// ApplyPushPull, so a mapped ProductMaster is not added a second time. An unmapped one is
        /// added under its ProductMaster typed id.
        /// </summary>
        public static void AddMissingMaterials(this MaterialConstraintCollection materialConstraintCollection, PushPullCommand command, Dictionary<int, int> activeProductIdByProductMasterId)
        {
            // The check spans the whole target collection, so a single historical product stops
            // every addition, not just product ones.
            if (materialConstraintCollection.Any(x => x.IsHistoricalProduct))
            {
                // We never add an historical product.
                return;
            }

            foreach (MaterialConstraint pushedConstraint in command.MaterialConstraints)
            {
                MaterialConstraint? matchingTargetConstraint = materialConstraintCollection.GetMaterialConstraint(pushedConstraint, activeProductIdByProductMasterId);

                if (matchingTargetConstraint == null)
                {
                    // Only the typed id and concentrate flag are copied, and Use is switched on so
                    // the new material takes part in the formula.
                    MaterialConstraint newTargetConstraint = new MaterialConstraint(pushedConstraint.MaterialTypedId, pushedConstraint.IsConcentrate) { Use = true };
                    materialConstraintCollection.Add(newTargetConstraint);
                }
            }
        }

        /// <summary>
        /// Pushed constraints with no match in the target are skipped here. They receive values
        /// only if they were added beforehand, for example by AddMissingMaterials.
        /// </summary>
        public static void ApplyPushPull(this MaterialConstraintCollection materialConstraintCollection, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, Dictionary<int, int> activeProductIdByProductMasterId, List<MaterialConstraintFrameworkFormulaIdPair> targetMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair> pushedMaterialConstraintIdsWithFFIds)
        {
            // The mode is a flags value; Limits and MinMax are tested separately below, so both
            // can run for the same constraint.
            FormulaPushPullMode pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            // Clearing runs before the push loop, so candidates from the current or earlier
            // commands are cleared first. Values written by this command afterwards are not wiped
            // in the same call.
            materialConstraintCollection.ClearFrameworkValues(command.MaterialConstraints, commandFrameworkFormulaInfo, settings, targetMaterialConstraintIdsWithFFIds, pushedMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            foreach (MaterialConstraint pushedConstraint in command.MaterialConstraints)
            {
                MaterialConstraint? targetConstraint = materialConstraintCollection.GetMaterialConstraint(pushedConstraint, activeProductIdByProductMasterId);

                if (targetConstraint != null)
                {
                    if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                    {
                        // Passes the target's current LowerLimit/UpperLimit pair and
                        // LimitsCommandId together with the command id and the three adapters. The
                        // generic helper then decides how the pushed values and the link are
                        // applied.
                        FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                            targetConstraint,
                            targetConstraint.LowerLimit,
                            targetConstraint.UpperLimit,
                            pushedConstraint,
                            targetConstraint.LimitsCommandId,
                            settings.OverwriteLocalValues,
                            command.Id,
                            FormulaPushPullMode.Limits,
                            HasConstraintValue,
                            LinkFrameworkConstraintIfNeeded,
                            Map
                        );
                    }

                    if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                    {
                        // Same call for the Minimum/Maximum pair, keyed on MinMaxCommandId, so
                        // limits and min/max keep separate command links.
                        FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                            targetConstraint,
                            targetConstraint.Minimum,
                            targetConstraint.Maximum,
                            pushedConstraint,
                            targetConstraint.MinMaxCommandId,
                            settings.OverwriteLocalValues,
                            command.Id,
                            FormulaPushPullMode.MinMax,
                            HasConstraintValue,
                            LinkFrameworkConstraintIfNeeded,
                            Map
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Consolidated constraints match on typed id and concentrate flag only, with no
        /// product-master mapping. Missing targets are created here rather than in a separate step.
        /// </summary>
        public static void ApplyPushPull(this ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, List<MaterialConstraintFrameworkFormulaIdPair> targetConsolidatedMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair> pushedConsolidatedMaterialConstraintIdsWithFFIds)
        {
            FormulaPushPullMode pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            consolidatedMaterialConstraints.ClearFrameworkValues(command.ConsolidatedMaterialConstraints, commandFrameworkFormulaInfo, settings, targetConsolidatedMaterialConstraintIdsWithFFIds, pushedConsolidatedMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            // Add new constraints and push pushed values
            foreach (ConsolidatedMaterialConstraint pushedConstraint in command.ConsolidatedMaterialConstraints)
            {
                // Typed id and concentrate flag together identify the target, so a concentrate and
                // a non-concentrate entry of the same material are kept apart.
                ConsolidatedMaterialConstraint? targetConstraint = consolidatedMaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == pushedConstraint.MaterialTypedId && x.IsConcentrate == pushedConstraint.IsConcentrate);

                if (targetConstraint == null)
                {
                    // The new target is rebuilt from the pushed typed id's domain type name and id
                    // and is switched on before values are pushed into it.
                    targetConstraint = new ConsolidatedMaterialConstraint(pushedConstraint.MaterialTypedId.DomainTypeName, pushedConstraint.MaterialTypedId.Id, pushedConstraint.IsConcentrate) { Use = true };
                    consolidatedMaterialConstraints.Add(targetConstraint);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                        targetConstraint,
                        targetConstraint.LowerLimit,
                        targetConstraint.UpperLimit,
                        pushedConstraint,
                        targetConstraint.LimitsCommandId,
                        settings.OverwriteLocalValues,
                        command.Id,
                        FormulaPushPullMode.Limits,
                        HasConstraintValue,
                        LinkFrameworkConstraintIfNeeded,
                        Map
                    );
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                        targetConstraint,
                        targetConstraint.Minimum,
                        targetConstraint.Maximum,
                        pushedConstraint,
                        targetConstraint.MinMaxCommandId,
                        settings.OverwriteLocalValues,
                        command.Id,
                        FormulaPushPullMode.MinMax,
                        HasConstraintValue,
                        LinkFrameworkConstraintIfNeeded,
                        Map
                    );
                }
            }
        }

        /// <summary>
        /// External constraints match on Id alone; unlike the other two overloads, the concentrate
        /// flag plays no part.
        /// </summary>
        public static void ApplyPushPull(this ExternalMaterialConstraintCollection externalMaterialConstraints, PushPullCommand command, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, bool useRecipeVersions, List<MaterialConstraintFrameworkFormulaIdPair> targetExternalMaterialConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair> pushedExternalMaterialConstraintIdsWithFFIds)
        {
            FormulaPushPullMode pushPullMode = settings.SetCompositionLimits.DeterminePushPullMode(settings.SetCompositionMinMax);

            externalMaterialConstraints.ClearFrameworkValues(command.ExternalMaterialConstraints, commandFrameworkFormulaInfo, settings, targetExternalMaterialConstraintIdsWithFFIds, pushedExternalMaterialConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            // Add missing and push pushed values
            foreach (ExternalMaterialConstraint pushedConstraint in command.ExternalMaterialConstraints)
            {
                ExternalMaterialConstraint? targetConstraint = externalMaterialConstraints.FirstOrDefault(x => x.Id == pushedConstraint.Id);

                if (targetConstraint == null)
                {
                    // A missing external constraint is created with only Id and Use set; its
                    // values come from the push logic below.
                    targetConstraint = new ExternalMaterialConstraint() { Id = pushedConstraint.Id, Use = true };
                    externalMaterialConstraints.Add(targetConstraint);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                        targetConstraint,
                        targetConstraint.LowerLimit,
                        targetConstraint.UpperLimit,
                        pushedConstraint,
                        targetConstraint.LimitsCommandId,
                        settings.OverwriteLocalValues,
                        command.Id,
                        FormulaPushPullMode.Limits,
                        HasConstraintValue,
                        LinkFrameworkConstraintIfNeeded,
                        Map
                    );
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(
                        targetConstraint,
                        targetConstraint.Minimum,
                        targetConstraint.Maximum,
                        pushedConstraint,
                        targetConstraint.MinMaxCommandId,
                        settings.OverwriteLocalValues,
                        command.Id,
                        FormulaPushPullMode.MinMax,
                        HasConstraintValue,
                        LinkFrameworkConstraintIfNeeded,
                        Map
                    );
                }
            }
        }

        /// <summary>
        /// Overwrites the target and links it only when the framework constraint actually holds a
        /// value for the given mode. The link call passes false for the overwritten flag.
        /// </summary>
        public static void ApplyFrameworkConstraint(int commandId, IHasPushPullFrameworkMaterialConstraintValue frameworkConstraint, IHasPushPullFrameworkMaterialConstraintValue targetConstraint, FormulaPushPullMode pushPullMode)
        {
            if (HasConstraintValue(frameworkConstraint, pushPullMode))
            {
                FormulaPushPullFrameworkGenericLogicHelper.OverwriteTargetConstraint(frameworkConstraint, targetConstraint, pushPullMode, Map);
                LinkFrameworkConstraintIfNeeded(commandId, frameworkConstraint, targetConstraint, pushPullMode, false);
            }
        }

        /// <summary>
        /// For example, a pushed non-concentrate ProductMaster 2 with the map {2: 5} matches the
        /// target's non-concentrate Product 5. A ProductMaster absent from the map is compared by
        /// its own typed id. FirstOrDefault returns the first match, or null when nothing matches.
        /// </summary>
        private static MaterialConstraint? GetMaterialConstraint(this MaterialConstraintCollection targetMaterialConstraints, MaterialConstraint pushedConstraint, Dictionary<int, int> activeProductIdByProductMasterId)
        {
            MaterialConstraint? targetConstraint;

            // The pushed side is compared by DomainType.Name, while the target side below is
            // compared to BestmixDomainType.Product directly.
            if (pushedConstraint.DomainType.Name == BestmixDomainType.ProductMaster.Name && activeProductIdByProductMasterId.TryGetValue(pushedConstraint.Id, out int productId))
            {
                // The product domain type, the mapped id and the concentrate flag are compared for
                // mapped products.
                targetConstraint = targetMaterialConstraints.FirstOrDefault(x => x.DomainType == BestmixDomainType.Product && x.Id == productId && x.IsConcentrate == pushedConstraint.IsConcentrate);
            }
            else
            {
                targetConstraint = targetMaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == pushedConstraint.MaterialTypedId && x.IsConcentrate == pushedConstraint.IsConcentrate);
            }

            return targetConstraint;
        }

        /// <summary>
        /// The adapters take object so they fit the delegate shapes passed to ExecutePushPullLogic;
        /// each cast throws InvalidCastException if given an object that lacks the interface.
        /// </summary>
        private static void LinkFrameworkConstraintIfNeeded(int commandId, object frameworkConstraintObject, object targetConstraintObject, FormulaPushPullMode pushPullMode, bool altIsFrameworkValueOverwritten)
        {
            IHasPushPullFrameworkMaterialConstraintValue frameworkConstraint = (IHasPushPullFrameworkMaterialConstraintValue)frameworkConstraintObject;
            IHasPushPullFrameworkMaterialConstraintValue targetConstraint = (IHasPushPullFrameworkMaterialConstraintValue)targetConstraintObject;
            FormulaPushPullFrameworkGenericLogicHelper.LinkFrameworkConstraintIfNeeded(commandId, frameworkConstraint, targetConstraint, pushPullMode, altIsFrameworkValueOverwritten);
        }

        /// <summary>
        /// Used by the generic helper to test whether a constraint carries a value for the given
        /// mode.
        /// </summary>
        private static bool HasConstraintValue(object constraintObject, FormulaPushPullMode pushPullMode)
        {
            return FormulaPushPullFrameworkGenericLogicHelper.HasConstraintValue((IHasPushPullFrameworkMaterialConstraintValue)constraintObject, pushPullMode);
        }

        /// <summary>
        /// Argument order is target first, then source, matching the generic Map it forwards to.
        /// </summary>
        private static void Map(object targetObject, object sourceObject, FormulaPushPullMode pushPullMode)
        {
            IHasPushPullFrameworkMaterialConstraintValue target = (IHasPushPullFrameworkMaterialConstraintValue)targetObject;
            IHasPushPullFrameworkMaterialConstraintValue source = (IHasPushPullFrameworkMaterialConstraintValue)sourceObject;
            FormulaPushPullFrameworkGenericLogicHelper.Map(target, source, pushPullMode);
        }

        /// <summary>
        /// Gathers separate candidate lists for limits and min/max, then hands both to the generic
        /// clear together with OverwriteLocalValues. Under TheseFrameworkValues, candidates are
        /// targets linked to this command's framework formula, plus same-material targets whose
        /// pushed counterpart came overwritten from another formula. Under AllFrameworkValues,
        /// every target with a command id for the mode is a candidate. Any other overwrite type
        /// leaves both lists empty.
        /// </summary>
        private static void ClearFrameworkValues<T>(this BlobValueCollection<T> constraintCollection, BlobValueCollection<T> commandConstraintCollection, FrameworkFormulaInfo commandFrameworkFormulaInfo, FormulaPushPullSettings settings, List<MaterialConstraintFrameworkFormulaIdPair> targetConstraintIdsWithFFIds, List<MaterialConstraintFrameworkFormulaIdPair> pushedConstraintIdsWithFFIds, FormulaPushPullMode pushPullMode, bool useRecipeVersions)
           where T : BlobValue, IHasPushPullFrameworkMaterialConstraintValue, new()
        {
            // Both lists start empty, so a disabled mode or an unmatched overwrite type passes an
            // empty list to the generic clear.
            List<T> constraintsWithFrameworkLimitsCandidatesToClear = new List<T>();
            List<T> constraintsWithFrameworkMinMaxCandidatesToClear = new List<T>();

            // First determine which targetConstraints will be cleared
            if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
            {
                // Limits
                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    constraintsWithFrameworkLimitsCandidatesToClear = GetTargetConstraintsIdsToClear(x => x.LimitsFrameworkFormulaInfo);
                }

                // MinMax
                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    constraintsWithFrameworkMinMaxCandidatesToClear = GetTargetConstraintsIdsToClear(x => x.MinMaxFrameworkFormulaInfo);
                }

                // For the matching pushed constraint clear it accordingly
                foreach (T pushedConstraint in commandConstraintCollection)
                {
                    // Pairs are looked up by typed id only. SingleOrDefault throws
                    // InvalidOperationException if two pairs share a typed id, for example a
                    // concentrate and a non-concentrate entry of one material.
                    MaterialConstraintFrameworkFormulaIdPair? pushedConstraintWithMetaData = pushedConstraintIdsWithFFIds
                        .SingleOrDefault(x => x.ConstraintTypedId == pushedConstraint.MaterialTypedId);

                    if (pushedConstraintWithMetaData == null)
                    {
                        // This should never happen, but do not throw an exception because this might create some friction with PullPush
                        continue;
                    }

                    if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                    {
                        ClearCandidatesIfNeeded(pushedConstraint.LimitsCommandId,
                                                pushedConstraintWithMetaData.LimitsFrameworkFormulaInfo,
                                                pushedConstraint.IsLimitsFrameworkValueOverwritten,
                                                pushedConstraint.MaterialTypedId,
                                                constraintsWithFrameworkLimitsCandidatesToClear);
                    }

                    if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                    {
                        ClearCandidatesIfNeeded(pushedConstraint.MinMaxCommandId,
                                                pushedConstraintWithMetaData.MinMaxFrameworkFormulaInfo,
                                                pushedConstraint.IsMinMaxFrameworkValueOverwritten,
                                                pushedConstraint.MaterialTypedId,
                                                constraintsWithFrameworkMinMaxCandidatesToClear);
                    }
                }
            }
            else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
            {
                // Limits
                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    // Any target with a limits command link qualifies, whichever framework formula
                    // set it.
                    constraintsWithFrameworkLimitsCandidatesToClear = constraintCollection.Where(x => x.LimitsCommandId != null).ToList();
                }

                // MinMax
                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    // Same rule for min/max, keyed on MinMaxCommandId.
                    constraintsWithFrameworkMinMaxCandidatesToClear = constraintCollection.Where(x => x.MinMaxCommandId != null).ToList();
                }
            }

            // This call runs for every overwrite type, even when both lists are empty.
            FormulaPushPullFrameworkGenericLogicHelper.ClearFrameworkValues(constraintsWithFrameworkLimitsCandidatesToClear, constraintsWithFrameworkMinMaxCandidatesToClear, settings.OverwriteLocalValues);

            // For example, with useRecipeVersions false and command FrameworkFormulaId 7, pairs
            // whose selected info has id 7 contribute their typed ids. Pairs with null info give
            // null, which never equals 7. Every target constraint with a collected typed id is
            // returned, so both concentrate variants of one material are included.
            List<T> GetTargetConstraintsIdsToClear(Func<MaterialConstraintFrameworkFormulaIdPair, FrameworkFormulaInfo?> frameworkFormulaInfoFactory)
            {
                // With recipe versions, formulas compare by master guid so any version of the same
                // framework formula counts; without them, only the exact formula id does.
                HashSet<NorrorelTypedId> constraintIdsToClear = targetConstraintIdsWithFFIds
                    .Where(x => useRecipeVersions
                        ? frameworkFormulaInfoFactory(x)?.FrameworkFormulaMasterGuid == commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                        : frameworkFormulaInfoFactory(x)?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId)
                    .Select(x => x.ConstraintTypedId)
                    .ToHashSet();

                return constraintCollection.Where(x => constraintIdsToClear.Contains(x.MaterialTypedId)).ToList();
            }

            // Adds every target sharing the pushed typed id when the pushed value has a command
            // link, comes from a different framework formula than the command, and is flagged as
            // overwritten. All three conditions must hold.
            void ClearCandidatesIfNeeded(int? commandId, FrameworkFormulaInfo? pushedConstraintFFInfo, bool isFrameworkValueOverwritten, NorrorelTypedId materialTypedId, List<T> constraintsToClear)
            {
                // A null pushedConstraintFFInfo yields null, which counts as a different formula
                // whenever the command's own guid or id is non-null.
                bool isOtherFrameworkFormula = useRecipeVersions
                    ? pushedConstraintFFInfo?.FrameworkFormulaMasterGuid != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                    : pushedConstraintFFInfo?.FrameworkFormulaId != commandFrameworkFormulaInfo.FrameworkFormulaId;

                if (commandId.HasValue && isOtherFrameworkFormula && isFrameworkValueOverwritten)
                {
                    // A target already chosen by GetTargetConstraintsIdsToClear can be added again
                    // here, so the list may hold the same constraint twice.
                    foreach (T constraintToClear in constraintCollection.Where(x => x.MaterialTypedId == materialTypedId))
                    {
                        constraintsToClear.Add(constraintToClear);
                    }
                }
            }
        }
    }
}
