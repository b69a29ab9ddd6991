/*
 * Holds the operator and the chosen values for a list formula parameter. EditValue keeps the
 * selection as a list of plain objects, and Values presents the same list as typed parameter
 * values, so both raise their change notifications together. Changing the operator clears the
 * selection, and Validate requires an operator and at least one value. Each error flag is cleared
 * by setting its property, and a flag change also raises HasErrors.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersFieldListViewModel : IFormulaParametersSubViewModel, INotifyPropertyChanged
{
    private ForeignKeyFilterOperator _operator = null!;
    private List<object>? _editValue;

    public FormulaParametersFieldListViewModel(ListParameter parameter, IUserSettingsService userSettingsService)
    {
        Parameter = parameter;
        Operators = NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
        // Goes through the setter, which also clears EditValue and the operator error before any
        // handler is attached.
        Operator = ForeignKeyFilterOperator.IsIn;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ListParameter Parameter { get; }

    public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }

    public ForeignKeyFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value)) return;
            _operator = value;
            OnPropertyChanged();
            // Clearing the selection makes the user choose values again for the new operator.
            EditValue = null;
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

    public List<object>? EditValue
    {
        get => _editValue;
        set
        {
            if (Equals(_editValue, value)) return;
            _editValue = value;
            // Values is computed from EditValue, so it is notified first to keep both views of the
            // selection in step.
            OnPropertyChanged(nameof(Values));
            OnPropertyChanged(nameof(EditValue));
            ValueHasErrors = false;
        }
    }

    public IEnumerable<ParameterListValue>? Values
    {
        // Casting is lazy, so an element that is not a ParameterListValue only throws once the
        // sequence is enumerated.
        get => EditValue?.Cast<ParameterListValue>();
        set
        {
            if (Equals(Values, value)) return;
            // Copies the incoming sequence into a new object list, so later changes to the source
            // do not change EditValue.
            EditValue = value?.ToList<object>();
            OnPropertyChanged();
        }
    }

    public bool ValueHasErrors
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValueHasErrors));
        }
    }

    public bool HasErrors => OperatorHasErrors || ValueHasErrors;

    /// <summary>
    /// Null when the parameter has no unit.
    /// </summary>
    public string? UnitDescription => Parameter.Unit?.DescriptionOrNoDescription;

    public void Validate()
    {
        OperatorHasErrors = Operator == null;
        // An empty selection counts as missing; for example, an empty list or null both set
        // ValueHasErrors to true.
        ValueHasErrors = EditValue.IsNullOrEmpty();
    }

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
