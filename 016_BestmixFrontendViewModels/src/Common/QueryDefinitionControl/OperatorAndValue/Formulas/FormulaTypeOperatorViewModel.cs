/*
 * Offers the formula type operators that apply to a given query definition type, with the first
 * one preselected. Validate marks an error when the selected operator or its name is null or
 * empty, and HasErrors reflects only that flag.
 */
using System.ComponentModel;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaTypeOperatorViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    private FormulaTypeOperator _operators;

    public IReadOnlyCollection<FormulaTypeOperator> Operators { get; }

    public FormulaTypeOperatorViewModel(BestmixQueryDefinitionType _queryType)
    {
        Operators = FormulaTypeOperator.GetForQueryType(_queryType.Name);
        // Enumerable.First throws if GetForQueryType returns an empty collection, so every query
        // type used here must have at least one operator.
        Operator = Operators.First();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public FormulaTypeOperator Operator
    {
        get => _operators;
        set
        {
            if (Equals(_operators, value))
                return;

            _operators = value;
            OnPropertyChanged(nameof(Operator));
            // Picking any operator clears a previous validation error. Validate must run again to
            // set it.
            OperatorHasErrors = false;
        }
    }

    public void Validate()
    {
        OperatorHasErrors = string.IsNullOrEmpty(Operator?.Name);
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

    public bool HasErrors => OperatorHasErrors;

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
