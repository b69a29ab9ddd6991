/*
 * Runs a wizard page where the user ticks nutrient constraint properties and reorders them. The
 * constructor builds one selection row per enum value, numbered in input order. When a non-empty
 * preselection is passed, it marks those rows and applies any sequences stored in the shared
 * settings, reordering rows by them. OnInitialized then creates the grid, attaches a sequencer
 * built on the rows and adds move up/down buttons, which the toolbar and the context menu share.
 * Selection changes flag pending changes on the shared state and recount the ticked rows, and
 * EvaluatePage refuses to continue while that count is zero.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation
{
    public sealed class SelectNutrientPropertyViewModel :
        WizardPageViewModelBase,
        IHasEnumSelectionValues<BestmixNutrientConstraintProperty>
    {
        /// <summary>
        /// Shared across the wizard: the constructor reads stored sequences from it, and every
        /// selection change sets its HasPendingChanges flag.
        /// </summary>
        private SharedNutrientSettings SharedState { get; }

        private readonly NorrorelTranslateToken _displayToken;

        /// <summary>
        /// Cached count of ticked rows, recomputed after preselection, header toggles and cell
        /// edits; EvaluatePage reads this value rather than the rows, so it stays 0 when nothing is
        /// preselected or ticked.
        /// </summary>
        private int _selectedEntities = 0;

        public override NorrorelTranslateToken DisplayToken => _displayToken;

        private INorrorelSequencer? _contextSequencer;
        private NorrorelMenuItemCollection? _buttons;
        public NorrorelMenuItemCollection? Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value))
                {
                    return;
                }
                _buttons = value;
                OnPropertyChanged(nameof(this.Buttons));
            }
        }
        private NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue>? _enumSelectionValues;
        public NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue>? EnumSelectionValues
        {
            get => _enumSelectionValues;
            set
            {
                if (Equals(_enumSelectionValues, value))
                {
                    return;
                }

                _enumSelectionValues = value;
                // GridContext is also announced, so anything bound to the grid is notified when
                // the row collection is replaced, as the constructor's reorder does.
                OnPropertyChanged(nameof(this.GridContext));
                OnPropertyChanged(nameof(this.EnumSelectionValues));
            }
        }

        private NorrorelGridContext<BestmixNutrientConstraintSelectionValue>? _gridContext;
        public NorrorelGridContext<BestmixNutrientConstraintSelectionValue>? GridContext
        {
            get => _gridContext;
            set
            {
                if (Equals(_gridContext, value))
                {
                    return;
                }

                _gridContext = value;
                OnPropertyChanged(nameof(this.GridContext));
            }
        }

        /// <summary>
        /// Builds a new list of the rows, cast to the framework's base selection type, on every
        /// access.
        /// </summary>
        List<Norrorel.Framework.Frontend.Classes.Selection.SelectionValue<BestmixNutrientConstraintProperty>> IHasEnumSelectionValues<BestmixNutrientConstraintProperty>.EnumSelectionValues
            => EnumSelectionValues
                .Cast<Norrorel.Framework.Frontend.Classes.Selection.SelectionValue<BestmixNutrientConstraintProperty>>()
                .ToList();

        public SelectNutrientPropertyViewModel(SharedNutrientSettings sharedState,
            IEnumerable<BestmixNutrientConstraintProperty> enumValues,
            NorrorelTranslateToken displayToken,
            NorrorelTranslateToken displayTokenPlural,
            HashSet<BestmixNutrientConstraintProperty>? selectedEnumValues = null)
        {
            SharedState = sharedState;
            _displayToken = displayToken;
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(displayTokenPlural);
            EnumSelectionValues = CreateEnumSelectionValues(enumValues);

            // Without a preselection, all rows stay unticked and stored sequences are not applied.
            if (selectedEnumValues.IsNullOrEmpty() == false)
            {
                EnumSelectionValues.ForEach(esv =>
                {
                    esv.IsSelected = selectedEnumValues.Contains(esv.Value);
                });
                // Rows found in the stored map take its sequence; the others keep their input
                // index and may tie with a stored value, in which case OrderBy keeps their input
                // order.
                if (SharedState.PropertiesWithSequence.IsNullOrEmpty() == false)
                {
                    EnumSelectionValues.ForEach(v =>
                    {
                        if (SharedState.PropertiesWithSequence.ContainsKey(v.Value))
                        {
                            v.Sequence = sharedState.PropertiesWithSequence[v.Value];
                        }
                    });
                    var ordered = new NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue>();
                    ordered.AddRange(EnumSelectionValues.OrderBy(v => v.Sequence));
                    // Assigning through the setter raises the change notifications for the
                    // reordered collection.
                    EnumSelectionValues = ordered;
                }

                _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
            }
        }

        private NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue> CreateEnumSelectionValues(
            IEnumerable<BestmixNutrientConstraintProperty> enumValues)
        {
            var selectionValues = new NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue>();
            // Sequences start at zero in enumeration order, for example three values get 0, 1 and
            // 2.
            var sequence = 0;
            foreach (var value in enumValues)
            {
                selectionValues.Add(new BestmixNutrientConstraintSelectionValue(value)
                {
                    Sequence = sequence++
                });
            }

            return selectionValues;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The grid only exists from here on; ApplySequencer and AddButtons both dereference
            // GridContext, so they must run after this line.
            GridContext = CreateGridContext(EnumSelectionValues);

            ApplySequencer();
            AddButtons();
        }

        private void AddButtons()
        {
            var moveUpButton = new NorrorelMenuButton(
                BestmixToken.Button_MoveUp,
                NorrorelImage.MoveUp,
                CommandBuilder.CreateAsync(
                    MoveUp,
                    () => IsAdjacent(GridContext?.SelectedItems)
                ));

            var moveDownButton = new NorrorelMenuButton(
                BestmixToken.Button_MoveDown,
                NorrorelImage.MoveDown,
                CommandBuilder.CreateAsync(
                    MoveDown,
                    () => IsAdjacent(GridContext?.SelectedItems)
                ));

            Buttons = new NorrorelMenuItemCollection
            {
                moveUpButton,
                moveDownButton
            };
            GridContext.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                moveUpButton,
                moveDownButton
            };
        }

        /// <summary>
        /// True when the selected rows form one unbroken run of sequences: 3, 4, 5 gives 3 + 3 - 1
        /// = 5, so true; 3 and 5 gives 3 + 2 - 1 = 4, not 5, so false. Null or empty selections are
        /// false, which also disables both move buttons.
        /// </summary>
        private static bool IsAdjacent(IList<BestmixNutrientConstraintSelectionValue>? rows)
        {
            if (rows.IsNullOrEmpty())
            {
                return false;
            }

            var seq = rows.Select(r => r.Sequence).OrderBy(x => x).ToList();
            return seq.First() + seq.Count - 1 == seq.Last();
        }

        private void SyncSequencers()
        {
            // Clearing the user's column sort lets the grid fall back to the sequence order, since
            // ApplySequencer set ForceSequencerOnSortingCleared.
            GridContext?.ClearUserSorting();
        }

        /// <summary>
        /// Moves the row just above the selected block to the position below it: with rows 3 and 4
        /// selected, the row at 2 gets 2 + 2 = 4. Nothing happens when the block already starts at
        /// sequence 0.
        /// </summary>
        private async Task MoveUp()
        {
            var rows = GridContext?.SelectedItems;
            if (!IsAdjacent(rows)) { return; }

            var minSeq = rows.Min(r => r.Sequence);
            var swapSequence = minSeq - 1;
            if (swapSequence >= 0)
            {
                var nextRow = EnumSelectionValues.First(row => row.Sequence == swapSequence);
                var newSequence = nextRow.Sequence + rows.Count;
                EnumSelectionValues.ResequenceItem(nextRow, newSequence);

                SyncSequencers();
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of MoveUp: the row just below the block is sent to the block's first position, so
        /// with rows 3 and 4 selected the row at 5 gets 5 - 2 = 3. When the block's highest
        /// sequence equals the last row's, nothing moves.
        /// </summary>
        private async Task MoveDown()
        {
            var rows = GridContext?.SelectedItems;
            if (!IsAdjacent(rows)) { return; }

            var maxSeq = rows.Max(r => r.Sequence);
            var swapSequence = maxSeq + 1;
            if (EnumSelectionValues.Last().Sequence >= swapSequence)
            {
                var previousRow = EnumSelectionValues.First(row => row.Sequence == swapSequence);
                var newSequence = previousRow.Sequence - rows.Count;
                EnumSelectionValues.ResequenceItem(previousRow, newSequence);

                SyncSequencers();
            }

            await Task.CompletedTask;
        }

        private void ApplySequencer()
        {
            // Sequences are renumbered from the collection's current order before the sequencer is
            // built, so the ties or gaps left by stored sequences do not reach IsAdjacent or the
            // moves.
            EnumSelectionValues.ResequenceAllByOrder();
            _contextSequencer = EnumSelectionValues.CreateSequencer();
            // Once the user clears a column sort, the grid reverts to the sequencer's order
            // instead of staying unsorted.
            GridContext.ForceSequencerOnSortingCleared = true;
            GridContext.Sequencer = _contextSequencer;
        }

        private NorrorelGridContext<BestmixNutrientConstraintSelectionValue> CreateGridContext(
            NorrorelObservableCollection<BestmixNutrientConstraintSelectionValue> enumSelectionValues)
        {
            var grid = new NorrorelGridContext<BestmixNutrientConstraintSelectionValue>();
            // The checkbox column writes IsSelected and calls OnEntityIsSelectedUpdated per cell,
            // while the header checkbox routes to SetValueSelected.
            grid.AddFieldCheckBox(BestmixToken.Field_Select, t => t.IsSelected, true,
                    OnEntityIsSelectedUpdated, false, null, null)
                .WithShowHeaderCheckBox(true)
                .WithHeaderCheckboxChanged(SetValueSelected);

            grid.AddFieldText(_displayToken, t => t.Value.DisplayToken.TokenTranslatedValue, false, null, null, null)
                .WithWidthInPixels(200);

            // The delegate returns the collection passed in here, so the grid shows the rows that
            // existed when OnInitialized ran.
            grid.DynamicItems = () => enumSelectionValues;
            // The settings key joins the enum's name with the row type's name, so this grid's
            // layout settings are kept under that combined key.
            grid.UserSettings =
                (IControlUserSetting)CommonGridContexts.UserSettingsService
                    .Controls
                    .GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(
                        ((NorrorelEnum)UserSettingKey.WizardEnumSelection).Name +
                        nameof(BestmixNutrientConstraintSelectionValue)));
            return grid;
        }

        /// <summary>
        /// Ticks or unticks only the rows the grid currently shows, so filtered-out rows keep their
        /// state. If the grid reports no visible items, nothing changes and no pending change is
        /// flagged.
        /// </summary>
        private void SetValueSelected(bool selected)
        {
            var visibleItems = GridContext.VisibleItems?.Invoke();
            if (visibleItems == null)
            {
                return;
            }
            EnumSelectionValues
                .Where(e => visibleItems.Contains(e))
                .ToList()
                .ForEach(v => v.IsSelected = selected);
            SharedState.HasPendingChanges = true;
            _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
        }

        private Task OnEntityIsSelectedUpdated(RowCellValue arg)
        {
            // Only boolean cell values count as selection edits; the count is recomputed from all
            // rows rather than adjusted by one.
            if (arg.CellValue is bool)
            {
                SharedState.HasPendingChanges = true;
                _selectedEntities = EnumSelectionValues.Count(x => x.IsSelected);
            }
            return Task.CompletedTask;
        }

        public override async Task<bool> EvaluatePage()
        {
            // Errors from an earlier evaluation are cleared first so the message does not pile up
            // on repeated attempts.
            Errors.Clear();
            var canContinue = _selectedEntities > 0;
            if (!canContinue)
            {
                Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(_displayToken));
            }

            await Task.CompletedTask;

            return canContinue;
        }
    }
}
