/*
 * Holds the nutrient-condition value of a formula analysis criterion, starting with an And
 * operator and an empty condition list. The command builds a nutrient-conditions dialog whose grid
 * and window settings keys come from the query definition type's name. It loads the current value
 * into the dialog, shows it, and on OK takes the dialog's result as the new value. Assigning a new
 * value clears the error flag, and only Validate sets it again.
 */
using PropertyChanged;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

#nullable disable

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

[AddINotifyPropertyChangedInterface]
public class FormulaAnalysisOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    private readonly Norrorel.Framework.Frontend.Interfaces.Dialog.IDialogProvider _dialogProvider;
    private readonly Func<bool> _isQueryDefinitionPrivate;
    private readonly BestmixQueryDefinitionType _queryDefinitionType;
    private AnalysisValueViewModel _value;
    private bool _valueHasErrors;

    public FormulaAnalysisOperatorAndValueViewModel(Func<bool> isQueryDefinitionPrivate,
        Norrorel.Framework.Frontend.Interfaces.Dialog.IDialogProvider dialogProvider,
        BestmixQueryDefinitionType queryDefinitionType)
    {
        _dialogProvider = dialogProvider;
        _isQueryDefinitionPrivate = isQueryDefinitionPrivate;
        _queryDefinitionType = queryDefinitionType;
        SetNutrientConstraintsCommand = new RelayCommand(command => this.SetNutrientConstraints(command));

        // The initial value has no conditions, so Validate reports an error until the user adds at
        // least one condition through the dialog.
        Value = new AnalysisValueViewModel(DialogLogicalOperator.And.Name,
            new List<NutrientCondition>());
    }

    public RelayCommand SetNutrientConstraintsCommand { get; }

    public AnalysisValueViewModel Value
    {
        get => _value;
        set
        {
            // Assigning a value that Equals the current one returns early, so the error flag stays
            // as it is.
            if (Equals(_value, value))
            {
                return;
            }

            _value = value;
            ValueHasErrors = false;
        }
    }

    public bool ValueHasErrors
    {
        get => _valueHasErrors;
        private set
        {
            if (_valueHasErrors == value)
            {
                return;
            }

            _valueHasErrors = value;
        }
    }

    public bool HasErrors => ValueHasErrors;

    public void Validate()
    {
        // A null Value counts as an error, and so does a value whose NutrientConditions is null or
        // empty.
        ValueHasErrors = Value?.NutrientConditions.IsNullOrEmpty() ?? true;
    }

    private async Task SetNutrientConstraints(object obj)
    {
        var nutrientConditionsDialogGridKey =
            UserSettingKey.GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogGrid(_queryDefinitionType.Name);
        var nutrientConditionsDialogWindowKey =
            UserSettingKey.GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogWindow(_queryDefinitionType.Name);
        var dialog = new QueryDefinitionSetNutrientConditionsDialogViewModel(_isQueryDefinitionPrivate,
            true, _queryDefinitionType, nutrientConditionsDialogGridKey, nutrientConditionsDialogWindowKey);
        // The current value is loaded before the dialog is shown, so the dialog opens with the
        // conditions already set.
        await dialog.LoadNutrientConditionsValue(Value);

        var ok = await _dialogProvider.ShowDialog(dialog);
        if (ok)
        {
            // A cancelled dialog leaves Value and its error flag unchanged.
            Value = await dialog.GetNutrientConditionsValue();
        }
    }
}
