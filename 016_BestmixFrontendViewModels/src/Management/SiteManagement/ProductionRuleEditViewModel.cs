/*
 * Drives the edit screen for a production rule, whose rule sub-type decides which sections are
 * built when the entity opens. Up to two sequenced grids (definitions and sub-definitions) can
 * appear, each with its own labels, add flyout, delete menu and server add/remove functions. Up to
 * two interval-detail grids (FEFO and FIFO) can appear, each run by a helper object. Move up/down
 * commands reorder a block of adjacent definition rows by shifting the neighbouring row's
 * sequence. Saving first validates and copies any changed interval details into the entity, and
 * only then calls the base save.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.ProductionRules;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement
{
    public sealed class ProductionRuleEditViewModel : EditViewModelBase<ProductionRule>, IHasTabIndexValidation
    {
        private const int TabIndexGeneral = 0;
        private const int RuleDefinitionsTabIndex = 1;
        private const int RuleSubDefinitionsTabIndex = 2;

        /// <summary>
        /// Error flags indexed by tab, sized for up to ten tabs.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        private int _selectedTabIndex;
        private NorrorelTranslateToken _ruleDefinitionsToken;
        private NorrorelTranslateToken _ruleSubDefinitionsToken;
        private bool _ruleDefinitionsVisible;
        private NorrorelMenuItemCollection _definitionActions;
        private NorrorelMenuItemCollection _subDefinitionActions;
        private bool _ruleSubDefinitionsVisible;
        private NorrorelGridContext<EntityIdWithSequence> _definitionsGridContext;
        private NorrorelGridContext<EntityIdWithSequence> _subDefinitionsGridContext;
        private NorrorelGridContext<IntervalDetailValue> _fefoDetailsGridContext;
        private bool _fefoDetailsVisible;
        private NorrorelGridContext<IntervalDetailValue> _fifoDetailsGridContext;
        private bool _fifoDetailsVisible;
        private NorrorelMenuItemCollection _buttonBarItems;
        /// <summary>
        /// Holds the sequencer most recently built by ApplyNewSequencers; both sequenced grids
        /// write to this one field, so it refers to whichever grid was resequenced last.
        /// </summary>
        private INorrorelSequencer _contextSequencer;
        /// <summary>
        /// The fields from _domainType to _removeToken are filled by CustomizeForSubtype and the
        /// _sub* fields by CustomizeSubDefinitionForSubtype; both must run before the matching grid
        /// and buttons are created, which read them.
        /// </summary>
        private NorrorelDomainType _domainType;
        private NorrorelTranslateToken _addToken;
        private NorrorelTranslateToken _titleToken;
        private NorrorelTranslateToken _messageToken;
        private NorrorelTranslateToken _removeToken;
        private NorrorelDomainType _subDomainType;
        private NorrorelTranslateToken _subAddToken;
        private NorrorelTranslateToken _subTitleToken;
        private NorrorelTranslateToken _subMessageToken;
        private NorrorelTranslateToken _subRemoveToken;
        private IProductionRuleIntervalViewModelHelper _fefoViewModelHelper;
        private IProductionRuleIntervalViewModelHelper _fifoViewModelHelper;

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

        public NorrorelTranslateToken RuleDefinitionsToken
        {
            get => _ruleDefinitionsToken;
            set { if (Equals(_ruleDefinitionsToken, value)) return; _ruleDefinitionsToken = value; OnPropertyChanged(nameof(RuleDefinitionsToken)); }
        }

        public NorrorelTranslateToken RuleSubDefinitionsToken
        {
            get => _ruleSubDefinitionsToken;
            set { if (Equals(_ruleSubDefinitionsToken, value)) return; _ruleSubDefinitionsToken = value; OnPropertyChanged(nameof(RuleSubDefinitionsToken)); }
        }

        public bool RuleDefinitionsVisible
        {
            get => _ruleDefinitionsVisible;
            set { if (_ruleDefinitionsVisible == value) return; _ruleDefinitionsVisible = value; OnPropertyChanged(nameof(RuleDefinitionsVisible)); }
        }

        public bool RuleSubDefinitionsVisible
        {
            get => _ruleSubDefinitionsVisible;
            set { if (_ruleSubDefinitionsVisible == value) return; _ruleSubDefinitionsVisible = value; OnPropertyChanged(nameof(RuleSubDefinitionsVisible)); }
        }

        public NorrorelMenuItemCollection DefinitionActions
        {
            get => _definitionActions;
            set { if (Equals(_definitionActions, value)) return; _definitionActions = value; OnPropertyChanged(nameof(DefinitionActions)); }
        }

        public NorrorelMenuItemCollection SubDefinitionActions
        {
            get => _subDefinitionActions;
            set { if (Equals(_subDefinitionActions, value)) return; _subDefinitionActions = value; OnPropertyChanged(nameof(SubDefinitionActions)); }
        }

        public NorrorelGridContext<EntityIdWithSequence> DefinitionsGridContext
        {
            get => _definitionsGridContext;
            set { if (Equals(_definitionsGridContext, value)) return; _definitionsGridContext = value; OnPropertyChanged(nameof(DefinitionsGridContext)); }
        }

        public NorrorelGridContext<EntityIdWithSequence> SubDefinitionsGridContext
        {
            get => _subDefinitionsGridContext;
            set { if (Equals(_subDefinitionsGridContext, value)) return; _subDefinitionsGridContext = value; OnPropertyChanged(nameof(SubDefinitionsGridContext)); }
        }

        public NorrorelGridContext<IntervalDetailValue> FefoDetailsGridContext
        {
            get => _fefoDetailsGridContext;
            set { if (Equals(_fefoDetailsGridContext, value)) return; _fefoDetailsGridContext = value; OnPropertyChanged(nameof(FefoDetailsGridContext)); }
        }

        public bool FefoDetailsVisible
        {
            get => _fefoDetailsVisible;
            set { if (_fefoDetailsVisible == value) return; _fefoDetailsVisible = value; OnPropertyChanged(nameof(FefoDetailsVisible)); }
        }

        public NorrorelGridContext<IntervalDetailValue> FifoDetailsGridContext
        {
            get => _fifoDetailsGridContext;
            set { if (Equals(_fifoDetailsGridContext, value)) return; _fifoDetailsGridContext = value; OnPropertyChanged(nameof(FifoDetailsGridContext)); }
        }

        public bool FifoDetailsVisible
        {
            get => _fifoDetailsVisible;
            set { if (_fifoDetailsVisible == value) return; _fifoDetailsVisible = value; OnPropertyChanged(nameof(FifoDetailsVisible)); }
        }

        public NorrorelMenuItemCollection ButtonBarItems
        {
            get => _buttonBarItems;
            set { if (Equals(_buttonBarItems, value)) return; _buttonBarItems = value; OnPropertyChanged(nameof(ButtonBarItems)); }
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductionRule> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Shows the rule's sub-type as a translated, read-only text that only flows from the
            // entity to the form.
            formContext
                .AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.XXX_Wide)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Computed once and passed to both sequenced grids, so they hide or show
            // security-blocked rows the same way.
            var shouldShowBlockedEntitiesWhenNoPermission = BestmixProductionRuleSubType.ShouldShowBlockedEntitiesWhenNoPermission(Entity.RuleSubType);

            // Each section below is checked on its own, so a sub-type can show any mix of
            // definitions, sub-definitions, FEFO and FIFO grids.
            if (BestmixProductionRuleSubType.HasRuleDefinitions(Entity.RuleSubType))
            {
                CustomizeForSubtype(Entity.RuleSubType);

                // The grid must be assigned to DefinitionsGridContext before CreateActionButtons
                // runs, because CreatePlusButton compares the context it gets with the grid
                // properties to pick its flyout and later its API function.
                DefinitionsGridContext = CreateGridContext(_removeToken, _messageToken, _titleToken, Entity.RuleDefinitions, shouldShowBlockedEntitiesWhenNoPermission);
                DefinitionActions = CreateActionButtons(DefinitionsGridContext, _domainType, _addToken);
                // Resequences the entity's definitions and attaches a fresh sequencer right after
                // the grid is built, so the grid starts out ordered by sequence.
                ApplyNewSequencers(DefinitionsGridContext);
                RuleDefinitionsVisible = true;
            }

            if (BestmixProductionRuleSubType.HasRuleSubDefinitions(Entity.RuleSubType))
            {
                CustomizeSubDefinitionForSubtype(Entity.RuleSubType);

                // Assigned before CreateActionButtons for the same reason as above; here the
                // comparison in CreatePlusButton matches SubDefinitionsGridContext and a
                // lot-status flyout is built.
                SubDefinitionsGridContext = CreateGridContext(_subRemoveToken, _subMessageToken, _subTitleToken, Entity.RuleSubDefinitions, shouldShowBlockedEntitiesWhenNoPermission);
                SubDefinitionActions = CreateActionButtons(SubDefinitionsGridContext, _subDomainType, _subAddToken);
                ApplyNewSequencers(SubDefinitionsGridContext);
                RuleSubDefinitionsVisible = true;
            }

            if (BestmixProductionRuleSubType.HasFefoDetails(Entity.RuleSubType))
            {
                // The helper is created only for sub-types with FEFO details; while it stays null,
                // HasPendingChanges and ValidateFefoDetailValues ignore it.
                _fefoViewModelHelper = new ProductionRuleFefoViewModelHelper(this);
                FefoDetailsGridContext = _fefoViewModelHelper.CreateGridContext(Entity);
                FefoDetailsVisible = true;
            }

            if (BestmixProductionRuleSubType.HasFifoDetails(Entity.RuleSubType))
            {
                _fifoViewModelHelper = new ProductionRuleFifoViewModelHelper(this);
                FifoDetailsGridContext = _fifoViewModelHelper.CreateGridContext(Entity);
                FifoDetailsVisible = true;
            }

            // Runs after the grids are built, because for PrioStatus it adds items to
            // DefinitionsGridContext's context menu.
            AddButtonBarActions(Entity.RuleSubType);

            // An existing rule with definitions opens on the definitions tab; a newly created one
            // stays on the general tab.
            if (BestmixProductionRuleSubType.HasRuleDefinitions(Entity.RuleSubType) && !IsNewlyCreatedEntity)
            {
                SelectedTabIndex = RuleDefinitionsTabIndex;
            }
        }

        /// <summary>
        /// Picks the label, domain type and add/remove texts for the definitions grid by the
        /// sub-type's name; a name not in the switch throws NotImplementedException, which stops
        /// OnAfterEntityOpened before any grid is built.
        /// </summary>
        private void CustomizeForSubtype(BestmixProductionRuleSubType entityRuleSubType)
        {
            switch (entityRuleSubType.Name)
            {
                case "FullPackaging":
                    RuleDefinitionsToken = BestmixToken.UiLabel_RulesAndPrios;
                    _domainType = BestmixDomainType.LotPackaging;
                    _addToken = BestmixToken.UiLabel_AddPackaging;
                    _titleToken = BestmixToken.MsgBox_RemoveSelectedPackagingsTitle;
                    _messageToken = BestmixToken.MsgBox_RemoveSelectedPackagings;
                    _removeToken = BestmixToken.UILabel_RemovePackagings;
                    break;
                case "Allowed":
                case "PrioStatus":
                    RuleDefinitionsToken = BestmixToken.UiLabel_RulesAndPrios;
                    _domainType = BestmixDomainType.Status;
                    _addToken = BestmixToken.UiLabel_AddStatus;
                    _titleToken = BestmixToken.MsgBox_RemoveSelectedStatusesTitle;
                    _messageToken = BestmixToken.MsgBox_RemoveSelectedStatuses;
                    _removeToken = BestmixToken.UILabel_RemoveStatuses;
                    break;
                case "UseLotsConsecutively":
                case "UseLotsExhaustively":
                    RuleDefinitionsToken = BestmixToken.UiLabel_LotTemplates;
                    _domainType = BestmixDomainType.LotTemplate;
                    _addToken = BestmixToken.UiLabel_AddLotTemplate;
                    _titleToken = BestmixToken.MsgBox_RemoveSelectedLotTemplatesTitle;
                    _messageToken = BestmixToken.MsgBox_RemoveSelectedLotTemplates;
                    // The remove label takes the lot domain type's name in lower case as a
                    // parameter.
                    _removeToken = BestmixToken.UILabel_RemoveTemplates.WithParams(BestmixDomainType.Lot.Name.ToLower());
                    break;
                default:
                    throw new NotImplementedException("BestmixProductionRuleSubType " + entityRuleSubType.Name);
            }
        }

        /// <summary>
        /// Only the two lot-usage sub-types have sub-definition settings; any other name reaching
        /// this switch throws NotImplementedException.
        /// </summary>
        private void CustomizeSubDefinitionForSubtype(BestmixProductionRuleSubType entityRuleSubType)
        {
            switch (entityRuleSubType.Name)
            {
                case "UseLotsConsecutively":
                case "UseLotsExhaustively":
                    RuleSubDefinitionsToken = BestmixToken.UiLabel_LotStatuses;
                    _subDomainType = BestmixDomainType.Status;
                    _subAddToken = BestmixToken.UiLabel_AddLotStatus;
                    _subTitleToken = BestmixToken.MsgBox_RemoveSelectedLotStatusesTitle;
                    _subMessageToken = BestmixToken.MsgBox_RemoveSelectedLotStatuses;
                    _subRemoveToken = BestmixToken.UILabel_RemoveLotStatuses;
                    break;
                default:
                    throw new NotImplementedException("BestmixProductionRuleSubType " + entityRuleSubType.Name);
            }
        }

        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            // Both buttons work on the definitions grid only; they are enabled only when its
            // selected rows hold consecutive sequences, and they show only when HasAccessUpdate is
            // true.
            buttonGroupsCollection
                .AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Button_MoveStatusesUp, NorrorelImage.MoveUp,
                    CommandBuilder.CreateAsync(MoveUp, () => IsAdjacent(DefinitionsGridContext?.SelectedItems), Key.None, ModifierKeys.None, true),
                    () => HasAccessUpdate, 90, false));
            buttonGroupsCollection
                .AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Button_MoveStatusesDown, NorrorelImage.MoveDown,
                    CommandBuilder.CreateAsync(MoveDown, () => IsAdjacent(DefinitionsGridContext?.SelectedItems), Key.None, ModifierKeys.None, true),
                    () => HasAccessUpdate, 100, false));
        }

        private void AddButtonBarActions(BestmixProductionRuleSubType entityRuleSubType)
        {
            // Takes the base class's Buttons collection as the button bar and publishes it
            // unchanged, apart from the context-menu additions for PrioStatus.
            var buttonBarActions = Buttons;

            // Only PrioStatus gets move up/down entries in the definitions grid's context menu, on
            // top of the delete entry from CreateGridContext; this relies on
            // DefinitionsGridContext having been built earlier.
            if (entityRuleSubType == BestmixProductionRuleSubType.PrioStatus)
            {
                var definitionsActionItems = DefinitionsGridContext.ContextMenuItems;
                definitionsActionItems
                    .Add(new NorrorelMenuButton(BestmixToken.Button_MoveStatusesUp, NorrorelImage.MoveUp,
                        CommandBuilder.CreateAsync(MoveUp, () => IsAdjacent(DefinitionsGridContext?.SelectedItems), Key.None, ModifierKeys.None, true),
                        () => HasAccessUpdate, false));
                definitionsActionItems
                    .Add(new NorrorelMenuButton(BestmixToken.Button_MoveStatusesDown, NorrorelImage.MoveDown,
                        CommandBuilder.CreateAsync(MoveDown, () => IsAdjacent(DefinitionsGridContext?.SelectedItems), Key.None, ModifierKeys.None, true),
                        () => HasAccessUpdate, false));
                // The same collection instance is put back by way of null, so a setter that
                // ignores an equal value still sees two changes and the menu is refreshed.
                DefinitionsGridContext.ContextMenuItems = null;
                DefinitionsGridContext.ContextMenuItems = definitionsActionItems;
            }

            ButtonBarItems = buttonBarActions;
        }

        /// <summary>
        /// True only when the rows' sequences form a gapless run: sorted, the first plus the count
        /// minus one must equal the last. For sequences 4, 2, 3 that is 2 + 3 - 1 = 4, so true; for
        /// 2 and 4 it is 2 + 2 - 1 = 3, so false. A repeated sequence such as 2, 2 gives 3 and
        /// fails; null or empty gives false.
        /// </summary>
        private static bool IsAdjacent(IList<EntityIdWithSequence> rows)
        {
            if (rows.IsNullOrEmpty()) return false;
            var prios = rows.Select(r => r.Sequence).OrderBy(x => x).ToList();
            return prios.First() + prios.Count - 1 == prios.Last();
        }

        /// <summary>
        /// Moves the selected block up one place by moving the single row just above it instead of
        /// moving each selected row.
        /// </summary>
        private async Task MoveUp()
        {
            var items = DefinitionsGridContext?.SelectedItems;
            if (!IsAdjacent(items)) return;

            // Example: selected sequences 3 and 4 give swapSequence 2; the row at 2 gets
            // newSequence 2 + 2 = 4, the slot right below the block, which is handed to
            // ResequenceItem. When the block already starts at 0, swapSequence is -1 and nothing
            // happens.
            var swapSequence = items.Select(r => r.Sequence).Min() - 1;
            if (swapSequence >= 0)
            {
                // First throws if no definition holds swapSequence, so the rows are expected to be
                // numbered without gaps, which ApplyNewSequencers sets up through
                // ResequenceAllByOrder.
                var swapped = Entity.RuleDefinitions.First(row => row.Sequence == swapSequence);
                var newSequence = swapped.Sequence + items.Count;
                Entity.RuleDefinitions.ResequenceItem(swapped, newSequence);
                // Clears any column sort the user applied so the grid falls back to showing the
                // new sequence order.
                SyncSequencers();
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of MoveUp: the row just below the block is given the sequence just above it.
        /// Example: selected 3 and 4 give swapSequence 5; the row at 5 gets 5 - 2 = 3.
        /// </summary>
        private async Task MoveDown()
        {
            var items = DefinitionsGridContext?.SelectedItems;
            if (!IsAdjacent(items)) return;

            var swapSequence = items.Select(r => r.Sequence).Max() + 1;
            // Reads the last row in the collection as the highest sequence; if the block already
            // ends there, nothing moves.
            if (Entity.RuleDefinitions.Last().Sequence >= swapSequence)
            {
                var swapped = Entity.RuleDefinitions.First(row => row.Sequence == swapSequence);
                var newSequence = swapped.Sequence - items.Count;
                Entity.RuleDefinitions.ResequenceItem(swapped, newSequence);
                SyncSequencers();
            }

            await Task.CompletedTask;
        }

        private void SyncSequencers()
        {
            DefinitionsGridContext?.ClearUserSorting();
        }

        /// <summary>
        /// Builds the grid's action bar, which holds only the add (plus) button.
        /// </summary>
        private NorrorelMenuItemCollection CreateActionButtons(NorrorelGridContext<EntityIdWithSequence> context, NorrorelDomainType domainType, NorrorelTranslateToken addToken)
        {
            var menuItemCollection = new NorrorelMenuItemCollection {
                CreatePlusButton(context, domainType, addToken)
            };

            return menuItemCollection;
        }

        private NorrorelMenuFlyoutButton CreatePlusButton(NorrorelGridContext<EntityIdWithSequence> context, NorrorelDomainType domainType, NorrorelTranslateToken addToken)
        {
            // Grids are told apart by reference: the sub-definitions grid gets a status picker
            // filtered by GetStatusListWithPermission, every other grid a generic picker for the
            // given domain type.
            ISelectModelsFromSearchableFlyoutViewModel viewModel = context == SubDefinitionsGridContext
                ? SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListStatus>(GetStatusListWithPermission)
                : SelectModelsFromSearchableFlyoutViewModelBuilder.Create(domainType);

            // Chosen entities are sent by id to the grid's add function on the server, then the
            // collection is resequenced and a new sequencer attached so the added rows get
            // consecutive sequences.
            viewModel.EntitiesSelected += async (_, args) =>
            {
                var function = GetAddFunctionForContext(context);
                await ExecuteFunction(function, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
                ApplyNewSequencers(context);
            };

            return NorrorelPlusButtonBuilder.Create(addToken, viewModel);
        }

        private async Task<IEnumerable<ListStatus>> GetStatusListWithPermission()
        {
            // Loads all statuses from the API and keeps only those for the lot domain type.
            return (await ApiClient.GetListObjects<ListStatus>()).Where(x => x.ForDomainTypeName == BestmixDomainType.Lot.Name).ToList();
        }

        private NorrorelGridContext<EntityIdWithSequence> CreateGridContext(NorrorelTranslateToken remove, NorrorelTranslateToken message,
            NorrorelTranslateToken title, EntityIdWithSequenceCollection collection, bool shouldShowBlocked)
        {
            var ctx = new NorrorelGridContext<EntityIdWithSequence>();
            {
                // Each column casts the row's ListObject to IListObjectWithCodeDesc, so a row
                // whose list object lacks that interface throws an InvalidCastException when the
                // column is read.
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => ((IListObjectWithCodeDesc)x.ListObject).Code);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => ((IListObjectWithCodeDesc)x.ListObject).DescriptionText);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x.ListObject).ExtendedDescriptionText)
                    .WithIsVisible(false);

                var contextMenuItems = new NorrorelMenuItemCollection();
                // Delete entry bound to the Delete key; it is enabled only while rows are selected
                // and shown only with update access.
                contextMenuItems.Add(new NorrorelMenuButton(remove, NorrorelImage.Delete, CommandBuilder.CreateAsync(() => RemoveSelectedItems(ctx, message, title), () => CanDelete(ctx), Key.Delete, ModifierKeys.None, true),
                    () => HasAccessUpdate, false));
                ctx.ContextMenuItems = contextMenuItems;
                // Rows come from a delegate over the entity's live collection, so the grid reads
                // current contents instead of a copy made here.
                ctx.DynamicItems = () => collection;
                // Blocked entities are hidden unless the sub-type says to show them without
                // permission.
                ctx.HideEntitiesBlockedBySecurity = !shouldShowBlocked;
            }
            return ctx;
        }

        private static bool CanDelete(INorrorelGridContext<EntityIdWithSequence> context)
        {
            return !context.SelectedItems.IsNullOrEmpty();
        }

        private async Task RemoveSelectedItems(NorrorelGridContext<EntityIdWithSequence> context, NorrorelTranslateToken message, NorrorelTranslateToken title)
        {
            if (!context.SelectedItems.IsNullOrEmpty())
            {
                // Nothing is deleted unless the user confirms; a null dialog result is treated as
                // No.
                var mbr = DialogProvider.ShowMessageBox(this, message, title, MsgBoxButton.YesNo, MsgBoxImage.Question);
                if (mbr ?? false)
                {
                    // Rows are identified to the server by EntityId, not by sequence, and removed
                    // through the grid's delete function.
                    var ids = context.SelectedItems.Select(i => i.EntityId).ToList();
                    var function = GetDeleteFunctionForContext(context);
                    await ExecuteFunction(function, Entity, new FunctionArgument().WithIntList(ids));
                    // Resequencing after removal closes the gaps left by deleted rows, which
                    // MoveUp and MoveDown need to find neighbours.
                    ApplyNewSequencers(context);
                }
            }
        }

        /// <summary>
        /// Renumbers the grid's collection by its current order, builds a new sequencer from it and
        /// attaches that to the grid. ForceSequencerOnSortingCleared is set so that clearing the
        /// user's sorting, as SyncSequencers does, brings back the sequencer order.
        /// </summary>
        private void ApplyNewSequencers(NorrorelGridContext<EntityIdWithSequence> context)
        {
            var collection = GetCollectionForContext(context);
            collection.ResequenceAllByOrder();
            _contextSequencer = collection.CreateSequencer();
            context.ForceSequencerOnSortingCleared = true;
            context.Sequencer = _contextSequencer;
        }

        /// <summary>
        /// Each of the three lookups below treats the definitions grid as the one special case and
        /// maps any other context to the sub-definition side.
        /// </summary>
        private NorrorelApiFunction GetDeleteFunctionForContext(NorrorelGridContext<EntityIdWithSequence> context)
        {
            if (context != DefinitionsGridContext) return ApiFunction.RemoveRuleSubDefinitions;
            return ApiFunction.RemoveRuleDefinitions;
        }

        private NorrorelApiFunction GetAddFunctionForContext(NorrorelGridContext<EntityIdWithSequence> context)
        {
            if (context != DefinitionsGridContext) return ApiFunction.AddRuleSubDefinitions;
            return ApiFunction.AddRuleDefinitions;
        }

        private EntityIdWithSequenceCollection GetCollectionForContext(NorrorelGridContext<EntityIdWithSequence> context)
        {
            if (context != DefinitionsGridContext) return Entity.RuleSubDefinitions;
            return Entity.RuleDefinitions;
        }

        /// <summary>
        /// Only the general tab reports bound fields, taken from the header form; every other tab
        /// index returns an empty list.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            switch (tabIndex)
            {
                case TabIndexGeneral:
                    return TabValidator.GetBoundFields(HeaderFormContext);
                default:
                    return new List<string>();
            }
        }

        public override async Task<bool> HasPendingChanges()
        {
            // Unsaved interval edits live in the helpers rather than the entity until Save copies
            // them, so they count as pending before the base check runs.
            if ((_fefoViewModelHelper?.HasChanges ?? false) || (_fifoViewModelHelper?.HasChanges ?? false))
            {
                return true;
            }

            return await base.HasPendingChanges();
        }

        public override async Task<bool> Save()
        {
            // The && short-circuits: if FEFO validation fails, FIFO is not checked and base.Save
            // is never called, so the result is false.
            var validated = ValidateFefoDetailValues() && ValidateFifoDetailValues();
            if (validated)
            {
                validated = await base.Save();
            }

            return validated;
        }

        private bool ValidateFefoDetailValues()
        {
            // Nothing to do when there is no FEFO helper or it has no changes; that case counts as
            // valid.
            if (_fefoViewModelHelper is not null && _fefoViewModelHelper.HasChanges)
            {
                if (_fefoViewModelHelper.ValidateIntervalDetailValues())
                {
                    // The helper's values replace the entity's interval details, then the helper's
                    // change state is reset, all before base.Save runs.
                    Entity.IntervalDetailValues.Clear();
                    Entity.IntervalDetailValues.ReplaceAll(_fefoViewModelHelper.IntervalDetailValues);
                    _fefoViewModelHelper.ResetChanges();
                }
                else
                {
                    // Shows the failure dialog and returns false, which stops Save before anything
                    // reaches the base save.
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionRuleFefoDetailValueSaveNotPossible, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Question);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same flow as ValidateFefoDetailValues for the FIFO helper; both write into the same
        /// Entity.IntervalDetailValues list.
        /// </summary>
        private bool ValidateFifoDetailValues()
        {
            if (_fifoViewModelHelper is not null && _fifoViewModelHelper.HasChanges)
            {
                if (_fifoViewModelHelper.ValidateIntervalDetailValues())
                {
                    Entity.IntervalDetailValues.Clear();
                    Entity.IntervalDetailValues.ReplaceAll(_fifoViewModelHelper.IntervalDetailValues);
                    _fifoViewModelHelper.ResetChanges();
                }
                else
                {
                    // Shows the FIFO failure dialog and returns false, so base.Save is skipped.
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionRuleFifoDetailValueSaveNotPossible, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Question);
                    return false;
                }
            }

            return true;
        }
    }
}
