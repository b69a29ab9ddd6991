/*
 * Loosens a formula's material and nutrient constraints in small steps wherever a constraint's
 * cost per unit exceeds the limit set by a matching active cost constraint, and can put every
 * bound back afterwards. The constructor stores the results of NorrorelCloner.Clone for the
 * formula's constraints, and for its swing constraints when swing relaxation is requested. These
 * stored objects serve both as the fixed reference for how far any bound may move and as the
 * source for RestoreOriginalConstraints. ApplyCostConstraintRelaxation converts each CostUnit,
 * picks the minimum or maximum side by its sign, finds the bound that is actually binding and
 * moves it by one step. It returns true when anything changed, so the caller can optimize again
 * and call it once more. The helper must be built before any relaxation touches the formula, and
 * restoring ends the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Changes the formula's constraint objects directly rather than returning new values, so the
/// caller sees each change on its next optimization.
/// </summary>
public sealed class CostConstraintRelaxationHelper
{
    /// <summary>
    /// Keyed by MaterialTypedId and IsConcentrate. The relax methods read it for the outer limit of
    /// relaxation, and RestoreOriginalConstraints reads it for the values to write back.
    /// </summary>
    private readonly MaterialConstraintCollection _materialConstraintsBackup;
    /// <summary>
    /// Null unless relaxSwingConstraints was true and the formula had swing material constraints.
    /// It is searched by MaterialTypedId only.
    /// </summary>
    private readonly List<SwingMaterialConstraint>? _swingMaterialConstraintsBackup;
    /// <summary>
    /// Keyed by DomainKey, both for the relaxation limit and for restore.
    /// </summary>
    private readonly NutrientConstraintCollection _nutrientConstraintsBackup;
    private readonly List<SwingNutrientConstraint>? _swingNutrientConstraintsBackup;
    private readonly ApplicationSettings _applicationSettings;
    private readonly ICanOptimize _formula;
    private readonly MaterialCostConstraintCollection _materialCostConstraints;
    private readonly NutrientCostConstraintCollection _nutrientCostConstraints;
    private readonly double _priceWeightUnitFactor = 1;
    /// <summary>
    /// When present, takes precedence over _priceWeightUnitFactor in GetCostPerUnitForRelaxation,
    /// and the cost is divided by it.
    /// </summary>
    private readonly double? _forecastValue;
    private readonly bool _relaxSwingConstraints;

    public CostConstraintRelaxationHelper(ApplicationSettings applicationSettings, 
        ICanOptimize formula, 
        MaterialCostConstraintCollection materialCostConstraints,
        NutrientCostConstraintCollection nutrientCostConstraints,
        double? priceWeightUnitFactor = null, double? forecastValue = null, bool relaxSwingConstraints = false)
    {
        _applicationSettings = applicationSettings;
        _formula = formula;
        _materialCostConstraints = materialCostConstraints;
        _nutrientCostConstraints = nutrientCostConstraints;
        // A missing factor becomes 1, so the cost passes through unscaled when there is no
        // forecast either.
        _priceWeightUnitFactor = priceWeightUnitFactor ?? 1;
        _forecastValue = forecastValue;
        _relaxSwingConstraints = relaxSwingConstraints;
        // Captured here, before any relaxation runs, so every later step is measured from the
        // state the formula had when the helper was created.
        _materialConstraintsBackup = NorrorelCloner.Clone(formula.MaterialConstraints);
        _nutrientConstraintsBackup = NorrorelCloner.Clone(formula.NutrientConstraints);

        // Swing backups exist only in this mode, and the swing lookups in the apply methods are
        // also gated by this flag. The swing relax methods therefore never run without a backup
        // list.
        if (_relaxSwingConstraints)
        {
            _swingMaterialConstraintsBackup =
                formula.SwingConstraints?.MaterialConstraints?.Select(x => NorrorelCloner.Clone(x)).ToList();
            _swingNutrientConstraintsBackup =
                formula.SwingConstraints?.NutrientConstraints?.Select(x => NorrorelCloner.Clone(x)).ToList();            
        }
    }

    public bool ApplyCostConstraintRelaxation()
    {
        // The single bar evaluates both sides, so nutrient relaxation still runs when the material
        // pass already returned true. A short-circuit operator would skip the nutrient pass
        // whenever a material constraint changed.
        return ApplyMaterialCostConstraintRelaxation() | ApplyNutrientCostConstraintRelaxation();
    }

    /// <summary>
    /// Returns true if at least one material constraint or its swing counterpart moved in this
    /// pass. Each active cost constraint is handled independently, and later ones are still
    /// processed after a change.
    /// </summary>
    private bool ApplyMaterialCostConstraintRelaxation()
    {
        var needsOptimizationIteration = false;
        foreach (var costConstraint in _materialCostConstraints.Where(x => x.Use))
        {
            var materialConstraint = _formula.MaterialConstraints.Find(costConstraint.MaterialTypedId);

            // The property pattern also catches a null result from Find, so cost constraints
            // without a used material constraint are skipped.
            if (materialConstraint is not { Use: true })
            {
                continue;
            }

            // Example: CostUnit 12 with no forecast and a factor of 0.5 gives 6. With a forecast
            // of 4 it gives 3 instead.
            var costPerUnitForRelaxation = GetCostPerUnitForRelaxation(materialConstraint.CostUnit);

            // Without a nonzero cost there is no sign to choose a side from, so the constraint is
            // left alone.
            if (!costPerUnitForRelaxation.HasValue || costPerUnitForRelaxation.Value == 0)
            {
                continue;
            }

            // If value is >0 then relax Minimum else relax Maximum
            var isMinimumRelax = costPerUnitForRelaxation > 0;
                
            // The threshold follows the side chosen: MaximalCostMinimum for positive costs and
            // MaximalCostMaximum for negative ones. A missing threshold disables relaxation for
            // that side.
            var constraintMaximum = isMinimumRelax ? costConstraint.MaximalCostMinimum : costConstraint.MaximalCostMaximum;

            if (!constraintMaximum.HasValue)
            {
                continue;
            }

            // Only the size of the cost is compared. Example: a cost of -8 against a
            // MaximalCostMaximum of 5 gives 8 > 5, so the maximum is relaxed. A cost equal to the
            // threshold is skipped.
            if (Math.Abs(costPerUnitForRelaxation.Value) <= constraintMaximum.Value)
            {
                continue;
            }

            // Takes the first active swing constraint for the same material. When swing relaxation
            // is off, null routes the relax methods to the plain constraint branches.
            var swingMaterialConstraint = _relaxSwingConstraints
                ? _formula.SwingConstraints?.MaterialConstraints?.FirstOrDefault(x =>
                    x.Active && x.MaterialTypedId == costConstraint.MaterialTypedId)
                : null;

            needsOptimizationIteration |= isMinimumRelax
                ? RelaxRestrictingMinimumConstraints(materialConstraint, swingMaterialConstraint, costConstraint)
                : RelaxRestrictingMaximumConstraints(materialConstraint, swingMaterialConstraint, costConstraint);
        }

        return needsOptimizationIteration;
    }

    /// <summary>
    /// Same flow as the material pass, except that the constraint is matched by DomainKey and the
    /// swing constraint by NutrientId.
    /// </summary>
    private bool ApplyNutrientCostConstraintRelaxation()
    {
        var needsOptimizationIteration = false;
        foreach (var costConstraint in _nutrientCostConstraints.Where(x => x.Use))
        {
            // GetByDomainKey may yield null here; the pattern below treats that like an unused
            // constraint.
            var nutrientConstraint = _formula.NutrientConstraints.GetByDomainKey(costConstraint.DomainKey);

            if (nutrientConstraint is not { Use: true })
            {
                continue;
            }

            var costPerUnitForRelaxation = GetCostPerUnitForRelaxation(nutrientConstraint.CostUnit);

            if (!costPerUnitForRelaxation.HasValue || costPerUnitForRelaxation.Value == 0)
            {
                continue;
            }

            // If value is >0 then relax Minimum else relax Maximum
            var isMinimumRelax = costPerUnitForRelaxation > 0;
                
            var constraintMaximum = isMinimumRelax ? costConstraint.MaximalCostMinimum : costConstraint.MaximalCostMaximum;

            if (!constraintMaximum.HasValue)
            {
                continue;
            }

            if (Math.Abs(costPerUnitForRelaxation.Value) <= constraintMaximum.Value)
            {
                continue;
            }

            var swingNutrientConstraint = _relaxSwingConstraints
                ? _formula.SwingConstraints?.NutrientConstraints?.FirstOrDefault(x =>
                    x.Active && x.NutrientId == costConstraint.NutrientId)
                : null;

            needsOptimizationIteration |= isMinimumRelax
                ? RelaxRestrictingMinimumConstraints(nutrientConstraint, swingNutrientConstraint, costConstraint)
                : RelaxRestrictingMaximumConstraints(nutrientConstraint, swingNutrientConstraint, costConstraint);
            
        }

        return needsOptimizationIteration;
    }

    /// <summary>
    /// Null input stays null through the lifted operators. Example: cost 10 with forecast 2 gives
    /// 5; with no forecast and a factor of 1.5 it gives 15.
    /// </summary>
    private double? GetCostPerUnitForRelaxation(double? costPerUnit)
    {
        return _forecastValue.HasValue
            ? costPerUnit / _forecastValue
            : costPerUnit * _priceWeightUnitFactor;
    }

    /// <summary>
    /// Picks which lower bound is binding and relaxes only that one, then returns whether anything
    /// moved. The candidates are the constraint's Minimum, its LowerLimit (only when
    /// ApplyLowerUpperLimitInOptimization is set) and the swing Minimum. The highest value binds,
    /// and on a tie the swing value is relaxed and copied to the tied fields so they stay equal.
    /// </summary>
    private bool RelaxRestrictingMinimumConstraints(IHasMinMaxLowerUpperLimit constraint, IHasMinMax? swingConstraint, ICostConstraint costConstraint)
    {
        // A missing or zero deviation gives no room to relax, so this side is never touched.
        if (costConstraint.DeviationMinimum == null || costConstraint.DeviationMinimum == 0)
        {
            return false;
        }

        // The sign of the deviation is dropped, because the direction is already fixed by this
        // method relaxing downward.
        var relaxValue = Math.Abs(costConstraint.DeviationMinimum.Value);

        if (swingConstraint?.Minimum != null && constraint.Minimum.HasValue)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization)
            {
                // With a null LowerLimit the code falls through to the comparison of the two
                // minimums alone below.
                if (constraint.LowerLimit != null)
                {
                    // Example: swing minimum 5 and constraint minimum 3 means the swing value
                    // binds, so it and possibly the lower limit are relaxed. The constraint
                    // minimum is left as it is.
                    if (swingConstraint.Minimum > constraint.Minimum)
                    {
                        return RelaxSwingMinimumAndOrLowerLimitIfNeeded(constraint, swingConstraint, relaxValue);
                    }

                    if (constraint.Minimum > swingConstraint.Minimum)
                    {
                        return RelaxMinimumAndOrLowerLimitIfNeeded(constraint, relaxValue);
                    }

                    // Reached only when both minimums are equal. That shared value is now weighed
                    // against LowerLimit.
                    if (swingConstraint.Minimum > constraint.LowerLimit)
                    {
                        if (RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue))
                        {
                            // The tied constraint minimum follows the relaxed swing value.
                            // Otherwise it would stay at the old level and keep binding.
                            constraint.Minimum = swingConstraint.Minimum;

                            return true;
                        }

                        return false;
                    }

                    if (constraint.LowerLimit > swingConstraint.Minimum)
                    {
                        return RelaxLowerLimitIfNeeded(constraint, relaxValue);
                    }

                    // All three values are equal: the swing minimum is relaxed and both
                    // constrained fields are set to its new value.
                    if (RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue))
                    {
                        constraint.LowerLimit = constraint.Minimum = swingConstraint.Minimum;

                        return true;
                    }

                    return false;
                }
            }

            // Limits are off or no LowerLimit is set, so only the two minimums compete. Here too
            // the higher one binds and a tie is resolved through the swing value.
            if (swingConstraint.Minimum > constraint.Minimum)
            {
                return RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue);
            }

            if (constraint.Minimum > swingConstraint.Minimum)
            {
                return RelaxMinimumIfNeeded(constraint, relaxValue);
            }

            if (RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue))
            {
                constraint.Minimum = swingConstraint.Minimum;

                return true;
            }

            return false;
        }

        // Past the block above, at least one of the two minimums is missing. In this branch only
        // the constraint's own minimum exists.
        if (constraint.Minimum.HasValue)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.LowerLimit != null)
            {
                return RelaxMinimumAndOrLowerLimitIfNeeded(constraint, relaxValue);
            }

            return RelaxMinimumIfNeeded(constraint, relaxValue);
        }

        // Only the swing minimum exists, so a lower limit, when applicable, is weighed against it.
        if (swingConstraint?.Minimum != null)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.LowerLimit != null)
            {
                return RelaxSwingMinimumAndOrLowerLimitIfNeeded(constraint, swingConstraint, relaxValue);
            }

            return RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue);
        }

        // Only a lower limit remains as a candidate. With none the method reports no change.
        if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.LowerLimit != null)
        {
            return RelaxLowerLimitIfNeeded(constraint, relaxValue);
        }

        return false;
    }

    /// <summary>
    /// Mirror of the minimum case, where the lowest upper bound binds. It chooses among Maximum,
    /// UpperLimit (only when ApplyLowerUpperLimitInOptimization is set) and the swing Maximum, and
    /// moves that bound upward.
    /// </summary>
    private bool RelaxRestrictingMaximumConstraints(IHasMinMaxLowerUpperLimit constraint, IHasMinMax? swingConstraint, ICostConstraint costConstraint)
    {
        // No deviation means there is no room to relax the maximum side.
        if (costConstraint.DeviationMaximum == null || costConstraint.DeviationMaximum == 0)
        {
            return false;
        }

        var relaxValue = Math.Abs(costConstraint.DeviationMaximum.Value);

        if (swingConstraint?.Maximum != null && constraint.Maximum.HasValue)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization)
            {
                if (constraint.UpperLimit != null)
                {
                    // Example: swing maximum 20 and constraint maximum 25 means the swing value
                    // binds, so the swing maximum and possibly the upper limit are raised.
                    if (swingConstraint.Maximum < constraint.Maximum)
                    {
                        return RelaxSwingMaximumAndOrUpperLimitIfNeeded(constraint, swingConstraint, relaxValue);
                    }

                    if (constraint.Maximum < swingConstraint.Maximum)
                    {
                        return RelaxMaximumAndOrUpperLimitIfNeeded(constraint, relaxValue);
                    }

                    // Equal maximums: the shared value is compared with UpperLimit to find what
                    // binds.
                    if (swingConstraint.Maximum < constraint.UpperLimit)
                    {
                        if (RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue))
                        {
                            // Keeps the tied constraint maximum in step with the raised swing
                            // maximum.
                            constraint.Maximum = swingConstraint.Maximum;

                            return true;
                        }

                        return false;
                    }

                    if (constraint.UpperLimit < swingConstraint.Maximum)
                    {
                        return RelaxUpperLimitIfNeeded(constraint, relaxValue);
                    }

                    if (RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue))
                    {
                        // All three are equal: the swing maximum is raised and copied to both
                        // constrained fields.
                        constraint.UpperLimit = constraint.Maximum = swingConstraint.Maximum;

                        return true;
                    }

                    return false;
                }
            }

            // No upper limit is in play, so the lower of the two maximums binds.
            if (swingConstraint.Maximum < constraint.Maximum)
            {
                return RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue);
            }

            if (constraint.Maximum < swingConstraint.Maximum)
            {
                return RelaxMaximumIfNeeded(constraint, relaxValue);
            }

            if (RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue))
            {
                constraint.Maximum = swingConstraint.Maximum;

                return true;
            }

            return false;
        }

        // There is no swing maximum here, so only the constraint's own Maximum and possibly its
        // UpperLimit compete.
        if (constraint.Maximum.HasValue)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.UpperLimit != null)
            {
                return RelaxMaximumAndOrUpperLimitIfNeeded(constraint, relaxValue);
            }

            return RelaxMaximumIfNeeded(constraint, relaxValue);
        }

        // Only the swing maximum exists. An upper limit, when applicable, is weighed against it.
        if (swingConstraint?.Maximum != null)
        {
            if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.UpperLimit != null)
            {
                return RelaxSwingMaximumAndOrUpperLimitIfNeeded(constraint, swingConstraint, relaxValue);
            }

            return RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue);
        }

        if (_applicationSettings.ApplyLowerUpperLimitInOptimization && constraint.UpperLimit != null)
        {
            return RelaxUpperLimitIfNeeded(constraint, relaxValue);
        }

        return false;
    }

    /// <summary>
    /// Callers reach this only with both Minimum and LowerLimit set. The higher of the two binds
    /// and alone is relaxed; on a tie the minimum is relaxed and the limit is set to match.
    /// </summary>
    private bool RelaxMinimumAndOrLowerLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, double relaxValue)
    {
        if (constraint.Minimum > constraint.LowerLimit)
        {
            return RelaxMinimumIfNeeded(constraint, relaxValue);
        }

        if (constraint.LowerLimit > constraint.Minimum)
        {
            return RelaxLowerLimitIfNeeded(constraint, relaxValue);
        }

        if (RelaxMinimumIfNeeded(constraint, relaxValue))
        {
            constraint.LowerLimit = constraint.Minimum;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Upper-side counterpart: the lower of Maximum and UpperLimit binds, and a tie raises Maximum
    /// and copies it to UpperLimit.
    /// </summary>
    private bool RelaxMaximumAndOrUpperLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, double relaxValue)
    {
        if (constraint.Maximum < constraint.UpperLimit)
        {
            return RelaxMaximumIfNeeded(constraint, relaxValue);
        }

        if (constraint.UpperLimit < constraint.Maximum)
        {
            return RelaxUpperLimitIfNeeded(constraint, relaxValue);
        }

        if (RelaxMaximumIfNeeded(constraint, relaxValue))
        {
            constraint.UpperLimit = constraint.Maximum;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Callers pass a swing constraint whose Minimum is set, hence the null-forgiving operator. The
    /// higher of the swing minimum and LowerLimit is relaxed, and on a tie the limit follows the
    /// swing value.
    /// </summary>
    private bool RelaxSwingMinimumAndOrLowerLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, IHasMinMax? swingConstraint, double relaxValue)
    {
        if (swingConstraint!.Minimum > constraint.LowerLimit)
        {
            return RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue);
        }

        if (constraint.LowerLimit > swingConstraint.Minimum)
        {
            return RelaxLowerLimitIfNeeded(constraint, relaxValue);
        }

        if (RelaxSwingMinimumIfNeeded(swingConstraint, relaxValue))
        {
            constraint.LowerLimit = swingConstraint.Minimum;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Upper-side counterpart: the lower of the swing maximum and UpperLimit is raised, and on a
    /// tie the limit follows.
    /// </summary>
    private bool RelaxSwingMaximumAndOrUpperLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, IHasMinMax? swingConstraint, double relaxValue)
    {
        if (swingConstraint!.Maximum < constraint.UpperLimit)
        {
            return RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue);
        }

        if (constraint.UpperLimit < swingConstraint.Maximum)
        {
            return RelaxUpperLimitIfNeeded(constraint, relaxValue);
        }

        if (RelaxSwingMaximumIfNeeded(swingConstraint, relaxValue))
        {
            constraint.UpperLimit = swingConstraint.Maximum;

            return true;
        }

        return false;
    }

    private bool RelaxSwingMinimumIfNeeded(IHasMinMax swingConstraint, double relaxValue)
    {
        // The backup is matched by id in the swing backup lists. First throws if no backup with
        // that id exists, so a swing constraint added after construction cannot be relaxed.
        IHasMinMax backupConstraint = swingConstraint switch
        {
            SwingMaterialConstraint swingMaterialConstraint => _swingMaterialConstraintsBackup.First(x =>
                x.MaterialTypedId == swingMaterialConstraint.MaterialTypedId),
            SwingNutrientConstraint swingNutrientConstraint => _swingNutrientConstraintsBackup.First(x =>
                x.NutrientId == swingNutrientConstraint.NutrientId),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxSwingMinimumIfNeeded)} is not implemented for {swingConstraint.GetType()}"),
        };

        // Each call lowers by one share of the total deviation. Example: relaxValue 4 with 4
        // allowed iterations lowers by 1 per call.
        var minimumWithRelaxValue = swingConstraint.Minimum - (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        // The floor is the value at construction minus the full deviation, and the tiny tolerance
        // absorbs rounding from the repeated subtraction. Example: backup 10 and relaxValue 4 let
        // the value step 10, 9, 8, 7, 6, after which 5 falls below 5.999999 and the call returns
        // false.
        var backupMinimumWithRelaxValue = backupConstraint.Minimum - relaxValue - 0.000001;

        if (minimumWithRelaxValue < backupMinimumWithRelaxValue)
        {
            return false;
        }

        // A bound that started non-negative is not pushed below zero. It is set to zero once, and
        // later calls report no change. Example: backup 2, relaxValue 4 and 2 iterations give 2
        // then 0, and then false.
        if (backupConstraint.Minimum >= 0 && minimumWithRelaxValue < 0)
        {
            if (swingConstraint.Minimum > 0)
            {
                swingConstraint.Minimum = 0;

                return true;
            }

            return false;
        }

        swingConstraint.Minimum = minimumWithRelaxValue;

        return true;
    }

    private bool RelaxSwingMaximumIfNeeded(IHasMinMax swingConstraint, double relaxValue)
    {
        // Same backup lookup as the minimum case, with the same exception for a missing id.
        IHasMinMax backupConstraint = swingConstraint switch
        {
            SwingMaterialConstraint swingMaterialConstraint => _swingMaterialConstraintsBackup.First(x =>
                x.MaterialTypedId == swingMaterialConstraint.MaterialTypedId),
            SwingNutrientConstraint swingNutrientConstraint => _swingNutrientConstraintsBackup.First(x =>
                x.NutrientId == swingNutrientConstraint.NutrientId),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxSwingMaximumIfNeeded)} is not implemented for {swingConstraint.GetType()}"),
        };

        // Raises by one share of the deviation per call, up to the value at construction plus the
        // full deviation plus the tolerance.
        var maximumWithRelaxValue = swingConstraint.Maximum + (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        var backupMaximumWithRelaxValue = backupConstraint.Maximum + relaxValue + 0.000001;

        if (maximumWithRelaxValue > backupMaximumWithRelaxValue)
        {
            return false;
        }

        // A bound that started negative is capped at zero rather than crossing it. Once it sits at
        // zero, further calls return false.
        if (backupConstraint.Maximum < 0 && maximumWithRelaxValue > 0)
        {
            if (swingConstraint.Maximum < 0)
            {
                swingConstraint.Maximum = 0;

                return true;
            }

            return false;
        }

        swingConstraint.Maximum = maximumWithRelaxValue;

        return true;
    }

    /// <summary>
    /// Same stepping and limits as RelaxSwingMinimumIfNeeded, but applied to the formula's own
    /// Minimum. The backup is found by MaterialTypedId with IsConcentrate, or by DomainKey for
    /// nutrients.
    /// </summary>
    private bool RelaxMinimumIfNeeded(IHasMinMax constraint, double relaxValue)
    {
        IHasMinMax backupConstraint = constraint switch
        {
            MaterialConstraint materialConstraint => _materialConstraintsBackup.Find(materialConstraint.MaterialTypedId,
                materialConstraint.IsConcentrate),
            NutrientConstraint nutrientConstraint => _nutrientConstraintsBackup.GetByDomainKey(nutrientConstraint.DomainKey),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxMinimumIfNeeded)} is not implemented for {constraint.GetType()}"),
        };

        var minimumWithRelaxValue = constraint.Minimum - (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        // The floor comes from this constraint's own value at construction, not from the current
        // value, so the total drop across all iterations stays within the deviation.
        var backupMinimumWithRelaxValue = backupConstraint.Minimum - relaxValue - 0.000001;

        if (minimumWithRelaxValue < backupMinimumWithRelaxValue)
        {
            return false;
        }

        if (backupConstraint.Minimum >= 0 && minimumWithRelaxValue < 0)
        {
            if (constraint.Minimum > 0)
            {
                constraint.Minimum = 0;

                return true;
            }

            return false;
        }

        constraint.Minimum = minimumWithRelaxValue;

        return true;
    }

    /// <summary>
    /// Upward counterpart for the formula's own Maximum, using the same backup lookup as
    /// RelaxMinimumIfNeeded.
    /// </summary>
    private bool RelaxMaximumIfNeeded(IHasMinMax constraint, double relaxValue)
    {
        IHasMinMax backupConstraint = constraint switch
        {
            MaterialConstraint materialConstraint => _materialConstraintsBackup.Find(materialConstraint.MaterialTypedId,
                materialConstraint.IsConcentrate),
            NutrientConstraint nutrientConstraint => _nutrientConstraintsBackup.GetByDomainKey(nutrientConstraint.DomainKey),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxMaximumIfNeeded)} is not implemented for {constraint.GetType()}"),
        };

        var maximumWithRelaxValue = constraint.Maximum + (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        var backupMaximumWithRelaxValue = backupConstraint.Maximum + relaxValue + 0.000001;

        if (maximumWithRelaxValue > backupMaximumWithRelaxValue)
        {
            return false;
        }

        // A maximum that started negative stops at zero and then reports no change.
        if (backupConstraint.Maximum < 0 && maximumWithRelaxValue > 0)
        {
            if (constraint.Maximum < 0)
            {
                constraint.Maximum = 0;

                return true;
            }

            return false;
        }

        constraint.Maximum = maximumWithRelaxValue;

        return true;
    }

    /// <summary>
    /// Applies the same per-call step, floor and zero rule to LowerLimit, with the limit read from
    /// the backup's LowerLimit.
    /// </summary>
    private bool RelaxLowerLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, double relaxValue)
    {
        IHasMinMaxLowerUpperLimit backupConstraint = constraint switch
        {
            MaterialConstraint materialConstraint => _materialConstraintsBackup.Find(materialConstraint.MaterialTypedId,
                materialConstraint.IsConcentrate),
            NutrientConstraint nutrientConstraint => _nutrientConstraintsBackup.GetByDomainKey(nutrientConstraint.DomainKey),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxLowerLimitIfNeeded)} is not implemented for {constraint.GetType()}"),
        };

        var lowerLimitWithRelaxValue = constraint.LowerLimit - (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        var backupLowerLimitWithRelaxValue = backupConstraint.LowerLimit - relaxValue - 0.000001;

        if (lowerLimitWithRelaxValue < backupLowerLimitWithRelaxValue)
        {
            return false;
        }

        if (backupConstraint.LowerLimit >= 0 && lowerLimitWithRelaxValue < 0)
        {
            if (constraint.LowerLimit > 0)
            {
                constraint.LowerLimit = 0;

                return true;
            }

            return false;
        }

        constraint.LowerLimit = lowerLimitWithRelaxValue;

        return true;
    }

    /// <summary>
    /// Applies the same per-call step, ceiling and zero rule to UpperLimit, measured from the
    /// backup's UpperLimit.
    /// </summary>
    private bool RelaxUpperLimitIfNeeded(IHasMinMaxLowerUpperLimit constraint, double relaxValue)
    {
        IHasMinMaxLowerUpperLimit backupConstraint = constraint switch
        {
            MaterialConstraint materialConstraint => _materialConstraintsBackup.Find(materialConstraint.MaterialTypedId,
                materialConstraint.IsConcentrate),
            NutrientConstraint nutrientConstraint => _nutrientConstraintsBackup.GetByDomainKey(nutrientConstraint.DomainKey),
            _ => throw new NotImplementedException(
                $"{nameof(RelaxUpperLimitIfNeeded)} is not implemented for {constraint.GetType()}"),
        };

        var upperLimitWithRelaxValue = constraint.UpperLimit + (relaxValue / _applicationSettings.AllowedCostConstraintOptimizationIterations);
        var backupUpperLimitWithRelaxValue = backupConstraint.UpperLimit + relaxValue + 0.000001;

        if (upperLimitWithRelaxValue > backupUpperLimitWithRelaxValue)
        {
            return false;
        }

        if (backupConstraint.UpperLimit < 0 && upperLimitWithRelaxValue > 0)
        {
            if (constraint.UpperLimit < 0)
            {
                constraint.UpperLimit = 0;

                return true;
            }

            return false;
        }

        constraint.UpperLimit = upperLimitWithRelaxValue;

        return true;
    }

    /// <summary>
    /// Undoes everything the relax methods changed. All four bounds are written back from the
    /// backups, and the swing lists are emptied and refilled with the backup objects rather than
    /// updated field by field.
    /// </summary>
    public void RestoreOriginalConstraints()
    {
        foreach (var materialConstraint in _formula.MaterialConstraints)
        {
            // Matched with the same key as the relax methods. Each constraint in the formula is
            // expected to have a backup, since the result is used without a check.
            var backupMaterialConstraint =
                _materialConstraintsBackup.Find(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                                                                                 
            materialConstraint.Minimum = backupMaterialConstraint.Minimum;
            materialConstraint.Maximum = backupMaterialConstraint.Maximum;
            materialConstraint.LowerLimit = backupMaterialConstraint.LowerLimit;
            materialConstraint.UpperLimit = backupMaterialConstraint.UpperLimit;
        }

        foreach (var nutrientConstraint in _formula.NutrientConstraints)
        {
            var backupNutrientConstraint = _nutrientConstraintsBackup.GetByDomainKey(nutrientConstraint.DomainKey);

            nutrientConstraint.Minimum = backupNutrientConstraint.Minimum;
            nutrientConstraint.Maximum = backupNutrientConstraint.Maximum;
            nutrientConstraint.LowerLimit = backupNutrientConstraint.LowerLimit;
            nutrientConstraint.UpperLimit = backupNutrientConstraint.UpperLimit;
        }

        // Swing lists are touched only in the mode that took swing backups.
        if (_relaxSwingConstraints)
        {
            _formula.SwingConstraints?.MaterialConstraints?.Clear();
            _formula.SwingConstraints?.MaterialConstraints?.AddRange(_swingMaterialConstraintsBackup);

            _formula.SwingConstraints?.NutrientConstraints?.Clear();
            _formula.SwingConstraints?.NutrientConstraints?.AddRange(_swingNutrientConstraintsBackup);
        }
    }
}
