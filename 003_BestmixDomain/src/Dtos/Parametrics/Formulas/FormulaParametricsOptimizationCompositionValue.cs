using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas;

/// <summary>
/// One ingredient amount, or the price on the price row, at one parameter step, with its change
/// against the previous step.
/// </summary>
public class FormulaParametricsOptimizationCompositionValue : OverwritableObject
{
    private double fnh;

    private CompositionValue? fni;

    private int? fnj;

    private double? fnk;

    private string? fnl;

    private double? fnm;

    private double? fnn;

    private bool fno;

    private double? fnp;

    [JsonConstructor]
    public FormulaParametricsOptimizationCompositionValue()
    {
    }

    public FormulaParametricsOptimizationCompositionValue(double stepValue, CompositionValue compositionValue, int? decimals)
    {
        StepValue = stepValue;
        CompositionValue = compositionValue;
        NrOfDecimals = decimals;
    }

    /// <summary>
    /// Construct a price column
    /// </summary>
    public FormulaParametricsOptimizationCompositionValue(double stepValue, double? price)
    {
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
            return fnh;
        }

        set
        {
            if (fnh == value)
            {
                return;
            }

            fnh = value;
            NotifyOfPropertyChange(nameof(StepValue));
        }
    }

    public CompositionValue? CompositionValue
    {
        get
        {
            return fni;
        }

        set
        {
            if (Equals(fni, value))
            {
                return;
            }

            fni = value;
            NotifyOfPropertyChange(nameof(CompositionValue));
        }
    }

    public int? NrOfDecimals
    {
        get
        {
            return fnj;
        }

        set
        {
            if (Nullable.Equals(fnj, value))
            {
                return;
            }

            fnj = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
        }
    }

    public double? Value
    {
        get
        {
            return fnk;
        }

        set
        {
            if (Nullable.Equals(fnk, value))
            {
                return;
            }

            fnk = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    public string? VisualValue
    {
        get
        {
            return fnl;
        }

        set
        {
            if (string.Equals(fnl, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            fnl = value;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    public double? Difference
    {
        get
        {
            return fnm;
        }

        set
        {
            if (Nullable.Equals(fnm, value))
            {
                return;
            }

            fnm = value;
            NotifyOfPropertyChange(nameof(Difference));
        }
    }

    public double? DifferencePercentage
    {
        get
        {
            return fnn;
        }

        set
        {
            if (Nullable.Equals(fnn, value))
            {
                return;
            }

            fnn = value;
            NotifyOfPropertyChange(nameof(DifferencePercentage));
        }
    }

    public bool IsDifferent
    {
        get
        {
            return fno;
        }

        set
        {
            if (fno == value)
            {
                return;
            }

            fno = value;
            NotifyOfPropertyChange(nameof(IsDifferent));
        }
    }

    public double? Price
    {
        get
        {
            return fnp;
        }

        set
        {
            if (Nullable.Equals(fnp, value))
            {
                return;
            }

            fnp = value;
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
        // The price flag is checked before the type name, so on price columns the type name is
        // never looked at and never throws.
        if (isPrice)
        {
            valueToUse = Price;
        }
        else if (typeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name)
        {
            // Each type name picks one unit view of the same composition value; with a null
            // CompositionValue the value becomes null.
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
            // Any other type name throws before any property has been changed.
            throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, "Invalid type name provided");
        }

        double? difference = ValueComparisonHelper.CalculateDifference(previousValue, valueToUse);
        // The local difference is used here so IsDifferent and the percentage are computed from
        // the same number before any property changes.
        IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, valueToUse, difference);
        DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, valueToUse);
        // Difference and Value are set only after the comparisons, so each notification sees
        // results for the same step.
        Difference = difference;
        Value = valueToUse;

        string decimalsFormatString = "N" + NrOfDecimals.ToString();
        // Formatted in the current culture, unlike the invariant formatting in the analysis value
        // constructor.
        VisualValue = valueToUse.HasValue ? valueToUse.Value.ToString(decimalsFormatString) : null;
    }
}
