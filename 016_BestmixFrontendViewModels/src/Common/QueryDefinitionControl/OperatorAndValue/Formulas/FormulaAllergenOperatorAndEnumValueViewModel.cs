/*
 * Holds the filter operator and allergen status value for one allergen status property and reports
 * errors through property-change events. The constructor accepts only CalculatedStatus or
 * DeclarationStatus, fills Values with every BestmixAllergenStatus and preselects IsIn and
 * Present. InitializeFilter then overwrites both from a saved filter, looked up by name. Each
 * setter raises its own and its dependent property names, then recomputes its error flag, so
 * HasErrors follows Operator and EditValue without a separate call.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaAllergenOperatorAndEnumValueViewModel :
IFormulaAllergenOperatorAndValueViewModel, INotifyPropertyChanged
{
    public FormulaAllergenOperatorAndEnumValueViewModel(FormulaAllergenValueProperty value)
    {
        Operator = ForeignKeyFilterOperator.IsIn;
        Operators = NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
        // Any other property throws NotSupportedException, so callers may only construct this for
        // the two status properties.
        switch (value.Name)
        {
            case nameof(FormulaAllergenValueProperty.CalculatedStatus):
            case nameof(FormulaAllergenValueProperty.DeclarationStatus):
                Values.AddRange(BestmixAllergenStatus.GetAll());
                EditValue = BestmixAllergenStatus.Present;
                break;
            default: throw new NotSupportedException();
        }

        // Recomputes both flags from the current state, because the setters update a flag only
        // when the value actually changes.
        Validate();
    }

    public Task InitializeFilter(FormulaAllergenValueFilter filter)
    {
        // Operator is assigned before the property name is checked, so an unsupported name throws
        // after Operator has already been replaced.
        Operator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(filter.OperatorName);
        // Both status properties resolve EnumValue against the same BestmixAllergenStatus set and
        // differ only in which property the filter targets.
        EditValue = filter.PropertyName switch
        {
            nameof(FormulaAllergenValueProperty.CalculatedStatus) =>
                NorrorelEnum.GetByName<BestmixAllergenStatus>(filter.EnumValue),
            nameof(FormulaAllergenValueProperty.DeclarationStatus) =>
                NorrorelEnum.GetByName<BestmixAllergenStatus>(filter.EnumValue),
            _ => throw new NotSupportedException()
        };

        // Nothing here awaits anything, so an already completed task is returned.
        return Task.CompletedTask;
    }

    public ForeignKeyFilterOperator? Operator
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // OperatorName is derived from Operator, so listeners bound to either name are
            // refreshed.
            OnPropertyChanged(nameof(OperatorName), nameof(Operator));
            OperatorHasErrors = value == null;
        }
    }
    public string OperatorName => Operator?.Name;
    /// <summary>
    /// Exposes the status name rather than the enum object, for example the Name of Present.
    /// </summary>
    public object OperatorValue => EditValue?.Name;
    public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }
    public NorrorelEnum EditValue
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(OperatorValue), nameof(EditValue));
            ValueHasErrors = value == null;
        }
    }
    public NorrorelObservableCollection<NorrorelEnum> Values
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Values));
        }
    } = [];
    public bool OperatorHasErrors
    {
        get;
        private set
        {
            if(field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(OperatorHasErrors));
        }
    }
    public bool ValueHasErrors
    {
        get;
        private set
        {
            if(field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(ValueHasErrors));
        }
    }
    /// <summary>
    /// The two flag setters raise HasErrors, so no separate notification is needed when this value
    /// changes.
    /// </summary>
    public bool HasErrors => OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        OperatorHasErrors = Operator == null;
        ValueHasErrors = EditValue == null;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (string propertyName in propertyNames)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
