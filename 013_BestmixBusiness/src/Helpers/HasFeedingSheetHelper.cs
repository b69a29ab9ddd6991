/*
 * Converts feeding-sheet values between base units and display units for rations and ration
 * templates. Range values (from, till, step) are converted per parameter by the
 * weight/volume/other converter, using the parameter looked up by id in the supplied dictionary.
 * Totals and robot-feeding limits are all scaled by one multiplier chosen from the constraint
 * type. The Set methods write only the Visual properties and leave stored base values untouched,
 * while ClearParameterRangeValues empties both.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers;

public class HasFeedingSheetHelper(
    UnitConverterComposition unitConverterComposition,
    UnitConverterWeightOrVolumeOrOther unitConverterWeightOrVolumeOrOther,
    Dictionary<int, IParameter> parametersDictionary)
{
    /// <summary>
    /// Turns a value entered in the parameter's unit back into the base unit; the reverse of
    /// ConvertRangeValueToParameterUnit.
    /// </summary>
    public double? ConvertRangeValueToBase(double? value, int feedingsheetParameterId)
    {
        IParameter parameter = parametersDictionary.GetValueForKey(feedingsheetParameterId);

        return unitConverterWeightOrVolumeOrOther.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(value, parameter);
    }

    public double? ConvertRangeValueToParameterUnit(double? value, int feedingsheetParameterId)
    {
        IParameter parameter = parametersDictionary.GetValueForKey(feedingsheetParameterId);

        return unitConverterWeightOrVolumeOrOther.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value, parameter);
    }

    public async Task SetParameterVisualRangeValues(Ration ration)
    {
        // Awaits an already completed task, so the method does no asynchronous work.
        await Task.FromResult(true);

        // When a range is not allowed, the visual range values are left as they were.
        if (ration.FeedingSheetParameterRangeNotAllowed)
            return;

        // Once a range is allowed the parameter id is expected; Value throws
        // InvalidOperationException if it is null.
        int feedingsheetParameterId = ration.FeedingSheetParameterId!.Value;

        ration.VisualFeedingSheetFrom = ConvertRangeValueToParameterUnit(ration.FeedingSheetFrom, feedingsheetParameterId);
        ration.VisualFeedingSheetTill = ConvertRangeValueToParameterUnit(ration.FeedingSheetTill, feedingsheetParameterId);
        ration.VisualFeedingSheetStep = ConvertRangeValueToParameterUnit(ration.FeedingSheetStep, feedingsheetParameterId);
    }

    /// <summary>
    /// For a ration the range comes from its single feeding-sheet parameter, whereas the template
    /// overload converts one range per selected parameter.
    /// </summary>
    public async Task SetFeedingSheetVisualValues(Ration ration)
    {
        await SetParameterVisualRangeValues(ration);
        SetVisualValues(ration);
    }

    public void SetFeedingSheetVisualValues(RationTemplate rationTemplate)
    {
        SetVisualValues(rationTemplate);

        rationTemplate.ParameterSelectionFeedingSheet.ForEach(pv =>
        {
            pv.VisualFeedingSheetFrom = ConvertRangeValueToParameterUnit(pv.FeedingSheetFrom, pv.ParameterId);
            pv.VisualFeedingSheetTill = ConvertRangeValueToParameterUnit(pv.FeedingSheetTill, pv.ParameterId);
            pv.VisualFeedingSheetStep = ConvertRangeValueToParameterUnit(pv.FeedingSheetStep, pv.ParameterId);
        });
    }

    private void SetVisualValues(IHasFeedingSheet hasFeedingSheet)
    {
        double multiplier;

        // Absolute constraints are converted from base units, so the multiplier is what one base
        // unit becomes in the composition unit system; other constraints are multiplied by 100,
        // e.g. a stored 0.25 is shown as 25.
        if (hasFeedingSheet.TotalBalancedConstraintType.IsAbsoluteConstraint())
        {
            // Converting 1 yields a linear factor that is applied to all six values below; the !
            // assumes the converter returns a value for 1.
            var convertedValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1)!.Value;
            multiplier = convertedValue;
        }
        else
        {
            multiplier = 100;
        }

        hasFeedingSheet.TotalBalancedVisualMinimum = hasFeedingSheet.TotalBalancedMinimum * multiplier;
        hasFeedingSheet.TotalBalancedVisualMaximum = hasFeedingSheet.TotalBalancedMaximum * multiplier;
        hasFeedingSheet.RobotFeedingVisualMinimum = hasFeedingSheet.RobotFeedingMinimum * multiplier;
        hasFeedingSheet.RobotFeedingVisualMaximum = hasFeedingSheet.RobotFeedingMaximum * multiplier;
        hasFeedingSheet.RobotFeedingVisualTotalMinimum = hasFeedingSheet.RobotFeedingTotalMinimum * multiplier;
        hasFeedingSheet.RobotFeedingVisualTotalMaximum = hasFeedingSheet.RobotFeedingTotalMaximum * multiplier;
    }

    public void SetFeedingSheetAndMaxComplementMaterialsVisualValues(RationTemplate rationTemplate)
    {
        SetFeedingSheetVisualValues(rationTemplate);
        // The maximum complement materials count is copied as is, with no unit scaling.
        rationTemplate.VisualFeedingSheetMaxComplementMaterials = rationTemplate.FeedingSheetMaxComplementMaterials;
    }

    /// <summary>
    /// Clears the stored base range and its displayed counterpart together so the two stay
    /// consistent.
    /// </summary>
    public async Task ClearParameterRangeValues(Ration ration)
    {
        await Task.FromResult(true);

        ration.FeedingSheetFrom = null;
        ration.FeedingSheetTill = null;
        ration.FeedingSheetStep = null;

        ration.VisualFeedingSheetFrom = null;
        ration.VisualFeedingSheetTill = null;
        ration.VisualFeedingSheetStep = null;
    }
}
