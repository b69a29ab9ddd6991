/*
 * Builds a replace dialog for label-action columns: the user picks a replace option, an old label
 * action and a new action from lookups, and the caller's replace function is handed to the base
 * dialog. The constructor stores the allowed new actions and the flags. OnInitialized then adds
 * the required-value rule and preselects the first allowed action. BuildFormContext binds three
 * lookups to InputFields, with old and new value visibility taken from base properties.
 * ReplaceRowSelectionChanged re-announces the action list and clears a new value that is no longer
 * in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common.Replace;

/// <summary>
/// Generic over the label-action enum so one dialog serves any NorrorelEnum list; the base works on
/// ReplaceInputFields, so NewValue is cast back to TEnum where it is compared.
/// </summary>
[UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
public class ReplaceLabelActionDialogViewModel<TEnum> : BestmixReplaceDialogBaseViewModel<ReplaceInputFields> where TEnum : NorrorelEnum 
{
    private List<TEnum> _allowedActionNames;

    /// <summary>
    /// Used in three places: the required-value rule, the NewValue field's null input and whether
    /// that field sets its first value.
    /// </summary>
    private readonly bool _allowNull;
    private readonly bool _isRecipePostProcessing;
    private readonly bool _forMainRows;

    public List<TEnum> AllowedActionNames
    {
        get => _allowedActionNames;
        set
        {
            // Equals compares list references here, so changing items inside the same list raises
            // no notification; ReplaceRowSelectionChanged raises it explicitly for that reason.
            if (Equals(_allowedActionNames, value))
            {
                return;
            }

            _allowedActionNames = value;
            OnPropertyChanged();
        }
    }

    public ReplaceLabelActionDialogViewModel(NorrorelTranslateToken columnDisplayToken, Func<ReplaceInputFields, Task> replaceMethod, List<TEnum> allowedActionNames, 
        bool isRecipePostProcessing, bool forMainRows, bool allowNull = false, int selectedRowCount = 0, bool isAllRowsEnabled = true)
        : base(columnDisplayToken, NorrorelReplaceDialogOption.GetReplaceWith(), ReplaceInputType.Lookup, 
            replaceMethod, new Validator<ReplaceInputFields>(null), defaultwidth: 800, defaultheight: 300, 
            showAllOrSelectedRowsOption: true, selectedRowCount: selectedRowCount)
    {
        AllowedActionNames = allowedActionNames;
        _allowNull = allowNull;

        _isRecipePostProcessing = isRecipePostProcessing;
        _forMainRows = forMainRows;

        // Set after the base constructor has run, so it is applied on top of whatever the base set
        // up for the all-or-selected rows option.
        IsAllRowsEnabled = isAllRowsEnabled;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The rule is added after base initialization, so NewValue must be non-null before the
        // replace can run, unless the field allows null input.
        _validator.AddRule(x => x.NewValue, x => _allowNull || x.NewValue != null, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));

        if (AllowedActionNames != null)
        {
            // On an empty list FirstOrDefault gives null, so NewValue stays empty and the rule
            // above blocks the replace unless _allowNull is set.
            InputFields.NewValue = AllowedActionNames.FirstOrDefault();
        }
    }

    public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>> BuildFormContext()
    {
        var context = new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>(this) { BoundParentPath = nameof(InputFields), NoValidationRequired = false};
        context.AddFieldLookupedit(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName, GridContextBuilder.CreateComboBoxContext(_replaceOptions, null, x => x.DisplayToken.TokenTranslatedValue, x => x.Name), displayWidth: Norrorel.Framework.Enums.DisplayWidth.Large2, onFieldUserEdited: OnReplaceOptionChanged)
            .WithHideClear()
            .WithAllowNullInput(false)
            .WithIsOneWayBinding(false);

        // The argument is true only when both flags are set, e.g. recipe post-processing on main
        // rows; any other pair passes false.
        var allowedOldValues = BestmixProductLabelAction.GetProductLabelActions(_isRecipePostProcessing && _forMainRows); 

        context.AddFieldLookupedit(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue, GridContextBuilder.CreateComboBoxContext(() => allowedOldValues, null, x => x.DisplayValue, x => x), displayWidth: Norrorel.Framework.Enums.DisplayWidth.Large2)
            .WithHideClear()
            .WithAllowNullInput(false)
            .WithIsOneWayBinding(false)
            .WithDynamicIsVisible(() => IsOldValueVisible);

        // The list is read through a lambda, so the lookup uses whatever list AllowedActionNames
        // holds when it asks, not a copy taken here.
        var newValueGridContext = GridContextBuilder.CreateComboBoxContext(() => AllowedActionNames, null, x => x.DisplayValue, x => x);
        newValueGridContext.AlternateRowColor = NorrorelColor.Grid_AlternateRow;

        context.AddFieldLookupedit(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue, newValueGridContext, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Large2)
            .WithHideClear()
            .WithAllowNullInput(_allowNull)
            .WithIsOneWayBinding(false)
            .WithDynamicIsVisible(() => IsNewValueVisible)
            .SetFirstValue = !_allowNull;

        return context;
    }

    public override async Task ReplaceRowSelectionChanged(NorrorelReplaceRowSelection replaceRowOption)
    {
        await base.ReplaceRowSelectionChanged(replaceRowOption);

        NotifyOfPropertyChange(() => AllowedActionNames);

        // Ha kiválasztunk egy új optiont, olyan opcióra, amire nem lehet ráklikkelni akkor legyen üres
        if (AllowedActionNames?.Contains((TEnum)InputFields.NewValue) != true)
        {
            InputFields.NewValue = null;
        }
    }
}
