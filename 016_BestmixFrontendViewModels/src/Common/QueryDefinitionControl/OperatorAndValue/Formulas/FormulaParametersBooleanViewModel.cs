/*
 * Holds the boolean operator chosen for a formula parameter, starting at Checked; Validate flags a
 * missing operator, and setting the operator again clears that flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersBooleanViewModel : IFormulaParametersSubViewModel, INotifyPropertyChanged
{
    private BooleanOperator _operator;


    public FormulaParametersBooleanViewModel()
    {
        // Offers every BooleanOperator value the enum helper returns.
        Operators = NorrorelEnum.GetAll<BooleanOperator>().ToReadOnlyCollection();
        Operator = BooleanOperator.Checked;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyCollection<BooleanOperator> Operators { get; }

    public BooleanOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value)) return;
            _operator = value;
            OnPropertyChanged();
            // Any new operator clears a previous validation error.
            OperatorHasErrors = false;
        }
    }

    public bool OperatorHasErrors
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(OperatorHasErrors));
        }
    }

    /// <summary>
    /// The operator flag is this view model's only error source.
    /// </summary>
    public bool HasErrors => OperatorHasErrors;

    public void Validate()
    {
        OperatorHasErrors = Operator == null;
    }

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
