/*
 * Checks each nutrient on a formula's label against per-nutrient serving settings and collects the
 * results. ValidateFormulaAnalysisAsync builds a ServingCalculator from the session's serving,
 * reference table and dilutor data, and awaits CalculateServingWeights before asking it for any
 * values. It then walks the formula's analysis values and skips the ones that are not shown. For
 * each remaining nutrient it records a ServingValidationValue and passes the per-serving and
 * per-day figures to CheckValue. CheckValue appends messages to two shared lists, which become the
 * errors and warnings of the returned RdiValidation.
 */
using System.Collections.Immutable;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Configuration;
using Bestmix.Domain.Dtos.Formulas.Validation;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Turns a formula analysis into an RdiValidation holding per-nutrient serving figures plus label
/// errors and warnings.
/// </summary>
public class FormulaAnalysisServingValidator : IFormulaAnalysisServingValidator
{
    /// <summary>
    /// Warnings and errors are only filled through CheckValue, so the Contains flags are set from
    /// the list counts once the loop ends.
    /// </summary>
    public async Task<Service<RdiValidation>> ValidateFormulaAnalysisAsync(FormulaAnalysisData analysisData,
        ServingSettings settings)
    {
        var extra = new RdiValidation();
        var warnings = new List<RetVal>();
        var errors = new List<RetVal>();

        var formula = analysisData.Session.Formula;
        // Without an analysis or a reference table, the empty RdiValidation is returned: no
        // values, no messages, flags left at their defaults.
        if (formula.Analysis == null || formula.Analysis.NutrientReferenceTable == null)
            return new Service<RdiValidation>(extra);

        var dilutorScaling = analysisData.BusinessServices.GetDilutorScaling(formula);


        // The calculator is built with the session's original serving and the dilutor density from
        // GetDilutorScaling, so dilutor weights convert in the same way as elsewhere in the code.
        var servingCalculator = new ServingCalculator(analysisData.Session.OriginalServing,
            formula.Analysis.NutrientReferenceTable, analysisData.DilutorAnalysis,
            dilutorScaling.DilutorDensity, analysisData.UnitSystemNutrientConverter, analysisData.WorkingDataSet,
            analysisData.BusinessServices);

        // This must finish before GetServingValues is called, because it sets the serving unit,
        // portion weight, dilutor weight and density that the per-serving math reads.
        await servingCalculator.CalculateServingWeights(analysisData.FormulaPortion, formula);

        // Analysis is read again after the await, and a null here also gives the empty result.
        if (analysisData.Session.Formula.Analysis == null)
            return new Service<RdiValidation>(extra);

        // Reference values whose Nutrient is null are dropped before being keyed by NutrientId, so
        // they never supply a ReferenceValue.
        var nutrientReferenceValues = analysisData.Session.Formula.Analysis.NutrientReferenceValues
            .Where(x => x.Nutrient != null)
            .ToImmutableDictionary(x => x.NutrientId, y => y);

        foreach (var valueOnProduct in analysisData.Session.Formula.Analysis.AnalysisValues)
        {
            var nutrient = valueOnProduct.Nutrient;

            // A nutrient is skipped when it is missing, hidden on the label, has negative
            // FormulaDecimals, or is hidden by the formula configuration; skipped nutrients give
            // neither a validation row nor a message.
            if (nutrient == null || nutrient.HideOnLabel)
                continue;
            if (nutrient.FormulaDecimals < 0)
                continue;
            if (analysisData.Session.FormulaConfiguration.ShouldHideRowForNutrient(nutrient))
                continue;

            // If the strategy returns null, GetServingValues falls back to the supply value on the
            // product and then to the display value on the product.
            var labelValue = analysisData.AnalysisStrategy.GetLabelValue(analysisData.Session, valueOnProduct);

            // It is called on a weight basis with no unit overrides and no product display value,
            // so the product-based per-serving and per-day results stay null here.
            var servingValues = servingCalculator.GetServingValues(false, valueOnProduct,
                labelValue, null, null, null);

            double? referenceValue = null;
            // A null NutrientId is looked up as -1, so such a value normally gets no reference
            // value.
            if (nutrientReferenceValues.TryGetValue(valueOnProduct.NutrientId ?? -1, out var nutrientReferenceValue))
            {
                referenceValue = nutrientReferenceValue.Value;
            }

            // Only the first setting matching the nutrient id is used; if there is none, the row
            // still has its figures but CheckValue adds no message.
            var settingsForNutrient = settings.SettingsPerNutrient.FirstOrDefault(x => x.NutrientId == nutrient.Id);

            // The supply value on the product wins, and the plain display value on the product is
            // the fallback for the stored ValueOnProduct.
            var displayValue = valueOnProduct.DisplaySupplyValueOnProduct?.Value;
            if (displayValue == null)
            {
                displayValue = valueOnProduct.DisplayValueOnProduct;
            }

            extra.ServingValidationValues.Add(new ServingValidationValue
            {
                Id = valueOnProduct.Id,
                SettingsForNutrient = settingsForNutrient,
                PerDayPercentageRi = servingValues.PerDayPercentageRi,
                PerDayValue = servingValues.PerDayValue,
                PerServingValue = servingValues.PerServingValue,
                ReferenceValue = referenceValue,
                RiValue = servingValues.Ri,
                IsOnProduct = true,
                ValueOnProduct = displayValue
            });

            // The same figures stored in the row are checked, so a message always matches what the
            // row shows.
            CheckValue(warnings, errors, settingsForNutrient, nutrient.Id, nutrient.Name,
                servingValues.PerDayPercentageRi,
                servingValues.PerDayValue, servingValues.PerServingValue, referenceValue,
                servingValues.Ri);
        }

        extra.ContainsLabelWarnings = warnings.Count > 0;
        extra.ContainsLabelErrors = errors.Count > 0;

        extra.Errors = errors;
        extra.Warnings = warnings;

        return new Service<RdiValidation>(extra);
    }

    /// <summary>
    /// Adds messages in two stages: first fixed thresholds chosen by NutrientType, then the target
    /// rule picked by TargetValueCalculationType. Comparisons on nullable doubles are false when
    /// either side is null, so a missing value or a missing threshold never adds a message.
    /// </summary>
    private void CheckValue(List<RetVal> warnings, List<RetVal> errors, ServingSetting? settingsForNutrient,
        int nutrientId,
        string? nutrientName,
        double? perDayPercentageRi, double? perDayValue, double? perServingValue, double? referenceValue,
        double? riValue)
    {
        // A null per-serving value stops every check, including the target checks below.
        if (perServingValue == null)
            return;
        if (settingsForNutrient == null) return;
        if (settingsForNutrient.TargetValueCalculationType == TargetValueCalculationType.NoCheck)
            return;

        // The three branches share one shape and differ only in which thresholds they read; any
        // other NutrientType goes straight to the target checks.
        switch (settingsForNutrient.NutrientType)
        {
            case NutrientType.Low:
                // Error and warning checks are independent, so a value past both thresholds adds
                // one error and one warning. Example: PerDayMinPercentLowSetting 50 and warning
                // setting 30 with 60% gives both; 40% gives only the warning.
                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentLowSetting)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentWarningLowSetting)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                // Per-serving limits use a strict greater-than, so a value equal to the maximum
                // passes.
                if (perServingValue > settingsForNutrient.PerServingMaxValueLow)
                {
                    errors.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsWayTooHigh,
                        34.ToString()));
                }

                if (perServingValue > settingsForNutrient.PerServingMaxWarningValueLow)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsTooHigh,
                        34.ToString()));
                }

                break;
            case NutrientType.Moderate:


                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentModerateSetting)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentWarningModerateSetting)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                if (perServingValue > settingsForNutrient.PerServingMaxValueModerate)
                {
                    errors.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsWayTooHigh,
                        34.ToString()));
                }

                if (perServingValue > settingsForNutrient.PerServingMaxWarningValueModerate)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsTooHigh,
                        34.ToString()));
                }

                break;
            case NutrientType.High:
                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentHighSetting)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                if (perDayPercentageRi >= settingsForNutrient.PerDayMinPercentWarningHighSetting)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perDayPercentageRi.DisplayValue()}%",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsInSufficient,
                        34.ToString()));
                }

                if (perServingValue > settingsForNutrient.PerServingMaxValueHigh)
                {
                    errors.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.ValueIsWayTooHigh,
                        34.ToString()));
                }

                if (perServingValue > settingsForNutrient.PerServingMaxWarningValueHigh)
                {
                    warnings.Add(new RetVal($"{nutrientName} {perServingValue.DisplayValue()}",
                        EnumMessageType.Warning,
                        EnumLanguageItem.Main.ValueIsTooHigh,
                        34.ToString()));
                }

                break;
        }

        // Default ends the checks here; NoCheck already returned above, so its case below is not
        // reached from that earlier path.
        switch (settingsForNutrient.TargetValueCalculationType)
        {
            case TargetValueCalculationType.Default:
                return;
            case TargetValueCalculationType.SetTarget:
                // Compares absolute per-day amounts against the target bounds. Example:
                // TargetPerDayMinValue 10 and perDayValue 8 adds IsTooLowMinimumRpd; a null
                // perDayValue adds nothing.
                if (settingsForNutrient.TargetPerDayMinValue != null && perDayValue < settingsForNutrient.TargetPerDayMinValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooLowMinimumRpd,
                        34.ToString(),
                        referenceValue?.DisplayValue() ?? "missing data"));
                }

                if (settingsForNutrient.TargetPerDayMaxValue != null && perDayValue > settingsForNutrient.TargetPerDayMaxValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooHighMaximumRpd,
                        34.ToString(),
                        referenceValue?.DisplayValue() ?? "missing data"));
                }

                break;
            case TargetValueCalculationType.TargetPerDayPercentage:
                // This case checks no value and adds a setup-issue error for every nutrient set to
                // it.
                errors.Add(new RetVal(nutrientName,
                    EnumMessageType.Error,
                    EnumLanguageItem.Main.SetupIssueTargetPerDayPercentage,
                    34.ToString()));
                break;
            case TargetValueCalculationType.PercentageWithOffset:
                // The bounds are compared with the per-day percentage of RI, not with the absolute
                // per-day value shown in the message.
                if (settingsForNutrient.PercentageWithOffsetMinValue != null && perDayPercentageRi < settingsForNutrient.PercentageWithOffsetMinValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooLowMinimumPercentageDeviation,
                        34.ToString(),
                        referenceValue?.DisplayValue() ?? "missing data"));
                }

                if (settingsForNutrient.PercentageWithOffsetMaxValue != null && perDayPercentageRi > settingsForNutrient.PercentageWithOffsetMaxValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {referenceValue.DisplayValue()}%",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooHighMaximumPercentageRi,
                        34.ToString(),
                        referenceValue?.DisplayValue() ?? "missing data"));
                }

                break;
            case TargetValueCalculationType.PercentageOfReferenceAnalysis:
                // Like TargetPerDayPercentage, this adds a setup-issue error unconditionally.
                errors.Add(new RetVal(nutrientName,
                    EnumMessageType.Error,
                    EnumLanguageItem.Main.SetupIssuePercentageofReferenceAnalysis,
                    34.ToString()));
                break;
            case TargetValueCalculationType.NoCheck:
                return;
            case TargetValueCalculationType.PercentageOfRi:
                // Same bounds test as PercentageWithOffset, but the message reports the RI value,
                // with "missing data" when it is null.
                if (settingsForNutrient.PercentageOfRiMinValue != null && perDayPercentageRi < settingsForNutrient.PercentageOfRiMinValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {perDayValue.DisplayValue()}",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooLowMinimumPercentageDeviation,
                        34.ToString(),
                        riValue?.DisplayValue() ?? "missing data"));
                }

                if (settingsForNutrient.PercentageOfRiMaxValue != null && perDayPercentageRi > settingsForNutrient.PercentageOfRiMaxValue)
                {
                    errors.Add(new RetVal($"{nutrientName} {riValue.DisplayValue()}%",
                        EnumMessageType.Error,
                        EnumLanguageItem.Main.IsTooHighMaximumPercentageRi,
                        34.ToString(),
                        riValue?.DisplayValue() ?? "missing data"));
                }

                break;
        }
    }
}
