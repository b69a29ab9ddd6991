/*
 * Holds the string operator and text value for a text parameter in a formula condition. The
 * operators offered are limited to the text operators, with Contains selected first. Changing the
 * operator clears the value and the operator error, and editing the value clears the value error.
 * Validate flags a missing operator and a null or empty value, and HasErrors combines both flags.
 */
using System.ComponentModel;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersTextViewModel : IFormulaParametersSubViewModel, INotifyPropertyChanged
{
    private StringFilterOperator _operator;
    private string? _value;

    public FormulaParametersTextViewModel()
    {
        Operators = StringFilterOperator.GetTextOperators().ToReadOnlyCollection();
        // Going through the setter nulls Value, which is already null at construction, and raises
        // the Operator notification.
        Operator = StringFilterOperator.Contains;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyCollection<StringFilterOperator> Operators { get; }

    public StringFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value))
                return;

            _operator = value;
            OnPropertyChanged(nameof(Operator));
            // Setting Value through its setter also clears ValueHasErrors, so both error flags end
            // up false after the operator changes.
            Value = null;
            OperatorHasErrors = false;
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

    public string? Value
    {
        get => _value;
        set
        {
            // The comparison is ordinal, so a change that differs only in letter case still counts
            // as a new value and raises notifications.
            if (string.Equals(_value, value, StringComparison.Ordinal)) return;
            _value = value;
            OnPropertyChanged(nameof(Value));
            ValueHasErrors = false;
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

    public bool HasErrors => OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        OperatorHasErrors = Operator is null;
        // Unlike the numeric editor, an empty string counts as a missing value here.
        ValueHasErrors = Value.IsNullOrEmpty();
    }

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
