/*
 * Shows a wizard page where the user ticks values of one enum type in a checkbox grid, and the
 * page will not pass while none is ticked. The constructor wraps each value in a SelectionValue,
 * ticks any that appear in the optional preselection set, and counts them. OnInitialized then
 * builds the grid over that same list. Row checkbox edits and the header checkbox both flag shared
 * pending changes and recount into _selectedEntities, which EvaluatePage reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic;

public class SelectEnumViewModel<TEnum> : WizardPageViewModelBase, IHasEnumSelectionValues<TEnum> where TEnum : NorrorelEnum
{
    private readonly ISharedPendingChanges _sharedState;
    private readonly NorrorelTranslateToken _displayToken;
    /// <summary>
    /// Cached number of ticked values. It is only refreshed by the constructor (when a preselection
    /// is given), SetValueSelected and OnEntityIsSelectedUpdated, so EvaluatePage is only as
    /// current as the last of those calls.
    /// </summary>
    private int _selectedEntities;

    public override NorrorelTranslateToken DisplayToken => _displayToken;

    public SelectEnumViewModel(ISharedPendingChanges sharedState, IEnumerable<TEnum> enumValues,
        NorrorelTranslateToken displayToken, NorrorelTranslateToken displayTokenPlural, HashSet<TEnum>? selectedEnumValues = null)
    {
        // Only these two arguments are checked; the tokens and the preselection may be null.
        if (sharedState == null || enumValues == null)
        {
            throw new ArgumentNullException();
        }

        _sharedState = sharedState;
        _displayToken = displayToken;

        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(displayTokenPlural);

        EnumSelectionValues = CreateEnumSelectionValues(enumValues);

        // With a null or empty preselection, the values stay as SelectionValue creates them and
        // the count stays zero.
        if (!selectedEnumValues.IsNullOrEmpty())
        {
            EnumSelectionValues.ForEach(esv =>
            {
                esv.IsSelected = selectedEnumValues!.Contains(esv.Value);
            });

            // For example, three values and a preselection holding two of them give a count of 2.
            _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
        }
    }

    private List<SelectionValue<TEnum>> _enumSelectionValues = null!;
    public List<SelectionValue<TEnum>> EnumSelectionValues
    {
        get => _enumSelectionValues;
        set
        {
            if (Equals(_enumSelectionValues, value))
            {
                return;
            }

            _enumSelectionValues = value;
            OnPropertyChanged();
        }
    }

    private INorrorelGridContext _gridContext = null!;
    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value))
            {
                return;
            }

            _gridContext = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The grid is built here rather than in the constructor, so GridContext stays unset until
        // initialization has run.
        GridContext = CreateGridContext(EnumSelectionValues);
    }

    private List<SelectionValue<TEnum>> CreateEnumSelectionValues(IEnumerable<TEnum> enumValues)
    {
        return enumValues.Select(x => new SelectionValue<TEnum>(x)).ToList();
    }

    private NorrorelGridContext<SelectionValue<TEnum>> CreateGridContext(List<SelectionValue<TEnum>> enumSelectionValues)
    {
        var agc = new NorrorelGridContext<SelectionValue<TEnum>>();

        agc.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, onGridCellUserEdited: OnEntityIsSelectedUpdated)
                .WithShowHeaderCheckBox(true).WithHeaderCheckboxChanged(SetValueSelected);
        agc.AddFieldText(_displayToken, x => x.Value.DisplayToken.TokenTranslatedValue).WithWidthInPixels(200);

        // The lambda returns the list passed in, so assigning a new list to EnumSelectionValues
        // later does not change what the grid shows.
        agc.DynamicItems = () => enumSelectionValues;
        // The settings key joins the wizard enum selection key name with the enum type's name, so
        // each enum type keeps its own grid settings.
        agc.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(Domain.NorrorelEnums.UserSettingKey.WizardEnumSelection.Name + typeof(TEnum).Name));

        return agc;
    }
    
    private void SetValueSelected(bool selected)
    {
        // The header checkbox only affects rows the grid reports as visible. If the grid supplies
        // no visible-items function, the method changes nothing and does not flag pending changes.
        var visibleItems = GridContext.VisibleItems?.Invoke();
        if (visibleItems == null)
        {
            return;
        }

        // For example, with five values of which two are visible, ticking the header ticks those
        // two, leaves the other three as they were, and recounts over all five.
        EnumSelectionValues.Where(e => visibleItems.Contains(e)).ToList().ForEach(v => v.IsSelected = selected);
        _sharedState.HasPendingChanges = true;
        _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
    }

    private Task OnEntityIsSelectedUpdated(RowCellValue arg)
    {
        // Only boolean cell values are treated as selection edits. The count is recomputed from
        // every IsSelected flag rather than adjusted by one.
        if (arg.CellValue is bool)
        {
            _sharedState.HasPendingChanges = true;
            _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
        }

        return Task.CompletedTask;
    }
    
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // This reads the cached count rather than counting again.
        var canContinue = _selectedEntities > 0;

        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(_displayToken));
        }
        
        // Nothing here is actually awaited, so the method completes synchronously.
        await Task.CompletedTask;

        return canContinue;
    }
}
