/*
 * Works out the effective minimum and maximum of an item that has min/max values and lower/upper
 * limits, depending on the optimization type. Root optimizations use only the item's root bounds.
 * Otherwise the item's own minimum and maximum (when ApplyMinMaxRestrictions is set) are tightened
 * by its lower and upper limits, provided limits are applied and the item's limit type is not
 * excluded. The two-value overloads keep the stricter of two bounds and treat null as no bound.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers;

public sealed class HasMinMaxLowerUpperLimit
{
    /// <summary>
    /// Taken from the constructor argument when one is given, otherwise from the application
    /// setting; it stays fixed for the instance.
    /// </summary>
    private readonly bool _applyLowerUpperLimit;
    private readonly OptimizationType _optimizationType;

    public int? ExcludedLimitTypeId { get; set; } = null;
    public bool ApplyMinMaxRestrictions { get; set; } = true;

    public HasMinMaxLowerUpperLimit(IBestmixSharedBusinessServices businessServices, OptimizationType optimizationType,
        bool? applyLowerUpperLimit = null)
    {
        _optimizationType = optimizationType;
        if (applyLowerUpperLimit.HasValue)
        {
            _applyLowerUpperLimit = applyLowerUpperLimit.Value;
        }
        else
        {
            _applyLowerUpperLimit = businessServices.ApplicationSettings.ApplyLowerUpperLimitInOptimization;
        }
    }

    /// <summary>
    /// Keeps the larger bound, treating null as unbounded: (5, 8) gives 8, (5, null) gives 5 and
    /// (null, 3) gives 3. A comparison with null is false, so a non-null first value wins unless
    /// the second is strictly greater.
    /// </summary>
    public double? ActualMinimum(double? minimum1, double? minimum2)
    {
        if (minimum1 != null && !(minimum2 > minimum1))
            return minimum1;

        return minimum2;
    }

    /// <summary>
    /// Mirror of ActualMinimum that keeps the smaller bound, e.g. (10, 7) gives 7 and (10, null)
    /// gives 10.
    /// </summary>
    public double? ActualMaximum(double? maximum1, double? maximum2)
    {
        if (maximum1 != null && !(maximum2 < maximum1))
            return maximum1;

        return maximum2;
    }

    public double? ActualMinimum(IHasUseMinMaxLowerUpperLimit? hasMinMaxLowerUpperLimit)
    {
        if (hasMinMaxLowerUpperLimit == null)
            return null;

        double? minimum = null;

        // Root optimization ignores Minimum, LowerLimit and the exclusion setting entirely.
        if (_optimizationType.IsRoot())
            return hasMinMaxLowerUpperLimit.RootMinimum;

        if (ApplyMinMaxRestrictions)
            minimum = hasMinMaxLowerUpperLimit.Minimum;

        if (_applyLowerUpperLimit)
        {
            // Items whose limit type equals ExcludedLimitTypeId keep only their own minimum. For
            // example, Minimum 2 with LowerLimit 4 gives 4, and with ApplyMinMaxRestrictions off
            // only the 4 remains.
            if (!(ExcludedLimitTypeId != null && hasMinMaxLowerUpperLimit.LimitTypeId == ExcludedLimitTypeId))
                minimum = ActualMinimum(minimum, hasMinMaxLowerUpperLimit.LowerLimit);
        }

        return minimum;
    }

    /// <summary>
    /// Combines the item's effective minimum with an extra bound and keeps the larger of the two.
    /// </summary>
    public double? ActualMinimum(IHasUseMinMaxLowerUpperLimit? hasMinMaxLowerUpperLimit, double? minimum)
    {
        double? mimimumHasLimit = ActualMinimum(hasMinMaxLowerUpperLimit);

        return ActualMinimum(mimimumHasLimit, minimum);
    }

    public double? ActualMaximum(IHasUseMinMaxLowerUpperLimit? hasMinMaxLowerUpperLimit)
    {
        if (hasMinMaxLowerUpperLimit == null)
            return null;

        double? maximum = null;

        if (_optimizationType.IsRoot())
            return hasMinMaxLowerUpperLimit.RootMaximum;

        if (ApplyMinMaxRestrictions)
            maximum = hasMinMaxLowerUpperLimit.Maximum;

        if (_applyLowerUpperLimit)
        {
            if (!(ExcludedLimitTypeId != null && hasMinMaxLowerUpperLimit.LimitTypeId == ExcludedLimitTypeId))
                maximum = ActualMaximum(maximum, hasMinMaxLowerUpperLimit.UpperLimit);
        }

        return maximum;
    }

    public double? ActualMaximum(IHasUseMinMaxLowerUpperLimit? hasMinMaxLowerUpperLimit, double? maximum)
    {
        double? maximumHasLimit = ActualMaximum(hasMinMaxLowerUpperLimit);

        return ActualMaximum(maximumHasLimit, maximum);
    }

    public bool HasRestriction(IHasUseMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit)
    {
        return HasRestriction(hasMinMaxLowerUpperLimit, true);
    }

    /// <summary>
    /// With applyUse true an item counts only when Use is set; with false, Use is ignored. In both
    /// cases an item whose effective minimum and maximum are both null has no restriction.
    /// </summary>
    public bool HasRestriction(IHasUseMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit, bool applyUse)
    {
        bool hasRestriction = hasMinMaxLowerUpperLimit.Use || !applyUse;

        if (hasRestriction)
        {
            double? actualMinimum = ActualMinimum(hasMinMaxLowerUpperLimit);
            double? actualMaximum = ActualMaximum(hasMinMaxLowerUpperLimit);
            hasRestriction = actualMinimum != null || actualMaximum != null;
        }

        return hasRestriction;
    }
}
