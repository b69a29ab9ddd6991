/*
 * Edit view model for a claim selection table. It keeps an ordered working list of claim selection
 * values taken from the entity and shows it in a grid with a context menu, drag and drop
 * reordering and a flyout for adding claims. Sequence numbers are renewed after every change.
 * OnInitialized must run before OnAfterEntityOpened, because it creates the collection and the
 * context menu items that the grid context and the row population rely on. Adding or removing
 * claims calls an API function and then rebuilds the list from Entity.ClaimSelectionValues, sorted
 * by Sequence.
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
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class ClaimSelectionTableEditViewModel : EditViewModelBase<ClaimSelectionTable>, IHasTabIndexValidation
    {
        /// <summary>
        /// The command predicates compare SelectedTabIndex with the literal 1, which equals
        /// TabIndexClaims, so these two values must stay in step.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexClaims = 1;

        /// <summary>
        /// Sequencer created from ClaimSelectionValues and handed to the grid context; each
        /// ApplyNewSequencers call replaces it.
        /// </summary>
        private INorrorelSequencer _contextSequencer;
        /// <summary>
        /// Built once in OnInitialized and attached to the grid in CreateClaimSelectionContext, so
        /// it must exist before OnAfterEntityOpened runs.
        /// </summary>
        private NorrorelMenuItemCollection _claimContextMenuItems;

        #region BINDABLE PROPERTIES 

        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // The equality guard keeps PropertyChanged from being raised when the tab does not
                // change.
                if (_selectedTabIndex == value) return; _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
        /// <summary>
        /// Per-tab error flags indexed by tab index; the array has ten slots, though only two tab
        /// indices are defined here.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        private NorrorelMenuItemCollection _lookupButtons;
        public NorrorelMenuItemCollection LookupButtons
        {
            get => _lookupButtons;
            set { if (Equals(_lookupButtons, value)) return; _lookupButtons = value; OnPropertyChanged(nameof(LookupButtons)); }
        }


        /// <summary>
        /// Stays null until OnAfterEntityOpened, which is why the command predicates read it with
        /// the null-conditional operator.
        /// </summary>
        private NorrorelGridContext<ClaimSelectionValue> _claimSelectionContext;
        public NorrorelGridContext<ClaimSelectionValue> ClaimSelectionContext
        {
            get => _claimSelectionContext;
            private set
            {
                if (Equals(_claimSelectionContext, value)) return;
                _claimSelectionContext = value;
                OnPropertyChanged(nameof(ClaimSelectionContext));
            }
        }

        /// <summary>
        /// Working list fed to the grid through DynamicItems; its order is the display order and
        /// the basis for resequencing.
        /// </summary>
        private NorrorelObservableCollection<ClaimSelectionValue> _claimSelectionValues;
        public NorrorelObservableCollection<ClaimSelectionValue> ClaimSelectionValues
        {
            get => _claimSelectionValues;
            set
            {
                if (Equals(_claimSelectionValues, value)) return;
                _claimSelectionValues = value;
                OnPropertyChanged(nameof(ClaimSelectionValues));
            }
        }
        /// <summary>
        /// Starts as the same instance as ClaimSelectionValues; the move buttons compare the two
        /// counts, so moving is only possible while no filter hides rows.
        /// </summary>
        private IList _filteredClaims;
        public IList FilteredClaims
        {
            get => _filteredClaims;
            set
            {
                if (Equals(_filteredClaims, value)) return;
                _filteredClaims = value;
                OnPropertyChanged(nameof(FilteredClaims));
            }
        }

        #endregion

        /// <summary> ctor. there can only be one! </summary>
        public ClaimSelectionTableEditViewModel()
        {
        }

        #region EVENT HANDLERS

        /// <summary>extend OnInitialized from base </summary>
        public override async Task OnInitialized()
        {
            // The base initialization runs first, before the collection and commands below are set
            // up.
            await base.OnInitialized();


            // Must be created before PopulateClaimSelectionValueRows, which clears and refills
            // this same instance.
            ClaimSelectionValues = new NorrorelObservableCollection<ClaimSelectionValue>();

            // Remove needs a selection on the claims tab and also responds to the Delete key. Move
            // up and down need an adjacent selection and an unfiltered list, because moving within
            // a filtered subset could place rows out of order relative to the hidden ones.
            _claimContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveClaims, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveClaims(), o => SelectedTabIndex == 1 && HasItemsSelected(ClaimSelectionContext), Key.Delete, ModifierKeys.None, true), () => HasAccessRead),
                new NorrorelMenuButton(BestmixToken.Button_MoveClaimsUp, NorrorelImage.MoveUp, CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsUp(ClaimSelectionContext, ClaimSelectionValues), () => SelectedTabIndex == 1 && MoveItemsHelper.IsAdjacent(ClaimSelectionContext?.SelectedItems) && FilteredClaims.Count == ClaimSelectionValues.Count, Key.None, ModifierKeys.None, true), () => HasAccessRead),
                new NorrorelMenuButton(BestmixToken.Button_MoveClaimsDown, NorrorelImage.MoveDown, CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsDown(ClaimSelectionContext, ClaimSelectionValues), () => SelectedTabIndex == 1 && MoveItemsHelper.IsAdjacent(ClaimSelectionContext?.SelectedItems) && FilteredClaims.Count == ClaimSelectionValues.Count, Key.None, ModifierKeys.None, true), () => HasAccessRead));

            // New entities open on the General tab; existing ones open directly on the Claims tab.
            SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexClaims;

            // else initially use fullcollection, before any filters are accumulated
            FilteredClaims = ClaimSelectionValues;
        }



        /// <summary>extend OnAfterEntityOpened from base </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // create the grid context to display the claim selection values on the claims tab
            ClaimSelectionContext = CreateClaimSelectionContext();

            // create lookup buttons for the claims tab
            LookupButtons = CreateLookupButtons();

            await PopulateClaimSelectionValueRows();
        }




        /// <summary>
        /// Adds the same move up and move down commands as the context menu to button group 30,
        /// with identical enablement rules.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            buttonGroupsCollection.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Button_MoveClaimsUp, NorrorelImage.MoveUp, CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsUp(ClaimSelectionContext, ClaimSelectionValues), () => SelectedTabIndex == 1 && MoveItemsHelper.IsAdjacent(ClaimSelectionContext?.SelectedItems) && FilteredClaims.Count == ClaimSelectionValues.Count, Key.None, ModifierKeys.None, true), () => HasAccessRead));
            buttonGroupsCollection.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Button_MoveClaimsDown, NorrorelImage.MoveDown, CommandBuilder.CreateAsync(() => MoveItemsHelper.MoveItemsDown(ClaimSelectionContext, ClaimSelectionValues), () => SelectedTabIndex == 1 && MoveItemsHelper.IsAdjacent(ClaimSelectionContext?.SelectedItems) && FilteredClaims.Count == ClaimSelectionValues.Count, Key.None, ModifierKeys.None, true), () => HasAccessRead));
        }

        #endregion

        #region HELPER METHODS

        /// <summary> provide a context for the claims grid on the claim selection table tab </summary>
        private NorrorelGridContext<ClaimSelectionValue> CreateClaimSelectionContext()
        {
            NorrorelGridContext<ClaimSelectionValue> result = new NorrorelGridContext<ClaimSelectionValue>();
            result.AddSubEntityLookupEditFields(cstValue => cstValue.Claim);
            // The grid layout is stored under a user setting key specific to this edit grid.
            result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ClaimSelectionTable_Edit_ClaimsGrid);

            // sorting causes tons of issues, as we cannot properly sort rows that have not been saved yet, disable this at least
            result.GridFields.ForEach(f => f.IsSortable = false);

            // provide a customized itemssource
            result.DynamicItems = () => ClaimSelectionValues;

            // provide a context menu
            result.ContextMenuItems = _claimContextMenuItems;

            // enable drag & drop
            result.DragDropMode = NorrorelGridDragDropMode.InternalRelocation;
            // With relocation handled by the grid, the handlers below only suspend sequencing when
            // a drag starts, accept only drops from this grid, and resequence after the drop.
            result.DragDropRelocationHandledByGridControl = true;
            result.ItemsStartDrag = ClaimsStartDrag;
            result.ItemsAfterDropped = ClaimsAfterDropped;
            result.ItemsDropping = ClaimsDropping;

            // The auto filter row is what can make FilteredClaims smaller than
            // ClaimSelectionValues, and that disables the move buttons.
            result.ShowAutoFilterRow = true;

            return result;
        }
        ///<summary> has 1 or more items selected </summary>
        private static bool HasItemsSelected(INorrorelGridContext<ClaimSelectionValue> context) => context?.SelectedItems != null && context.SelectedItems.Any();

        /// <summary> triggered from the context menu of the claim selection values grid. </summary>
        private async Task RemoveClaims()
        {
            // This is null when the context does not exist yet; IsNullOrEmpty covers both null and
            // an empty selection.
            NorrorelObservableCollection<ClaimSelectionValue> selectedClaims = ClaimSelectionContext?.SelectedItems;
            if (selectedClaims.IsNullOrEmpty()) return;

            bool? result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedClaims, BestmixToken.MsgBox_RemoveSelectedClaimsTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark, false);
            // Only an explicit Yes continues; No or closing the dialog (null) removes nothing.
            if (result == true)
            {
                // The claim ids (ClaimId) are sent, not the row ids of the selection values.
                List<int> idsToAdd = selectedClaims.Select(x => x.ClaimId).ToList();
                await ExecuteFunction(ApiFunction.RemoveClaimsFromClaimSelection, Entity, new FunctionArgument().WithIntList(idsToAdd));
                // The rows are rebuilt from the entity so that the grid reflects the result of the
                // removal.
                await PopulateClaimSelectionValueRows();
                ApplyNewSequencers();
            }
        }



        /// <summary> prohibit sorting while dragging </summary>
        private Task ClaimsStartDrag()
        {
            // Removing the sequencer keeps the grid from re-sorting rows by sequence while they
            // are being dragged; ClaimsAfterDropped installs a new one.
            ClaimSelectionContext.Sequencer = null;
            return Task.CompletedTask;
        }
        /// <summary> needed to resequence all after dropping </summary>
        private Task ClaimsAfterDropped(IList<object> objects, ClaimSelectionValue row, DragDropTargetMode mode, INorrorelGridContext sourceContext)
        {
            // The grid has already moved the rows, so the sequences are renewed from the new
            // collection order and a fresh sequencer is attached.
            ApplyNewSequencers();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Rejects drops that come from other controls; only rows dragged within this grid can be
        /// dropped.
        /// </summary>
        private Task<bool> ClaimsDropping(IList<object> objects, ClaimSelectionValue row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            // this can hook into the ClaimsDropping event (which sometimes triggers on all open drops controls that can accept an aqclaim as target)
            return Task.FromResult(isSelfOriginated);
        }


        /// <summary> lookup button row shown above the claim selection values grid; contains a plus button to select more claims from (classic) searchable flyout by name </summary>
        private NorrorelMenuItemCollection CreateLookupButtons()
        {
            NorrorelMenuItemCollection result = new NorrorelMenuItemCollection();
            result.Add(CreatePlusButton());
            return result;
        }
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            // Header text for the flyout that lists claims to add.
            NorrorelTranslateToken flyoutHeader = BestmixToken.UiLabel_AddClaim;

            // create options to display in the flyout
            ISelectModelsFromSearchableFlyoutViewModel flyoutOption = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListClaim>();
            // The ids of the chosen claims are sent to the API, and the grid rows are then rebuilt
            // from the entity.
            flyoutOption.EntitiesSelected += async (sender, args) =>
            {
                List<int> selectedIds = args.Entities.Select(x => x.Id).ToList();
                await ExecuteFunction(ApiFunction.AddClaimsToClaimSelection, Entity, new FunctionArgument().WithIntList(selectedIds));
                await PopulateClaimSelectionValueRows();
            };

            // create parent flyout button
            NorrorelMenuFlyoutButton result = NorrorelPlusButtonBuilder.Create(flyoutHeader, flyoutOption);
            return result;
        }



        #region REPOPULATE COLLECTIONS

        private Task PopulateClaimSelectionValueRows()
        {
            // Clearing first keeps repeated calls from duplicating rows.
            ClaimSelectionValues.Clear();

            // observable collections deserialize in random order, populate correct order here
            Entity.ClaimSelectionValues.OrderBy(x => x.Sequence).ForEach(x => ClaimSelectionValues.Add(x));

            // A fresh sequencer is needed each time, because the rows were just rebuilt.
            ApplyNewSequencers();

            return Task.CompletedTask;
        }


        #endregion

        #region SEQUENCERS

        /// <summary> any time we repopulate; apply all, including the one for the observablecollection and the data context </summary>
        private void ApplyNewSequencers()
        {
            // Resequences the collection by its current order before the new sequencer is created
            // from it.
            ClaimSelectionValues.ResequenceAllByOrder();
            _contextSequencer = ClaimSelectionValues.CreateSequencer();

            // apply for claimselections
            ApplyNewSequencerToContext(ClaimSelectionContext, _contextSequencer);
        }

        private static void ApplyNewSequencerToContext(INorrorelGridContext<ClaimSelectionValue> context, INorrorelSequencer sequencer)
        {
            // Ensures the sequencer is applied again when the user clears sorting in the grid.
            context.ForceSequencerOnSortingCleared = true;
            // The context must not be null here, so ApplyNewSequencers only works after
            // OnAfterEntityOpened has created ClaimSelectionContext.
            context.Sequencer = sequencer;
        }
        #endregion
        #region VALIDATION

        /// <summary>
        /// Only the General tab maps bound form fields for validation; every other index, including
        /// the Claims tab, gets an empty list.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            if (tabIndex == TabIndexGeneral) return TabValidator.GetBoundFields(base.HeaderFormContext);

            return new List<string>();
        }


        #endregion


        #endregion




    }
}
