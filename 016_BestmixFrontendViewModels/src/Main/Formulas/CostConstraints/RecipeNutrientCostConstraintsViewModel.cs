/*
 * Backs the nutrient cost-constraint grid of an opened recipe, with one row per nutrient and
 * allowed constraint type, a filter dropdown and an optional nutrient-selection-table ordering.
 * OnAfterEntityOpen stores the recipe and runs the build chain: type selection and view from user
 * settings, grid filter, filter buttons, selection table, rows, then sequencer. OnActivated
 * repeats that chain whenever a recipe is set. The grid context is created once in the constructor
 * and reads rows, filter and sequencer through delegates, so later rebuilds only replace those
 * properties. Filter and table choices are saved to per-template user settings, and cell edits go
 * to a shared function on the recipe, after which the controller is notified.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.SharedFunctions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints
{
    public class RecipeNutrientCostConstraintsViewModel : ViewModelBase, IHasNutrientSelectionTable
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Nutrients;
        /// <summary>
        /// Built in OnAfterEntityOpen from the controller's allowed tables, with
        /// SelectNutrientSelectionTable as its selection callback.
        /// </summary>
        public INorrorelFormContext NutrientSelectionTableFormContext { get => NotifyChanged(); set => NotifyChanged(value); }
        public NorrorelMenuItemCollection FilterButtons { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// Rebuilt by each BuildFilterButtons call, and the edit handlers below read and update its
        /// SelectedFilterValues sets.
        /// </summary>
        private NorrorelFilterDropdownContext NutrientFilterDropdownContext { get => NotifyChanged(); set => NotifyChanged(value); }
        public NorrorelGridContext<NutrientCostConstraintRow> NutrientCostConstraintsGridContext { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// Null while no nutrient selection table is chosen; otherwise orders rows by SequenceId in
        /// the table's sequence for the recipe's animal type.
        /// </summary>
        public NorrorelSequencer<NutrientCostConstraintRow, int> GridContextSequencer { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// An And of the view filter and the constraint-type filter, rebuilt by SetGridFilter on
        /// every view or type change.
        /// </summary>
        public NorrorelFilter<NutrientCostConstraintRow> GridFilter { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// Filled in place by BuildConstraintRows and served to the grid through its DynamicItems
        /// delegate.
        /// </summary>
        public List<NutrientCostConstraintRow> NutrientCostConstraintRows { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// Holds the Name of a BestmixRecipeViewAnalysis value; SetGridFilter compares it with
        /// WithConstraints.Name to decide whether to hide rows without constraints.
        /// </summary>
        public string NutrientViewName { get => NotifyChanged(); set => NotifyChanged<string>(value); }
        /// <summary>
        /// The constraint types currently ticked in the dropdown; SetGridFilter shows only rows
        /// whose ConstraintTypeName matches one of them.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> SelectedNutrientTypeValues { get => NotifyChanged(); private set => NotifyChanged(value); }
        /// <summary>
        /// Key of the view choice in the dropdown's SelectedFilterValues, set in BuildFilterButtons
        /// before the edit handlers use it.
        /// </summary>
        public NorrorelEnum NutrientViewToken { get => NotifyChanged(); private set => NotifyChanged(value); }
        public NorrorelEnum NutrientTypeToken { get => NotifyChanged(); private set => NotifyChanged(value); }
        /// <summary>
        /// The starting type selection, from saved settings or recipe-mode defaults;
        /// BuildFilterButtons passes it as the checked set of the type filter.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> UserSelectedAnalysisBaseValues { get => NotifyChanged(); set => NotifyChanged(value); }
        public ListNutrientSelectionTable NutrientSelectionTable { get => NotifyChanged(); set => NotifyChanged(value); }
        /// <summary>
        /// Read once from the controller's template in OnInitialized.
        /// </summary>
        public bool MandatoryNST { get => NotifyChanged(); set => NotifyChanged(value); }

        private readonly IFormulaCompositionController _controller;
        /// <summary>
        /// Null until OnAfterEntityOpen runs, and every build step dereferences it, which is why
        /// OnActivated returns early while it is unset.
        /// </summary>
        private Recipe _recipe;
        /// <summary>
        /// Supplies the UnitSystemId for the placeholder analysis values created in
        /// BuildConstraintRows.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet;

        /// <summary>
        /// Sets defaults (view All, empty lists) and builds the grid context before any recipe is
        /// open; the grid's delegates read the properties later, so this early build is enough.
        /// </summary>
        public RecipeNutrientCostConstraintsViewModel(IFormulaCompositionController controller)
        {
            NutrientCostConstraintRows = new List<NutrientCostConstraintRow>();
            NutrientViewName = BestmixRecipeViewAnalysis.All.Name;
            SelectedNutrientTypeValues = new List<BestmixFormulaNutrientValueType>();
            _workingDataSet = new WorkingDataSet(ClientContext);
            _controller = controller;
            CreateConstraintsGridContext();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            MandatoryNST = _controller.GetTemplateMandatoryNST();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // Activation can come before an entity is opened, and every step below needs the
            // recipe.
            if (_recipe == null)
            {
                return;
            }
            // Order matters here: the type and view values must exist before SetGridFilter and
            // BuildFilterButtons read them, and BuildGridSequencer reads the
            // NutrientSelectionTable set just before.
            SetSelectedNutrientTypeValues();
            SetNutrientView();
            SetGridFilter();
            BuildFilterButtons();
            await SetNutrientSelectionTableFromUserSettings();
            await BuildConstraintRows();
            await BuildGridSequencer();
            NutrientFilterDropdownContext?.FilterEdited();  //To recalculate grid with analysisfilter after building constraints
        }

        public async Task OnAfterEntityOpen(Recipe recipe)
        {
            // Unlike OnActivated, this path also builds the table-selection form, so it runs once
            // per opened recipe.
            _recipe = recipe;
            SetSelectedNutrientTypeValues();
            SetNutrientView();
            SetGridFilter();
            BuildFilterButtons();
            await SetNutrientSelectionTableFromUserSettings();
            var validNSTs = _controller.GetPossibleNutrientSelectionTables();
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, validNSTs, SelectNutrientSelectionTable);
            await BuildConstraintRows();
            await BuildGridSequencer();
        }

        /// <summary>
        /// Handles a pick in the table-selection form: clears any user column sorting, saves the
        /// picked table's id (null when cleared) under the template key, then re-reads the table
        /// through the user-settings lookup and rebuilds rows and sequencer.
        /// </summary>
        private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;
            NutrientCostConstraintsGridContext?.ClearUserSorting?.Invoke();
            NorrorelUserSettingKey formulaNstKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            UserSettingsService.Data.SetValueForKey(formulaNstKey.Name, nutrientSelectionTable?.Id.ToString());
            // NutrientSelectionTable is replaced here by whatever the settings lookup returns for
            // the saved id, not kept as the argument assigned above.
            await SetNutrientSelectionTableFromUserSettings();
            await BuildConstraintRows();
            await BuildGridSequencer();
        }

        /// <summary>
        /// Loads the tables allowed by the controller and picks the one whose id is saved under the
        /// template's selection-table key; the helper decides what is returned when nothing
        /// matches.
        /// </summary>
        private async Task SetNutrientSelectionTableFromUserSettings()
        {
            NorrorelUserSettingKey formulaNstKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            var validNSTs = _controller.GetPossibleNutrientSelectionTables();
            var nsts = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, validNSTs);
            NutrientSelectionTable = NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(formulaNstKey, nsts);
        }

        private void SetNutrientView()
        {
            NorrorelUserSettingKey nutrientViewUserSettingkey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
            string savedValue = UserSettingsService.Data.GetValueForKey(nutrientViewUserSettingkey.Name);
            // With no saved view the current value stays, which after construction is All.
            if (savedValue != null)
            {
                NutrientViewName = savedValue;
            }
        }

        /// <summary>
        /// Fills the starting constraint-type selection: a saved JSON list of type names wins;
        /// without one, a default set is chosen from the recipe mode. Concentrate is checked first,
        /// so a concentrate recipe gets GetAll even when it also has an absolute composition or
        /// feeding rate.
        /// </summary>
        private void SetSelectedNutrientTypeValues()
        {
            NorrorelUserSettingKey typeFilterKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
            string jsTypeFilter = UserSettingsService.Data.GetValueForKey(typeFilterKey?.Name);
            if (string.IsNullOrWhiteSpace(jsTypeFilter))
            {
                if (_recipe.FormulateAsConcentrate)
                {
                   UserSelectedAnalysisBaseValues = FormulaNutrientConstraintHelper.GetAll(_recipe.LiquidRecipe);
                }
                else if (_recipe.HasAbsoluteComposition || _recipe.HasFeedingRate)
                {
                    UserSelectedAnalysisBaseValues = FormulaNutrientConstraintHelper.GetAllNonConcentrate(_recipe.LiquidRecipe);
                }
                else
                {
                    UserSelectedAnalysisBaseValues = FormulaNutrientConstraintHelper.GetNonAbsolute(_recipe.LiquidRecipe);
                }
            }
            else
            {
                // Each saved name is mapped back with GetByName in the saved order, and a saved
                // empty list gives an empty selection rather than the defaults.
                UserSelectedAnalysisBaseValues = jsTypeFilter.FromJson<List<string>>().Select(BestmixFormulaNutrientValueType.GetByName).ToList();
            }
            // Both properties now refer to one list object, so a later Remove on
            // SelectedNutrientTypeValues also changes UserSelectedAnalysisBaseValues.
            SelectedNutrientTypeValues = UserSelectedAnalysisBaseValues;
        }

        /// <summary>
        /// Builds the dropdown with two groups: a single-choice view group (All or WithConstraints)
        /// and a multi-choice group of the constraint types the recipe allows. It records the
        /// current choices in SelectedFilterValues and wraps the context in the one filter button.
        /// </summary>
        private void BuildFilterButtons()
        {
            NorrorelMenuItemCollection filterOptions = new NorrorelMenuItemCollection();
            var filterDropdownContext = new NorrorelFilterDropdownContext();
            filterDropdownContext.AddEnumFilterCheckFieldsOr(new[] {BestmixRecipeViewAnalysis.All, BestmixRecipeViewAnalysis.WithConstraints}, BestmixRecipeViewAnalysis.GetByName(NutrientViewName),  BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);

            // Offered types depend on two flags. Without absolute composition or feeding rate, a
            // concentrate recipe gets GetAllNonAbsolute and other recipes GetNonAbsolute. With
            // either flag, a concentrate recipe gets GetAll and other recipes
            // GetAllNonConcentrate. BuildConstraintRows repeats this table so rows and filter
            // options match.
            var nutrientConstraintsTypes = !_recipe.HasAbsoluteComposition && !_recipe.HasFeedingRate
                                                ? _recipe.FormulateAsConcentrate
                                                            ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(_recipe.LiquidRecipe)
                                                            : FormulaNutrientConstraintHelper.GetNonAbsolute(_recipe.LiquidRecipe)
                                                : _recipe.FormulateAsConcentrate
                                                            ? FormulaNutrientConstraintHelper.GetAll(_recipe.LiquidRecipe)
                                                            : FormulaNutrientConstraintHelper.GetAllNonConcentrate(_recipe.LiquidRecipe);
            // OnRef is dropped when the recipe's reference nutrient and value are invalid, and
            // OnVolume when no density is set. Each is dropped from both the offered and the
            // ticked types.
            if (_recipe.HasInvalidReferenceNutrientAndValue)
            {
                nutrientConstraintsTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
                SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnRef);
            }
            if (!_recipe.Density.HasValue)
            {
                nutrientConstraintsTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
                SelectedNutrientTypeValues.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }
            filterDropdownContext.AddEnumFilterCheckFieldsAnd(nutrientConstraintsTypes, new HashSet<BestmixFormulaNutrientValueType>(UserSelectedAnalysisBaseValues), BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);
            // The defaults are All plus every offered type, so a reset shows all rows with every
            // type ticked.
            filterDropdownContext.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
            filterDropdownContext.DefaultFilterValues.AddRange(nutrientConstraintsTypes);

            NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
            NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
            // SelectedFilterValues is keyed by the two group tokens, so the handlers below can
            // clear and refill one group without touching the other.
            filterDropdownContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
            filterDropdownContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
            filterDropdownContext.SelectedFilterValues[NutrientViewToken].Add((string)NutrientViewName.AsToken());
            filterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
            NutrientFilterDropdownContext = filterDropdownContext;

            NorrorelMenuFilterButton configFilterButton = new NorrorelMenuFilterButton(NutrientFilterDropdownContext);
            filterOptions.Add(configFilterButton);
            FilterButtons = filterOptions;
        }

        /// <summary>
        /// View group handler: the group holds a single value, so its set is cleared before the new
        /// name is added. The choice is saved under the analysis-view key, and then the grid filter
        /// is rebuilt.
        /// </summary>
        private Task OnNutrientViewFilterEdited(FilterArgs arg)
        {
            NutrientViewName = arg.FilterFieldName;
            NutrientFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
            NutrientFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
            NorrorelUserSettingKey nutrientViewUserSettingKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
            UserSettingsService.Data.SetValueForKey(nutrientViewUserSettingKey.Name, NutrientViewName);
            NutrientFilterDropdownContext.FilterEdited();
            SetGridFilter();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Type group handler: receives every ticked field at once and turns each field name back
        /// into a type with GetByName. An empty argument list gives an empty selection, and
        /// SetGridFilter then adds no type conditions.
        /// </summary>
        private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
        {
            List<BestmixFormulaNutrientValueType> nutrientConstraintTypes = arg.Any()
                                                                                ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
                                                                                : new List<BestmixFormulaNutrientValueType>();
            SelectedNutrientTypeValues = nutrientConstraintTypes;
            NutrientFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
            NutrientFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
            NorrorelUserSettingKey typeFilterKey = _controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
            // Saved as a JSON list of type names, which is the format
            // SetSelectedNutrientTypeValues reads back with FromJson.
            UserSettingsService.Data.SetValueForKey(typeFilterKey.Name, SelectedNutrientTypeValues == null
                                                                            ? ""
                                                                            : SelectedNutrientTypeValues.Select(x => x.Name).ToJson());

            NutrientFilterDropdownContext.FilterEdited();
            SetGridFilter();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the fixed grid filter as view filter And type filter. For WithConstraints, a row
        /// passes if any of the eight cost or analysis bounds is not null; for All, the view filter
        /// gets no fields.
        /// </summary>
        private void SetGridFilter()
        {
            NorrorelFilter<NutrientCostConstraintRow> viewFilter = new NorrorelFilter<NutrientCostConstraintRow>();
            if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
            {
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMinimum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualDeviationMaximum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximalCostMinimum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximalCostMaximum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.Minimum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.Maximum, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.LowerLimit, NorrorelFilterOperator.NotNull, true);
                viewFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisConstraint.UpperLimit, NorrorelFilterOperator.NotNull, true);
            }

            NorrorelFilter<NutrientCostConstraintRow> constraintTypeFilter = new NorrorelFilter<NutrientCostConstraintRow>();
            // Each selected type adds an Or equality on ConstraintTypeName. With OnRef and
            // OnVolume selected, for example, rows of either type pass, and rows of any other type
            // do not.
            if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
            {
                foreach (var nutrientConstraintType in SelectedNutrientTypeValues)
                {
                    constraintTypeFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.ConstraintTypeName, NorrorelFilterOperator.EqualTo, nutrientConstraintType.Name);
                }
            }

            var filter = new NorrorelFilter<NutrientCostConstraintRow>(NorrorelBooleanOperator.And, viewFilter, constraintTypeFilter);
            GridFilter = filter;
        }

        /// <summary>
        /// Rebuilds every row: nutrients from the API in ascending Id order, and for each one, one
        /// row per allowed constraint type in list order. For example, 40 nutrients and 3 allowed
        /// types give 120 rows.
        /// </summary>
        private async Task BuildConstraintRows()
        {
            NutrientCostConstraintRows.Clear();
            var rows = new List<NutrientCostConstraintRow>();

            // Same mode table and OnRef/OnVolume removals as in BuildFilterButtons, so rows exist
            // only for the types the filter offers.
            List<BestmixFormulaNutrientValueType> nutrientConstraintTypes = !_recipe.HasAbsoluteComposition && !_recipe.HasFeedingRate
                                                ? _recipe.FormulateAsConcentrate
                                                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(_recipe.LiquidRecipe)
                                                    : FormulaNutrientConstraintHelper.GetNonAbsolute(_recipe.LiquidRecipe)
                                                : _recipe.FormulateAsConcentrate
                                                    ? FormulaNutrientConstraintHelper.GetAll(_recipe.LiquidRecipe)
                                                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(_recipe.LiquidRecipe);
            if (_recipe.HasInvalidReferenceNutrientAndValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }
            if (!_recipe.Density.HasValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            var nutrients = await ApiClient.GetListObjects<ListNutrient>();
            foreach (var nutrient in nutrients.OrderBy(x => x.Id))
            {
                AnalysisValue analysisValue = _recipe.Analysis.GetByNutrientId(nutrient.Id);
                // A nutrient without an analysis value gets a placeholder in the working unit
                // system, so decimals and unit can still be worked out for its rows.
                analysisValue ??= new AnalysisValue
                {
                    NutrientId = nutrient.Id,
                    UnitSystemId = _workingDataSet.UnitSystemId
                };
                foreach (var nutrientConstraintType in nutrientConstraintTypes)
                {
                    // Both constraints are found by a domain key built from the nutrient id and
                    // the type name. The row takes the recipe's cost constraint and its analysis
                    // constraint for the same pair.
                    var nutrientCostConstraintDomainKey = new NutrientCostConstraint(nutrient.Id, nutrientConstraintType.Name).DomainKey;
                    var nutrientCostConstraint = _recipe.NutrientCostConstraintValues.GetByDomainKey(nutrientCostConstraintDomainKey);
                    var nutrientAnalysisConstraintDomainKey = new NutrientConstraint { NutrientId = nutrient.Id, ConstraintTypeName = nutrientConstraintType.Name }.DomainKey;
                    var nutrientConstraint = _recipe.NutrientConstraints.GetByDomainKey(nutrientAnalysisConstraintDomainKey);
                    
                    var row = new NutrientCostConstraintRow(nutrient,
                                                            AnalysisDisplayValueHelper.NumberOfDecimals(analysisValue, nutrientConstraintType),
                                                            AnalysisDisplayValueHelper.Unit(analysisValue, nutrientConstraintType).DescriptionOrNoDescription,
                                                            nutrientConstraintType.Name,
                                                            nutrientCostConstraint,
                                                            nutrientConstraint);
                    rows.Add(row);
                }
            }
            NutrientCostConstraintRows.AddRange(rows);
        }

        /// <summary>
        /// Without a selected table there is no sequencer. Otherwise the full table is loaded from
        /// the domain-object cache, and its nutrient sequence for the recipe's animal type, given
        /// the constrained sequence ids, becomes the order of SequenceId values.
        /// </summary>
        private async Task BuildGridSequencer()
        {
            if (NutrientSelectionTable == null)
            {
                GridContextSequencer = null;
            }
            else
            {
                var nst = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(NutrientSelectionTable.Id);
                var sequenceIds = GetNutrientsWithConstraintsSequence();
                List<int> nutrientSequenceIdWithSequence = nst.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(_recipe.AnimalTypeId, sequenceIds);
                GridContextSequencer = new NorrorelSequencer<NutrientCostConstraintRow, int>(x => x.SequenceId, nutrientSequenceIdWithSequence);
            }
        }

        /// <summary>
        /// Collects the sequence ids of pairs that carry a constraint: cost constraints that are
        /// not empty or default, and analysis constraints with any of the four bounds set. Union
        /// removes duplicates and keeps first-seen order, so cost ids [a, b] and analysis ids [b,
        /// c] give [a, b, c].
        /// </summary>
        private List<int> GetNutrientsWithConstraintsSequence()
        {
            return _recipe.NutrientCostConstraintValues.Where(nc => nc.IsNotEmptyOrDefault)
                                                       .Select(nc =>NutrientSequenceHelper.CalculateSequenceId(nc.NutrientId, nc.ConstraintType)).Union(_recipe.NutrientConstraints.Where(nc => nc.Minimum.HasValue
                                                                                                                                                                                                                   || nc.Maximum.HasValue
                                                                                                                                                                                                                   || nc.LowerLimit.HasValue
                                                                                                                                                                                                                   || nc.UpperLimit.HasValue)
                                                                                                                                                                        .Select(nc => NutrientSequenceHelper.CalculateSequenceId(nc.NutrientId, nc.ConstraintType)))
                                                       .ToList();
        }

        /// <summary>
        /// Defines the grid columns once. Code, descriptions, unit, type and the four analysis
        /// bounds are read-only (false). The deviation and maximal-cost columns and the Use
        /// checkbox are editable (true), and each passes its field name to CostConstraintsEdited.
        /// </summary>
        private void CreateConstraintsGridContext()
        {
            var nutrientCostConstraintsGridContext = new NorrorelGridContext<NutrientCostConstraintRow>();
            string jsPriceDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // A missing setting gives 2 price decimals, and a saved JSON number such as 3 gives 3.
            // The cost columns use this fixed count, while the other numeric columns take
            // NumberOfDecimals from each row.
            int priceDecimals = jsPriceDecimalsSetting == null ? 2 : jsPriceDecimalsSetting.FromJson<int>();
            nutrientCostConstraintsGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            nutrientCostConstraintsGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            nutrientCostConstraintsGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                                              .WithIsVisible(false);
            nutrientCostConstraintsGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            nutrientCostConstraintsGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintTypeDescription);
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.AnalysisConstraint.VisualMinimum, false, x => x.NumberOfDecimals);
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.AnalysisConstraint.VisualMaximum, false, x => x.NumberOfDecimals);
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.AnalysisConstraint.VisualLowerLimit, false, x => x.NumberOfDecimals);
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.AnalysisConstraint.VisualUpperLimit, false, x => x.NumberOfDecimals);
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_DeviationMinimum, x => x.VisualDeviationMinimum, true, x => x.NumberOfDecimals, x => CostConstraintsEdited(x, "DeviationMinimum"));
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_DeviationMaximum, x => x.VisualDeviationMaximum, true, x => x.NumberOfDecimals, x => CostConstraintsEdited(x, "DeviationMaximum"));
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_MaxCostForMin, x => x.VisualMaximalCostMinimum, true,priceDecimals, x => CostConstraintsEdited(x, "MaximalCostMinimum"));
            nutrientCostConstraintsGridContext.AddFieldNumeric(BestmixToken.Field_MaxCostForMax, x => x.VisualMaximalCostMaximum, true, priceDecimals, x => CostConstraintsEdited(x, "MaximalCostMaximum"));
            nutrientCostConstraintsGridContext.AddFieldCheckBox(GridFieldKeys.FormulaAnalysisGridFieldKey.Use, x => x.Use, true, x => CostConstraintsEdited(x, nameof(NutrientCostConstraintRow.Use)));
            nutrientCostConstraintsGridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_NutrientCostConstraintsGrid));
            // The grid calls these delegates instead of holding values, so rows, sequencer and
            // filter replaced by later rebuilds are picked up without creating a new context.
            nutrientCostConstraintsGridContext.DynamicItems = () => NutrientCostConstraintRows;
            nutrientCostConstraintsGridContext.DynamicSequencer = () => GridContextSequencer;
            nutrientCostConstraintsGridContext.DynamicFixedFilter = () => GridFilter;
            NutrientCostConstraintsGridContext = nutrientCostConstraintsGridContext;
        }

        /// <summary>
        /// Turns a grid edit into one argument for all edited rows. Each entry holds the row's type
        /// name, nutrient id, the value of the edited field and the Use flag; a Use edit sends null
        /// as the value. The string cases match the names passed by the column callbacks in
        /// CreateConstraintsGridContext.
        /// </summary>
        private async Task CostConstraintsEdited(List<RowCellValue> arg, string fieldName)
        {
            var argument = new FormulaSetNutrientCostConstraintArg
            {
                FieldName = fieldName
            };
            foreach (RowCellValue row in arg)
            {
                var item = (NutrientCostConstraintRow)row.CurrentRow;
                switch (fieldName)
                {
                    case "DeviationMinimum":
                        argument.NutrientCostConstraintValues.Add(new FormulaSetNutrientCostConstraintArg.NutrientCostConstraintValue(item.ConstraintTypeName, item.Nutrient.Id, item.VisualDeviationMinimum, item.Use));
                        break;
                    case "DeviationMaximum":
                        argument.NutrientCostConstraintValues.Add(new FormulaSetNutrientCostConstraintArg.NutrientCostConstraintValue(item.ConstraintTypeName, item.Nutrient.Id, item.VisualDeviationMaximum, item.Use));
                        break;
                    case "MaximalCostMinimum":
                        argument.NutrientCostConstraintValues.Add(new FormulaSetNutrientCostConstraintArg.NutrientCostConstraintValue(item.ConstraintTypeName, item.Nutrient.Id, item.VisualMaximalCostMinimum, item.Use));
                        break;
                    case "MaximalCostMaximum":
                        argument.NutrientCostConstraintValues.Add(new FormulaSetNutrientCostConstraintArg.NutrientCostConstraintValue(item.ConstraintTypeName, item.Nutrient.Id, item.VisualMaximalCostMaximum, item.Use));
                        break;
                    case nameof(NutrientCostConstraintRow.Use):
                        argument.NutrientCostConstraintValues.Add(new FormulaSetNutrientCostConstraintArg.NutrientCostConstraintValue(item.ConstraintTypeName, item.Nutrient.Id, null, item.Use));
                        break;
                }
            }
            // Runs the shared function on the recipe first, then sets its optimization status to
            // Loaded, then reports a NutrientConstraints change to the controller.
            await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSetNutrientCostConstraintValue, _recipe, argument);
            _recipe.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
            _controller.OnMaterialConstraintEdited(_recipe, SingleFormulaChanges.NutrientConstraints);
        }

        // The properties at the top keep their values here by property name. Reading one that was
        // never set gives the default of its type.
        private readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();

        /// <summary>
        /// Getter overload: despite its name it only reads. It returns the stored value for the
        /// calling property, or the default of that property's type found by reflection, such as
        /// false for MandatoryNST and null for the lists. It hides the base member through new.
        /// </summary>
        private new dynamic NotifyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (_propertyValues.TryGetValue(propertyName, out var value))
            {
                return value;
            }

            var propertyType = GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)!.PropertyType;
            return propertyType.IsValueType ? System.Activator.CreateInstance(propertyType) : null;
        }

        /// <summary>
        /// Setter overload: stores the value under the calling property's name, then raises the
        /// property-changed notification, also when the value is unchanged.
        /// </summary>
        private void NotifyChanged<T>(T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            _propertyValues[propertyName] = value;
            NotifyOfPropertyChange(propertyName);
        }
    }
}
