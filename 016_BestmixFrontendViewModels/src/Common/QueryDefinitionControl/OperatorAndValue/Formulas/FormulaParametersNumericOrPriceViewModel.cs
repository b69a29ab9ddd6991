/*
 * Holds the operator and numeric value for a numeric or price parameter in a formula query. The
 * value is stored unscaled in Value, while the UI edits VisualValue, which is Value multiplied by
 * a Factor taken from the parameter's unit and, for priced parameters, divided by the currency
 * factor. Changing the operator or typing a new visual value clears both error flags. Validate
 * sets them again, and HasErrors combines them.
 */
using System.ComponentModel;

using Norrorel.Framework.NorrorelEnums;

using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersNumericOrPriceViewModel : IFormulaParametersSubViewModel, INotifyPropertyChanged
{
    private NumericFilterOperator _operator;

    public FormulaParametersNumericOrPriceViewModel(WorkingDataSet wds, ListParameter selectedParameter)
    {
        Operators = NorrorelEnum.GetAll<NumericFilterOperator>();
        // Assigning through the setter rather than the field also resets Value to null and clears
        // the error flags, so a new instance starts with no value.
        Operator = NumericFilterOperator.IsGreaterThan;

        var parameterDecimalsValue = wds.UnitSystem.GetParameterDecimalValue(selectedParameter.Id);
        UnitDescription = parameterDecimalsValue.ParameterUnit.DescriptionOrNoDescription;
        // For example, a unit factor of 1000 and a currency factor of 2 give a Factor of 500.
        // Without a currency, the Factor stays 1000.
        Factor = selectedParameter.Currency is null
            ? parameterDecimalsValue.Parameter.Unit.Factor
            : parameterDecimalsValue.Parameter.Unit.Factor / selectedParameter.Currency.Factor;
        NumberOfDecimals = parameterDecimalsValue.NumberOfDecimals;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public int NumberOfDecimals { get; }

    public IReadOnlyCollection<NumericFilterOperator> Operators { get; }

    public NumericFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value))
                return;

            _operator = value;
            OnPropertyChanged(nameof(Operator));
            // A value entered for the previous operator is discarded, so the user must enter it
            // again after switching.
            Value = null;
            ClearErrors();
        }
    }

    public bool OperatorHasErrors
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(OperatorHasErrors));
        }
    }

    public double? Value
    {
        get;
        set
        {
            if (field == value)
                return;

            field = value;
            // VisualValue is derived from Value, so bindings on it are notified as well.
            OnPropertyChanged(nameof(VisualValue), nameof(Value));
        }
    }

    public double? Factor
    {
        get;
        set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(VisualValue), nameof(Factor));
        }
    }

    public double? VisualValue
    {
        // The result is null if either Value or Factor is null, because lifted nullable arithmetic
        // applies.
        get => Value * Factor;
        set
        {
            if (VisualValue == value)
                return;

            // This converts back to the stored unit. With a Factor of 500, typing 1500 stores a
            // Value of 3.
            Value = value / Factor;
            ClearErrors();
            OnPropertyChanged(nameof(VisualValue));
        }
    }

    public bool ValueHasErrors
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(ValueHasErrors));
        }
    }

    public string UnitDescription { get; }

    public bool HasErrors => OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        // Operator is a reference-typed enumeration, so null means that no operator is selected.
        OperatorHasErrors = Operator is null;
        ValueHasErrors = !Value.HasValue;
    }

    private void ClearErrors()
    {
        OperatorHasErrors = false;
        ValueHasErrors = false;
    }

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
