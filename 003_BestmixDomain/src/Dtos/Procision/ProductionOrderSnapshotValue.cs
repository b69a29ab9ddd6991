/*
 * Wraps one cell of a snapshot comparison: a stored value, the value to show, and whether it
 * differs from the previous snapshot. Each SetVisualValue overload fills these for one kind of
 * data: plain numbers, prices, preformatted text or parameter values. Every overload returns the
 * same instance, so calls can be chained. Differences and percentages come from
 * ValueComparisonHelper, and the option name picks whether the value, the difference or the
 * percentage is shown. The parameterless constructor marked for Newtonsoft.Json and the settable
 * properties let the object be deserialized.
 */
using Newtonsoft.Json;
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotValue
{
    [JsonConstructor]
    public ProductionOrderSnapshotValue()
    {
    }

    public ProductionOrderSnapshotValue(DateTime createdOn, int? numberOfDecimals)
    {
        CreatedOn = createdOn;
        NumberOfDecimals = numberOfDecimals;
    }

    public DateTime CreatedOn { get; set; }

    public int? NumberOfDecimals { get; set; }

    public object VisualValue { get; set; }

    public double? Value { get; set; }

    public bool IsDifferent { get; set; }

    /// <summary>
    /// Value and IsDifferent are set before the option name is checked, so an unknown option throws
    /// NotImplementedException after both are already assigned.
    /// </summary>
    public ProductionOrderSnapshotValue SetVisualValue(double? value, double? previousValue, string valueOptionName)
    {
        Value = value;

        double? difference = ValueComparisonHelper.CalculateDifference(previousValue, value);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, difference);
        double? differencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);

        if (valueOptionName == BestmixSequenceComparisonValue.Value.Name)
        {
            VisualValue = value;
        } 
        else if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
        {
            VisualValue = difference;
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
        {
            VisualValue = differencePercentage;
        }
        else
        {
            throw new NotImplementedException($"BestmixSequenceComparisonValue {valueOptionName}");
        }

        return this;
    }
    
    
    
    public ProductionOrderSnapshotValue SetVisualValue(string visualValue)
    {
        VisualValue = visualValue;

        return this;
    }

    /// <summary>
    /// Unlike the numeric overload, this leaves Value unset and always shows the price itself,
    /// rounded to NumberOfDecimals with midpoints going away from zero. The difference only drives
    /// IsDifferent.
    /// </summary>
    public ProductionOrderSnapshotValue SetVisualValue(double? price, double? previousPrice)
    {
        VisualValue = price.Round(NumberOfDecimals, MidpointRounding.AwayFromZero);
        double? difference = ValueComparisonHelper.CalculateDifference(previousPrice, price);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousPrice, price, difference);
        return this;
    }
    
    /// <summary>
    /// Falls back to reading ParameterValue when no visual value was set, which is what happens for
    /// numeric parameters shown as plain values.
    /// </summary>
    public object ParameterVisualValue
    {
        get
        {
            return VisualValue ?? GetVisualValue(ParameterValue);
        }
    }

    public ParameterValue ParameterValue { get; set; }

    public string ParameterValueType { get; set; }

    /// <summary>
    /// A null snapshot value returns at once and leaves every property, IsDifferent included, as it
    /// was.
    /// </summary>
    public ProductionOrderSnapshotValue SetVisualValue(SnapshotParameterValue? snapshotParameterValue, ParameterValue previousParameterValue, string valueOptionName)
    {
        if (!snapshotParameterValue.HasValue)
        {
            return this;
        }

        ParameterValue = snapshotParameterValue.Value.ParameterValue;
        // ParameterValueType must be stored before GetVisualValue is called, since that method
        // switches on it to pick the value, target, minimum or maximum.
        ParameterValueType = snapshotParameterValue.Value.ParameterValueType;
        

        if (ParameterValue?.DataTypeName == NorrorelDataType.Numeric.Name ||
            ParameterValue?.DataTypeName == NorrorelDataType.Price.Name)
        {
            var value = GetVisualValue(ParameterValue);
            var previousValue = GetVisualValue(previousParameterValue);

            double? difference = ValueComparisonHelper.CalculateDifference(previousValue?.ToNullableDouble(),
                value?.ToNullableDouble());
            IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue?.ToNullableDouble(),
                value?.ToNullableDouble(), difference);
            double? differencePercentage =
                ValueComparisonHelper.CalculateDifferencePercentage(previousValue?.ToNullableDouble(),
                    value?.ToNullableDouble());

            // There is no branch for the plain value option, so VisualValue keeps its earlier
            // content and ParameterVisualValue then shows the parameter's own value when that
            // content is null.
            if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
            {
                VisualValue = difference;
            }
            else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
            {
                VisualValue = differencePercentage;
            }
        }
        else
        {
            // Non-numeric values are compared as strings, so two nulls count as equal, and a
            // missing previous value set against a present one counts as different.
            IsDifferent = GetVisualValue(ParameterValue)?.ToString() != GetVisualValue(previousParameterValue)?.ToString();
        }
        
        

        return this;
    }

     private object GetVisualValue(ParameterValue parameterValue)
    {
        // Any other type string, including null, gives null.
        return ParameterValueType switch
        {
            "Value" => parameterValue?.VisualValue,
            "Target" => parameterValue?.TargetVisualValue,
            "Minimum" => parameterValue?.MinimumVisualValue,
            "Maximum" => parameterValue?.MaximumVisualValue,
            _ => null
        };
    }
}
