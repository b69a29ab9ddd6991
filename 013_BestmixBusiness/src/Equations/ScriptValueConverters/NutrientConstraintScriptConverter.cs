/*
 * Converts the bounds of a nutrient constraint row between stored and display values, keyed by the
 * constraint type name. A write records per bound whether it now comes from an equation. For
 * Minimum, Maximum, LowerLimit and UpperLimit it calls the restriction-changed callback when the
 * value differs from the current one beyond tolerance. Unlike the same-type converter, it has no
 * guaranteed-minimum or guaranteed-maximum cases.
 */
using Norrorel.Framework.Scripting.Converters;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Equations.ScriptValueConverters;

/// <summary>
/// changedRestriction may be null; differences are then computed but no one is notified.
/// </summary>
public class NutrientConstraintScriptConverter(
    IAnalysisCalculator analysisCalculator,
    Action? changedRestriction)
    : NorrorelScriptValueConverter<NutrientConstraint, double?>
      , INutrientConstraintScriptConverter
{
    public override double? ConvertGet(NutrientConstraint row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        if (propvalue == null)
        {
            return null;
        }
        return analysisCalculator.ConvertValueToDisplayValue(propvalue, row.NutrientId, row.ConstraintType.Name);
    }

    public override double? ConvertSet(NutrientConstraint row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // Null clears the equation flag to null rather than false.
        bool? isFromEquation = propvalue != null ? true : null;
        var value = analysisCalculator.ConvertDisplayValueToValue(propvalue, row.NutrientId, row.ConstraintType.Name);
        // Must run before the bound is stored, since it compares against the old value held on the
        // row. For example, old 5.0 and new 5.0 gives no callback.
        var changed = IsChanged(row, propname, value);
        // Unknown property names fall through: no flag is set and no callback is raised, but the
        // converted value is still returned.
        switch (propname)
        {
            case "Minimum":
            {
                row.MinimumFromEquation = isFromEquation;
                if (changed && changedRestriction != null) changedRestriction();
                break;
            }
            case "Maximum":
            {
                row.MaximumFromEquation = isFromEquation;
                if (changed && changedRestriction != null) changedRestriction();
                break;
            }
            case "LowerLimit":
            {
                row.LowerLimitFromEquation = isFromEquation;
                if (changed && changedRestriction != null) changedRestriction();
                break;
            }
            case "UpperLimit":
            {
                row.UpperLimitFromEquation = isFromEquation;
                if (changed && changedRestriction != null) changedRestriction();
                break;
            }
            // Target updates only its flag and never raises the callback.
            case "Target":
            {
                row.TargetFromEquation = isFromEquation;
                break;
            }
        }
        return value;
    }

    /// <summary>
    /// Treats values equal within tolerance as unchanged. Target and unknown names always report
    /// false.
    /// </summary>
    private bool IsChanged(NutrientConstraint row, string propname, double? value)
    {
        switch (propname)
        {
            case "Minimum":
                return !row.Minimum.EqualsWithinTolerance(value);
            case "Maximum":
                return !row.Maximum.EqualsWithinTolerance(value);
            case "LowerLimit":
                return !row.LowerLimit.EqualsWithinTolerance(value);
            case "UpperLimit":
                return !row.UpperLimit.EqualsWithinTolerance(value);
            default:
                return false;
        }
    }
}
