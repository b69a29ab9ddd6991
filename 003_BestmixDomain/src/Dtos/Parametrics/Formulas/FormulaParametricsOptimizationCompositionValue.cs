/*
 * Represents one cell of a composition row for an optimization step, either a material amount
 * wrapping a CompositionValue or a price column holding Price. Unlike the analysis value, the
 * comparison fields are not filled at construction: SetVisualValue chooses an amount by constraint
 * type name, or the price, compares it with a caller-supplied previous value and sets Value,
 * Difference, DifferencePercentage, IsDifferent and VisualValue in one pass. Setters ignore
 * unchanged values and otherwise raise change notifications.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas;

public class FormulaParametricsOptimizationCompositionValue : OverwritableObject
{
    private double _stepValue;

    private CompositionValue? _compositionValue;

    private int? _nrOfDecimals;

    private double? _value;

    private string? _visualValue;

    private double? _difference;

    private double? _differencePercentage;

    private bool _isDifferent;

    private double? _price;

    /// <summary>
    /// Parameterless for JSON deserialization; all fields keep their defaults until set.
    /// </summary>
    [JsonConstructor]
    public FormulaParametricsOptimizationCompositionValue()
    {
    }

    public FormulaParametricsOptimizationCompositionValue(double stepValue, CompositionValue compositionValue, int? decimals)
    {
        // Amount cell: Price stays null, so SetVisualValue should be called with isPrice false and
        // a constraint type name.
        StepValue = stepValue;
        CompositionValue = compositionValue;
        NrOfDecimals = decimals;
    }

    /// <summary>
    /// Construct a price column
    /// </summary>
    public FormulaParametricsOptimizationCompositionValue(double stepValue, double? price)
    {
        // Price cell: CompositionValue and NrOfDecimals stay null, so every amount branch of
        // SetVisualValue would yield null; use isPrice true.
        StepValue = stepValue;
        Price = price;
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

    public CompositionValue? CompositionValue
    {
        get
        {
            return _compositionValue;
        }

        set
        {
            // The static Equals is null-safe, so assigning null over null does nothing.
            if (Equals(_compositionValue, value))
            {
                return;
            }

            _compositionValue = value;
            NotifyOfPropertyChange(nameof(CompositionValue));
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
            if (string.Equals(_visualValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _visualValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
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

    public double? Price
    {
        get
        {
            return _price;
        }

        set
        {
            if (Nullable.Equals(_price, value))
            {
                return;
            }

            _price = value;
            NotifyOfPropertyChange(nameof(Price));
        }
    }

    /// <summary>
    /// Method that acts as a converter from a primary unit value to visual values.
    /// Should only supply hardcoded typeName names
    /// </summary>
    public void SetVisualValue(string typeName, double? previousValue, bool isPrice, int? decimals)
    {
        //set decimals
        NrOfDecimals = decimals;

        //Determines which is the value as is used in the producing rows
        double? valueToUse;
        // isPrice takes precedence and the type name is not checked, so even an unknown name does
        // not throw for a price cell.
        if (isPrice)
        {
            valueToUse = Price;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name)
        {
            // Each branch uses a null-conditional read, so a missing CompositionValue gives a null
            // value instead of an exception.
            valueToUse = CompositionValue?.VisualAmountAbsoluteMainFE;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name)
        {
            valueToUse = CompositionValue?.VisualAmountAbsoluteDMMainFE;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name)
        {
            valueToUse = CompositionValue?.VisualAmountAbsoluteRefMainFE;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name)
        {
            valueToUse = CompositionValue?.VisualAmountPercentageMainFE;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name)
        {
            valueToUse = CompositionValue?.VisualAmountPercentageDMMainFE;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name)
        {
            valueToUse = CompositionValue?.VisualAmountPercentageRefMainFE;
        }
        else
        {
            // Unknown names throw before any value field changes, though NrOfDecimals has already
            // been overwritten.
            throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, "Invalid type name provided");
        }

        // The difference is kept in a local so IsDifferent can use it before Difference itself is
        // assigned.
        double? difference = ValueComparisonHelper.CalculateDifference(previousValue, valueToUse);
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, valueToUse, difference);
        DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, valueToUse);
        Difference = difference;
        // Value records the amount chosen by this call, so it changes with the type name passed.
        Value = valueToUse;

        // Decimals of 3 give "N3", so 0.12345 shows as "0.123"; a null count gives "N", which uses
        // the culture's default digits.
        string decimalsFormatString = "N" + NrOfDecimals.ToString();
        // No culture is passed, so the text follows the current culture.
        VisualValue = valueToUse.HasValue ? valueToUse.Value.ToString(decimalsFormatString) : null;
    }
}
