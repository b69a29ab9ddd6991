/*
 * Provides the edit screen for a nutrient selection table, with a general header tab, a nutrients
 * grid and a settings grid. Both grids show the same ordered collection of row wrappers, rebuilt
 * from Entity.NutrientSelectionValues each time the entity opens or a server-side function changes
 * it. Edits to rows or columns, adding or removing nutrients, and the public flag all go through
 * ExecuteFunction calls against the entity, and each is followed by a full repopulation of that
 * shared collection. The grid contexts must exist before rows are populated, because populating
 * hands a fresh sequencer to both contexts. The currently selected tab decides which grid the
 * shared select/deselect buttons act on and which API function they call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using BestmixImage = Bestmix.Domain.NorrorelEnums.BestmixImage;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main
{
    /// <summary>
    /// Implements IHasTabIndexValidation through TabErrors and GetFieldsOnTab, and edits a
    /// NutrientSelectionTable through the base edit view model.
    /// </summary>
    public class NutrientSelectionTableEditViewModel : EditViewModelBase<NutrientSelectionTable>, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab indexes held in SelectedTabIndex. ActivateSelectedTab and HasVisibleRows map them to
        /// grid contexts, and any other value makes ActivateSelectedTab throw.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexNutrients = 1;
        private const int TabIndexSetting = 2;

        private int _selectedTabIndex;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Returning early on an unchanged value avoids raising change notifications when
                // nothing changed.
                if (_selectedTabIndex == value) { return; }
                _selectedTabIndex = value;
                // HasVisibleRows reads the current tab, so it has to be re-announced whenever the
                // tab changes.
                OnPropertyChanged(nameof(HasVisibleRows));
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Permission checks pass throwExceptionIfNoPermission false, so a missing permission
        /// yields false instead of an exception, and they are re-evaluated on every read.
        /// </summary>
        public bool IsNutrientsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientSelectionTableEdit_Tab_Nutrients, throwExceptionIfNoPermission: false);

        public bool IsSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientSelectionTableEdit_Tab_Settings, throwExceptionIfNoPermission: false);

        /// <summary>
        /// Controls visibility of the sort-on-sequence button.
        /// </summary>
        public bool HasSortOnSequenceAccess => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientSelectionTableFunction_SortOnSequence, throwExceptionIfNoPermission: false);

        /// <summary>
        /// True when the user is allowed to make a nutrient selection table public.
        /// Without it the IsPublic checkbox stays locked.
        /// </summary>
        public bool CanCreatePublicNst => Permissions.HasFunctionPermission(BestmixFunctionPermission.NutrientSelectionTableFunction_CreatePublicItem, throwExceptionIfNoPermission: false);

        /// <summary>
        /// True when the IsPublic checkbox should be disabled.
        /// Non-privileged users can never toggle the flag.
        /// Once an entity is already public, it cannot be reset to private
        /// (one-way promotion).
        /// </summary>
        private bool _isPublicReadonly;

        /// <summary>
        /// Set only from OnAfterEntityOpened and OnAfterEntitySaved; the header checkbox reads it
        /// through WithDynamicIsReadOnly.
        /// </summary>
        public bool IsPublicReadonly
        {
            get => _isPublicReadonly;
            private set
            {
                if (_isPublicReadonly == value) { return; }
                _isPublicReadonly = value;
                OnPropertyChanged(nameof(IsPublicReadonly));
            }
        }

        /// <summary>
        /// Creating requires base access and either a private entity or the public-create
        /// permission. For example, with base access, a public entity and no permission, the result
        /// is false. With the same user and a private entity, the result is true.
        /// </summary>
        public override bool HasAccessCreate => 
            base.HasAccessCreate  &&  (Entity?.IsPrivate == true  ||  CanCreatePublicNst);

        /// <summary>
        /// Maps each animal-type column token in the nutrients grid to its animal type id. The
        /// General column maps to null. It is rebuilt in CreateNutrientSelectionContext and is the
        /// lookup that decides which nutrients-grid columns the column buttons may act on.
        /// </summary>
        private Dictionary<NorrorelTranslateToken, int?> _animalTokenToId = new Dictionary<NorrorelTranslateToken, int?>();
        /// <summary>
        /// Header token names of the settings-grid columns that the select/deselect column buttons
        /// accept on the settings tab.
        /// </summary>
        private readonly ISet<string> _valueTypes = new HashSet<string>
        {
            BestmixToken.Field_Absolute.Name,
            BestmixToken.Field_OnProduct.Name,
            BestmixToken.Field_OnDryMatter.Name,
            BestmixToken.Field_OnReferenceNutrient.Name,
            BestmixToken.Field_InConcentrate.Name
        };

        /// <summary>
        /// Sequencer created from SequenceCollection and shared by both grid contexts; replaced
        /// each time ApplyNewSequencers runs.
        /// </summary>
        private INorrorelSequencer _contextSequencer;
        /// <summary>
        /// Grid that the row and column select/deselect buttons act on. It is null on the general
        /// tab and is set only by ActivateSelectedTab.
        /// </summary>
        private INorrorelGridContext<NutrientSelectionValueRow> _activeContext;

        private NorrorelObservableCollection<NutrientSelectionValueRow> _sequenceCollection;

        /// <summary>
        /// Single backing list for both grids, whose DynamicItems return it directly. It is
        /// normally cleared and refilled rather than replaced, so the grids keep the same instance.
        /// </summary>
        public NorrorelObservableCollection<NutrientSelectionValueRow> SequenceCollection
        {
            get => _sequenceCollection;
            set
            {
                if (Equals(_sequenceCollection, value)) { return; }
                _sequenceCollection = value;
                // NoFilterApplied compares against this collection's count, so replacing it can
                // change that result.
                OnPropertyChanged(nameof(NoFilterApplied));
                OnPropertyChanged(nameof(SequenceCollection));
            }
        }

        #region Nutrient Grid Context Menu Items
        /// <summary>
        /// Remove and move up/down items, used only in the nutrients grid's context menu.
        /// </summary>
        private readonly NorrorelMenuItemCollection _nutrientContextMenuItems;
        #endregion

        #region Active Grid Context Menu Items
        /// <summary>
        /// Row and column select/deselect items. They are shared by both grids' context menus and
        /// also placed in button group 50.
        /// </summary>
        private readonly NorrorelMenuItemCollection _activeContextMenuItems;
        #endregion

        /// <summary>
        /// Builds the menu commands once. Their execute and can-execute lambdas read properties
        /// lazily, so they may be created before the grid contexts exist; the null-conditional
        /// reads and HasItemsSelected tolerate a null context.
        /// </summary>
        public NutrientSelectionTableEditViewModel()
        {
            // Remove is bound to the Delete key. Moving requires the nutrients tab, no active
            // filter and an adjacent selection, because the moves work on positions in the
            // unfiltered SequenceCollection.
            _nutrientContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveNutrients,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(
                        o => RemoveNutrients(),
                        o => SelectedTabIndex == TabIndexNutrients && HasItemsSelected(NutrientSelectionContext),
                        key: Key.Delete),
                    () => HasAccessRead,
                    noHintInTooltip: false
                    ),

                new NorrorelMenuButton(
                    BestmixToken.Button_MoveNutrientsUp,
                    NorrorelImage.MoveUp,
                    CommandBuilder.CreateAsync(
                        () => MoveItemsHelper.MoveItemsUp(NutrientSelectionContext, SequenceCollection, SettingsContext),
                        () => SelectedTabIndex == TabIndexNutrients && NoFilterApplied && MoveItemsHelper.IsAdjacent(NutrientSelectionContext?.SelectedItems)),
                    () => HasAccessRead,
                    priority: 90
                    ),

                new NorrorelMenuButton(
                    BestmixToken.Button_MoveNutrientsDown,
                    NorrorelImage.MoveDown,
                    CommandBuilder.CreateAsync(
                        () => MoveItemsHelper.MoveItemsDown(NutrientSelectionContext, SequenceCollection, SettingsContext),
                        () => SelectedTabIndex == TabIndexNutrients && NoFilterApplied && MoveItemsHelper.IsAdjacent(NutrientSelectionContext?.SelectedItems)),
                    () => HasAccessRead,
                    priority: 100
                    ),
            });

            // Row buttons need a selection in the active grid. Column buttons need visible rows
            // and a selected column whose field is eligible for the current tab.
            _activeContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_SelectRow,
                    BestmixImage.SelectRow,
                    CommandBuilder.CreateAsync(
                        () => UpdateRowForIsSelected(isSelected: true),
                        () => HasItemsSelected(_activeContext)),
                    () => HasAccessRead,
                    priority: 240
                    ),

                new NorrorelMenuButton(
                    BestmixToken.Button_DeselectRow,
                    BestmixImage.DeselectRow,
                    CommandBuilder.CreateAsync(
                        () => UpdateRowForIsSelected(isSelected: false),
                        () => HasItemsSelected(_activeContext)),
                    () => HasAccessRead,
                    priority: 250
                    ),

                new NorrorelMenuButton(
                    BestmixToken.Button_SelectColumn,
                    BestmixImage.SelectColumn,
                    CommandBuilder.CreateAsync(
                        () => UpdateColumnForIsSelected(isSelected: true),
                        () => HasVisibleRows && HasEligibleColumnSelected(_activeContext)),
                    () => HasAccessRead,
                    priority: 260
                    ),

                new NorrorelMenuButton(
                    BestmixToken.Button_DeselectColumn,
                    BestmixImage.DeselectColumn,
                    CommandBuilder.CreateAsync(
                        () => UpdateColumnForIsSelected(isSelected: false),
                        () => HasVisibleRows && HasEligibleColumnSelected(_activeContext)),
                    () => HasAccessRead,
                    priority: 270
                    ),
            });

            // Created here so that the setters, NoFilterApplied and the command lambdas never meet
            // a null collection.
            SequenceCollection = new NorrorelObservableCollection<NutrientSelectionValueRow>();
        }

        #region Behavior
        /// <summary>
        /// Adds move up/down to group 30 with the same conditions as the context menu, adds the
        /// sort button, and places the shared select/deselect items in group 50.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            buttonGroupsCollection.AddToSpecificGroup(30,
                new NorrorelMenuButton(
                    BestmixToken.Button_MoveNutrientsUp,
                    NorrorelImage.MoveUp,
                    CommandBuilder.CreateAsync(
                        () => MoveItemsHelper.MoveItemsUp(NutrientSelectionContext, SequenceCollection, SettingsContext),
                        () => SelectedTabIndex == TabIndexNutrients && NoFilterApplied && MoveItemsHelper.IsAdjacent(NutrientSelectionContext?.SelectedItems)),
                    () => HasAccessRead,
                    priority: 90));

            buttonGroupsCollection.AddToSpecificGroup(30,
                new NorrorelMenuButton(
                    BestmixToken.Button_MoveNutrientsDown,
                    NorrorelImage.MoveDown,
                    CommandBuilder.CreateAsync(
                        () => MoveItemsHelper.MoveItemsDown(NutrientSelectionContext, SequenceCollection, SettingsContext),
                        () => SelectedTabIndex == TabIndexNutrients && NoFilterApplied && MoveItemsHelper.IsAdjacent(NutrientSelectionContext?.SelectedItems)),
                    () => HasAccessRead,
                    priority: 100));

            // The literal 1 is TabIndexNutrients, so sorting is offered only on the nutrients tab.
            buttonGroupsCollection.AddToSpecificGroup(30,
                new NorrorelMenuButton(
                    BestmixToken.Button_SortOnSequence,
                    NorrorelImage.Sort,
                    CommandBuilder.CreateAsync(
                        () => SortOnNutrienSequence(),
                        () => SelectedTabIndex == 1),
                    () => HasSortOnSequenceAccess, /* Disables button when user has no access to feature */
                    priority: 300));

            buttonGroupsCollection.AddToSpecificGroup(50,
                _activeContextMenuItems.ToArray());
        }
        #endregion

        #region Tab Validation Helpers
        /// <summary>
        /// Modified when multiple fields on an entity type occurs more than once on tab pages
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];
        #endregion

        private WorkingDataSet _wds;

        /// <summary>
        /// Created from ClientContext in OnInitialized.
        /// </summary>
        protected WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value)) { return; }
                _wds = value;
                OnPropertyChanged(nameof(Wds));
            }
        }

        /// <summary>
        /// Custom Plus button that handles the adding of nutrients
        /// </summary>
        private NorrorelMenuItemCollection _lookupButtons;

        public NorrorelMenuItemCollection LookupButtons
        {
            get => _lookupButtons;
            set
            {
                if (Equals(_lookupButtons, value)) { return; }
                _lookupButtons = value;
                OnPropertyChanged(nameof(LookupButtons));
            }
        }

        /// <summary>
        /// Grid context of the nutrients tab. It stays null until OnAfterEntityOpened creates it.
        /// </summary>
        public NorrorelGridContext<NutrientSelectionValueRow> NutrientSelectionContext
        {
            get => _nutrientSelectionContext;
            private set
            {
                if (Equals(_nutrientSelectionContext, value)) { return; }
                _nutrientSelectionContext = value;
                OnPropertyChanged(nameof(NutrientSelectionContext));
            }
        }

        private NorrorelGridContext<NutrientSelectionValueRow> _nutrientSelectionContext;
        
        /// <summary>
        /// List of rows the nutrients grid currently shows after filtering. Its count drives
        /// NoFilterApplied and, on that tab, HasVisibleRows.
        /// </summary>
        public IList VisibleRowsOnNutrientsTab
        {
            get => _visibleRowsOnNutrientsTab;
            set
            {
                if (Equals(_visibleRowsOnNutrientsTab, value)) { return; }
                _visibleRowsOnNutrientsTab = value;
                OnPropertyChanged(nameof(NoFilterApplied));
                OnPropertyChanged(nameof(HasVisibleRows));
                OnPropertyChanged(nameof(VisibleRowsOnNutrientsTab));
            }
        }

        private IList _visibleRowsOnNutrientsTab;
        /// <summary>
        /// Grid context of the settings tab. Like the nutrients context, it is created in
        /// OnAfterEntityOpened.
        /// </summary>
        public NorrorelGridContext<NutrientSelectionValueRow> SettingsContext
        {
            get => _settingsContext;
            private set
            {
                if (Equals(_settingsContext, value)) { return; }
                _settingsContext = value;
                OnPropertyChanged(nameof(SettingsContext));
            }
        }

        private NorrorelGridContext<NutrientSelectionValueRow> _settingsContext;
        /// <summary>
        /// Only HasVisibleRows is re-announced here, because NoFilterApplied reads the nutrients
        /// list alone.
        /// </summary>
        public IList VisibleRowsOnSettingsTab
        {
            get => _visibleRowsOnSettingsTab;
            set
            {
                if (Equals(_visibleRowsOnSettingsTab, value)) { return; }
                _visibleRowsOnSettingsTab = value;
                OnPropertyChanged(nameof(HasVisibleRows));
                OnPropertyChanged(nameof(VisibleRowsOnSettingsTab));
            }
        }

        private IList _visibleRowsOnSettingsTab;

        /// <summary>
        /// Runs before an entity is opened, so the grid contexts do not exist yet at this point.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            Wds = new WorkingDataSet(ClientContext);

            // A new entity, or a user without the nutrients-tab permission, starts on the general
            // tab; everyone else starts on the nutrients tab.
            SelectedTabIndex = IsNewlyCreatedEntity || !IsNutrientsVisible ? TabIndexGeneral : TabIndexNutrients;

            LookupButtons = CreateLookupButtons();

            // Both visible-row lists start as the full collection, so NoFilterApplied is true and
            // HasVisibleRows can read Count without hitting null until the grids report their own
            // visible rows.
            VisibleRowsOnNutrientsTab = VisibleRowsOnSettingsTab = SequenceCollection;
        }

        /// <inheritdoc />
        public override async Task OnAfterEntityOpened()
        {
            // The base open has to run first so Entity is loaded before its values are read.
            await base.OnAfterEntityOpened();

            // Both contexts must exist before PopulateNutrientSelectionValueRows, because
            // ApplyNewSequencerToContext dereferences each context.
            NutrientSelectionContext = await CreateNutrientSelectionContext();
            SettingsContext = await CreateSettingsContext();

            // Fills SequenceCollection from the loaded entity and gives both grids the new
            // sequencer.
            await PopulateNutrientSelectionValueRows();

            // Run after the contexts exist so that the nutrients or settings tab gets a non-null
            // _activeContext.
            ActivateSelectedTab();
            // The validator receives this view model.
            Validator = new NutrientSelectionTableValidator(this);

            // Compute initial lock so the checkbox has the right state from the start.
            IsPublicReadonly = Entity?.IsPublic == true  ||  !CanCreatePublicNst;
        }

        /// <summary>
        /// Recomputes the <see cref="IsPublicReadonly"/> lock state after the entity was saved.
        /// </summary>
        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();
            // After a save the public flag may have changed. For example, a private entity saved
            // as public now locks the checkbox; it is recomputed with the same rule used on open.
            IsPublicReadonly = Entity?.IsPublic == true  ||  !CanCreatePublicNst;
        }

        /// <summary>
        /// Only this method changes _activeContext, so it has to be called after SelectedTabIndex
        /// changes for the buttons to act on the right grid.
        /// </summary>
        public void ActivateSelectedTab()
        {
            switch (SelectedTabIndex)
            {
                case TabIndexGeneral:
                    _activeContext = null;
                    break;
                case TabIndexNutrients:
                    _activeContext = NutrientSelectionContext;
                    break;
                case TabIndexSetting:
                    _activeContext = SettingsContext;
                    break;
                default:
                    // Any index other than the three tab constants throws.
                    throw new NotImplementedException(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Returns a new set on each read. User and UserId are left out of validation for this
        /// entity.
        /// </summary>
        public override HashSet<string> ValidationFieldNamesToExclude => new()
        {
            nameof(NutrientSelectionTable.User),
            nameof(NutrientSelectionTable.UserId)
        };

        /// <summary>
        /// Populates the ObservableCollection from <see cref="SingleEntityViewModel{TEntityType,TContext}.Entity"/>
        /// Entity.NutrientSelectionValues
        /// </summary>
        private Task PopulateNutrientSelectionValueRows()
        {
            // Refills the existing instance instead of replacing it, so the DynamicItems lambdas
            // of both grids keep pointing at the current rows.
            SequenceCollection.Clear();
            // Rows are wrapped in entity Sequence order. For example, values with Sequence 5, 2
            // and 9 appear in the order 2, 5, 9.
            Entity.NutrientSelectionValues
                .OrderBy(x => x.Sequence)
                .ForEach(x => SequenceCollection.Add(new NutrientSelectionValueRow(x)));

            // Every repopulation ends with new sequencers for both grids, so callers do not have
            // to apply them again.
            ApplyNewSequencers();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Helper method for applying the overall sequencer when (re)sorting the grids
        /// and also creating a new local sequencer for all contexts
        /// </summary>
        private void ApplyNewSequencers()
        {
            // The collection is resequenced before the sequencer is taken from it, and the one
            // resulting sequencer is given to both grids.
            SequenceCollection.ResequenceAllByOrder();
            _contextSequencer = SequenceCollection.CreateSequencer();
            ApplyNewSequencerToContext(NutrientSelectionContext, _contextSequencer);
            ApplyNewSequencerToContext(SettingsContext, _contextSequencer);
        }

        private static void ApplyNewSequencerToContext(INorrorelGridContext<NutrientSelectionValueRow> context, INorrorelSequencer sequencer)
        {
            // The flag is set before the sequencer is assigned, on every context passed in.
            context.ForceSequencerOnSortingCleared = true;
            context.Sequencer = sequencer;
        }

        #region Drag & Drop
        private Task NutrientsStartDrag()
        {
            // Removing the sequencer during a drag leaves the grid control free to relocate rows;
            // NutrientsAfterDropped restores a new one.
            NutrientSelectionContext.Sequencer = null;
            return Task.CompletedTask;
        }

        private Task<bool> NutrientsDropping(IList<object> objects, NutrientSelectionValueRow row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            // Accepts a drop only when it starts in this same grid, so rows from other sources are
            // refused.
            return Task.FromResult(isSelfOriginated); /* Drop inside same grid only */
        }

        private Task NutrientsAfterDropped(IList<object> objects, NutrientSelectionValueRow nutrientSelectionValueRow, DragDropTargetMode mode, INorrorelGridContext sourceContext)
        {
            // After a drop, new sequencers are taken from the rearranged collection and given to
            // both grids.
            ApplyNewSequencers();
            return Task.FromResult(true);
        }

        private Task<bool> CanDragNutrients()
        {
            // Dragging is allowed only while no filter hides rows, matching the condition on the
            // move buttons.
            return Task.FromResult(NoFilterApplied);
        }
        #endregion

        /// <summary>
        /// Renumbers rows by their nutrient's own Sequence. For example, nutrients with sequences
        /// 30, 10 and 20 give the rows Sequence 2, 0 and 1.
        /// </summary>
        public Task SortOnNutrienSequence()
        {
            var n = 0;
            // ToList takes a snapshot of the ordering before any row's Sequence is changed inside
            // the loop.
            foreach (var row in SequenceCollection.OrderBy(x => x.NutrientSelectionValue.Nutrient.Sequence).ToList())
            {
                // n starts at 0 and grows by one per row, so the numbers are consecutive from 0 to
                // count minus 1.
                row.Sequence = n++;
            }

            // Force a 1-to-1 mapping because NutrientSelectionValueRows is holding local Sequence value 
            MoveItemsHelper.SyncSequencers(NutrientSelectionContext, SettingsContext);
            // Rebuilds the rows and sequencers after the renumbering.
            // PopulateNutrientSelectionValueRows finishes synchronously and returns a completed
            // task.
            PopulateNutrientSelectionValueRows();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Executed API function will break the bind agreement between the database and the
        /// object held in Entity.NutrientSelectionValues.
        ///
        /// The problem arose after EF Core 7.
        ///
        /// In a workaround, the current implementation simulates a reload of the function
        /// Entity.NutrientSelectionValues that provides NutrientSelectionValues with an object stack
        /// to be populated in the same object collection already bound.
        /// </summary>
        private async Task RemoveNutrients()
        {
            // Works only on the nutrients grid's selection, whatever tab is active.
            var nutrientSelectionValueRows = NutrientSelectionContext?.SelectedItems;
            // A missing context or an empty selection ends the method without a prompt.
            if (nutrientSelectionValueRows.IsNullOrEmpty()) { return; }

            var askUserResult = DialogProvider.ShowMessageBox(this,
                                                              BestmixToken.MsgBox_RemoveSelectedNutrients,
                                                              BestmixToken.MsgBox_RemoveSelectedNutrientsTitle,
                                                              MsgBoxButton.YesNo,
                                                              MsgBoxImage.Question);
            // Only an explicit Yes, which returns true, continues; No or a null result cancels.
            if (askUserResult != true) { return; }

            // The server function takes nutrient ids, not the ids of the row entities.
            var nutrientIds = nutrientSelectionValueRows
                              .Select(x => x.NutrientSelectionValue.NutrientId).ToList();

            // The removal is done by the server function on the entity; the rows are then rebuilt
            // from Entity.NutrientSelectionValues.
            await ExecuteFunction(
                ApiFunction.RemoveNutrientFromNutrientSelection,
                Entity,
                new FunctionArgument().WithIntList(nutrientIds));

            await PopulateNutrientSelectionValueRows();
            ApplyNewSequencers();
        }

        /// <summary>
        /// True when the nutrients grid shows every row. For example, with 12 rows and a filter
        /// showing 5, the result is false, which disables moving and dragging. It throws if
        /// VisibleRowsOnNutrientsTab is null.
        /// </summary>
        public bool NoFilterApplied =>
            VisibleRowsOnNutrientsTab.Count == SequenceCollection.Count;

        private static bool HasItemsSelected(INorrorelGridContext<NutrientSelectionValueRow> context)
        {
            // Returns false for a null context, null SelectedItems or an empty selection.
            return context?.SelectedItems != null && context.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Applies a boolean value to all selected rows of the active grid through an API function.
        /// Restores the selected row and scrolls it into view after applying the changes.
        /// </summary>
        private async Task UpdateRowForIsSelected(bool isSelected)
        {
            // Takes the selection from whichever grid ActivateSelectedTab made active.
            var selectedRows = _activeContext?.SelectedItems;
            if (selectedRows.IsNullOrEmpty()) { return; }
            
            var nutrientIds = selectedRows
                .Select(x => x.NutrientSelectionValue.NutrientId)
                .ToList();
            var argument = new FunctionArgument()
                .WithIntList(nutrientIds)
                .WithBool(isSelected);

            // The nutrients tab sets all animal types for the chosen nutrients, and the settings
            // tab sets all value types; both pass the same nutrient id list and flag.
            if (SelectedTabIndex == TabIndexNutrients)
            {
                await ExecuteFunction(ApiFunction.SetAllAnimalTypesForNutrients, Entity, argument);
            }
            else if (SelectedTabIndex == TabIndexSetting)
            {
                await ExecuteFunction(ApiFunction.SetAllValueTypesForNutrients, Entity, argument);
            }

            // Save current selection state
            var selectedItem = selectedRows.FirstOrDefault()?.EntityId;

            // Rebuilding replaces the row objects, so the previous selection is remembered by
            // EntityId beforehand.
            await PopulateNutrientSelectionValueRows();

            // Restore selection state
            _activeContext.SelectedItem = SequenceCollection
                .FirstOrDefault(r => r.EntityId == selectedItem);
            // If no rebuilt row matches the remembered id, SelectedItem becomes null.
            _activeContext.ScrollSelectedItemIntoView();
        }

        /// <summary>
        /// Helper property for active grid to decide active buttons.
        /// </summary>
        private bool HasVisibleRows =>
            SelectedTabIndex switch
            {
                TabIndexNutrients => VisibleRowsOnNutrientsTab.Count > 0,
                TabIndexSetting => VisibleRowsOnSettingsTab.Count > 0,
                _ => false
            };

        /// <summary>
        /// Grid-pagina uitgang om te bepalen of de ene van de toegestane grid kolommen geselecteerd is.
        /// Ofwel Nutriënten of Instellingen tabblad.
        /// </summary>
        private bool HasEligibleColumnSelected(INorrorelGridContext<NutrientSelectionValueRow> context)
        {
            // Reads the selected column of _activeContext.
            var field = _activeContext?.SelectedColumn;

            if (field is not null)
            {
                if (SelectedTabIndex == TabIndexNutrients)
                {
                    // On the nutrients tab, eligible columns are the General column and each
                    // animal-type column registered in _animalTokenToId.
                    return _animalTokenToId.ContainsKey(field.Token);
                }
                else if (SelectedTabIndex == TabIndexSetting)
                {
                    // On the settings tab, a column counts when its header token name is one of
                    // _valueTypes.
                    return _valueTypes.Contains(field.HeaderTokenName);
                }
            }

            // Returns false when no column is selected or when the tab is the general tab.
            return false;
        }

        /// <summary>
        /// Logic is checked against property HasEligibleColumnSelected() indirectly.
        /// </summary>
        private async Task UpdateColumnForIsSelected(bool isSelected)
        {
            // Run only when the can-execute check passed, so on the nutrients tab the column's
            // token is known to be in _animalTokenToId.
            var field = _activeContext?.SelectedColumn;
            if (field == null) { return; }

            // Nutrients tabblad: animaltype kolommen worden bijgewerkt
            if (SelectedTabIndex == TabIndexNutrients)
            {
                // The indexer throws if the token is missing. For the General column the id is
                // null.
                var animalTypeId = _animalTokenToId[field.Token];
                // Only rows passing the current filter are sent, so a column action leaves hidden
                // rows unchanged.
                var nutrientIds = VisibleRowsOnNutrientsTab
                    .OfType<NutrientSelectionValueRow>()
                    .Select(row => row.EntityId)
                    .ToList();

                // Argument order is animal type id, then the row ids, then the new flag.
                await ExecuteFunction(ApiFunction.SetAnimalTypeForNutrientSelection,
                    Entity,
                    new FunctionArgument()
                        .WithInt(animalTypeId)
                        .WithIntList(nutrientIds)
                        .WithBool(isSelected));
            }
            // Instellingen tabblad: value-type kolommen worden bijgewerkt
            else if (SelectedTabIndex == TabIndexSetting)
            {
                // The header token name identifies the value-type column to the server function.
                var fieldName = field.HeaderTokenName;
                var nutrientIds = VisibleRowsOnSettingsTab
                    .OfType<NutrientSelectionValueRow>()
                    .Select(row => row.EntityId)
                    .ToList();

                // Argument order is value-type name, then the row ids, then the new flag.
                await ExecuteFunction(ApiFunction.SetValueTypeForNutrientSelection,
                    Entity,
                    new FunctionArgument()
                        .WithString(fieldName)
                        .WithIntList(nutrientIds)
                        .WithBool(isSelected));
            }

            // Save current selection state
            var selectedItem = _activeContext.SelectedItems.FirstOrDefault()?.EntityId;

            // Rows are rebuilt after the change, and the remembered selection is restored by
            // EntityId.
            await PopulateNutrientSelectionValueRows();

            // Restore selection state
            _activeContext.SelectedItem = SequenceCollection
                .FirstOrDefault(r => r.EntityId == selectedItem);
            // The restored row is brought into view; if none matched, SelectedItem is null.
            _activeContext.ScrollSelectedItemIntoView();
        }
        
        public override Task CustomizeHeaderFormContext(NorrorelFormContext<NutrientSelectionTable> formContext)
        {
            // Changing the checkbox calls IsPublicChanged instead of writing to Entity.IsPublic
            // directly.
            formContext
                .AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
                .WithIsOneWayBinding() // VM is the single source of truth; no TwoWay binding write-back
                .WithDynamicIsReadOnly(() => IsPublicReadonly); // Reads VM property directly on every binding refresh

            // The base header fields are added after the public checkbox.
            return base.CustomizeHeaderFormContext(formContext);
        }

        private Task IsPublicChanged(bool isPublic)
        {
            // The flag is inverted for SetPrivate. For example, ticking Public sends false and
            // unticking sends true.
            return ExecuteFunction(ApiFunction.SetPrivate, Entity, new FunctionArgument().WithBool(!isPublic));
        }

        /// <summary>
        /// Creates the grid context of the nutrients tab. The items binding is set
        /// manually to the sequence collection, so all rows are returned in a
        /// fixed order.
        /// </summary>
        private async Task<NorrorelGridContext<NutrientSelectionValueRow>> CreateNutrientSelectionContext()
        {
            // Fields are added in display order, and none of them is sortable, so the row order
            // always comes from the sequencer.
            var context = new NorrorelGridContext<NutrientSelectionValueRow>();
            context.AddSubEntityLookupEditFields(ctx => ctx.NutrientSelectionValue.Nutrient);

            context.AddFieldText(NorrorelTranslateToken.Field_Folder,
                x => x.NutrientSelectionValue.Nutrient.Folder.DisplayValue,
                isEditable: false);
            // Clears sortability on the lookup and folder fields added so far; each later field
            // disables it with WithIsSortable.
            context.GridFields.ForEach(f => f.IsSortable = false);

            context.AddFieldLabel(BestmixToken.Field_Unit,
                    x => x.NutrientSelectionValue.DisplayUnit.DescriptionOrNoDescription
                )
                .WithIsSortable(false);

            context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence,
                    x => x.NutrientSelectionValue.Nutrient.Sequence
                )
                .WithIsSortable(false);

            // The map is cleared here so that recreating the context does not stack entries from
            // an earlier call.
            _animalTokenToId.Clear();
            context.AddFieldCheckBox(
                    BestmixToken.Field_General,
                    x => x.NoAnimalType.IsChecked
                )
                .WithIsSortable(false);
            // The General column maps to a null animal type, which UpdateColumnForIsSelected
            // passes on as is.
            _animalTokenToId.Add(BestmixToken.Field_General, null);

            // One checkbox column is added per animal type returned by the API, in the order of
            // that list.
            var animaltypes = await ApiClient.GetListObjects<ListAnimalType>();
            foreach (var animaltype in animaltypes)
            {
                var animalTypeId = animaltype.Id;
                var token = animaltype.DisplayValue.AsToken();
                // Dictionary.Add throws if two animal types produce the same token.
                _animalTokenToId.Add(token, animalTypeId);

                // animalTypeId is declared inside the loop, so each column's lambda reads its own
                // id.
                context.AddFieldCheckBox(
                    token,
                    x => x.NutrientSelectionValue[animalTypeId]
                )
                .WithIsSortable(false)
                .OnColumnReplaceValues = x => ReplaceAnimalTypeValues(x, animaltype.Id, token);
            }

            // The auto-filter row lets users filter the grid, which is why moving and dragging
            // check NoFilterApplied.
            context.ShowAutoFilterRow = true;
            // Items are always taken from the shared SequenceCollection.
            context.DynamicItems = () => SequenceCollection; /* Set property manually to override dynamic filter support */
            // The nutrients grid gets both the nutrient items and the shared select/deselect items
            // in its context menu.
            context.ContextMenuItems = new NorrorelMenuItemCollection(
                _nutrientContextMenuItems.Concat(_activeContextMenuItems));
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.NutrientSelectionTable_Edit_NutrientsGrid);

            // Only self-created rows can be moved, the grid control relocates them, and the four
            // handlers below clear and restore sequencing around the move.
            context.DragDropMode = NorrorelGridDragDropMode.MoveSelfcreatedRows;
            context.DragDropRelocationHandledByGridControl = true;
            context.ItemsStartDrag = NutrientsStartDrag;
            context.ItemsAfterDropped = NutrientsAfterDropped;
            context.ItemsDropping = NutrientsDropping;
            context.CanDragItems = CanDragNutrients;

            return context;
        }

        private async Task ReplaceAnimalTypeValues(IList rows, int animalTypeId, NorrorelTranslateToken token)
        {
            // Opens a yes/no replace dialog for one animal-type column.
            await ApplicationServices.DialogProvider.ShowDialog(
                new ReplaceBoolDialogViewModel(
                    token,
                    async inputFields =>
                    {
                        // Sets the chosen value for that animal type on every row passed in, then
                        // rebuilds the rows.
                        foreach (NutrientSelectionValueRow row in rows)
                        {
                            row.NutrientSelectionValue[animalTypeId] = inputFields.NewValue;
                        }

                        await PopulateNutrientSelectionValueRows();
                    }));
        }

        private NorrorelMenuItemCollection CreateLookupButtons()
        {
            // Holds the single add button built by CreatePlusButton.
            var lookupButtons = new NorrorelMenuItemCollection();
            lookupButtons.Add(CreatePlusButton());

            return lookupButtons;
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            NorrorelTranslateToken buttonText = BestmixToken.UiLabel_AddNutrient;

            // A searchable flyout for choosing nutrients from the nutrient list objects.
            var selectNutrients = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
            // The ids of the chosen nutrients go to the add function on the entity, and then the
            // rows are rebuilt so the new nutrients appear.
            selectNutrients.EntitiesSelected += async (_, args) =>
            {
                await ExecuteFunction(
                    ApiFunction.AddNutrientsToNutrientSelection,
                    Entity,
                    new FunctionArgument()
                        .WithIntList(args.Entities.Select(x => x.Id)));

                await PopulateNutrientSelectionValueRows();
            };

            // The flyout is wrapped in a plus button labelled with the add-nutrient token.
            return NorrorelPlusButtonBuilder.Create(buttonText, selectNutrients);
        }

        private async Task<NorrorelGridContext<NutrientSelectionValueRow>> CreateSettingsContext()
        {
            // Built the same way as the nutrients grid, but with value-type checkbox columns
            // instead of animal-type columns.
            var ctx = new NorrorelGridContext<NutrientSelectionValueRow>();
            ctx.AddSubEntityLookupEditFields(nsValue => nsValue.NutrientSelectionValue.Nutrient);

            ctx.AddFieldText(NorrorelTranslateToken.Field_Folder,
                x => x.NutrientSelectionValue.Nutrient.Folder.DisplayValue,
                isEditable: false);
            ctx.GridFields.ForEach(f => f.IsSortable = false);

            ctx.AddFieldLabel(BestmixToken.Field_Unit,
                    x => x.NutrientSelectionValue.DisplayUnit.DescriptionOrNoDescription
                )
                .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_Absolute,
                        x => x.NutrientSelectionValue.Absolute)
                  .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_OnProduct,
                        x => x.NutrientSelectionValue.OnProduct)
                  .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_OnDryMatter,
                        x => x.NutrientSelectionValue.OnDryMatter)
                  .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_OnReferenceNutrient,
                        x => x.NutrientSelectionValue.OnReferenceNutrient)
                  .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_OnVolume,
                        x => x.NutrientSelectionValue.OnVolume)
                  .WithIsSortable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_InConcentrate,
                        x => x.NutrientSelectionValue.InConcentrate)
                  .WithIsSortable(false);

            // Shares the same collection as the nutrients grid, so both tabs show the same rows in
            // the same order.
            ctx.DynamicItems = () => SequenceCollection; /* Set property manually to override dynamic filter support */
            // The settings grid offers only the shared select/deselect items, without remove or
            // move.
            ctx.ContextMenuItems = _activeContextMenuItems;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.NutrientSelectionTable_Edit_SettingsGrid);
            ctx.ShowAutoFilterRow = true;

            // No awaited work is needed here; this keeps the async signature that
            // OnAfterEntityOpened awaits.
            await Task.CompletedTask;

            return ctx;
        }

        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // Only the general tab reports fields for tab validation; the grid tabs return an
            // empty list.
            switch (tabIndex)
            {
                case TabIndexGeneral:
                    // Those are the fields bound in the header form context.
                    return TabValidator.GetBoundFields(HeaderFormContext);
                default:
                    return new List<string>();
            }
        }
    }
}
