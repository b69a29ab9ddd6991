/*
 * Drives the analysis grid of a multiblend formula detail, with one row per nutrient and value
 * type showing calculated values, constraint columns, cost columns and optional comparison
 * columns. OnInitialized reads the stored filter settings, loads the nutrient selection tables
 * that can be chosen and builds the grid context once. InitializeAnalysis then supplies the
 * formula and its rows, rebuilds the value-type lists and filter menus when the formula object
 * changes, and orders the rows by a nutrient sequence taken from the chosen nutrient selection
 * table. Edits to grid cells and to the table combobox are not applied here but passed to the
 * controller. Filter choices are saved in user settings and turned into one fixed grid filter,
 * into which the dry matter row is ORed on each side so that it passes.
 */
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.DynamicQueries;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Frontend.Classes.FilterDropdown;
    using Norrorel.Framework.Frontend.Classes.Form;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Norrorel.Framework.Frontend.Classes.Menu;
    using Norrorel.Framework.Frontend.ViewModels.Base;
    using Norrorel.Framework.ListObjects;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainTypes;
    using Bestmix.Domain.Dtos.Multiblend;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.Enums;
    using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Builders;
    using Bestmix.Frontend.ViewModels.Helpers;
    using Bestmix.Frontend.ViewModels.Interfaces;
    using Caliburn.Micro;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using NorrorelFilterField = Norrorel.Framework.DynamicQueries.NorrorelFilterField;
    using NorrorelFilterOperator = Norrorel.Framework.DynamicQueries.NorrorelFilterOperator;

    /// <summary>
    /// The grid reads Analysis and AnalysisContextSequencer through lambdas, so assigning new
    /// instances to these properties changes what the grid shows without rebuilding its context.
    /// Initialized is set only by InitializeAnalysis and reset by Clear. The refresh paths check it
    /// before they touch Analysis.
    /// </summary>
    public class MultiblendFormulaAnalysisControlViewModel : ViewModelBase, IMultiblendFormulaAnalysisControlViewModel, IHasNutrientSelectionTable
    {
        /// <summary>
        /// Receives every cell edit and table change made here, and also supplies the possible
        /// tables, the mandatory flag, the focus handling and the solver optimization type.
        /// </summary>
        private readonly IMultiblendFormulaDetailController _controller;
        /// <summary>
        /// Nutrient id that ApplyAnalysisFilters ORs into each part of the fixed filter, so that
        /// row passes whichever view and value types are selected.
        /// </summary>
        private readonly int _dryMatterId;

        /// <summary>
        /// Keys of the stored grid layout, the chosen view name, the JSON list of chosen value-type
        /// names and the chosen nutrient selection table.
        /// </summary>
        private readonly NorrorelUserSettingKey _analysisGridSettingKey;
        private readonly NorrorelUserSettingKey _analysisViewFilterSettingKey;
        private readonly NorrorelUserSettingKey _analysisTypeFilterSettingKey;
        private readonly NorrorelUserSettingKey _analysisNstKey;
        /// <summary>
        /// Applied to the grid after the user's own layout settings in BuildAnalysisGridContext.
        /// </summary>
        private readonly List<NorrorelGridTemplateSetting> _analysisGridTemplateSettings;
        /// <summary>
        /// These column flags are read only while BuildAnalysisGridContext runs in OnInitialized,
        /// so later changes to them would not add or remove columns.
        /// </summary>
        private readonly bool _showCompareAnalysisWithProductionColumns;
        private readonly bool _showCompareWithPreviousSolutionColumns;
        private readonly bool _showSwingConstraintsColumns;
        private readonly bool _showSwingActiveColumn;
        private readonly bool _showRootMinMaxColumns;
        private readonly bool _rootMinMaxEditable;
        /// <summary>
        /// Set after InitializeAnalysis first applies the table. Later calls only restore the
        /// selection, unless the animal type has changed.
        /// </summary>
        private bool _nutrientSelectionTableLoaded;
        /// <summary>
        /// Set when a table is chosen while this screen is inactive. OnActivated then applies the
        /// table and resets the flag.
        /// </summary>
        private bool _applyNutrientSelectionTableOnActivate;
        /// <summary>
        /// Not readonly because OnAfterApplySwingConstraintsSettingChanged updates it.
        /// AnalysisRestrictionsDecorator reads it when a cell is decorated.
        /// </summary>
        private bool _calculateWithSwingConstraints;

        /// <summary>
        /// Only stores its arguments. Reading settings and building the grid is left to
        /// OnInitialized.
        /// </summary>
        public MultiblendFormulaAnalysisControlViewModel(
            IMultiblendFormulaDetailController formulaDetailController, 
            int dryMatterId,
            NorrorelUserSettingKey analysisGridSettingKey, 
            NorrorelUserSettingKey analysisViewFilterSettingKey, 
            NorrorelUserSettingKey analysisTypeFilterSettingKey, 
            NorrorelUserSettingKey analysisNstKey, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettings, 
            bool showSwingConstraintsColumns, 
            bool showSwingActiveColumn, 
            bool calculateWithSwingConstraints, 
            bool showCompareAnalysisWithProductionColumns, 
            bool showCompareWithPreviousSolutionColumns, 
            bool showRootMinMaxColumns, 
            bool rootMinMaxEditable)
        {
            this._controller = formulaDetailController;
            this._dryMatterId = dryMatterId;

            this._analysisGridSettingKey = analysisGridSettingKey;
            this._analysisViewFilterSettingKey = analysisViewFilterSettingKey;
            this._analysisTypeFilterSettingKey = analysisTypeFilterSettingKey;
            this._analysisNstKey = analysisNstKey;
            this._analysisGridTemplateSettings = analysisGridTemplateSettings;
            this._showSwingConstraintsColumns = showSwingConstraintsColumns;
            this._showSwingActiveColumn = showSwingActiveColumn;
            this._calculateWithSwingConstraints = calculateWithSwingConstraints;

            this._showCompareAnalysisWithProductionColumns = showCompareAnalysisWithProductionColumns;
            this._showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
            this._showRootMinMaxColumns = showRootMinMaxColumns;
            this._rootMinMaxEditable = rootMinMaxEditable;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

        #region View Models

        public bool Initialized { get; private set; }

        public FormulaData Formula { get; private set; }

        public NorrorelMenuItemCollection AnalysisButtons { get; private set; }

        /// <summary>
        /// The rows of the current formula, supplied by InitializeAnalysis. The grid reads them
        /// through DynamicItems.
        /// </summary>
        public RecipeMultiblendFormulaDetailAnalysisRowCollection Analysis { get; private set; }

        public NorrorelGridContext<RecipeMultiblendFormulaDetailAnalysisRow> AnalysisContext { get; private set; }

        /// <summary>
        /// Orders rows by SequenceId following NutrientSequence. It is rebuilt each time a table is
        /// applied.
        /// </summary>
        public NorrorelSequencer<RecipeMultiblendFormulaDetailAnalysisRow, int> AnalysisContextSequencer { get; private set; }

        /// <summary>
        /// Contains all nutrient ids based on the selected nst, to keep the same sequence within the analysis grid, 
        /// While dynamically adding or changing the analysis. 
        /// </summary>
        public List<int> NutrientSequence { get; private set; }

        /// <summary>
        /// SequenceId of the selected row, kept across refreshes so that the same nutrient can be
        /// selected again in a new row collection. Zero means nothing has been chosen yet.
        /// </summary>
        public int SelectedNutrientSequenceId { get; private set; }

        /// <summary>
        /// Contains all available nst's to select from in the <see cref="NutrientSelectionTable"/>.
        /// </summary>
        public NutrientSelectionTableSelectionValueCollection PossibleNutrientSelectionTables { get; private set; }

        /// <summary>
        /// Represents the current chosen nst to display the <see cref="Analysis"/> in specific nutrient requirements order.
        /// </summary>
        public ListNutrientSelectionTable NutrientSelectionTable { get; set; }

        /// <summary>
        /// When true, user cannot remove the <see cref="NutrientSelectionTable"/>.
        /// </summary>
        public bool MandatoryNST { set; get; }

        /// <summary>
        /// Emulation formcontext for displaying a combobox for the nutrient sequence (nst) in stand alone form.
        /// </summary>
        public INorrorelFormContext NutrientSelectionTableFormContext { get; private set; }

        #endregion

        #region Filters

        public NorrorelTranslateToken AnalysisFilterToolTip { get; private set; }

        /// <summary>
        /// Name of the chosen BestmixRecipeViewAnalysis, which falls back to All when nothing is
        /// stored.
        /// </summary>
        public string FilterViewName { get; set; }

        /// <summary>
        /// Raw JSON list of value-type names as read from user settings. ChangeRecipe parses it,
        /// and a null or blank value means all types.
        /// </summary>
        public string FilterTypesName { get; set; }

        /// <summary>
        /// This token and FilterViewNameToken are the keys of the two groups in the dropdown's
        /// SelectedFilterValues. CreateAnalysisFilterContext sets both.
        /// </summary>
        public NorrorelEnum FilterNutrientValueTypeToken { get; private set; }

        public NorrorelEnum FilterViewNameToken { get; private set; }

        public NorrorelFilterDropdownContext FormulaAnalysisFilterDropdownContext { get; private set; }

        /// <summary>
        /// Value types offered for the current formula, computed in ChangeRecipe.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> AllNutrientValueTypes { get; private set; }

        /// <summary>
        /// Value types the grid is filtered to. When no names are stored it refers to the same list
        /// object as AllNutrientValueTypes.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> FilterNutrientValueTypes { get; private set; }

        #endregion

        #region View Actions

        /// <summary>
        /// Reads the stored view and type filters before anything else, because ChangeRecipe later
        /// parses FilterTypesName. The grid context is created here once, and the later methods
        /// assume it exists.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            var viewsToken = this._analysisViewFilterSettingKey.Name;
            var selectedViewsJson = this.UserSettingsService.Data.GetValueForKey(viewsToken);
            // An absent setting yields the All view.
            this.FilterViewName = selectedViewsJson ?? BestmixRecipeViewAnalysis.All.Name;

            var analysisFilterToken = this._analysisTypeFilterSettingKey.Name;
            var selectedTypesJson = this.UserSettingsService.Data.GetValueForKey(analysisFilterToken);
            // May be null. ChangeRecipe then uses every value type.
            this.FilterTypesName = selectedTypesJson;

            // These possible tables are needed later by BuildAnalysisFormContexts to set and offer
            // the selected table.
            this.PossibleNutrientSelectionTables = this._controller.GetPossibleNutrientSelectionTables();
            this.MandatoryNST = this._controller.GetTemplateMandatoryNST();
            this.AnalysisContext = BuildAnalysisGridContext();
        }

        /// <summary>
        /// On each activation after initialization, re-reads whatever view name is stored under the
        /// key, reapplies the grid filter and rebuilds the table combobox and filter button. It
        /// then performs a table application that was deferred while the screen was inactive.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (Initialized)
            {
                var viewsToken = this._analysisViewFilterSettingKey.Name;
                var selectedViewsJson = this.UserSettingsService.Data.GetValueForKey(viewsToken);
                this.FilterViewName = selectedViewsJson ?? BestmixRecipeViewAnalysis.All.Name;

                ApplyAnalysisFilters();
                await BuildAnalysisFormContexts();
            }

            if (this._applyNutrientSelectionTableOnActivate)
            {
                await ApplyNutrientSelectionTable();
                // Reset only after the await, so the deferred application runs once.
                this._applyNutrientSelectionTableOnActivate = false;
            }

        }

        #endregion

        /// <summary>
        /// Passes focus to the controller, so the controller knows which grid is active.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            this._controller.SetAnalysisGridFocus(gridContext);
        }

        /// <summary>
        /// Empties the rows only when initialized, because Analysis is unset before the first
        /// InitializeAnalysis. Initialized is then false, so OnActivated and ClearPreviousSolution
        /// skip their work until rows are supplied again.
        /// </summary>
        public void Clear()
        {
            if (Initialized)
            {
                this.Analysis.Clear();
            }

            Initialized = false;
        }

        /// <summary>
        /// Replaces the formula only when it is a different object, stores the new rows and then
        /// decides whether to rebuild the nutrient order. For example, if the previous and new
        /// formulas both have animal type 3 and a table was already loaded, only the selection is
        /// restored. On the first call Formula is null, so the comparison sees a change and the
        /// table is applied.
        /// </summary>
        public async Task InitializeAnalysis(FormulaData formula, RecipeMultiblendFormulaDetailAnalysisRowCollection analysis)
        {
            // Computed before ChangeRecipe replaces Formula, so it compares the old animal type
            // with the new one.
            var productChanged = this.Formula?.AnimalTypeId != formula?.AnimalTypeId;

            // Start with the formula, because this can influence e.g. which nutrients are listed
            if (this.Formula != formula)
            {
                await ChangeRecipe(formula);
            }

            // Must be set before ApplyNutrientSelectionTable, which reads the rows to find
            // constrained nutrients and the selected row.
            this.Analysis = analysis;

            Initialized = true;

            // The nutrient order depends on the animal type, so a new animal type forces it to be
            // rebuilt. Both operands are evaluated because the operator is the non-short-circuit
            // |.
            if (!this._nutrientSelectionTableLoaded | productChanged)
            {
                await ApplyNutrientSelectionTable();
                this._nutrientSelectionTableLoaded = true;
            }
            else
            {
                // Keeps the existing order and only maps the remembered SequenceId to a row of the
                // new collection.
                EnsureSelectedItem();
            }
        }

        /// <summary>
        /// Derives the value types for the new formula: types that are not absolute for percentual
        /// formulas, otherwise all non-concentrate types. OnRef is dropped when the reference
        /// nutrient is invalid, and OnVolume is dropped when there is no density. Both lists must
        /// be ready before BuildAnalysisFormContexts, because the filter menu is built from them.
        /// ApplyAnalysisFilters runs last.
        /// </summary>
        private async Task ChangeRecipe(FormulaData formula)
        {
            this.Formula = formula;

            this.AllNutrientValueTypes = formula.IsPercentual
                ? FormulaNutrientConstraintHelper.GetNonAbsolute(formula.LiquidRecipe)
                : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe);
            if (this.Formula.HasInvalidReferenceNutrientAndValue)
            {
                AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }
            if (!this.Formula.Density.HasValue)
            {
                AllNutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            // Maps each stored name through GetByName. A stored name is used as it is, even if
            // that type was removed from AllNutrientValueTypes above.
            FilterNutrientValueTypes = string.IsNullOrWhiteSpace(FilterTypesName) ? AllNutrientValueTypes : FilterTypesName.FromJson<List<string>>().Select(BestmixFormulaNutrientValueType.GetByName).ToList();

            await BuildAnalysisFormContexts();
            ApplyAnalysisFilters();
        }

        /// <summary>
        /// Only updates the flag. Swing limits appear or disappear the next time cells are
        /// decorated.
        /// </summary>
        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
        {
            _calculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
        }

        /// <summary>
        /// Lets the helper set NutrientSelectionTable from the possible tables and the table
        /// setting key. It then builds the combobox context, whose change callback is
        /// NotifyChangedNutrientSelectionTable, and finally a menu with a single filter button over
        /// a new dropdown context.
        /// </summary>
        private async Task BuildAnalysisFormContexts()
        {
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, this.PossibleNutrientSelectionTables, this._analysisNstKey);
            this.NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(
                this, 
                this.PossibleNutrientSelectionTables, 
                this.NotifyChangedNutrientSelectionTable);
            NorrorelMenuItemCollection analysisButtons = new NorrorelMenuItemCollection();

            this.FormulaAnalysisFilterDropdownContext = CreateAnalysisFilterContext();
            var nutrientValueTypeButton = new NorrorelMenuFilterButton(this.FormulaAnalysisFilterDropdownContext);
            // The edit handlers make the same call after they change SelectedFilterValues. Here it
            // runs once for the freshly seeded context.
            nutrientValueTypeButton.Filtercontext.FilterEdited();
            analysisButtons.Add(nutrientValueTypeButton); // The filter for onvalue and onconcentrate

            // Replaced as a whole, which the edit handlers rely on when they take the first filter
            // button.
            this.AnalysisButtons = analysisButtons;
        }

        /// <summary>
        /// Ids are compared, so choosing the same table again, or null after null, does nothing.
        /// NutrientSelectionTable is not assigned here but in
        /// OnAfterNutrientSelectionTableSelected.
        /// </summary>
        private async Task NotifyChangedNutrientSelectionTable(ListNutrientSelectionTable newValue)
        {
            var oldValue = this.NutrientSelectionTable;

            if (oldValue?.Id != newValue?.Id)
            {
                await this._controller.OnNutrientSelectionTableSelected(oldValue, newValue);
            }
        }

        /// <summary>
        /// Clears any sorting the user applied, so the sequencer's order is what shows. The order
        /// is rebuilt only when rows are present.
        /// </summary>
        private async Task ApplyNutrientSelectionTable()
        {
            this.AnalysisContext.ClearUserSorting?.Invoke();

            if (Initialized && Analysis.Any())
            {
                // The animal type is read from the formula model, because the sequence of a table
                // is per animal type.
                await ApplyNutrientSelectionSequence(this.Formula.Model.ListFormula.AnimalTypeId);
            }
        }

        /// <summary>
        /// Builds NutrientSequence and then the sequencer and the selection from it. Without a
        /// table, the helper supplies all sequenced nutrient ids. With a table, the full table is
        /// fetched through the API and asked for the sequence of this animal type, given the ids of
        /// the constrained nutrients.
        /// </summary>
        private async Task ApplyNutrientSelectionSequence(int animalTypeId)
        {
            // Collected first, so the constrained nutrients can be passed into the sequence the
            // table builds.
            var nutrientWithConstraintsSequence = GetNutrientsWithConstraintsSequence(this.Analysis);

            if (NutrientSelectionTable == null)
            {
                this.NutrientSequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(false);
            }
            else
            {
                var nutrientSelectionTable = await this.ApiClient.Get<NutrientSelectionTable>(this.NutrientSelectionTable.Id, false);
                this.NutrientSequence = nutrientSelectionTable.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(animalTypeId, nutrientWithConstraintsSequence);
            }

            // A new sequencer for each application. The grid reads it through the DynamicSequencer
            // lambda.
            AnalysisContextSequencer = new NorrorelSequencer<RecipeMultiblendFormulaDetailAnalysisRow, int>(x => x.SequenceId, this.NutrientSequence);

            // Example with the sequence 12, 7, 30: an id of 0 becomes 12, and 7 stays selected. An
            // id of 44 that is no longer in the sequence falls back to 12. An empty sequence gives
            // 0, so EnsureSelectedItem then selects nothing.
            if (this.SelectedNutrientSequenceId == 0)
            {
                // Displaying for the first time
                this.SelectedNutrientSequenceId = this.NutrientSequence.FirstOrDefault();
            }
            else if (!NutrientSequence.Contains(this.SelectedNutrientSequenceId))
            {
                // The formula has changed, with another set of nutrientids
                this.SelectedNutrientSequenceId = this.NutrientSequence.FirstOrDefault();
            }

            EnsureSelectedItem();
        }

        /// <summary>
        /// Finds the row with the remembered SequenceId in the current Analysis, which may be a new
        /// collection. If no row matches, the grid selection becomes null. An id of 0 leaves the
        /// grid selection untouched.
        /// </summary>
        private void EnsureSelectedItem()
        {
            if (this.SelectedNutrientSequenceId != 0)
            {
                this.AnalysisContext.SelectedItem = this.Analysis.FirstOrDefault(x => x.SequenceId == this.SelectedNutrientSequenceId);
            }
        }

        /// <summary>
        /// Returns the SequenceIds of the rows that carry a constraint, in row order.
        /// </summary>
        private static List<int> GetNutrientsWithConstraintsSequence(RecipeMultiblendFormulaDetailAnalysisRowCollection analysis)
        {
            return analysis.Where(x => x.HasConstraint).Select(x => x.SequenceId).ToList();
        }

        /// <summary>
        /// Builds the dropdown with two groups: the view choice, from all BestmixRecipeViewAnalysis
        /// values, and the value types, from AllNutrientValueTypes. All and every value type are
        /// registered as default values. The current choices are then seeded into
        /// SelectedFilterValues. As a side effect, it sets the two token properties that the edit
        /// handlers use as keys.
        /// </summary>
        private NorrorelFilterDropdownContext CreateAnalysisFilterContext()
        {
            NorrorelFilterDropdownContext context = new NorrorelFilterDropdownContext();

            // The current view comes from FilterViewName through GetByName. Edits go to
            // OnNutrientViewFilterEdited.
            context.AddEnumFilterCheckFieldsOr(BestmixRecipeViewAnalysis.GetAll(), 
                BestmixRecipeViewAnalysis.GetByName(this.FilterViewName),  
                BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), 
                this.OnNutrientViewFilterEdited);

            // The checked types come from FilterNutrientValueTypes. Edits go to
            // OnNutrientTypeFilterFieldsEdited, which receives all checked fields at once.
            context.AddEnumFilterCheckFieldsAnd(
                AllNutrientValueTypes, 
                new HashSet<BestmixFormulaNutrientValueType>(FilterNutrientValueTypes), 
                BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);

            context.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
            context.DefaultFilterValues.AddRange(AllNutrientValueTypes);

            // Built the same way as the group labels above, so that SelectedFilterValues is
            // indexed by matching tokens here and in the edit handlers.
            this.FilterViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
            this.FilterNutrientValueTypeToken = BestmixToken.UiLabel_AnalysisFilter;
            context.SelectedFilterValues.Add(this.FilterViewNameToken, new HashSet<string>());
            context.SelectedFilterValues.Add(this.FilterNutrientValueTypeToken, new HashSet<string>());
            context.SelectedFilterValues[this.FilterViewNameToken].Add(this.FilterViewName);
            context.SelectedFilterValues[this.FilterNutrientValueTypeToken].AddRange(this.FilterNutrientValueTypes.Select(x => x.Name));

            return context;
        }

        /// <summary>
        /// Takes the chosen view name, stores it in user settings and mirrors it as the only value
        /// in its dropdown group. It then refreshes the button and rebuilds the grid filter. All of
        /// this happens synchronously, so a completed task is returned.
        /// </summary>
        private Task OnNutrientViewFilterEdited(Norrorel.Framework.Frontend.Classes.FilterDropdown.FilterArgs arg)
        {
            this.FilterViewName = arg.FilterFieldName;

            this.UserSettingsService.Data.SetValueForKey(this._analysisViewFilterSettingKey.Name, this.FilterViewName, false);

            this.FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
            this.FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);

            // BuildAnalysisFormContexts adds exactly one filter button, so First finds it.
            this.AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyAnalysisFilters();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns the checked fields into value types, where no checked fields gives an empty list.
        /// It saves their names as JSON, mirrors them into the dropdown group, refreshes the button
        /// and reapplies the filter.
        /// </summary>
        private Task OnNutrientTypeFilterFieldsEdited(IList<Norrorel.Framework.Frontend.Classes.FilterDropdown.FilterArgs> arg)
        {
            this.FilterNutrientValueTypes = arg.Any() ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList() : new List<BestmixFormulaNutrientValueType>();

            this.UserSettingsService.Data.SetValueForKey(this._analysisTypeFilterSettingKey.Name, this.FilterNutrientValueTypes == null ? "" : this.FilterNutrientValueTypes.Select(x => x.Name).ToJson(), false);

            this.FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].Clear();
            this.FormulaAnalysisFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].AddRange(FilterNutrientValueTypes.Select(x => x.Name));

            this.AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyAnalysisFilters();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The fixed filter is the view filter ANDed with the value-type filter. Example: with the
        /// WithValues view and only OnVolume checked, a row passes if (HasValue or HasConstraint or
        /// it is dry matter) and (its type name is OnVolume or it is dry matter). With the All
        /// view, the view part has no fields.
        /// </summary>
        private void ApplyAnalysisFilters()
        {
            var nutrientViewFilter = new NorrorelFilter<RecipeMultiblendFormulaDetailAnalysisRow>();
            if (FilterViewName == BestmixRecipeViewAnalysis.WithValues.Name)
            {
                nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.Equals, true);
                nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equals, true);
            }
            else if (FilterViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
            {
                nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equals, true);
            }

            // Added only when the view part has fields. A view filter holding just this field
            // would match the dry matter row alone.
            if (nutrientViewFilter.FilterFields.Any())
            {
                nutrientViewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equals, this._dryMatterId);
            }

            NorrorelFilter<RecipeMultiblendFormulaDetailAnalysisRow> propertyFilter = new NorrorelFilter<RecipeMultiblendFormulaDetailAnalysisRow>();
            // With no types checked, the loop adds nothing and the type part holds only the dry
            // matter field.
            if (!this.FilterNutrientValueTypes.IsNullOrEmpty())
            {
                foreach (var t in FilterNutrientValueTypes)
                {
                    propertyFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName, NorrorelFilterOperator.Equals, t.Name);
                }
            }

            propertyFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equals, this._dryMatterId);

            var result = new NorrorelFilter<RecipeMultiblendFormulaDetailAnalysisRow>(NorrorelBooleanOperator.And, nutrientViewFilter, propertyFilter);
            // Replaces any earlier fixed filter on the grid.
            this.AnalysisContext.FixedFilter = result;
        }

        /// <summary>
        /// Stores the table chosen through the controller. The order is rebuilt at once while the
        /// screen is active. Otherwise the work is deferred to OnActivated, since IsActive is the
        /// screen's activation state.
        /// </summary>
        public async Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;

            if (this.IsActive)
            {
                await ApplyNutrientSelectionTable();
            }
            else
            {
                this._applyNutrientSelectionTableOnActivate = true;
            }
        }

        /// <summary>
        /// Defines the columns in display order: info labels, the calculated values, optional
        /// production and previous-solution comparisons, then Use, Min, Max, Target and the limits.
        /// Those constraint columns are editable unless the row IsFixed, and their edits go to
        /// SetNutrientConstraintValue. Optional swing and root columns follow, then cost. Rows,
        /// sequencer and selection are wired through lambdas and callbacks.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendFormulaDetailAnalysisRow> BuildAnalysisGridContext()
        {
            NorrorelGridContext<RecipeMultiblendFormulaDetailAnalysisRow> context = new NorrorelGridContext<RecipeMultiblendFormulaDetailAnalysisRow>
            {
                ShowAutoFilterRow = false
            };


            // The same array is given to each WithDecorator call that uses
            // AnalysisRestrictionsDecorator.
            var onVisualPropertyChangedSupplyPropertyFields = new Expression<Func<RecipeMultiblendFormulaDetailAnalysisRow, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualRootMinimum,
                x => x.VisualRootMaximum,
                x => x.VisualTarget,
                x => x.DisplayValueOnType,
                x => x.CalculatedDisplayValueOnType,
                x => x.MinimumFromEquation,
                x => x.MaximumFromEquation,
                x => x.LowerLimitFromEquation,
                x => x.UpperLimitFromEquation,
                x => x.TargetFromEquation,
                x => x.SupplyFromEquation
            };


            // Info
            context.AddFieldLabel(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
            context.AddFieldLabel(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
            context.AddFieldLabel(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
            // Two read-only value columns, DisplayValueOnType.Value and
            // CalculatedDisplayValueOnType. The decimals are taken from each row.
            context.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType.Value, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.DisplayValueOnType)), onVisualPropertyChangedSupplyPropertyFields);
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Value, x => x.CalculatedDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.CalculatedDisplayValueOnType)), onVisualPropertyChangedSupplyPropertyFields);

            // CompareWithProduction
            if (this._showCompareAnalysisWithProductionColumns)
            {
                // Production and historical production values show an equation icon, according to
                // the matching supply flag.
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.ProductValue, x => x.CompareWithProductionDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => IconDecoratingProductSupplyValue(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.ProductSupplyFromEquation)));
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.ProductDiffPerc, x => x.CompareWithProductionValueOnTypeDiffPerc, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.ProductDiffAbs, x => x.CompareWithProductionValueOnTypeDiffAbs, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.HistoricalProductValue, x => x.CompareWithHistoricalProductionDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => IconDecoratingProductSupplyValue(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.HistoricalProductSupplyFromEquation))).WithFieldKey(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.HistoricalProductValue);
            }

            // Previous solution
            if (this._showCompareWithPreviousSolutionColumns)
            {
                // Reuses the Value label with a header image. Its own field key keeps it apart
                // from the main Value column.
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Value, x => x.PreviousSolutionDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.PreviousSolutionValue);
                context.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Value), x => x.PreviousSolutionValueOnTypeDiff, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithHeaderImage(BestmixImage.PreviousSolution).WithFieldKey(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.PreviousSolutionDiffValue);
            }

            // Use
            context.AddFieldCheckBox(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Use, x => x.Use, true, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.Use), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed);

            // Min
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Min, x => x.VisualMinimum, true, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualMinimum)), onVisualPropertyChangedSupplyPropertyFields);

            // Max
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Max, x => x.VisualMaximum, true, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualMaximum)), onVisualPropertyChangedSupplyPropertyFields);

            // Target
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.Target, x => x.VisualTarget, true, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualTarget), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualTarget)), onVisualPropertyChangedSupplyPropertyFields);

            // LowerLimit
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.LowerLimit, x => x.VisualLowerLimit, true, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualLowerLimit), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualLowerLimit)), onVisualPropertyChangedSupplyPropertyFields);

            // UpperLimit
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.UpperLimit, x => x.VisualUpperLimit, true, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualUpperLimit), arg))
                .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualUpperLimit)), onVisualPropertyChangedSupplyPropertyFields);

            // Swing / Constraints SwingActive 
            if (this._showSwingActiveColumn)
            {
                // Editable checkbox whose read-only state comes from each row's
                // IsSwingActiveReadonly. Its edits go to SetNutrientSwingActiveValue.
                context.AddFieldCheckBox(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.SwingActive, x => x.SwingActive, true, this.SetNutrientSwingActiveValue)
                    .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsSwingActiveReadonly);
            }

            // Swing / Constraints Min / Max
            if (this._showSwingConstraintsColumns)
            {
                // Swing minimum and maximum are display only, but they are decorated like the
                // constraint columns.
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.SwingMin, x => x.VisualSwingMinimum, false, x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualSwingMinimum)), onVisualPropertyChangedSupplyPropertyFields);
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.SwingMax, x => x.VisualSwingMaximum, false, x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualSwingMaximum)), onVisualPropertyChangedSupplyPropertyFields);
            }

            // RootMin
            if (this._showRootMinMaxColumns)
            {
                // Editability depends on _rootMinMaxEditable, and fixed rows stay read-only even
                // when that flag is set.
                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.RootMin, x => x.VisualRootMinimum, this._rootMinMaxEditable, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualRootMinimum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                    .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualRootMinimum)), onVisualPropertyChangedSupplyPropertyFields);

                context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.RootMax, x => x.VisualRootMaximum, this._rootMinMaxEditable, x => x.NumberOfDecimals, arg => this.SetNutrientConstraintValue(nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualRootMaximum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendFormulaDetailAnalysisRow>(row => row.IsFixed)
                    .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendFormulaDetailAnalysisRow.VisualRootMaximum)), onVisualPropertyChangedSupplyPropertyFields);
            }

            // Cost
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.CostPerUnit, x => x.VisualCostUnit, false, 5);
            // Per-unit costs use a fixed 5 decimals, while the from and till columns use the row's
            // decimals.
            context.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.StdCostPerUnit, x => x.VisualStdCostPerUnit, false, 5);
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.From, x => x.VisualCostFrom, false, x => x.NumberOfDecimals);
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Till, x => x.VisualCostTill, false, x => x.NumberOfDecimals);

            // Context
            context.DynamicItems = () => this.Analysis;
            // Remembers the selected row's SequenceId so it survives rebuilds.
            context.SelectedItemChanged = this.SelectedNutrientChanged;
            // A lambda, so the sequencer that ApplyNutrientSelectionSequence assigns later is
            // picked up.
            context.DynamicSequencer = () => this.AnalysisContextSequencer;
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;


            // The user's stored layout is attached first, and the template settings are applied on
            // top of it.
            context.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._analysisGridSettingKey);
            context.ShowAutoFilterRow = true;

            context.ApplyTemplateSettings(this._analysisGridTemplateSettings);

            return context;
        }

        /// <summary>
        /// A null row leaves the remembered id as it is, so the next EnsureSelectedItem can restore
        /// the same nutrient.
        /// </summary>
        private Task SelectedNutrientChanged(RecipeMultiblendFormulaDetailAnalysisRow row)
        {
            if (row != null)
            {
                this.SelectedNutrientSequenceId = row.SequenceId;
            }

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Builds the restriction arguments for one cell from its row. The swing limits are passed
        /// only when the formula uses swing constraints, the calculation flag is on and the row is
        /// swing active. For example, if SwingUseConstraints is true but
        /// _calculateWithSwingConstraints is false, both swing limits are null. The
        /// supply-from-equation flag counts only when manual analysis is not allowed. The solver
        /// optimization type is requested from the controller on each call.
        /// </summary>
        private NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (RecipeMultiblendFormulaDetailAnalysisRow)x.CurrentRow;
            var hasRestrictions = this.Formula.SwingUseConstraints && this._calculateWithSwingConstraints && row.SwingActive; 
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
                fieldName,
                row.VisualMinimum,
                row.VisualMaximum,
                row.VisualLowerLimit,
                row.VisualUpperLimit,
                row.CalculatedDisplayValueOnType,
                row,
                row.MinimumFromEquation,
                row.MaximumFromEquation,
                row.LowerLimitFromEquation,
                row.UpperLimitFromEquation,
                row.TargetFromEquation,
                row.SupplyFromEquation && !row.AllowManualAnalysis,
                row.CalculatedDisplayValueOnType,
                true,
                null,
                hasRestrictions ? row.VisualSwingMinimum : null,
                hasRestrictions ? row.VisualSwingMaximum : null,
                row.CalculatedDisplayValueOnType,
                false,
                null,
                false,
                null,
                false,
                true,
                null,
                null,
                row.VisualRootMinimum,
                row.VisualRootMaximum,
                this._controller.GetSolverModelOptimizationType()));
        }

        /// <summary>
        /// Picks the supply flag named by supplyFieldName and adds the equation icon when that flag
        /// is set and manual product analysis is not allowed. Any other field name throws
        /// NotImplementedException.
        /// </summary>
        private static NorrorelGridCellDecoration IconDecoratingProductSupplyValue(RowCellValue x, string supplyFieldName)
        {
            var row = (RecipeMultiblendFormulaDetailAnalysisRow)x.CurrentRow;

            var supply = supplyFieldName switch
            {
                nameof(RecipeMultiblendFormulaDetailAnalysisRow.ProductSupplyFromEquation) => row.ProductSupplyFromEquation,
                nameof(RecipeMultiblendFormulaDetailAnalysisRow.HistoricalProductSupplyFromEquation) => row.HistoricalProductSupplyFromEquation,
                _ => throw new System.NotImplementedException($"{nameof(supplyFieldName)} {supplyFieldName}"),
            };

            var result = new NorrorelGridCellDecoration();
            if (supply && !row.ProductAllowManualAnalysis)
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            return result;
        }

        /// <summary>
        /// Packages the edited field name, nutrient, value type and new cell value with the
        /// formula's id and awaits the controller. Conditional formatting stays disabled until the
        /// await completes. A row of another type is ignored.
        /// </summary>
        private async Task SetNutrientConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(this.AnalysisContext))
            {
                if (arg.CurrentRow is RecipeMultiblendFormulaDetailAnalysisRow rowAnalysis)
                {
                    var arguments = new FormulaDataSetNutrientValueArg(mainFormulaTypedId: this.Formula.Model.TypedId,  nutrientId: rowAnalysis.NutrientId, fieldName: fieldName, constraintTypeName: rowAnalysis.NutrientValueTypeName, newValue: arg.CellValue);
                    await this._controller.OnNutrientConstraintValueEdited(arguments);
                }
            }
        }

        /// <summary>
        /// The same pattern for the swing-active checkbox, without a field name or value type.
        /// </summary>
        private async Task SetNutrientSwingActiveValue(RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(this.AnalysisContext))
            {
                if (arg.CurrentRow is RecipeMultiblendFormulaDetailAnalysisRow rowAnalysis)
                {
                    var arguments = new FormulaDataSetNutrientSwingActiveValueArg(mainFormulaTypedId: this.Formula.Model.TypedId, nutrientId: rowAnalysis.NutrientId, newValue: arg.CellValue);
                    await this._controller.OnNutrientSwingActiveValueEdited(arguments);
                }
            }
        }

        public void ClearSensitivity()
        {
            // no sensitivity options for multiblend, pass for interface requirements only
        }

        /// <summary>
        /// Resets only the previous-solution value of each row. It does nothing before the first
        /// InitializeAnalysis or after Clear.
        /// </summary>
        public void ClearPreviousSolution()
        {
            if (this.Initialized)
            {
                foreach (var analysisRow in this.Analysis)
                {
                    analysisRow.PreviousSolutionDisplayValueOnType = null;
                }
            }
        }


    }
}
