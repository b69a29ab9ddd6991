/*
 * Carries one analysis cell of an optimization step: a numeric value, its formatted text and how
 * it compares with a previous value. The comparison constructor computes Difference, IsDifferent
 * and DifferencePercentage through ValueComparisonHelper once and formats VisualValue in invariant
 * culture. Each setter ignores an unchanged value and otherwise raises a change notification, so
 * bound views refresh only on real changes. SetVisualValue later rewrites VisualValue from the
 * stored Value, Difference or DifferencePercentage, so those must already be filled when it is
 * called.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.Globalization;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas;

public class FormulaParametricsOptimizationAnalysisValue : OverwritableObject
{
    private double _stepValue;

    private int? _nrOfDecimals;

    private double? _value;

    private string? _visualValue;

    private bool _supplyFromEquation;

    private double? _difference;

    private double? _differencePercentage;

    private bool _isDifferent;

    /// <summary>
    /// Parameterless for JSON deserialization; every field stays at its default until the
    /// serializer sets it.
    /// </summary>
    [JsonConstructor]
    public FormulaParametricsOptimizationAnalysisValue()
    {
    }

    public FormulaParametricsOptimizationAnalysisValue(double stepValue, double? value, double? previousValue, int? rowNrOfDecimals, bool supplyFromEquation)
    {
        StepValue = stepValue;
        Value = value;
        // NrOfDecimals must be set before the format string is built from it on the next line.
        NrOfDecimals = rowNrOfDecimals;

        // With 2 decimals this gives "N2", so 1234.5 shows as "1,234.50" in invariant culture; a
        // null count gives "N", which uses the culture's default decimal digits.
        string decimalsFormatString = "N" + NrOfDecimals.ToString();
        VisualValue = value.HasValue ? value.Value.ToString(decimalsFormatString, CultureInfo.InvariantCulture) : null;

        SupplyFromEquation = supplyFromEquation;

        // Difference is assigned before IsDifferent because the IsDifferent calculation takes the
        // already computed difference as input.
        Difference = ValueComparisonHelper.CalculateDifference(previousValue, value);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, Difference);
        DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);
    }

    /// <summary>
    /// Gets or sets the StepValue property
    /// </summary>
    public double StepValue
    {
        get
        {
            return _stepValue;
        }

        set
        {
            if (_stepValue == value)
            {
                return;
            }

            _stepValue = value;
            NotifyOfPropertyChange(nameof(StepValue));
        }
    }

    public int? NrOfDecimals
    {
        get
        {
            return _nrOfDecimals;
        }

        set
        {
            if (Nullable.Equals(_nrOfDecimals, value))
            {
                return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
        }
    }

    public double? Value
    {
        get
        {
            return _value;
        }

        set
        {
            if (Nullable.Equals(_value, value))
            {
                return;
            }

            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    public string? VisualValue
    {
        get
        {
            return _visualValue;
        }

        set
        {
            // Comparison ignores letter case, so a new text that differs only in case is neither
            // stored nor notified.
            if (string.Equals(_visualValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _visualValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    public bool SupplyFromEquation
    {
        get
        {
            return _supplyFromEquation;
        }

        set
        {
            if (_supplyFromEquation == value)
            {
                return;
            }

            _supplyFromEquation = value;
            NotifyOfPropertyChange(nameof(SupplyFromEquation));
        }
    }

    public double? Difference
    {
        get
        {
            return _difference;
        }

        set
        {
            if (Nullable.Equals(_difference, value))
            {
                return;
            }

            _difference = value;
            NotifyOfPropertyChange(nameof(Difference));
        }
    }

    public double? DifferencePercentage
    {
        get
        {
            return _differencePercentage;
        }

        set
        {
            if (Nullable.Equals(_differencePercentage, value))
            {
                return;
            }

            _differencePercentage = value;
            NotifyOfPropertyChange(nameof(DifferencePercentage));
        }
    }

    public bool IsDifferent
    {
        get
        {
            return _isDifferent;
        }

        set
        {
            if (_isDifferent == value)
            {
                return;
            }

            _isDifferent = value;
            NotifyOfPropertyChange(nameof(IsDifferent));
        }
    }

    /// <summary>
    /// Should only supply hardcoded valueOptionName names
    /// </summary>
    /// <param name="valueOptionName"></param>
    /// <param name="decimals"></param>
    /// <param name="signDifference"></param>
    public void SetVisualValue(string valueOptionName, int? decimals, bool signDifference)
    {
        // Overwrites the decimals chosen at construction, so later formatting uses this count.
        NrOfDecimals = decimals;
        string decimalsFormatString = "N" + NrOfDecimals.ToString();

        // The option name is compared with the enum names by exact string equality.
        if (valueOptionName == BestmixSequenceComparisonValue.Value.Name)
        {
            // No culture is passed here, so the text follows the current culture, unlike the
            // constructor's invariant formatting.
            VisualValue = Value?.ToString(decimalsFormatString);
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
        {
            // Relies on Difference set at construction; the sign flag decides how the helper
            // renders the sign.
            VisualValue = ValueComparisonHelper.SetSignDifferenceValue(signDifference, Difference, decimalsFormatString);
        }
        else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
        {
            // Passes both percentage and absolute difference so the helper can format the
            // percentage against the raw difference.
            VisualValue = ValueComparisonHelper.SetSignDifferencePercentageValue(signDifference, DifferencePercentage, Difference, decimalsFormatString);
        }
        else
        {
            // Any other option name throws, leaving VisualValue unchanged but NrOfDecimals already
            // updated.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid type name provided");
        }
    }
}
