/*
 * Lets the user choose which allergen status property a filter targets and creates the matching
 * operator and value child on demand. Setting Property to CalculatedStatus or DeclarationStatus
 * creates a FormulaAllergenOperatorAndEnumValueViewModel only when none exists, so switching
 * between the two keeps the first child and its chosen values. Clearing Property removes the
 * child. HasErrors is true when no property is chosen, no child exists or the child reports
 * errors. InitializeFilter sets Property first so the child exists before it reads the same
 * filter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaAllergenPropertySubViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    public FormulaAllergenPropertySubViewModel()
    {
        Property = FormulaAllergenValueProperty.DeclarationStatus;
        Properties = NorrorelEnum.GetAll<FormulaAllergenValueProperty>();
    }

    public IReadOnlyCollection<FormulaAllergenValueProperty> Properties
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Properties));
        }
    }
    public IFormulaAllergenOperatorAndValueViewModel OperatorAndValueViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // HasErrors depends on the child, so it is raised whenever the child is replaced.
            OnPropertyChanged(nameof(HasErrors),nameof(OperatorAndValueViewModel));
        }
    }
    public FormulaAllergenValueProperty Property
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Property));
            // In this class the flag marks a missing property, not a missing operator.
            OperatorHasErrors = value == null;
            if (value != null)
            {
                // The is pattern binds tighter than &&, so this reads as (CalculatedStatus or
                // DeclarationStatus) and no child yet.
                if (value.Name is
                    nameof(FormulaAllergenValueProperty.CalculatedStatus) or
                    nameof(FormulaAllergenValueProperty.DeclarationStatus) &&
                    OperatorAndValueViewModel is null)
                {
                    OperatorAndValueViewModel = new FormulaAllergenOperatorAndEnumValueViewModel(value);
                }
            }
            else
            {
                // With no child, HasErrors reports true until a property is chosen again.
                OperatorAndValueViewModel = null;
            }
        }
    }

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

    public bool HasErrors => OperatorHasErrors || OperatorAndValueViewModel is null || OperatorAndValueViewModel.HasErrors;

    public async Task InitializeFilter(FormulaAllergenValueFilter filter)
    {
        Property = NorrorelEnum.GetByName<FormulaAllergenValueProperty>(filter.PropertyName);

        // When the property yields no child, the filter's operator and value are not applied.
        if(OperatorAndValueViewModel != null)
        {
            await OperatorAndValueViewModel.InitializeFilter(filter);
        }
    }

    public void Validate()
    {
        OperatorHasErrors = Property == null;
        // Forwards validation so the child recomputes its own operator and value flags.
        OperatorAndValueViewModel?.Validate();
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
