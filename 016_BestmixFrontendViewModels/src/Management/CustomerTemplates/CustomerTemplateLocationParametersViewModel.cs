/*
 * Edits a customer template's location parameter values as part of a larger edit view. Initialize
 * sets the entity and then builds both the add button and the grid. The grid reads its rows live
 * from the entity's LocationsParameterValues. Adding, editing and removing values each go through
 * ExecuteFunction with their own API function and the template. Rows can be reordered by dragging
 * within the grid, and the new order is then written back into each value's Sequence.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.CustomerTemplates;

public class CustomerTemplateLocationParametersViewModel : EditViewModelPartBase<CustomerTemplate>
{
    #region Properties
    private NorrorelMenuItemCollection? _lookupButtons;
    public NorrorelMenuItemCollection? LookupButtons
    {
        get => _lookupButtons;
        set
        {
            // Returns early when the same value is assigned again, so no change notification is
            // raised.
            if (Equals(_lookupButtons, value)) return;
            _lookupButtons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ParameterValue>? _parameterValuesContext;
    public NorrorelGridContext<ParameterValue>? ParameterValuesContext
    {
        get => _parameterValuesContext;
        set
        {
            if (Equals(_parameterValuesContext, value)) return;
            _parameterValuesContext = value;
            OnPropertyChanged();
        }
    }
    #endregion
    #region Initialization

    /// <summary>
    /// Each call creates a new button collection and a new grid context, replacing any built
    /// earlier.
    /// </summary>
    public void Initialize(CustomerTemplate customerTemplate)
    {
        Entity = customerTemplate;
        CreateLookupButtons();
        CreateParametersContext();
    }

    private void CreateLookupButtons()
    {
        LookupButtons = new NorrorelMenuItemCollection
        {
            CreatePlusButton()
        };
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var tableValueLookup = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
        // Limits which parameters the flyout offers, using the helper's filter.
        tableValueLookup.Filter = Helpers.ParameterFilterHelper.ParameterFilterNoTableNoReport();

        // The Ids of the picked parameters are sent as one int list for the template. The handler
        // reads Entity when it fires, not when it is attached.
        tableValueLookup.EntitiesSelected += async (_, args) =>
            await ExecuteFunction(ApiFunction.AddLocationsParameterValues, Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

        return Bestmix.Frontend.ViewModels.Builders.NorrorelPlusButtonBuilder.Create(
            TranslateTokens.BestmixToken.UiLabel_AddParameter,
            tableValueLookup);
    }

    private void CreateParametersContext()
    {
        var ctx = new NorrorelGridContext<ParameterValue>();

        ctx.AddSubEntityLookupEditFields(x => x.Parameter, null);
        // Builds the value column. Each row's DataType, ListValues and NumberOfDecimals choose how
        // that row's value is edited. Committed edits go to ParameterValueEdited, and rows whose
        // IsBlocked is set are read-only.
        ctx.AddFieldVariableType("paramvalue", 
                NorrorelTranslateToken.Field_Value,
                x => x.VisualValue,
                x => x.DataType,
                x => x.ListValues,
                x => x.NumberOfDecimals,
                2000,
                true,
                ParameterValueEdited,
                null,
                null,
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
            .WithIsSortable(false)
            .WithCommand(CommandBuilder.CreateOpenTableEditDialogCommand(false))
            .WithDynamicIsReadonly<ParameterValue>(x => x.IsBlocked);

        // Folder and analysis method are display-only labels beside the editable value.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, 0);
        ctx.AddFieldLabel(TranslateTokens.BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

        // The remove entry is also bound to the Delete key. It is enabled only while
        // HasAccessUpdate holds, and it acts on the grid's current selection.
        ctx.ContextMenuItems.Add(new NorrorelMenuButton(TranslateTokens.BestmixToken.Button_RemoveParameters,
            NorrorelImage.Delete, CommandBuilder.CreateAsync(async (_) =>
            {
               await RemoveParameter(ctx.SelectedItems);
            }, null, Key.Delete), () => HasAccessUpdate, false));

        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CustomerTemplate_Edit_LocationsParametersGrid);
        // Because this is a lambda, the grid gets whatever list the entity holds at the time it
        // asks.
        ctx.DynamicItems = () => Entity.LocationsParameterValues;
        // Sorting is switched off on every field, because row order is the Sequence that drag and
        // drop writes back.
        ctx.GridFields.ForEach(field => { field.IsSortable = false; });
        // Only moves are allowed, and ItemsDropping decides whether each drop is accepted.
        ctx.DragDropMode = NorrorelGridDragDropMode.AllowMoveItem | NorrorelGridDragDropMode.ControlledByEventHandling;
        ctx.DragDropRelocationHandledByGridControl = true;
        ctx.ItemsDropping = ItemsDropping;
        ctx.ItemsAfterDropped = ItemsAfterDropped;

        ParameterValuesContext = ctx.WithEmptyStatesManager(
            NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                NorrorelGridControlEmptyStatesManager.DetermineNonEntityGridCurrentEmptyStateCallback));
    }

    private async Task ParameterValueEdited(RowCellValue arg)
    {
        // Assumes every row in this grid is a ParameterValue. The edited cell value is sent as
        // JSON, together with the row's domain key and data type.
        var valueObject = (ParameterValue)arg.CurrentRow;
        var dataContext = arg.CellValue;
        await ExecuteFunction(ApiFunction.SetLocationsParameterValue, Entity,
            new FunctionArgument().WithDomainKey(valueObject.DomainKey).WithEnum(valueObject.DataType).WithJsonObject(dataContext));
    }

    #endregion

    private async Task RemoveParameter(IEnumerable<ParameterValue> parametersToRemove)
    {
        var list = parametersToRemove?.ToList();
        // A null or empty selection returns without showing the confirmation dialog.
        if (list == null || !list.Any())
            return;

        var domainKeys = list.Select(x => x.DomainKey).ToList();

        // Removal runs only on an explicit true. A false or null result from the dialog cancels
        // it.
        if (DialogProvider.ShowMessageBox(this, TranslateTokens.BestmixToken.MsgBox_RemoveSelectedParameters,
                TranslateTokens.BestmixToken.MsgBox_RemoveSelectedParametersTitle) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveLocationsParameterValues, Entity,
                new FunctionArgument().WithDomainKeyList(domainKeys));
            // Clears the selection after removal, so removed rows do not stay selected.
            ParameterValuesContext.SelectedItems.Clear();
        }
    }

    #region Events

    private Task<bool> ItemsDropping(IList<object> items, ParameterValue row, DragDropTargetMode mode,
        object sourceDataContext, bool isSelfOriginated)
    {
        // Accepts a drop only when it started in this same grid. Items dragged in from elsewhere
        // are rejected.
        return Task.FromResult(isSelfOriginated);
    }

    private Task ItemsAfterDropped(IList<object> items, ParameterValue row, DragDropTargetMode mode,
        INorrorelGridContext source)
    {
        // By this point the grid control has already moved the item within the list. Sequences are
        // renumbered from zero in list order. For example, if the third of three rows is dragged
        // to the top, it gets 0 and the other two get 1 and 2.
        var sequence = 0;
        Entity.LocationsParameterValues.ForEach(x =>
        {
            x.Sequence = sequence++;
        });
        return Task.FromResult(true);
    }

    #endregion
}
