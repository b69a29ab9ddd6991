/*
 * Drives the edit screen for a compendium rule, with General, Library, Conditions and Used
 * entities tabs. OnInitialized builds the library grid and its buttons, and OnAfterEntityOpened
 * then sets up sequencing, the validator, a rights check and the conditions query control, so the
 * two must run in that order. The grid reads Entity.CompendiumLibraries directly, and every add,
 * remove, drag or move edits that collection and renumbers it. Before each validation the query
 * control's current filter is written onto the entity as JSON. Save is refused while validation
 * errors remain, and pending changes cover both the query control and the base entity state.
 */
using AutoMapper;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

public class CompendiumRuleEditViewModel : EditViewModelBase<CompendiumRule>, Norrorel.Framework.Frontend.Interfaces.ViewModels.IHasTabIndexValidation
{
    /// <summary>
    /// Tab positions compared against SelectedTabIndex in TabChanged, OnAfterEntityRefreshed and
    /// GetFieldsOnTab; they must match the order of the tabs in the view.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexLibrary = 1;
    private const int TabIndexConditions = 2;
    private const int TabIndexUsedEntities = 3;

    private int _selectedTabIndex;
    private NorrorelGridContext<EntityIdWithSequence> _librariesGridContext;
    private INorrorelGridContext _usedEntitiesGridContext;
    private NorrorelMenuItemCollection _libraryButtons;
    private QueryDefinitionControlViewModel _conditionsQueryDefinitionControlViewModel;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Per-tab error flags indexed by tab position, sized for ten tabs although only four are
    /// defined here.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    public NorrorelGridContext<EntityIdWithSequence> LibrariesGridContext
    {
        get => _librariesGridContext;
        private set
        {
            if (Equals(_librariesGridContext, value)) return;
            _librariesGridContext = value;
            OnPropertyChanged(nameof(LibrariesGridContext));
        }
    }

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;
        set
        {
            if (Equals(_usedEntitiesGridContext, value)) return;
            _usedEntitiesGridContext = value;
            OnPropertyChanged(nameof(UsedEntitiesGridContext));
        }
    }

    public NorrorelMenuItemCollection LibraryButtons
    {
        get => _libraryButtons;
        private set
        {
            if (Equals(_libraryButtons, value)) return;
            _libraryButtons = value;
            OnPropertyChanged(nameof(LibraryButtons));
        }
    }

    public QueryDefinitionControlViewModel ConditionsQueryDefinitionControlViewModel
    {
        get => _conditionsQueryDefinitionControlViewModel;
        set
        {
            if (Equals(_conditionsQueryDefinitionControlViewModel, value)) return;
            _conditionsQueryDefinitionControlViewModel = value;
            OnPropertyChanged(nameof(ConditionsQueryDefinitionControlViewModel));
        }
    }

    /// <summary>
    /// The grid context is created here because ApplyNewSequencers and the move handlers
    /// dereference LibrariesGridContext without checking it.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        LibrariesGridContext = BuildLibrariesGridContext();

        // Three button groups: add, move up and move down; both move commands can execute only
        // when the selected rows form an adjacent block.
        LibraryButtons = new NorrorelMenuItemCollection
        {
            new[] { CreatePlusButton() },
            new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_MoveUp,
                    BestmixImage.Up,
                    CommandBuilder.Create(
                        MoveLibraryUp,
                        () => MoveItemsHelper.IsAdjacent(LibrariesGridContext?.SelectedItems)),
                    () => true)
            },
            new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_MoveDown,
                    BestmixImage.Down,
                    CommandBuilder.Create(
                        MoveLibraryDown,
                        () => MoveItemsHelper.IsAdjacent(LibrariesGridContext?.SelectedItems)),
                    () => true)
            }
        };
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<CompendiumRule> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // These fields are bound on HeaderFormContext, which GetFieldsOnTab reads for the General
        // tab, so their errors count toward that tab.
        formContext.AddFieldMultiLanguage(BestmixToken.Field_AnimalSpecies, x => x.AnimalSpecies, DisplayWidth.W600);
        formContext.AddFieldMultiLanguage(BestmixToken.Field_UseLevel, x => x.UseLevel, DisplayWidth.W600);
        formContext.AddFieldMultiLanguage(BestmixToken.Field_FeedType, x => x.FeedType, DisplayWidth.W600);
    }

    private NorrorelGridContext<EntityIdWithSequence> BuildLibrariesGridContext()
    {
        // Sorting and filtering are off so that the displayed row order is the sequence order.
        NorrorelGridContext<EntityIdWithSequence> context = new NorrorelGridContext<EntityIdWithSequence>
        {
            AllowSorting = false,
            AllowColumnFiltering = false,
            DragDropMode = NorrorelGridDragDropMode.MoveAllowed |
                           NorrorelGridDragDropMode.ReorderAllowedForModifiableItems,
            DragDropRelocationHandledByGridControl = true,
            ImmediateUpdateRowPosition = true,
            ShowAutoFilterRow = false,
            ItemsStartDrag = () =>
            {
                // Clearing the sequencer while a drag is in progress lets the grid relocate rows
                // itself; ItemsAfterDropped then renumbers from the new order and installs a fresh
                // sequencer.
                LibrariesGridContext.Sequencer = null;
                return Task.CompletedTask;
            },
            ItemsDropping = (_, _, _, _, isSelfOriginated) => Task.FromResult(isSelfOriginated),
            ItemsAfterDropped = (_, _, _, _) =>
            {
                ApplyNewSequencers();
                return Task.FromResult(true);
            },
            ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveLibraryItems,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(
                        async _ => await OnLibrariesRemoved(),
                        key: Key.Delete),
                    () => true)
            },
            UserSettings = (IControlUserSetting)UserSettingsService.Controls
                .GetOrCreateUserSetting(UserSettingKey.CompendiumRule_LibrariesGrid),
            DynamicItems = () => Entity.CompendiumLibraries
        };

        // Each column casts ListObject, so every row's list object must implement these interfaces
        // and be a ListLibrary.
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => ((IHasCode)x.ListObject).Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => ((IListObjectWithCodeDesc)x.ListObject).DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => ((IHasFolder)x.ListObject).Folder);
        context.AddFieldLabel(BestmixToken.Field_CompendiumType, x => ((ListLibrary)x.ListObject).CompendiumType.TranslateToken.TokenTranslatedValue);
        context.AddFieldLabel(BestmixToken.UiLabel_Content, x => ((ListLibrary)x.ListObject).TextContent);

        return context;
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        ISelectModelsFromSearchableFlyoutViewModel searchableFlyout =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListLibrary>();

        // Restricts the flyout to libraries whose DomainSubTypeName equals the compendium library
        // type name.
        searchableFlyout.Filter = new NorrorelFilter<ListLibrary>(x => x.DomainSubTypeName,
            NorrorelFilterOperator.Equal,
            BestmixLibraryType.Compendium.Name);
        searchableFlyout.EntitiesSelected += OnLibrariesSelected;

        return NorrorelPlusButtonBuilder.Create(
            BestmixToken.UiLabel_AddLibrary,
            searchableFlyout);
    }

    /// <summary>
    /// Passes the entity and the chosen ids to the AddCompendiumLibraries API function, then
    /// renumbers so the added rows fit into a consecutive sequence.
    /// </summary>
    private async void OnLibrariesSelected(object sender, EntitiesSelectedEventArgs args)
    {
        await ExecuteFunction(ApiFunction.AddCompendiumLibraries,
            Entity,
            new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));

        ApplyNewSequencers();
    }

    private async Task OnLibrariesRemoved()
    {
        // Only an explicit Yes (true) proceeds; No or a dismissed dialog leaves the libraries
        // untouched.
        if (DialogProvider.ShowMessageBox(this,
            BestmixToken.MsgBox_RemoveSelectedLibraryItems,
            BestmixToken.MsgBox_RemoveSelectedLibraryItemsTitle,
            MsgBoxButton.YesNo,
            MsgBoxImage.Question) == true)
        {
            await ExecuteFunction(ApiFunction.RemoveCompendiumLibraries,
                Entity,
                new FunctionArgument()
                    .WithIntList(LibrariesGridContext.SelectedItems.Select(x => x.EntityId)));

            ApplyNewSequencers();

            // The removed rows should not stay selected, so the selection is reset after
            // renumbering.
            LibrariesGridContext.ResetSelectedItem();
        }

    }

    /// <summary>
    /// Runs on every BeforeValidate of the validator; it reads the query control's current state,
    /// not the entity parameter, so the validator checks the filter as it is being edited.
    /// </summary>
    private void OnBeforeValidate(object sender, CompendiumRule entity)
    {
        IFilter conditionsFilter = QueryDefinitionHelper.GetFilterBasedOnQueryDefinitionType(
            ConditionsQueryDefinitionControlViewModel.GetFilterDto(),
            BestmixQueryDefinitionType.ProductQueryDefinition.Name,
            ConditionsQueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);

        Entity.SetConditionsFilterJson(conditionsFilter);

        // Also surfaces the errors inside the query control itself.
        ConditionsQueryDefinitionControlViewModel.ShowValidationErrors();
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        UsedEntitiesGridContext = UsedEntitiesGridContext =
            Entity.UsedEntities.CreateUsedEntitiesGridContext(false);

        // Renumbers the loaded libraries and installs their sequencer on the grid created in
        // OnInitialized.
        ApplyNewSequencers();

        // A new validator is created for each opened entity, and Validator is what
        // OnBeforeEntitySave uses.
        CompendiumRuleValidator validator = new CompendiumRuleValidator(this, ApiClient.ListObjectCache, Permissions);
        validator.BeforeValidate += OnBeforeValidate;
        Validator = validator;

        // If the user lacks rights to entities referenced by the stored filter, a warning is shown
        // and the screen closes; the return skips loading the conditions control and choosing a
        // tab.
        if (!await validator.ValidateSelectedItemsRights(Entity.ConditionsFilter.FilterGroup))
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.UiLabel_OpenCompendiumRuleFilterEntitiesInsufficientRights,
                BestmixDomainType.CompendiumRule.TranslateToken,
                MsgBoxButton.Ok,
                MsgBoxImage.Warning);

            await TryCloseAsync(null, true);
            return;
        }

        await LoadConditionsQueryDefinitionControl();

        // An existing rule opens on the Library tab, a new one on General.
        SelectedTabIndex = !Entity.IsNew ? TabIndexLibrary : TabIndexGeneral;
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // Validation raises BeforeValidate, so OnBeforeValidate refreshes the filter JSON before
        // the checks run.
        await Validator.Validate(Entity);

        if (HasValidationErrors)
        {
            // An incomplete query is recognised by its error token name and gets its own message;
            // any other error uses the generic save-failed message.
            if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete,
                    NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                    MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
            }
            else
            {
                ShowSaveFailedMessage(Entity);
            }

            return false;
        }

        return true;
    }

    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();

        // Marks the query control unchanged so HasPendingChanges stops reporting query edits that
        // were just saved.
        ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();

        // Used entities are recomputed only while their tab is shown; otherwise that work waits
        // until TabChanged.
        if (SelectedTabIndex == TabIndexUsedEntities)
        {
            SetUsedEntitiesAndCreateGridContext();
        }
    }

    /// <summary>
    /// Called when the tab changes; recomputes used entities on entering the Used entities tab.
    /// </summary>
    public void TabChanged()
    {
        if (SelectedTabIndex == TabIndexUsedEntities)
        {
            SetUsedEntitiesAndCreateGridContext();
        }
    }

    private void SetUsedEntitiesAndCreateGridContext()
    {
        // Built from the stored ConditionsFilterJson, which OnBeforeValidate and the query control
        // callback update, so query edits made since then are not reflected.
        NorrorelObservableCollection<UsedEntity> usedEntities =
            FilterReferenceHelper.GetUsedEntities(Entity.ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);

        Entity.UsedEntities = new NorrorelObservableCollection<UsedEntity>(usedEntities);

        UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext(false);
    }

    private bool HasChangesInQuery()
    {
        // In view mode or without update rights, query edits never count as changes.
        if (!HasAccessUpdate || IsViewMode) return false;

        // The control is null until LoadConditionsQueryDefinitionControl has run, including after
        // an aborted open, which yields false.
        return ConditionsQueryDefinitionControlViewModel?.HasChanges ?? false;
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Query changes are checked first; the base check runs only when the query is unchanged.
        bool hasChanges = HasChangesInQuery();

        if (!hasChanges)
        {
            hasChanges = await base.HasPendingChanges();
        }

        return hasChanges;
    }

    /// <summary>
    /// Returns the properties whose errors mark a tab; Library and Used entities get an empty list,
    /// so they are never flagged.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        if (tabIndex == TabIndexConditions)
        {
            return new List<string> { nameof(CompendiumRule.ConditionsFilter) };
        }

        return new List<string>();
    }

    private void MoveLibraryUp()
    {
        NorrorelObservableCollection<EntityIdWithSequence> items = LibrariesGridContext?.SelectedItems;
        if (items == null || !MoveItemsHelper.IsAdjacent(items)) return;

        // Example: selected sequences 3 and 4 give swapSequence 2, and the row at 2 is resequenced
        // to 2 + 2 = 4, below the block. A block starting at 0 gives -1 and nothing moves.
        int swapSequence = items.Min(r => r.Sequence) - 1;

        if (swapSequence < 0) return;

        // First expects a row with that exact sequence, which depends on the consecutive numbering
        // set by ApplyNewSequencers.
        EntityIdWithSequence row = Entity.CompendiumLibraries.First(row => row.Sequence == swapSequence);
        Entity.CompendiumLibraries.ResequenceItem(row,
            swapSequence + items.Count);

        // Drops any user sort so the grid shows the new sequence order.
        LibrariesGridContext.ClearUserSorting();
    }

    private void MoveLibraryDown()
    {
        NorrorelObservableCollection<EntityIdWithSequence> items = LibrariesGridContext?.SelectedItems;
        if (items == null || !MoveItemsHelper.IsAdjacent(items)) return;

        // Example: selected sequences 3 and 4 give swapSequence 5; if the last row's sequence is
        // below 5, the block is already at the bottom, otherwise row 5 is resequenced to 5 - 2 =
        // 3.
        int swapSequence = items.Max(r => r.Sequence) + 1;

        // Last() is taken as the highest sequence, so the collection is expected to be ordered by
        // sequence.
        if (Entity.CompendiumLibraries.Last().Sequence < swapSequence) return;

        EntityIdWithSequence row = Entity.CompendiumLibraries.First(row => row.Sequence == swapSequence);
        Entity.CompendiumLibraries.ResequenceItem(row,
            swapSequence - items.Count);

        LibrariesGridContext.ClearUserSorting();
    }

    private void ApplyNewSequencers()
    {
        // Renumbers from the collection's current order, then replaces the grid's sequencer with
        // one made from the renumbered collection.
        Entity.CompendiumLibraries.ResequenceAllByOrder();
        LibrariesGridContext.ForceSequencerOnSortingCleared = true;
        LibrariesGridContext.Sequencer = Entity.CompendiumLibraries.CreateSequencer();
    }

    private async Task LoadConditionsQueryDefinitionControl()
    {
        // Builds the factory for product query definitions that both the mapper and the control
        // below are created from.
        QueryViewModelFactory factory =
            await QueryViewModelFactory.CreateInstance(this,
                () => false,
                BestmixQueryDefinitionType.ProductQueryDefinition,
                false,
                true);

        IViewModelToDtoMapper mapper = factory.CreateViewModelToDtoMapper();

        // The callback stores the given JSON on the entity and reloads the control from the
        // entity's ConditionsFilter, so the control is always shown from the entity's own copy.
        ConditionsQueryDefinitionControlViewModel =
            new QueryDefinitionControlViewModel(this,
                factory,
                mapper,
                BestmixQueryDefinitionType.ProductQueryDefinition,
                async (string json) =>
                {
                    Entity.SetConditionsFilterJson(json);
                    await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter, false);
                });

        await ConditionsQueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter, false);

        // Loading the stored filter must not count as an edit, so the control is reset to no
        // changes afterwards.
        ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
    }
}
