/*
 * Runs a replace dialog for ingredient declaration methods, where the user picks an action, an old
 * value from the current methods and a new value from all methods. The constructor builds the "to"
 * list from list objects and may put a null-id entry at its start. OnInitialized then adds the
 * validation rules and preselects the first "to" entry. BuildFormContext binds three lookup fields
 * to InputFields and reads both lists through lambdas. A row-selection change re-announces the
 * "to" list and clears a new value that is no longer in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.Replace;

[UseViewFromAttribute(typeof(BestmixReplaceDialogBaseViewModel<>))]
public class ReplaceDeclarationMethodDialogViewModel : BestmixReplaceDialogBaseViewModel<ReplaceInputFields>
{
    private List<IngredientDeclarationMethodDto> currentDeclarationMethods;
    public List<IngredientDeclarationMethodDto> CurrentDeclarationMethods
    {
        get => currentDeclarationMethods;
        set
        {
            // List does not override Equals, so this is a reference check: assigning the same
            // instance raises no notification, while a different list with equal contents still
            // does.
            if (Equals(currentDeclarationMethods, value)) return;
            currentDeclarationMethods = value;
            OnPropertyChanged();
        }
    }

    private List<IngredientDeclarationMethodDto> allDeclarationMethods;
    public List<IngredientDeclarationMethodDto> AllDeclarationMethods
    {
        get => allDeclarationMethods;
        set
        {
            if (Equals(allDeclarationMethods, value)) return;
            allDeclarationMethods = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Tillater å endre til NULL som verdi
    /// </summary>
    private readonly bool _allowNull;
    /// <summary>
    /// The "from" list is shown as given, while the "to" list is rebuilt from allDeclarationMethods
    /// with an empty entry first when null is allowed.
    /// </summary>
    public ReplaceDeclarationMethodDialogViewModel(NorrorelTranslateToken columnDisplayToken,
                                                   Func<ReplaceInputFields, Task> replaceMethod,
                                                    List<IngredientDeclarationMethodDto> currentDeclarationMethods,
                                                    List<ListDeclarationMethod> allDeclarationMethods,
                                                    bool allowNull = true,
                                                    int selectedRowCount = 0,
                                                    bool isAllRowsEnabled = true)
        : base(columnDisplayToken, NorrorelReplaceDialogOption.GetReplaceWith(), ReplaceInputType.GridComboBoxField, replaceMethod,
              new Validator<ReplaceInputFields>(null), null, 800d, 300d, true, selectedRowCount)
    {
        CurrentDeclarationMethods = currentDeclarationMethods;
        // Each DTO is a new object built from Id alone; a null allDeclarationMethods makes Select
        // throw ArgumentNullException.
        AllDeclarationMethods = allDeclarationMethods.Select(x => new IngredientDeclarationMethodDto(x.Id)).ToList();
        // A null-id entry is inserted at index 0 only when null is allowed, so the "to" list offers
        // an empty choice only then; the field's AllowNullInput and SetFirstValue
        // settings decide how it is used.
        if (allowNull)
        {
            AllDeclarationMethods.Insert(0, new IngredientDeclarationMethodDto(null));
        }
        IsAllRowsEnabled = isAllRowsEnabled;
        // BuildFormContext reads this flag to set the new-value field's required flag,
        // AllowNullInput and SetFirstValue.
        _allowNull = allowNull;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The null-id entry is itself a non-null DTO, so choosing it passes this rule; NewValue is
        // only null when nothing is selected or after it is cleared in ReplaceRowSelectionChanged.
        _validator.AddRule(x => x.NewValue, x => x.NewValue != null, new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
        _validator.AddRule(x => x.OldValue, ValidateReplaceValueWithNotEmpty);
        // The property pattern skips preselection when the list is null.
        if (AllDeclarationMethods is { } lst)
        {
            // Preselects the first entry, which is the null-id entry inserted in the constructor
            // when null is allowed, otherwise the first real declaration method.
            InputFields.NewValue = lst.FirstOrDefault();
        }
    }

    /// <summary>
    /// Returns a required-value token only when the chosen action is ReplaceValueWith and OldValue
    /// is null; for any other action the old value is not checked, and a null result means valid.
    /// </summary>
    private TokenWithParameters? ValidateReplaceValueWithNotEmpty(ReplaceInputFields entity)
    {
        if (entity.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
        {
            return entity.OldValue == null
                       ? new TokenWithParameters(NorrorelTranslateToken.RequiredValue)
                       : null;
        }
        return null;
    }

    public override Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>> BuildFormContext()
    {
        var builder =
            new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>(this)
                {
                    BoundParentPath = nameof(InputFields),
                    NoValidationRequired = false
                };

        // Items show their translated token but bind by Name, which is the string the old-value
        // validator compares against.
        var coReplaceOption = GridContextBuilder.CreateComboBoxContext(_replaceOptions, null, m => m.DisplayToken.TokenTranslatedValue, m => m.Name);

        builder.AddFieldLookupedit<string>(NorrorelTranslateToken.Field_Action, x => x.InputFields.SelectedReplaceOptionName, coReplaceOption, DisplayWidth.Width300, true, OnReplaceOptionChanged).WithHideClear(true).WithAllowNullInput(false).WithIsOneWayBinding(false);

        // The lists are passed as lambdas, so the combo box reads the current property value,
        // including lists assigned later.
        var coFromDeclarationMethods = GridContextBuilder.CreateComboBoxContext(() => CurrentDeclarationMethods,
                                                                      null,
                                                                      x => x.DisplayValue, x => x);

        var coToDeclarationMethods = GridContextBuilder.CreateComboBoxContext(() => AllDeclarationMethods,
                                                                    null,
                                                                    x => x.DisplayValue, x => x); 
        // Alternate row colouring is set only on the "to" list.
        coToDeclarationMethods.AlternateRowColor = NorrorelColor.Grid_AlternateRow;

        // Not marked required, since the old value is only needed for one action and
        // ValidateReplaceValueWithNotEmpty covers that case.
        builder.AddFieldLookupedit<object>(NorrorelTranslateToken.Field_OldValue, x => x.InputFields.OldValue, coFromDeclarationMethods, DisplayWidth.Width300, false, null)
               .WithHideClear(true)
               .WithAllowNullInput(false)
               .WithIsOneWayBinding(false)
               .WithDynamicIsVisible(() => IsOldValueVisible);

        // With allowNull false the field is required and SetFirstValue is on; with allowNull true
        // the field accepts null input and the null-id entry serves as the empty choice.
        builder.AddFieldLookupedit<object>(NorrorelTranslateToken.Field_NewValue, x => x.InputFields.NewValue, coToDeclarationMethods, DisplayWidth.Width300, !_allowNull, null)
               .WithHideClear(true)
               .WithAllowNullInput(_allowNull)
               .WithIsOneWayBinding(false)
                .WithDynamicIsVisible(() => IsNewValueVisible)
                .SetFirstValue = !_allowNull;
        return Task.FromResult(builder);
    }

    public override async Task ReplaceRowSelectionChanged(NorrorelReplaceRowSelection replaceRowOption)
    {
        await base.ReplaceRowSelectionChanged(replaceRowOption);
        // Tells the view to re-read the "to" list before the selection is checked against it.
        NotifyOfPropertyChange(() => AllDeclarationMethods);
        // Contains depends on the DTO's equality; if NewValue is already null, Contains returns
        // false and the assignment below leaves it null.
        if (!AllDeclarationMethods.Contains(InputFields.NewValue))
        {
            InputFields.NewValue = null;
        }
    }
}
