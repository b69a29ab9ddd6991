/*
 * Holds one cell of a snapshot comparison: the raw value, whether it differs from the previous
 * snapshot, and the VisualValue to display. Each SetVisualValue overload fills these fields from a
 * current and a previous value, using ValueComparisonHelper for differences. Each overload returns
 * the same instance, so a call can be chained onto construction. The parameterless constructor
 * serves JSON deserialization.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

public class RecipeMultiblendSnapshotValue
{
    [JsonConstructor]
    public RecipeMultiblendSnapshotValue()
    {
    }

    public RecipeMultiblendSnapshotValue(DateTime createdOn, int? nrOfDecimals)
    {
        CreatedOn = createdOn;
        NrOfDecimals = nrOfDecimals;
    }

    public DateTime CreatedOn { get; set; }
    public int? NrOfDecimals { get; set; }
    public object? VisualValue { get; set; }
    public double? Value { get; set; }
    public bool IsDifferent { get; set; }

    /// <summary>
    /// valueOptionName, matched against BestmixSequenceComparisonValue names, picks the value
    /// itself, its difference or its percentage difference for display. Value and IsDifferent are
    /// set before that check, so an unknown option throws after they were already updated.
    /// </summary>
    public RecipeMultiblendSnapshotValue SetVisualValue(double? value, double? previousValue, string valueOptionName, int snapshotIndex)
    {
        Value = value;
        double? differenceValue = ValueComparisonHelper.CalculateDifference(previousValue, value);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, differenceValue);
        double? differenceValuePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);

        if (valueOptionName == BestmixSequenceComparisonValue.Value.Name)
        {
            VisualValue = value;
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
        {
            VisualValue = differenceValue;
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
        {
            VisualValue = differenceValuePercentage;
        }
        else
        {
            throw new NotImplementedException("BestmixSequenceComparisonValue " + valueOptionName);
        }

        return this;
    }

    /// <summary>
    /// For values of any type, IsDifferent compares string forms and is false without a previous
    /// value. Value is not set by this overload.
    /// </summary>
    public RecipeMultiblendSnapshotValue SetVisualValue(object? value, object? previousValue, string valueOptionName, int snapshoutIndex)
    {
        // Example: previous 5 and current null gives true, since "5" does not equal null; int 5
        // against double 5.0 gives false, since both print as "5".
        IsDifferent = previousValue != null ? !previousValue.ToString()!.Equals(value?.ToString()) : false;
        // Difference options apply only when both values are boxed doubles; ints or decimals fall
        // through to the string branch, and a null value stays null.
        if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name && value is double && previousValue is double)
        {
            double? differenceValue = ValueComparisonHelper.CalculateDifference(Convert.ToDouble(previousValue), Convert.ToDouble(value));
            VisualValue = differenceValue;
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name && value is double && previousValue is double)
        {
            double? differenceValuePercentage = ValueComparisonHelper.CalculateDifferencePercentage(Convert.ToDouble(previousValue), Convert.ToDouble(value));
            double? differenceValue = ValueComparisonHelper.CalculateDifference(Convert.ToDouble(previousValue), Convert.ToDouble(value));
            VisualValue = differenceValuePercentage;
        }
        else if (value is double)
        {
            double doubleVisualValue = (double)value;
            VisualValue = doubleVisualValue;
        }
        else
        {
            VisualValue = value?.ToString();
        }

        return this;
    }

    /// <summary>
    /// Shows preformatted text without touching Value or IsDifferent.
    /// </summary>
    public RecipeMultiblendSnapshotValue SetVisualValue(string? visualValue)
    {
        VisualValue = visualValue;
        return this;
    }

    /// <summary>
    /// Always shows the current price, never a difference, but still flags whether it changed from
    /// previousPrice.
    /// </summary>
    public RecipeMultiblendSnapshotValue SetVisualValue(double? price, double? previousPrice)
    {
        VisualValue = price;
        double? differenceValue = ValueComparisonHelper.CalculateDifference(previousPrice, price);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousPrice, price, differenceValue);
        return this;
    }
}
