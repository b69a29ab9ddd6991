/*
 * Converts the bounds of a nutrient constraint, reached through a same-type wrapper row, between
 * stored and display values. The constraint type name, not the property name, is the conversion
 * key. On a write it also flags on the wrapped constraint whether that bound now comes from an
 * equation. For bounds other than Target, it calls the restriction-changed callback when the new
 * value differs from the current one beyond tolerance. IsChanged compares against the bound still
 * held on the row, so it must run before the returned value is stored.
 */
using Norrorel.Framework.Scripting.Converters;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Equations.ScriptValueConverters;

/// <summary>
/// changedRestriction may be null; changes are then still detected but not signalled.
/// </summary>
public class NutrientConstraintForSameTypeScriptConverter(
    IAnalysisCalculator analysisCalculator,
    Action? changedRestriction)
    : NorrorelScriptValueConverter<NutrientConstraintForSameType, double?>
      , INutrientConstraintForSameTypeScriptConverter
{
    public override double? ConvertGet(NutrientConstraintForSameType row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // A missing bound reads as null without a display conversion.
        if (propvalue == null)
        {
            return null;
        }
        return analysisCalculator.ConvertValueToDisplayValue(propvalue, row.NutrientId, row.NutrientConstraint.ConstraintType.Name);
    }

    public override double? ConvertSet(NutrientConstraintForSameType row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // A non-null value marks the bound as coming from an equation. Assigning null sets the
        // flag to null, not false.
        bool? isFromEquation = propvalue != null ? true : null;
        // The conversion is keyed by the constraint type name, so all bounds of one constraint use
        // the same unit rule.
        var value = analysisCalculator.ConvertDisplayValueToValue(propvalue, row.NutrientId, row.NutrientConstraint.ConstraintType.Name);
        // Example: the current Minimum is 2.0 and the converted value is 2.0, so changed is false
        // and no callback is raised.
        var changed = IsChanged(row, propname, value);
        // A property name not listed here sets no flag and raises no callback, but the converted
        // value is still returned.
        switch (propname)
        {
            case "Minimum":
            {
                row.NutrientConstraint.MinimumFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            case "Maximum":
            {
                row.NutrientConstraint.MaximumFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            case "MinimumGuaranteed":
            {
                row.NutrientConstraint.MinimumGuaranteedFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            case "MaximumGuaranteed":
            {
                row.NutrientConstraint.MaximumGuaranteedFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            case "LowerLimit":
            {
                row.NutrientConstraint.LowerLimitFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            case "UpperLimit":
            {
                row.NutrientConstraint.UpperLimitFromEquation = isFromEquation;
                if (changed && changedRestriction != null)
                {
                    changedRestriction();
                }

                break;
            }
            // Target only updates its flag. IsChanged returns false for it, so it never raises the
            // callback.
            case "Target":
            {
                row.NutrientConstraint.TargetFromEquation = isFromEquation;
                break;
            }
        }
        // The converted value is returned; this method does not assign the bound itself.
        return value;
    }

    /// <summary>
    /// Uses EqualsWithinTolerance, so tiny floating-point differences count as unchanged. Target
    /// and any unlisted name always report false.
    /// </summary>
    private bool IsChanged(NutrientConstraintForSameType row, string propname, double? value)
    {
        switch (propname)
        {
            case "Minimum":
                return !row.NutrientConstraint.Minimum.EqualsWithinTolerance(value);
            case "Maximum":
                return !row.NutrientConstraint.Maximum.EqualsWithinTolerance(value);
            case "MinimumGuaranteed":
                return !row.NutrientConstraint.MinimumGuaranteed.EqualsWithinTolerance(value);
            case "MaximumGuaranteed":
                return !row.NutrientConstraint.MaximumGuaranteed.EqualsWithinTolerance(value);
            case "LowerLimit":
                return !row.NutrientConstraint.LowerLimit.EqualsWithinTolerance(value);
            case "UpperLimit":
                return !row.NutrientConstraint.UpperLimit.EqualsWithinTolerance(value);
            default:
                return false;
        }
    }
}
