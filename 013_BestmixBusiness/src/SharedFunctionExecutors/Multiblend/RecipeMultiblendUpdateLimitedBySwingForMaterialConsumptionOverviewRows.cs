/*
 * Flags each material consumption row by whether an active swing constraint on any main formula of
 * the current dimension is limiting, meaning the formula's amount for that material sits at the
 * constraint's maximum or at its non-zero minimum. The caller's shared state must be passed
 * in-process, and it is synchronised before the main formulas are read. The per-material results
 * are gathered across all formulas first and then copied onto the rows. The same row objects from
 * the argument are returned, changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows))]
    public class RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// One tolerance serves two tests: whether a minimum counts as set, and whether an amount
        /// equals a bound.
        /// </summary>
        private const double _tolerance = 0.0000001;

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire"
            );
            Ensure.NotNull(
                args.PassThroughObject,
                "SharedFunction RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows requires RecipeMultiblendSharedState"
            );

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var arg =
                args.Json
                    .FromJson<RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRowsArg>();

            Ensure.That(arg != null, "SharedFunction RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows requires RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRowsArg");

            // Synchronisation is awaited before the main formulas are read below.
            await sharedState.SyncDataForOptimization();

            var dimensionId = sharedState.CurrentDimensionId;
            var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, dimensionId);
            // The keys are the formula and material ids, so a repeated id throws. Inactive
            // constraints count here, so the result is true as soon as any formula has swing
            // constraints at all.
            var hasAnySwingConstraints = mainFormulas
                .ToDictionary(
                    x => x.Model.TypedId,
                    x => x.SwingConstraints?.MaterialConstraints.ToDictionary(c => c.MaterialTypedId))
                .Values
                .Any(x => x != null);

            // When no formula has swing constraints, the rows come back with IsLimitedBySwing as
            // the caller sent it.
            if (hasAnySwingConstraints)
            {
                // Material id mapped to whether some formula limits it. Once true, it stays true.
                var limitingSwingConstraintByMaterialTypedId = new Dictionary<NorrorelTypedId, bool>();

                foreach (var mainFormula in mainFormulas)
                {
                    foreach (var materialSwingConstraint in mainFormula.SwingConstraints?.MaterialConstraints?.Where(x => x.Active) ?? Array.Empty<SwingMaterialConstraint>())
                    {
                        var materialTypedId = materialSwingConstraint.MaterialTypedId;

                        // A material already found limiting is not checked again, so the flags are
                        // ORed across formulas. Example: A gives false, B gives true and
                        // overwrites it, and C is skipped.
                        if (!limitingSwingConstraintByMaterialTypedId.TryGetValue(materialTypedId, out var alreadyLimited) || !alreadyLimited)
                        {
                            // The absolute amount is divided by the evaporation factor before the
                            // comparison. Example: 12 / 1.2 = 10, which matches a maximum of 10.
                            var amountOnBase = mainFormula.Composition.Find(materialTypedId).AmountAbsolute / mainFormula.EvaporationFactor;
                            limitingSwingConstraintByMaterialTypedId[materialTypedId] =
                                CheckIfSwingConstraintIsLimiting(materialSwingConstraint, amountOnBase);
                        }
                    }
                }

                // Rows whose material has no active constraint in any formula are set to false
                // rather than left as they were.
                foreach (var consumptionRow in arg.ConsumptionRows)
                {
                    if (limitingSwingConstraintByMaterialTypedId.TryGetValue(consumptionRow.MaterialTypedId, out var isLimitedBySwing))
                    {
                        consumptionRow.IsLimitedBySwing = isLimitedBySwing;
                    }
                    else
                    {
                        consumptionRow.IsLimitedBySwing = false;
                    }
                }
            }

            return FunctionResponse.Ok(arg.ConsumptionRows);
        }

        /// <summary>
        /// The maximum is always compared. The minimum is compared only when it is non-zero, so
        /// with a minimum of 0 an amount of 0 is not limiting unless the maximum is also 0.
        /// </summary>
        private static bool CheckIfSwingConstraintIsLimiting(SwingMaterialConstraint materialSwingConstraint, double? amountOnBase)
        {
            return (IsMinimumValid(materialSwingConstraint.Minimum) && ValueEqual(amountOnBase, materialSwingConstraint.Minimum)) ||
                   ValueEqual(amountOnBase, materialSwingConstraint.Maximum);
        }

        /// <summary>
        /// A null minimum is treated as 0, so it is not valid.
        /// </summary>
        private static bool IsMinimumValid(double? swingMinimum)
        {
            return Math.Abs(swingMinimum ?? 0) > _tolerance;
        }

        /// <summary>
        /// A null on either side is never equal. Otherwise the difference must be strictly below
        /// the tolerance, so 10.00000005 equals 10.
        /// </summary>
        private static bool ValueEqual(double? compositionValue, double? swingValue)
        {
            if (compositionValue == null || swingValue == null) return false;

            return Math.Abs(compositionValue.Value - swingValue.Value) < _tolerance;
        }
    }
}
