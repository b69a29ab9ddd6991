/*
 * View model for the dimensions tab of a multiblend recipe's parameters. It builds a grid whose
 * rows are read from the recipe's DimensionSelections, a toolbar (add, move up, move down) and a
 * context menu (remove, move up, move down). Adding and removing run shared functions, and moving
 * goes through MoveItemsHelper. After each of these the list is resequenced where needed, the
 * first-row stock columns are recalculated and HasDimensionsChanged is set. Adding or removing
 * while snapshots exist asks for confirmation and deletes the snapshots first. When the page is
 * left without closing, a set flag raises DimensionsInProjectEdited and is then cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters;

public class MultiblendParametersDimensionsControlViewModel : ViewModelBase
{
    #region Fields

    /// <summary>
    /// Shared helper that supplies the recipe entity, the snapshot contexts and snapshot removal,
    /// shared-state function execution and the multi-dimension flag behind IsVisible.
    /// </summary>
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Key under which the grid's user setting is fetched or created each time the grid context is
    /// rebuilt.
    /// </summary>
    private readonly NorrorelUserSettingKey _parametersDimensionsGridSettingKey;

    /// <summary>
    /// Replaced as a whole on every initialisation or entity refresh, so bindings pick up the new
    /// context through the property change.
    /// </summary>
    private NorrorelGridContext<EntityIdWithSequence> _parametersDimensionsGridContext;
    private NorrorelMenuItemCollection _parametersDimensionsButtons;

    /// <summary>
    /// Set by add, remove and both move actions, and read and cleared in OnDeactivated.
    /// </summary>
    private bool _hasDimensionsChanged;

    #endregion

    #region ctor

    public MultiblendParametersDimensionsControlViewModel(RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey parametersDimensionsGridSettingKey)
    {
        _viewModelHelper = viewModelHelper;
        _parametersDimensionsGridSettingKey = parametersDimensionsGridSettingKey;
    }

    #endregion

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Dimensions;
    public RecipeMultiblend Entity => _viewModelHelper.Entity;

    public NorrorelGridContext<EntityIdWithSequence> ParametersDimensionsGridContext
    {
        get { return _parametersDimensionsGridContext; }
        set
        {
            if (Equals(_parametersDimensionsGridContext, value)) return;
            _parametersDimensionsGridContext = value;
            OnPropertyChanged(() => ParametersDimensionsGridContext);
        }
    }

    public NorrorelMenuItemCollection ParametersDimensionsButtons
    {
        get { return _parametersDimensionsButtons; }
        set
        {
            if (Equals(_parametersDimensionsButtons, value)) return;
            _parametersDimensionsButtons = value;
            OnPropertyChanged(() => ParametersDimensionsButtons);
        }
    }

    public bool HasDimensionsChanged
    {
        get { return _hasDimensionsChanged; }
        set
        {
            if (_hasDimensionsChanged == value) return;
            _hasDimensionsChanged = value;
            OnPropertyChanged(() => HasDimensionsChanged);
        }
    }

    /// <summary>
    /// The tab is shown only when the helper reports a multi-dimension recipe type.
    /// </summary>
    public override bool IsVisible => _viewModelHelper.IsMultiDimensionType;

    #endregion

    #region Override methods

    /// <summary>
    /// The grid context must be created first: the stock display calls RefreshData on it, the
    /// context menu is stored on it and ApplyNewSequencers sets its sequencer. Toolbar buttons are
    /// built only here, because their commands read ParametersDimensionsGridContext when they run
    /// and so follow any later replacement.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        CreateParametersDimensionsGridContext();
        UpdateFirstRowStockDisplay();
        CreateParametersDimensionsContextMenuItems();
        CreateParametersDimensionsButtons();
        ApplyNewSequencers();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Refreshes the data grid context and dynamic items after the recipe entity has been refreshed.
    /// </summary>
    internal void OnAfterEntityRefresh()
    {
        // Before initialisation nothing is built, and OnInitialized will build it all later. The
        // context menu is rebuilt because it lived on the discarded grid context. The toolbar is
        // not rebuilt.
        if (IsInitialized)
        {
            CreateParametersDimensionsGridContext();
            UpdateFirstRowStockDisplay();
            CreateParametersDimensionsContextMenuItems();
            ApplyNewSequencers();
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Raised when the dimensions were edited and the page is left without being closed.
    /// </summary>
    public event EventHandler<DimensionsInProjectChangedEventArgs> DimensionsInProjectEdited;
    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);

        // On close nothing is raised and the flag is left as it is. Otherwise subscribers are told
        // once, and the flag is reset so the next edit is reported again.
        if (HasDimensionsChanged && !close)
        {
            DimensionsInProjectEdited?.Invoke(this, new DimensionsInProjectChangedEventArgs());
            HasDimensionsChanged = false;
        }
    }

    #endregion

    #region Private methods

    #region Grid

    /// <summary>
    /// Columns read values by casting each row's ListObject, so rows are expected to carry
    /// ListDimension objects. Extended description, created-by and created-on start hidden.
    /// </summary>
    private void CreateParametersDimensionsGridContext()
    {
        var context = new NorrorelGridContext<EntityIdWithSequence>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => ((IHasCode)x.ListObject).Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => ((IListObjectWithCodeDesc)x.ListObject).DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x.ListObject).ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x.ListObject).Folder);
        context.AddFieldLabel(BestmixToken.Field_Pricelist, x => ((ListDimension)x.ListObject).Pricelist);
        context.AddFieldLabel(BestmixToken.Field_ForecastList, x => ((ListDimension)x.ListObject).Forecast);

        // Stock columns bind to the MultiblendDisplay properties rather than the stock lists, so
        // they show values only where UpdateFirstRowStockDisplay filled them in.
        if (Entity.CalculateWithStock)
        {
            context.AddFieldLabel(BestmixToken.Field_StockList, x => ((ListDimension)x.ListObject).MultiblendDisplayStocklist);
            context.AddFieldLabel(BestmixToken.Field_StockPricelist, x => ((ListDimension)x.ListObject).MultiblendDisplayStockPricelist);
        }

        if (Entity.CalculateWithContractStock)
        {
            context.AddFieldLabel(BestmixToken.Field_ContractStockList, x => ((ListDimension)x.ListObject).ContractStocklist);
            context.AddFieldLabel(BestmixToken.Field_ContractStockPricelist, x => ((ListDimension)x.ListObject).ContractStockPricelist);
        }

        context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => ((ListDimension)x.ListObject).ModifiedByUserName);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ListObject.ModifiedOn);
        context.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => ((ListDimension)x.ListObject).CreatedByUserName).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.ListObject.CreatedOn).WithIsVisible(false);

        // Sorting is off because the row order is the dimension sequence that the move buttons
        // edit.
        context.AllowSorting = false;
        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls
                                                                       .GetOrCreateUserSetting(_parametersDimensionsGridSettingKey);
        // A delegate rather than a list, so each refresh reads the entity's current
        // DimensionSelections.
        context.DynamicItems = () => Entity.DimensionSelections;
        ParametersDimensionsGridContext = context;
    }

    #endregion

    #region Menu items

    /// <summary>
    /// Remove comes first in the context menu and is bound to the Delete key.
    /// </summary>
    private void CreateParametersDimensionsContextMenuItems()
    {
        var menuItems = new NorrorelMenuItemCollection();
        // non standard delete button with warning
        menuItems.Add(CreateDimensionsRemoveButton());
        menuItems.Add(CreateDimensionsMoveUpButton());
        menuItems.Add(CreateDimensionsMoveDownButton());
        ParametersDimensionsGridContext.ContextMenuItems = menuItems;
    }

    /// <summary>
    /// Each call creates new button and command instances.
    /// </summary>
    private void CreateParametersDimensionsButtons()
    {
        var buttons = new NorrorelMenuItemCollection();
        buttons.Add(CreateDimensionsPlusButton());
        buttons.Add(CreateDimensionsMoveUpButton());
        buttons.Add(CreateDimensionsMoveDownButton());
        ParametersDimensionsButtons = buttons;
    }

    /// <summary>
    /// The flyout offers a searchable selection of ListDimension items, and choosing entries
    /// triggers OnDimensionsSelectedToAdd.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateDimensionsPlusButton()
    {
        var flyoutToken = BestmixToken.UiLabel_AddDimensions;
        var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListDimension>();
        flyout.EntitiesSelected += OnDimensionsSelectedToAdd;
        return NorrorelPlusButtonBuilder.Create(flyoutToken, flyout);
    }

    private async void OnDimensionsSelectedToAdd(object sender, EntitiesSelectedEventArgs args)
    {
        // With snapshots present the user must confirm with OK. Cancel leaves everything
        // unchanged, and OK deletes the snapshots before the add.
        if (_viewModelHelper.GetSnapshotContexts().Any())
        {
            // snapshots exist, check to confirm delete
            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted, BestmixToken.MsgBox_DeleteSnapshotsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Warning);

            if (result == true)
            {
                _viewModelHelper.OnRemoveSnapshots();
            }
            else
            {
                return;
            }
        }

        // Each selected entity is cast to IHasId and its Id is passed as an int list, with Entity
        // given explicitly. Remove instead goes through the helper's shared-state call.
        await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendAddDimensions, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => ((IHasId)x).Id)));
        // Resequencing and the first-row stock refresh follow the add because new rows change both
        // the sequence and the set of rows.
        ApplyNewSequencers();
        UpdateFirstRowStockDisplay();
        HasDimensionsChanged = true;
    }

    /// <summary>
    /// The command is enabled only when MoveItemsHelper.IsAdjacent accepts the current selection.
    /// The null-conditional covers a grid context that does not exist yet.
    /// </summary>
    private NorrorelMenuButton CreateDimensionsMoveUpButton()
    {
        return new NorrorelMenuButton(BestmixToken.Button_MoveDimensionsUp,
                                   BestmixImage.Up,
                                   CommandBuilder.Create(MoveUpTask,
                                                         () => MoveItemsHelper.IsAdjacent(ParametersDimensionsGridContext?.SelectedItems),
                                                         System.Windows.Input.Key.None,
                                                         System.Windows.Input.ModifierKeys.None,
                                                         true),
                                   () => true,
                                   false);

        void MoveUpTask()
        {
            // Moves the selected rows within DimensionSelections, which the grid reads from.
            MoveItemsHelper.MoveItemsUp(ParametersDimensionsGridContext, Entity.DimensionSelections);
            HasDimensionsChanged = true;

            // A move can change which dimension is first. For example, moving B up in A, B makes B
            // the row that shows stock values.
            UpdateFirstRowStockDisplay();
        }
    }

    private NorrorelMenuButton CreateDimensionsMoveDownButton()
    {
        return new NorrorelMenuButton(BestmixToken.Button_MoveDimensionsDown,
                                   BestmixImage.Down,
                                   CommandBuilder.Create(MoveDownTask,
                                                         () => MoveItemsHelper.IsAdjacent(ParametersDimensionsGridContext?.SelectedItems),
                                                         System.Windows.Input.Key.None,
                                                         System.Windows.Input.ModifierKeys.None,
                                                         true),
                                   () => true,
                                   false);

        void MoveDownTask()
        {
            // Same as moving up, but in the other direction. Moving the first row down hands the
            // stock display to the row that replaces it.
            MoveItemsHelper.MoveItemsDown(ParametersDimensionsGridContext, Entity.DimensionSelections);
            HasDimensionsChanged = true;

            UpdateFirstRowStockDisplay();
        }
    }

    /// <summary>
    /// Always enabled. An empty selection is handled inside RemoveDimensionSelections.
    /// </summary>
    private NorrorelMenuButton CreateDimensionsRemoveButton()
    {
        return new NorrorelMenuButton(NorrorelTranslateToken.Remove,
                                   NorrorelImage.Delete,
                                   CommandBuilder.CreateAsync(RemoveDimensionSelections,
                                                              () => true,
                                                              System.Windows.Input.Key.Delete,
                                                              System.Windows.Input.ModifierKeys.None,
                                                              true),
                                   () => true,
                                   false);
    }

    private async Task RemoveDimensionSelections()
    {
        // With no selected rows the action ends silently, without a dialog.
        if (ParametersDimensionsGridContext.SelectedItems.IsNullOrEmpty())
        {
            return;
        }

        var title = BestmixToken.MsgBox_RemoveSelectedDimensionsTitle;
        var snapshotsExist = _viewModelHelper.GetSnapshotContexts().Any();
        // When snapshots exist, the removal text, a blank line and the snapshot warning are joined
        // into one token built from the translated strings.
        var text = snapshotsExist ? NorrorelTranslateToken.FromText($"{(string)BestmixToken.MsgBox_RemoveSelectedDimensions}{Environment.NewLine}{Environment.NewLine}{(string)BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted}") : BestmixToken.MsgBox_RemoveSelectedDimensions;
        var result = DialogProvider.ShowMessageBox(this, text, title, MsgBoxButton.YesNo, MsgBoxImage.Warning);
        // Only Yes proceeds. Snapshots are deleted before the dimensions are removed.
        if (result == true)
        {
            if (snapshotsExist)
            {
                _viewModelHelper.OnRemoveSnapshots();
            }

            // The selected ids are copied into a list before the function runs, so the argument
            // does not depend on the selection afterwards.
            var dimensionIdsToDelete = ParametersDimensionsGridContext.SelectedItems.Select(i => i.EntityId).ToList();
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRemoveDimensions, new FunctionArgument().WithIntList(dimensionIdsToDelete));

            ApplyNewSequencers();
            UpdateFirstRowStockDisplay();
            // The selection is cleared because the rows it pointed at have been removed.
            ParametersDimensionsGridContext.ResetSelectedItem();
            HasDimensionsChanged = true;
        }
    }

    #endregion

    /// <summary>
    /// Makes sure list of dimensions has correct sequence, i.e. sequencers always start at 1 and
    /// increase by whole numbers.  Then applies a new sequencer to the datagrid management context
    /// so that it is updated.
    /// </summary>
    private void ApplyNewSequencers()
    {
        // Renumbers by current order. For example, after removing the row with sequence 2 from 1,
        // 2, 3, the remaining rows become 1, 2.
        Entity.DimensionSelections.ResequenceAllByOrder();

        // A fresh sequencer is created from the renumbered list and handed to the grid, so its row
        // order matches the entity.
        INorrorelSequencer gridSequencer = Entity.DimensionSelections.CreateSequencer();
        ParametersDimensionsGridContext.ForceSequencerOnSortingCleared = true;
        ParametersDimensionsGridContext.Sequencer = gridSequencer;
    }

    /// <summary>
    /// Populates the MultiblendDisplayStocklist and MultiblendDisplayStockPricelist properties of each
    /// dimension in a recipe so that the stock values can be correctly displayed in the grid.
    /// Only the first dimension in the list shows its stock values.
    /// </summary>
    private void UpdateFirstRowStockDisplay()
    {
        // Every row is cleared first, so a dimension that is no longer first stops showing stock
        // values.
        foreach (var recipeMultiblendParametersDimension in Entity.DimensionSelections)
        {
            var dimension = (ListDimension)((EntityIdWithSequence)recipeMultiblendParametersDimension).ListObject;
            dimension.MultiblendDisplayStocklist = null;
            dimension.MultiblendDisplayStockPricelist = null;
        }

        // With no dimensions nothing is filled in, but the grid is still refreshed.
        if (Entity.DimensionSelections.Count > 0)
        {
            var firstRow = (ListDimension)((EntityIdWithSequence)Entity.DimensionSelections[0]).ListObject;
            // Only the first row's display properties copy its Stocklist and StockPricelist.
            firstRow.MultiblendDisplayStocklist = firstRow.Stocklist;
            firstRow.MultiblendDisplayStockPricelist = firstRow.StockPricelist;
        }

        // The grid re-reads the display properties, which the stock columns bind to.
        ParametersDimensionsGridContext.RefreshData();
    }

    #endregion
}
