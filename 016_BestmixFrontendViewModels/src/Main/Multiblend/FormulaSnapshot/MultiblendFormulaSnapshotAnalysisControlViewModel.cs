/*
 * Shows formula analysis rows in a grid with one value column per snapshot, and lets the user
 * limit the rows by nutrient value type through a filter dropdown whose choice is saved in user
 * settings. OnInitialized builds the grid and an empty row collection. RepopulateRowsForGrid has
 * the controller fill that collection, rebuilds the dropdown from the saved choice, then sets a
 * fixed filter. The grid reads rows, top rows and the filter through delegates, so later
 * assignments show up without rebuilding the grid. Editing the dropdown saves the new choice as
 * JSON and reapplies the filter.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public class MultiblendFormulaSnapshotAnalysisControlViewModel : MultiblendFormulaSnapshotTabViewModelBase
    {
        private readonly MultiblendFormulaSnapshotController _snapshotController;
        /// <summary>
        /// Key for the grid's own layout settings, passed to GetOrCreateUserSetting when the grid
        /// context is built.
        /// </summary>
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        /// <summary>
        /// Its Name is the user-data key under which the selected nutrient value type names are
        /// stored as a JSON list.
        /// </summary>
        private readonly NorrorelUserSettingKey _analysisTypeFilterSettingKey;
        /// <summary>
        /// Rows whose NutrientId equals this value pass the fixed filter whatever types are
        /// selected, because ApplyAnalysisFilters ORs this test in.
        /// </summary>
        private readonly int _dryMatterId;

        public MultiblendFormulaSnapshotAnalysisControlViewModel(MultiblendFormulaSnapshotController snapshotController, int dryMatterId, NorrorelUserSettingKey gridUserSettingKey, NorrorelUserSettingKey analysisTypeFilterSettingKey) : base(
            snapshotController)
        {
            _dryMatterId = dryMatterId;
            _snapshotController = snapshotController;
            _gridUserSettingKey = gridUserSettingKey;
            _analysisTypeFilterSettingKey = analysisTypeFilterSettingKey;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

        /// <summary>
        /// Each setter below raises a property change only when the new value differs by Equals, so
        /// reassigning the same instance notifies nothing.
        /// </summary>
        public NorrorelMenuItemCollection AnalysisFilterButton
        {
            get => analysisFilterButton;
            private set
            {
                if (Equals(analysisFilterButton, value))
                {
                    return;
                }

                analysisFilterButton = value;
                OnPropertyChanged(nameof(AnalysisFilterButton));
            }
        }

        public NorrorelFilterDropdownContext FormulaAnalysisFilterDropdownContext
        {
            get => formulaAnalysisFilterDropdownContext;
            private set
            {
                if (Equals(formulaAnalysisFilterDropdownContext, value))
                {
                    return;
                }

                formulaAnalysisFilterDropdownContext = value;
                OnPropertyChanged(nameof(FormulaAnalysisFilterDropdownContext));
            }
        }

        public List<BestmixFormulaNutrientValueType> AllNutrientValueTypes
        {
            get => allNutrientValueTypes;
            private set
            {
                if (Equals(allNutrientValueTypes, value))
                {
                    return;
                }

                allNutrientValueTypes = value;
                OnPropertyChanged(nameof(AllNutrientValueTypes));
            }
        }

        public List<BestmixFormulaNutrientValueType> FilterNutrientValueTypes
        {
            get => filterNutrientValueTypes;
            private set
            {
                if (Equals(filterNutrientValueTypes, value))
                {
                    return;
                }

                filterNutrientValueTypes = value;
                OnPropertyChanged(nameof(FilterNutrientValueTypes));
            }
        }

        public NorrorelEnum FilterNutrientValueTypeToken
        {
            get => filterNutrientValueTypeToken;
            private set
            {
                if (Equals(filterNutrientValueTypeToken, value))
                {
                    return;
                }

                filterNutrientValueTypeToken = value;
                OnPropertyChanged(nameof(FilterNutrientValueTypeToken));
            }
        }

        public NorrorelFilter<RecipeMultiblendFormulaSnapshotAnalysisRow> FixedFilter
        {
            get => fixedFilter;
            private set
            {
                if (Equals(fixedFilter, value))
                {
                    return;
                }

                fixedFilter = value;
                OnPropertyChanged(nameof(FixedFilter));
            }
        }

        /// <summary>
        /// Raw JSON text read from user data. An empty or whitespace value means nothing was saved,
        /// which CreateAnalysisFilterContext treats as all types selected.
        /// </summary>
        public string FilterTypeNames
        {
            get => filterTypeNames;
            set
            {
                if (string.Equals(filterTypeNames, value))
                {
                    return;
                }

                filterTypeNames = value;
                OnPropertyChanged(nameof(FilterTypeNames));
            }
        }

        public RecipeMultiblendFormulaSnapshotAnalysisRowCollection AnalysisRows
        {
            get => analysisRows;
            private set
            {
                if (Equals(analysisRows, value))
                {
                    return;
                }

                analysisRows = value;
                OnPropertyChanged(nameof(AnalysisRows));
            }
        }

        /// <summary>
        /// Builds a fresh context, so the snapshot columns match the snapshot contexts the
        /// controller returns at the time of the call.
        /// </summary>
        protected override void RebuildGrid() => GridContext = CreateAnalysisContext();

        protected override async Task RepopulateRowsForGrid()
        {
            // The order matters: the rows are filled first, then the dropdown is rebuilt, which
            // sets FilterNutrientValueTypes, and only then does ApplyAnalysisFilters read that
            // list. In any other order the filter would use the previous selection.
            await SnapshotController.RepopulateAnalysisRows(AnalysisRows, SelectedFormulaTypedId, SelectedDimensionId, FormulaSiteId, ValueOptionName);
            await CreateFilterButton();
            ApplyAnalysisFilters();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The grid is built before AnalysisRows exists; this works because the row delegates
            // are only evaluated when the grid asks for items.
            RebuildGrid();

            AnalysisRows = new RecipeMultiblendFormulaSnapshotAnalysisRowCollection();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        private NorrorelGridContext<RecipeMultiblendFormulaSnapshotAnalysisRow> CreateAnalysisContext()
        {
            var result = new NorrorelGridContext<RecipeMultiblendFormulaSnapshotAnalysisRow>
            {
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            result.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            result.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientValueType.DisplayValue);

            // The five descriptive columns added above are marked fixed. The snapshot columns
            // added below are not.
            result.GridFields.ForEach(x => { x.IsFixed = true; });

            var snapshotContexts = _snapshotController.GetSnapshotContexts();
            // Column i shows SnapshotValues[i] and CustomColors[i] of each row, so each row needs
            // at least as many snapshot values as there are snapshot contexts. Each row with
            // custom colors needs the same number of colors.
            for (var counter = 0; counter < snapshotContexts.Count; counter++)
            {
                var snapshot = snapshotContexts[counter];
                var snapshotTime = snapshot.SnapshotTime;
                var displayToken = snapshot.Description;
                var usesLoadedResults = snapshot.UsesLoadedResults;

                // The loop variable is a single variable shared by every iteration. Without this
                // copy, every lambda would read its final value (Count) and index past the end.
                var tempCounter = counter;
                // Cell colour: when a row has custom colors, the named colour at this column's
                // index wins. Otherwise the controller's snapshot decorator decides, given the
                // column index, HighLight and whether the value differs.
                result.AddFieldVariableType(name: "RecipeMultiblendFormulaSnapshotAnalysisValue", NorrorelTranslateToken.FromText(displayToken),
                        x => x.SnapshotValues[tempCounter].VisualValue,
                        x => x.DataType,
                        x => null,
                        x => x.SnapshotValues[tempCounter].NrOfDecimals)
                    .WithDecorator<RecipeMultiblendFormulaSnapshotAnalysisRow>(arg =>
                        arg.CurrentRow.CustomColors.IsNotNullOrEmpty() ?
                            new NorrorelGridCellDecoration(NorrorelColor.GetByName(arg.CurrentRow.CustomColors[tempCounter])) :
                            _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Center)
                    .WithHeaderImage(usesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                    .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, usesLoadedResults));
            }

            // Both delegates re-read AnalysisRows on every call, so replacing or refilling the
            // collection needs no grid rebuild.
            result.DynamicTopItems = () =>
                AnalysisRows.Where(x => x.IsTopRow).ToList();

            result.DynamicItems = () => AnalysisRows;

            result.ShowAutoFilterRow = false;
            // Read through a delegate, so each new FixedFilter set by ApplyAnalysisFilters is used
            // the next time the grid evaluates it.
            result.DynamicFixedFilter = () => FixedFilter;
            result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

            return result;
        }

        /// <summary>
        /// AnalysisRows stays null until OnInitialized assigns it, so clearing before
        /// initialization is skipped.
        /// </summary>
        public override void Clear()
        {
            if (IsInitialized)
            {
                AnalysisRows.Clear();
            }
        }

        private async Task CreateFilterButton()
        {
            FormulaAnalysisFilterDropdownContext = await CreateAnalysisFilterContext();

            var collection = new NorrorelMenuItemCollection();

            // The collection gets a single filter button. OnNutrientTypeFilterFieldsEdited relies
            // on this when it takes the first one.
            var formulaCompositionFilterButton = new NorrorelMenuFilterButton(FormulaAnalysisFilterDropdownContext);

            collection.Add(formulaCompositionFilterButton);

            AnalysisFilterButton = collection;
        }

        private async Task<NorrorelFilterDropdownContext> CreateAnalysisFilterContext()
        {
            FilterTypeNames = UserSettingsService.Data.GetValueForKey(_analysisTypeFilterSettingKey.Name);

            // With no formula selected, the type list is empty, so the dropdown offers no options
            // and the selection is empty as well.
            AllNutrientValueTypes = SelectedFormulaTypedId == null
                ? []
                : await _snapshotController.GetAllNutrientValueTypes(SelectedFormulaTypedId);

            // With no saved text, the selection is the very list of all types. Otherwise each
            // saved name is mapped back through GetByName; for example, two saved names yield a
            // two-item selection.
            FilterNutrientValueTypes = string.IsNullOrWhiteSpace(FilterTypeNames)
                ? AllNutrientValueTypes
                : JsonExtensions.FromJson<List<string>>(FilterTypeNames)
                    .Select(BestmixFormulaNutrientValueType.GetByName).ToList();

            var context = new NorrorelFilterDropdownContext();

            // All available types are offered as check fields, with the current selection checked.
            // User edits are routed to OnNutrientTypeFilterFieldsEdited.
            context.AddEnumFilterCheckFieldsAnd(AllNutrientValueTypes,
                FilterNutrientValueTypes.ToHashSet(),
                BestmixToken.UiLabel_AnalysisFilter,
                OnNutrientTypeFilterFieldsEdited);

            context.DefaultFilterValues.AddRange(AllNutrientValueTypes);
            // The token is kept in a field so the edit handler can find this same
            // SelectedFilterValues entry later. Add is used here because each call builds a new
            // context in which the key cannot exist yet.
            FilterNutrientValueTypeToken = BestmixToken.UiLabel_AnalysisFilter;
            context.SelectedFilterValues.Add(FilterNutrientValueTypeToken, []);
            context.SelectedFilterValues[FilterNutrientValueTypeToken]
                .AddRange(FilterNutrientValueTypes.Select(x => x.Name));

            return context;
        }

        private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
        {
            // Each checked field name is mapped back to a type. When nothing is checked, the
            // selection becomes an empty list, and ApplyAnalysisFilters then lets through only dry
            // matter and top rows.
            FilterNutrientValueTypes = arg.Any()
                ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
                : [];
            
            UserSettingsService.Data.SetValueForKey(
                _analysisTypeFilterSettingKey.Name,
                FilterNutrientValueTypes == null ? "" : FilterNutrientValueTypes.Select(x => x.Name).ToJson());

            // The dropdown's stored selection is replaced so that it matches the new list.
            // FilterEdited is then called on the button's context to report the change, and the
            // grid filter is rebuilt.
            FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].Clear();
            FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].AddRange(
                FilterNutrientValueTypes.Select(x => x.Name));
            AnalysisFilterButton.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyAnalysisFilters();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds one OR group in which a row passes if its type name equals any selected type, its
        /// NutrientId is the dry matter id, or it is a top row. The group is then wrapped in an AND
        /// filter. Example: with types A and B selected, a type C row that is neither dry matter
        /// nor a top row is hidden.
        /// </summary>
        private void ApplyAnalysisFilters()
        {
            var internalFilter = new NorrorelFilter<RecipeMultiblendFormulaSnapshotAnalysisRow>();
            if (!FilterNutrientValueTypes.IsNullOrEmpty())
            {
                foreach (var nutrientValueType in FilterNutrientValueTypes)
                {
                    internalFilter.AddFilterField(NorrorelBooleanOperator.Or,
                        x => x.NutrientValueTypeName,
                        NorrorelFilterOperator.Equals,
                        nutrientValueType.Name);
                }
            }

            internalFilter.AddFilterField(NorrorelBooleanOperator.Or,
                x => x.NutrientId,
                NorrorelFilterOperator.Equals,
                _dryMatterId);

            internalFilter.AddFilterField(NorrorelBooleanOperator.Or,
                x => x.IsTopRow,
                NorrorelFilterOperator.Equals,
                true);

            var filter = new NorrorelFilter<RecipeMultiblendFormulaSnapshotAnalysisRow>(NorrorelBooleanOperator.And,
                internalFilter);

            FixedFilter = filter;
        }

        private NorrorelMenuItemCollection analysisFilterButton;
        private NorrorelFilterDropdownContext formulaAnalysisFilterDropdownContext;
        private List<BestmixFormulaNutrientValueType> allNutrientValueTypes;
        /// <summary>
        /// Can be the same list instance as allNutrientValueTypes when no selection was saved.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> filterNutrientValueTypes;
        private NorrorelEnum filterNutrientValueTypeToken;
        private NorrorelFilter<RecipeMultiblendFormulaSnapshotAnalysisRow> fixedFilter;
        private string filterTypeNames;
        private RecipeMultiblendFormulaSnapshotAnalysisRowCollection analysisRows;
    }
}
