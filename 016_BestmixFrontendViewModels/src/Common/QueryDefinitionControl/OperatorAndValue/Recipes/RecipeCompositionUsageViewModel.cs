/*
 * Holds the usage operator chosen for a recipe composition filter and notifies bindings when it
 * changes. The query type sets both the offered operators and the starting choice. Together with
 * the material type, it also decides whether the operator dropdown is shown. HasErrors is fixed at
 * false and Validate has no effect, so this part reports no errors.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

public class RecipeCompositionUsageViewModel : IRecipeCompositionSubViewModel, INotifyPropertyChanged
{
    private UsageFilterOperator _usageOperator;

    public bool IsDropdownVisible { get; set; }
    public bool UseAsLabel { get; set; }

    public IReadOnlyCollection<UsageFilterOperator> UsageOperators { get; }

    public RecipeCompositionUsageViewModel(RecipeCompositionMaterialType materialType,
        BestmixQueryDefinitionType queryType)
    {
        UsageOperator = UsageFilterOperator.GetDefaultForType(queryType);
        UsageOperators = UsageFilterOperator.GetForType(queryType);
        IsDropdownVisible = UsageFilterOperator.IsDropdownVisible(queryType, materialType);
    }

    public UsageFilterOperator UsageOperator
    {
        get => _usageOperator;
        set
        {
            // The static Equals handles nulls on either side, so assigning the same operator,
            // including null over null, raises no event.
            if (Equals(_usageOperator, value))
                return;

            _usageOperator = value;
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(UsageOperator)));
        }
    }

    public bool HasErrors => false;

    public void Validate()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    [System.Diagnostics.DebuggerNonUserCode]
    protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
        // The handler is copied into a local so a subscriber removed between the null check and
        // the call cannot lead to invoking null.
        PropertyChangedEventHandler propertyChanged = PropertyChanged;
        if (propertyChanged != null)
        {
            propertyChanged.Invoke(this, eventArgs);
        }
    }
}
