/*
 * Drives the edit screen for a production line: a header form with an extra checkbox, plus three
 * grids for the line's production rules, sites and storage bins. Each grid gets a plus button that
 * opens a searchable picker, and a Delete context item that asks for confirmation. Both the add
 * and the remove call a server function on Entity. Production rule rows carry a sequence, and
 * move-up and move-down commands swap the row next to a contiguous selection. After every add or
 * remove of rules, the screen re-asks the server for the stand-alone outloading flag and rebuilds
 * the sequencer. OnAfterEntityOpened must build the production rules grid before
 * ApplyNewSequencers and AddContextMenuItems, because both of these dereference
 * ProductionRulesGridContext.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public class ProductionLineEditViewModel : EditViewModelBase<ProductionLine>, IHasTabIndexValidation
{
    #region -------------------------------------------- Tab structure --------------------------------------------

    private int GeneralTabIndex => 0;
    private int ProductionRulesTabIndex => 1;
    private int SitesTabIndex => 1;

    private int _selectedTabIndex;
    public int SelectedTabIndex { get => _selectedTabIndex; set => SetField(ref _selectedTabIndex, value); }

    /// <summary>
    /// Returns the header form's bound fields only for the general tab, and an empty list for every
    /// other index. Validation errors can therefore be traced only to tab 0.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == GeneralTabIndex) return TabValidator.GetBoundFields([HeaderFormContext]);

        return [];
    }

    /// <summary>
    /// Fixed ten slots, one flag per tab index; only indexes below 10 can be flagged.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    #endregion

    #region -------------------------------------------- Tabs ligging en header --------------------------------------------

    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken ProductionRulesToken => BestmixDomainType.ProductionRule.TranslateTokenPlural;
    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken SitesToken => BestmixDomainType.Site.TranslateTokenPlural;
    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken StorageBinsToken => BestmixDomainType.StorageBin.TranslateTokenPlural;
    #endregion

    #region ------------------------------------- Lifecycle -------------------------------------

    /// <summary>
    /// Runs the base open logic first so Entity is loaded. It then queries the flag and builds the
    /// buttons and grids. The production rules grid is created before its sequencer and extra menu
    /// items are attached to it.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        await SetStorageBinOutloadingStandAlone();
        CreateProductionRuleActionButtons();
        CreateProductionRulesGridContext();
        ApplyNewSequencers();
        AddContextMenuItems();

        CreateSiteActionButtons();
        CreateSitesGridContext();

        CreateStorageBinActionButtons();
        CreateStorageBinsGridContext();

        // Existing production lines open on tab 1; new ones stay on the tab already selected.
        if (!IsNewlyCreatedEntity)
            SelectedTabIndex = ProductionRulesTabIndex;
    }

    /// <summary>
    /// Keeps every field the base form adds and appends one checkbox bound to
    /// AllowConstraintRelaxation.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductionLine> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        formContext.AddFieldCheckBox(BestmixToken.Field_AllowConstraintRelaxation, x => x.AllowConstraintRelaxation);
    }

    #endregion ------------------------------------- Lifecycle -------------------------------------

    #region ------------------------------------- Production rules context menu items -------------------------------------

    /// <summary>
    /// Appends move-up and move-down entries to the Delete item that
    /// CreateProductionRulesGridContext already placed in the context menu. Both commands can run
    /// only while tab 1 is selected and the selection forms a contiguous block. Both are shown only
    /// with update access.
    /// </summary>
    private void AddContextMenuItems()
    {
        NorrorelMenuButton moveUpButton = new(
            BestmixToken.Button_MoveProductionRulesUp,
            NorrorelImage.MoveUp,
            CommandBuilder.CreateAsync(
                MoveUp,
                () => SelectedTabIndex == ProductionRulesTabIndex && IsAdjacent(ProductionRulesGridContext?.SelectedItems)
            ),
            () => HasAccessUpdate
        );

        NorrorelMenuButton moveDownButton = new(
            BestmixToken.Button_MoveProductionRulesDown,
            NorrorelImage.MoveDown,
            CommandBuilder.CreateAsync(
                MoveDown,
                () => SelectedTabIndex == ProductionRulesTabIndex && IsAdjacent(ProductionRulesGridContext?.SelectedItems)
            ),
            () => HasAccessUpdate
        );

        // The collection is modified in place, so it must already exist from
        // CreateProductionRulesGridContext.
        NorrorelMenuItemCollection currentContextMenuItems = ProductionRulesGridContext.ContextMenuItems;
        currentContextMenuItems.Add(moveUpButton);
        currentContextMenuItems.Add(moveDownButton);

        // Force UI update (ouch)
        ProductionRulesGridContext.ContextMenuItems = null;
        ProductionRulesGridContext.ContextMenuItems = currentContextMenuItems;
    }

    /// <summary>
    /// Adds the same two move commands to the toolbar group with key 30. Priorities 90 and 100
    /// place up and down relative to each other inside that group.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        NorrorelMenuButton moveUpButton = new(
            BestmixToken.Button_MoveProductionRulesUp,
            NorrorelImage.MoveUp,
            CommandBuilder.CreateAsync(
                MoveUp,
                () => SelectedTabIndex == ProductionRulesTabIndex && IsAdjacent(ProductionRulesGridContext?.SelectedItems)
            ),
            () => HasAccessUpdate,
            priority: 90
        );

        NorrorelMenuButton moveDownButton = new(
            BestmixToken.Button_MoveProductionRulesDown,
            NorrorelImage.MoveDown,
            CommandBuilder.CreateAsync(
                MoveDown,
                () => SelectedTabIndex == ProductionRulesTabIndex && IsAdjacent(ProductionRulesGridContext?.SelectedItems)
            ),
            () => HasAccessUpdate,
            priority: 100
        );

        buttonGroupsCollection.AddToSpecificGroup(30, moveUpButton);
        buttonGroupsCollection.AddToSpecificGroup(30, moveDownButton);
    }

    /// <summary>
    /// Sorts the selected sequences and checks that first plus count minus one equals the last. For
    /// 3,4,5 that gives 3+3-1 = 5, so true. For 3,5 it gives 3+2-1 = 4, not 5, so false. Duplicates
    /// also fail: 3,3 gives 4, not 3.
    /// </summary>
    private static bool IsAdjacent(IList<EntityIdWithSequence> rows)
    {
        // Returns whether the selected items have sequences forming a contiguous block (e.g. 3,4,5).
        if (rows.IsNullOrEmpty()) return false;

        List<int> sequences = rows.Select(r => r.Sequence).OrderBy(x => x).ToList();
        return sequences[0] + sequences.Count - 1 == sequences[^1];
    }

    /// <summary>
    /// Moves the row just above the block to just below it. Selection 3,4,5 gives swap sequence 2,
    /// and that row gets the new sequence 2+3 = 5.
    /// </summary>
    private async Task MoveUp()
    {
        var selected = ProductionRulesGridContext?.SelectedItems;

        if (!IsAdjacent(selected)) return;

        int swapSequence = selected.Select(r => r.Sequence).Min() - 1;

        // A block that already starts at 0 yields -1, and nothing changes.
        if (swapSequence >= 0)
        {
            // First throws if no row has this sequence, so sequences must stay contiguous as
            // ApplyNewSequencers arranges.
            EntityIdWithSequence swapRow = Entity.ProductionRuleSelections.First(row => row.Sequence == swapSequence);
            int newSequenceForSwapRow = swapRow.Sequence + selected.Count;

            Entity.ProductionRuleSelections.ResequenceItem(swapRow, newSequenceForSwapRow);
            SyncSequencers();
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors MoveUp with the row just after the block. With rows 0..5 and selection 3,4, swap
    /// sequence 5 is moved to 5-2 = 3.
    /// </summary>
    private async Task MoveDown()
    {
        var selected = ProductionRulesGridContext?.SelectedItems;

        if (!IsAdjacent(selected)) return;

        int swapSequence = selected.Select(r => r.Sequence).Max() + 1;

        // The last row's sequence is taken as the upper bound, so a block that already ends there
        // is left as it is.
        if (Entity.ProductionRuleSelections.Last().Sequence >= swapSequence)
        {
            EntityIdWithSequence swapRow = Entity.ProductionRuleSelections.First(row => row.Sequence == swapSequence);
            int newSequenceForSwapRow = swapRow.Sequence - selected.Count;

            Entity.ProductionRuleSelections.ResequenceItem(swapRow, newSequenceForSwapRow);
            SyncSequencers();
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Clears any column sort the user applied, so the grid falls back to sequence order. With
    /// ForceSequencerOnSortingCleared set, the sequencer is reapplied.
    /// </summary>
    private void SyncSequencers()
    {
        ProductionRulesGridContext?.ClearUserSorting();
    }

    #endregion ------------------------------------- Production rules context menu items -------------------------------------

    #region ------------------------------------- Production rules tab -------------------------------------

    /// <summary>
    /// Bound grid for the rule rows; the move and delete logic all read its SelectedItems.
    /// </summary>
    public NorrorelGridContext<EntityIdWithSequence> ProductionRulesGridContext { get; set => SetField(ref field, value); }
    public NorrorelMenuItemCollection ProductionRulesActions { get; set => SetField(ref field, value); }

    private void CreateProductionRuleActionButtons()
    {
        ProductionRulesActions =
        [
                CreateProductionRulePlusButton()
        ];
    }

    /// <summary>
    /// The picker's selection handler adds the chosen rule ids on the server. Because the rule set
    /// changed, it then refreshes the outloading flag and resequences.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateProductionRulePlusButton()
    {
        NorrorelTranslateToken catToken = BestmixToken.UiLabel_AddProductionRule;

        var productionRulesViewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductionRule>();

        productionRulesViewModel.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddProductionRulesToProductionLine, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));

            await SetStorageBinOutloadingStandAlone();

            ApplyNewSequencers();
        };

        return NorrorelPlusButtonBuilder.Create(catToken, [productionRulesViewModel]);
    }

    public bool StorageBinOutloadingStandAlone { get; set => SetField(ref field, value); }

    /// <summary>
    /// Rows wrap a list object, so every column casts ListObject to IListObjectWithCodeDesc; a row
    /// whose object lacks that interface throws here. The extended description column starts
    /// hidden.
    /// </summary>
    private void CreateProductionRulesGridContext()
    {
        var context = new NorrorelGridContext<EntityIdWithSequence>();

        context.AddFieldLabel(BestmixToken.Field_Code, x => ((IListObjectWithCodeDesc)x.ListObject).Code);
        context.AddFieldLabel(BestmixToken.Field_Description, x => ((IListObjectWithCodeDesc)x.ListObject).DescriptionText);
        context.AddFieldLabel(BestmixToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x.ListObject).ExtendedDescriptionText)
         .WithIsVisible(false);

        NorrorelMenuItemCollection menuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Remove, NorrorelImage.Delete,
                  CommandBuilder.CreateAsync(RemoveProductionRuleSelections, CanDeleteProductionRules, Key.Delete),
                  () => HasAccessRead)
        ];

        context.ContextMenuItems = menuItems;
        // A lambda rather than a snapshot, so the grid reads the current ProductionRuleSelections
        // each time it evaluates items.
        context.DynamicItems = () => Entity.ProductionRuleSelections;

        ProductionRulesGridContext = context;
    }

    private bool CanDeleteProductionRules()
    {
        return !ProductionRulesGridContext.SelectedItems.IsNullOrEmpty();
    }

    /// <summary>
    /// Only an explicit Yes proceeds: No, Cancel and a null dialog result all become false. Rows
    /// are wrappers, so their EntityId is sent instead of an Id.
    /// </summary>
    private async Task RemoveProductionRuleSelections()
    {
        if (ProductionRulesGridContext.SelectedItems.IsNullOrEmpty()) return;

        NorrorelTranslateToken title =
            BestmixToken.MsgBox_RemoveSelectedProductionRulesTitle;

        NorrorelTranslateToken question =
            BestmixToken.MsgBox_RemoveSelectedProductionRules;

        bool confirmed =
            DialogProvider.ShowMessageBox(this,
                question,
                title,
                MsgBoxButton.YesNoCancel,
                MsgBoxImage.Warning) ?? false;

        if (confirmed)
        {
            var ids = ProductionRulesGridContext.SelectedItems.Select(i => i.EntityId).ToList();

            await ExecuteFunction(ApiFunction.RemoveProductionRulesFromProductionLine, Entity, new FunctionArgument()
                .WithIntList(ids));

            await SetStorageBinOutloadingStandAlone();

            ApplyNewSequencers();

            // Cleared after the rebuild, so the selection no longer points at removed rows.
            ProductionRulesGridContext.ResetSelectedItem();
        }
    }

    /// <summary>
    /// Holds the sequencer last created from ProductionRuleSelections, which is also assigned to
    /// the grid.
    /// </summary>
    private INorrorelSequencer _contextSequencer;

    /// <summary>
    /// Called on open and after each add or remove of rules, so swaps always work on freshly
    /// numbered rows.
    /// </summary>
    private void ApplyNewSequencers()
    {
        // Ensure persisted values are continuous (required for sequencers and swap logic)
        Entity.ProductionRuleSelections.ResequenceAllByOrder();

        _contextSequencer = Entity.ProductionRuleSelections.CreateSequencer();
        ProductionRulesGridContext.ForceSequencerOnSortingCleared = true;
        ProductionRulesGridContext.Sequencer = _contextSequencer;
    }

    /// <summary>
    /// Inverts the server result. A true result gives false, while false or a missing value gives
    /// true.
    /// </summary>
    private async Task SetStorageBinOutloadingStandAlone()
    {
        FunctionResponse rsp =
            await ExecuteFunction(ApiFunction.CheckStorageBinOutloadingStandAlone, Entity);

        StorageBinOutloadingStandAlone = !(rsp.Result.Bool ?? false);
    }

    #endregion ------------------------------------- Production rules tab -------------------------------------

    #region ------------------------------------- Site tab -------------------------------------

    /// <summary>
    /// Holds plain list objects straight from Entity.SiteSelections, so the columns cast each item
    /// directly.
    /// </summary>
    public NorrorelGridContext<IListObject> SitesGridContext { get; set => SetField(ref field, value); }
    public NorrorelMenuItemCollection SitesActions { get; set => SetField(ref field, value); }

    private void CreateSiteActionButtons()
    {
        SitesActions =
        [
            CreateSitePlusButton()
        ];
    }

    /// <summary>
    /// The filter hides entries whose Id is -1 from the picker. The handler only calls the server,
    /// and the grid picks up Entity.SiteSelections through DynamicItems.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateSitePlusButton()
    {
        NorrorelTranslateToken catToken = BestmixToken.UiLabel_AddSite;

        var siteViewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListSite>();

        siteViewModel.Filter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEquals, -1);

        siteViewModel.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddSitesToProductionLine, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));
        };

        return NorrorelPlusButtonBuilder.Create(catToken, [siteViewModel]);
    }

    private void CreateSitesGridContext()
    {
        var context = new NorrorelGridContext<IListObject>();

        context.AddFieldLabel(BestmixToken.Field_Code, x => ((IListObjectWithCodeDesc)x).Code);
        context.AddFieldLabel(BestmixToken.Field_Description, x => ((IListObjectWithCodeDesc)x).DescriptionText);
        context.AddFieldLabel(BestmixToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x).ExtendedDescriptionText)
         .WithIsVisible(false);

        NorrorelMenuItemCollection menuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Remove, NorrorelImage.Delete,
                  CommandBuilder.CreateAsync(RemoveSitesFromSelection, CanDeleteSites, Key.Delete),
                  () => HasAccessRead)
        ];

        context.ContextMenuItems = menuItems;
        context.DynamicItems = () => Entity.SiteSelections.ListObjects;
        // The grid starts in the Empty state; unlike the rules grid, no sequencer or move commands
        // are attached.
        context.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

        SitesGridContext = context;
    }

    private bool CanDeleteSites()
    {
        return !SitesGridContext.SelectedItems.IsNullOrEmpty();
    }

    /// <summary>
    /// Same confirmation rule as the rules grid, but the selected items are list objects, so their
    /// own Id values are sent.
    /// </summary>
    private async Task RemoveSitesFromSelection()
    {
        if (SitesGridContext.SelectedItems.IsNullOrEmpty()) return;

        NorrorelTranslateToken title =
            BestmixToken.MsgBox_RemoveSelectedSitesTitle;

        NorrorelTranslateToken question =
            BestmixToken.MsgBox_RemoveSelectedSites;

        bool confirmed =
            DialogProvider.ShowMessageBox(this,
                question,
                title,
                MsgBoxButton.YesNoCancel,
                MsgBoxImage.Warning) ?? false;

        if (confirmed)
        {
            var ids = SitesGridContext.SelectedItems.Select(i => i.Id).ToList();

            await ExecuteFunction(ApiFunction.RemoveSitesFromProductionLines, Entity, new FunctionArgument()
                .WithIntList(ids));
        }
    }

    #endregion ------------------------------------- Site tab -------------------------------------

    #region ------------------------------------- Storage bins tab -------------------------------------

    public NorrorelGridContext<IListObject> StorageBinsGridContext { get; set => SetField(ref field, value); }
    public NorrorelMenuItemCollection StorageBinsActions { get; set => SetField(ref field, value); }

    private void CreateStorageBinActionButtons()
    {
        StorageBinsActions =
        [
            CreateStorageBinPlusButton()
        ];
    }

    /// <summary>
    /// Same pattern as the site picker: Id -1 is filtered out, and the selected ids go to the
    /// server unchanged.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateStorageBinPlusButton()
    {
        NorrorelTranslateToken catToken = BestmixToken.UiLabel_AddStorageBin;

        var storage_BinViewModel =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListStorageBin>();

        storage_BinViewModel.Filter = new NorrorelFilter<ListStorageBin>(x => x.Id, NorrorelFilterOperator.NotEquals, -1);

        storage_BinViewModel.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddStorageBinsToProductionLine, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));
        };

        return NorrorelPlusButtonBuilder.Create(catToken, [storage_BinViewModel]);
    }

    /// <summary>
    /// Built like the sites grid, reading Entity.StorageBinSelections at display time and starting
    /// in the Empty state.
    /// </summary>
    private void CreateStorageBinsGridContext()
    {
        var context = new NorrorelGridContext<IListObject>();

        context.AddFieldLabel(BestmixToken.Field_Code, x => ((IListObjectWithCodeDesc)x).Code);
        context.AddFieldLabel(BestmixToken.Field_Description, x => ((IListObjectWithCodeDesc)x).DescriptionText);
        context.AddFieldLabel(BestmixToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x).ExtendedDescriptionText)
         .WithIsVisible(false);

        NorrorelMenuItemCollection menuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Remove, NorrorelImage.Delete,
                  CommandBuilder.CreateAsync(RemoveStorageBinsFromSelection, CanDeleteStorageBins, Key.Delete),
                  () => HasAccessRead)
        ];

        context.ContextMenuItems = menuItems;
        context.DynamicItems = () => Entity.StorageBinSelections.ListObjects;
        context.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

        StorageBinsGridContext = context;
    }

    private bool CanDeleteStorageBins()
    {
        return !StorageBinsGridContext.SelectedItems.IsNullOrEmpty();
    }

    /// <summary>
    /// Sends the selected bins' Ids only after an explicit Yes; any other dialog result leaves the
    /// line unchanged.
    /// </summary>
    private async Task RemoveStorageBinsFromSelection()
    {
        if (StorageBinsGridContext.SelectedItems.IsNullOrEmpty()) return;

        NorrorelTranslateToken title =
            BestmixToken.MsgBox_RemoveSelectedStorageBinsTitle;

        NorrorelTranslateToken question =
            BestmixToken.MsgBox_RemoveSelectedStorageBins;

        bool confirmed =
            DialogProvider.ShowMessageBox(this,
                question,
                title,
                MsgBoxButton.YesNoCancel,
                MsgBoxImage.Warning) ?? false;

        if (confirmed)
        {
            var ids = StorageBinsGridContext.SelectedItems.Select(i => i.Id).ToList();

            await ExecuteFunction(ApiFunction.RemoveStorageBinsFromProductionLines, Entity, new FunctionArgument()
                .WithIntList(ids));
        }
    }

    #endregion ------------------------------------- Storage bins tab -------------------------------------
}
