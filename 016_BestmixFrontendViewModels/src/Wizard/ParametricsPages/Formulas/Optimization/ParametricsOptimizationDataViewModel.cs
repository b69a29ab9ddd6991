/*
 * Drives the results page of an optimization parametrics run: a combobox form picks how
 * composition values are shown, and two grids, composition and analysis, show one column per
 * feasible solution. OnInitialized must run first: it reads the dry matter nutrient id and
 * resolves the composition value type into the shell. Only then can InitializeGridContexts take
 * the result rows, compute their display text, order the analysis rows and build both grids. The
 * shell holds the state shared with the other views (HighLight, CompositionValueTypeName,
 * ValueOptionName), and the user settings keep the last chosen value type. Rows carry a
 * ToggleDecoration flag that is listed with every solution-column decorator, and flipping it is
 * how new values or highlighting reach the cell styling.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Parametrics.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    /// <summary>
    /// Implements IParametricsOptimizationData on top of ViewModelBase and gets ClientContext,
    /// ApiClient and UserSettingsService from that base.
    /// </summary>
    public class ParametricsOptimizationDataViewModel : ViewModelBase, IParametricsOptimizationData
    {
        /// <summary>
        /// Holds the settings shared across the different grids of the user interface.
        /// </summary>
        private readonly SharedOptimizationParametrics _sharedState;
        /// <summary>
        /// The region setup; for information about what to show, use the shared state.
        /// </summary>
        private readonly IParametricsOptimizationShell _optimizationShell;
        /// <summary>
        /// Holds the user setting key for the last chosen composition value type. The constructor
        /// picks it once from HasAbsoluteComposition, so absolute and percentual formulas each
        /// remember their own choice.
        /// </summary>
        private readonly string _compositionValueTypeKey;
        /// <summary>
        /// Set in OnInitialized from the application settings. ApplyNutrientSelection uses it so
        /// that the on-product dry matter row is treated like a constrained row.
        /// </summary>
        private int? _dryMatterId;
        private WorkingDataSet _wds;
        /// <summary>
        /// Both row collections stay null until InitializeGridContexts assigns them, so
        /// SetVisualValues and HighlightCheckboxChanged may only be called after it.
        /// </summary>
        private FormulaParametricsOptimizationCompositionRowCollection _composition;
        private FormulaParametricsOptimizationAnalysisRowCollection _analysis;
        private NorrorelFormContext2<ParametricsOptimizationDataViewModel> _compositionFormContext;
        private NorrorelGridContext<FormulaParametricsOptimizationCompositionRow> _compositionGridContext;
        private NorrorelGridContext<FormulaParametricsOptimizationAnalysisRow> _analysisGridContext;
        /// <summary>
        /// Computed once in the constructor. It decides in CreateCompositionGridContext whether the
        /// top (price) rows are shown at all.
        /// </summary>
        private readonly bool _hasFunctionShowPrices;
        private NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string> _analysisContextSequencer;
        /// <summary>
        /// Backing list for the combobox. It is filled from the shared state in the constructor.
        /// </summary>
        private List<BestmixFormulaConsolidatedMaterialConstraintType> _compositionValueTypes;

        public ParametricsOptimizationDataViewModel(
            SharedOptimizationParametrics sharedState,
            IParametricsOptimizationShell optimizationShell)
        {
            _sharedState = sharedState;
            _optimizationShell = optimizationShell;
            // The choice of key depends only on the formula, so the constructor fixes it here and
            // nothing changes it later.
            _compositionValueTypeKey = _sharedState.Formula.HasAbsoluteComposition
                ? UserSettingKey.UserSettingsParametrics_CompositionValueTypeName_Absolute.Name
                : UserSettingKey.UserSettingsParametrics_CompositionValueTypeName_Percentual.Name;

            // Each formula type needs its own show-prices permission. A formula that is not a
            // Recipe, Ration or Product always gets false.
            _hasFunctionShowPrices =
                (_sharedState.Formula is Recipe &&
                 Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices, false)) ||
                (_sharedState.Formula is Ration &&
                 Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices, false)) ||
                (_sharedState.Formula is Product &&
                 Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices, false));

            // Goes through the property setter, so a change notification for CompositionValueType
            // is raised as well.
            CompositionValueTypes = sharedState.PossibleCompositionValueTypes;
        }

        public NorrorelFormContext2<ParametricsOptimizationDataViewModel> CompositionFormContext
        {
            get => _compositionFormContext;
            private set
            {
                // The Equals guard skips the notification when the same instance is assigned
                // again. The other context setters below follow the same pattern.
                if (Equals(_compositionFormContext, value))
                {
                    return;
                }

                _compositionFormContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<FormulaParametricsOptimizationCompositionRow> CompositionGridContext
        {
            get => _compositionGridContext;
            private set
            {
                if (Equals(_compositionGridContext, value))
                {
                    return;
                }

                _compositionGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<FormulaParametricsOptimizationAnalysisRow> AnalysisGridContext
        {
            get => _analysisGridContext;
            private set
            {
                if (Equals(_analysisGridContext, value))
                {
                    return;
                }

                _analysisGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string> AnalysisContextSequencer
        {
            get => _analysisContextSequencer;
            private set
            {
                if (Equals(_analysisContextSequencer, value))
                {
                    return;
                }

                _analysisContextSequencer = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Order matters here: SetCompositionValueTypeName must write the name into the shell
        /// before the form is built, because the combobox reads CompositionValueType, which looks
        /// that name up.
        /// </summary>
        public override async Task OnInitialized()
        {
            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
            _dryMatterId = applicationSettings.SystemNutrientDryMatterId;
            _wds = new WorkingDataSet(ClientContext);


            SetCompositionValueTypeName();

            CompositionFormContext = CreateCompositionFormContext();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Re-renders both grids for a new value type and option. The option is also stored in the
        /// shell by SetCompositionVisualValues.
        /// </summary>
        public void SetVisualValues(string valueTypeName, string valueOptionName)
        {
            SetCompositionVisualValues(valueTypeName, valueOptionName);
            SetAnalysisVisualValues(valueOptionName);
        }

        /// <summary>
        /// Stores the flag in the shell, where ParametricsBaseDecorator reads it, then flips
        /// ToggleDecoration on every row so that both grids re-run their decorators.
        /// </summary>
        public Task HighlightCheckboxChanged(bool value)
        {
            _optimizationShell.HighLight = value;
            _composition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            _analysis.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            return Task.CompletedTask;
        }


        /// <summary>
        /// Steps run in a fixed order: rows first, then composition display text, then the grid.
        /// The sequencer must exist before the analysis grid because it is passed in, and pending
        /// changes are cleared only once both grids exist.
        /// </summary>
        public async Task InitializeGridContexts(FormulaOptimizationParametricsResult result)
        {
            _composition = result.CompositionRowCollection;
            _analysis = result.AnalysisRowCollection;

            SetCompositionVisualValues(_optimizationShell.CompositionValueTypeName, _optimizationShell.ValueOptionName);

            CompositionGridContext = CreateCompositionGridContext(result.FeasibleSolutions, result.StepValues);

            AnalysisContextSequencer = await ApplyNutrientSelection();

            SetAnalysisVisualValues(_optimizationShell.ValueOptionName);

            AnalysisGridContext = CreateAnalysisGridContext(result.FeasibleSolutions, result.StepValues, AnalysisContextSequencer);
            _sharedState.HasPendingChanges = false;
        }
        public string CompositionValueTypeName => _optimizationShell.CompositionValueTypeName;
        /// <summary>
        /// Returns null when the shell's name is not in CompositionValueTypes.
        /// </summary>
        public BestmixFormulaConsolidatedMaterialConstraintType CompositionValueType => CompositionValueTypes.FirstOrDefault(x => x.Name == CompositionValueTypeName);


        public List<BestmixFormulaConsolidatedMaterialConstraintType> CompositionValueTypes
        {
            get => _compositionValueTypes;
            set
            {
                if (Equals(_compositionValueTypes, value))
                {
                    return;
                }

                _compositionValueTypes = value;
                // Also announces CompositionValueType, which is derived from this list.
                OnPropertyChanged(nameof(CompositionValueType));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a single unlabelled combobox bound to CompositionValueType. Choosing an item
        /// reapplies the composition display for that type and keeps the shell's current value
        /// option.
        /// </summary>
        private NorrorelFormContext2<ParametricsOptimizationDataViewModel> CreateCompositionFormContext()
        {
            NorrorelFormContext2<ParametricsOptimizationDataViewModel> ctx = new NorrorelFormContext2<ParametricsOptimizationDataViewModel>(this);

            ctx.AddFieldComboboxStyleLookup(NorrorelTranslateToken.Empty,
                    enumNameProperty: x => x.CompositionValueType,
                    enumList: () => CompositionValueTypes,
                    selectItemChanged: async dto =>
                    {
                        SetCompositionVisualValues(dto.Name, _optimizationShell.ValueOptionName);
                        await Task.CompletedTask;
                    });
            ctx.ShowLabels = false;

            return ctx;
        }

        /// <summary>
        /// Picks the starting value type. The last used name from the user settings is kept only if
        /// the formula allows it, otherwise the default is taken. For example, a saved absolute
        /// type on a percentual formula is not among the non-absolute names, so AmountMain is used
        /// instead.
        /// </summary>
        private void SetCompositionValueTypeName()
        {
            List<string> values = _sharedState.Formula.HasAbsoluteComposition
                ? BestmixFormulaConsolidatedMaterialConstraintType.GetAll(_sharedState.Formula.HasInvalidReferenceNutrientAndValue)
                    .Select(x => x.Name).ToList()

                : BestmixFormulaConsolidatedMaterialConstraintType.GetNonAbsolute(_sharedState.Formula.HasInvalidReferenceNutrientAndValue)
                    .Select(x => x.Name).ToList();

            HashSet<string> hashValues = values.ToHashSet();

            // May be null when nothing is stored yet. Null is simply not found in the set, so the
            // default applies.
            string lastUsedValue = UserSettingsService.Data.GetValueForKey(_compositionValueTypeKey);

            string compositionValueTypeName = hashValues.Contains(lastUsedValue)
                ? lastUsedValue
                : (_sharedState.Formula.HasAbsoluteComposition
                    ? BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name
                    : BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name);

            _optimizationShell.CompositionValueTypeName = compositionValueTypeName;
        }

        /// <summary>
        /// Writes the type and option to the shell and saves the type as the new last used value.
        /// It then recomputes the display text of every composition cell, column by column.
        /// </summary>
        private void SetCompositionVisualValues(string valueTypeName, string valueOptionName)
        {
            _optimizationShell.ValueOptionName = valueOptionName;
            _optimizationShell.CompositionValueTypeName = valueTypeName;
            UserSettingsService.Data.SetValueForKey(_compositionValueTypeKey, valueTypeName);

            // Rations have their own decimals setting, and every other formula type uses the
            // recipe setting.
            string numberOfDecimalKey = _sharedState.Formula is Ration
                ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name
                : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name;

            // Defaults to 4 decimals when the setting is missing.
            int defaultDecimals = UserSettingsService.Data.GetValueForKey(numberOfDecimalKey)?.FromJson<int>() ?? 4;

            foreach (FormulaParametricsOptimizationCompositionRow item in _composition)
            {
                // Top rows are price rows and use the general price decimals, which default to 2.
                item.NrOfDecimals = item.IsTopRow
                    ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2
                    : defaultDecimals;

                // Each cell is given the value of the column to its left, and the first cell is
                // given 0. For example, with values 10 and 12, the second cell receives 10.
                double? previousValue = 0;

                for (int i = 0; i < item.CompositionValues.Count; i++)
                {
                    FormulaParametricsOptimizationCompositionValue compositionValue = item.CompositionValues[i];

                    compositionValue.SetVisualValue(valueTypeName, previousValue, item.IsTopRow, item.NrOfDecimals);
                    previousValue = compositionValue.Value;

                    // The difference options overwrite the text SetVisualValue just produced. The
                    // i != 0 flag tells the helper whether a previous column exists, and the
                    // format string is built from the row's decimals, e.g. "N4".
                    if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
                    {
                        compositionValue.VisualValue = ValueComparisonHelper.SetSignDifferenceValue(i != 0,
                            compositionValue.Difference,
                            "N" + item.NrOfDecimals);
                    }
                    else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
                    {
                        compositionValue.VisualValue = ValueComparisonHelper.SetSignDifferencePercentageValue(
                            i != 0,
                            compositionValue.DifferencePercentage,
                            compositionValue.Difference,
                            "N" + item.NrOfDecimals);
                    }
                }
            }

            // Flips the flag so that the composition grid redraws with the new values.
            _composition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
        }

        /// <summary>
        /// Builds fixed descriptive columns, then one text column per feasible solution. stepValues
        /// must hold at least numberOfFeasibleSolutions entries.
        /// </summary>
        private NorrorelGridContext<FormulaParametricsOptimizationCompositionRow> CreateCompositionGridContext(
            int numberOfFeasibleSolutions,
            List<double> stepValues)
        {
            NorrorelGridContext<FormulaParametricsOptimizationCompositionRow> gridCtx = new NorrorelGridContext<FormulaParametricsOptimizationCompositionRow>();
            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code)
                .WithDecorator<FormulaParametricsOptimizationCompositionRow>(
                    x => DecorationHelper.ValueDecoratingCode(x.CurrentRow?.Image));

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

            gridCtx.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            gridCtx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

            gridCtx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

            // The status column is added only when either status feature is on, and even then it
            // starts hidden.
            if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
            {
                gridCtx.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription).WithIsVisible(false);
            }

            if (_sharedState.Formula.FormulateAsConcentrate)
            {
                gridCtx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate)
                    .WithIsSortable(false);
            }

            // Pins only the descriptive columns added so far; the solution columns added below are
            // not fixed.
            gridCtx.GridFields.ForEach(x => x.IsFixed = true);

            Expression<Func<FormulaParametricsOptimizationCompositionRow, object>>[] decorationExpressions = [x => x.ToggleDecoration];
            int numberOfDecimals = GetNumberOfDecimals();

            // The header is the step value rounded to the page's decimals, e.g. 12.34567 with 2
            // decimals gives 12.35.
            for (int index = 0; index < numberOfFeasibleSolutions; index++)
            {
                // Copies the loop variable because a C# for loop shares one variable across
                // iterations. Lambdas capturing index would all see its final value.
                int iClosure = index;
                gridCtx.AddFieldText(Math.Round(stepValues[index], numberOfDecimals).ToString().AsToken(), x => x.CompositionValues[iClosure].VisualValue)
                    .WithDecorator(arg => ParametricsBaseDecorator(iClosure, arg.CurrentRow.CompositionValues[iClosure].IsDifferent), decorationExpressions)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right);
            }

            // With the price permission, the top rows are supplied as top items and the full
            // collection as items. Without it, the top rows are filtered out entirely.
            if (_hasFunctionShowPrices)
            {
                gridCtx.DynamicTopItems = () => _composition.Where(x => x.IsTopRow).ToList();
                gridCtx.DynamicItems = () => _composition;
            }
            else
            {
                gridCtx.DynamicItems = () => _composition.Where(x => !x.IsTopRow).ToList();
            }

            // The first row is selected, or null when the collection is empty.
            gridCtx.SelectedItem = _composition.FirstOrDefault();
            gridCtx.ShowFooter = false;
            gridCtx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_OptimizationParametrics_Composition_Grid);

            return gridCtx;
        }

        /// <summary>
        /// The decimal count depends on the concrete shared state type. Any other subtype throws.
        /// </summary>
        private int GetNumberOfDecimals()
        {
            return _sharedState switch
            {
                SharedCompositionParametrics => GetCompositionNumberOfDecimals(),
                SharedAnalysisParametrics x => x.NumberOfDecimals,
                _ => throw new NotImplementedException($"{nameof(SharedOptimizationParametrics)} {_sharedState.GetType()}")
            };
        }

        /// <summary>
        /// A material price target uses the price decimals setting (default 2); every other target
        /// uses 4.
        /// </summary>
        private int GetCompositionNumberOfDecimals()
        {
            if (_sharedState.ParametricsTarget == BestmixFormulaParametricsTarget.MaterialPrice)
            {
                return UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>()
                       ?? 2;
            }

            return 4;
        }

        /// <summary>
        /// Mirrors the composition grid for nutrients. Rows are ordered through the given sequencer
        /// and cells may carry an equation icon.
        /// </summary>
        private NorrorelGridContext<FormulaParametricsOptimizationAnalysisRow>
            CreateAnalysisGridContext(int numberOfFeasibleSolutions, List<double> stepValues,
                NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string> analysisContextSequencer)
        {
            NorrorelGridContext<FormulaParametricsOptimizationAnalysisRow> gridCtx = new NorrorelGridContext<FormulaParametricsOptimizationAnalysisRow>();

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
                .WithIsVisible(false);

            gridCtx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientType.DisplayValue);
            gridCtx.GridFields.ForEach(x => x.IsFixed = true);

            Expression<Func<FormulaParametricsOptimizationAnalysisRow, object>>[] decorationExpressions = [x => x.ToggleDecoration];
            int numberOfDecimals = GetNumberOfDecimals();
            for (int index = 0; index < numberOfFeasibleSolutions; index++)
            {
                int iClosure = index;
                gridCtx.AddFieldText(Math.Round(stepValues[index], numberOfDecimals).ToString().AsToken(), x => x.AnalysisValues[iClosure].VisualValue)
                    .WithDecorator(arg => ParametricsAnalysisDecorator(iClosure, arg.CurrentRow.AnalysisValues[iClosure].IsDifferent,
                            arg.CurrentRow.AnalysisValues[iClosure].SupplyFromEquation), decorationExpressions)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right);
            }

            // The closure captures the parameter, not the AnalysisContextSequencer property.
            gridCtx.DynamicItems = () => _analysis;
            gridCtx.DynamicSequencer = () => analysisContextSequencer;
            gridCtx.ShowFooter = false;
            gridCtx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.Formula_OptimizationParametrics_Analysis_Grid);

            return gridCtx;
        }

        /// <summary>
        /// Pairs each analysis value with its column index, so only the first column is told it has
        /// no predecessor.
        /// </summary>
        private void SetAnalysisVisualValues(string valueOptionName)
        {
            _analysis.ForEach(x =>
            {
                x.AnalysisValues.Select((y, i) => new { y, i }).ToList()
                    .ForEach(a => a.y.SetVisualValue(valueOptionName, x.NrOfDecimals, a.i != 0));
            });
        }

        /// <summary>
        /// Builds the list of row keys that orders the analysis grid. Constrained rows, and the
        /// on-product dry matter row, always take part. When a nutrient selection table is set, its
        /// nutrients for the formula's animal type come first, in table sequence.
        /// </summary>
        private async Task<NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string>> ApplyNutrientSelection()
        {
            HashSet<string> sequence = new HashSet<string>();

            IEnumerable<string> constraints = _analysis.Where(row =>
                    row.HasConstraints || (row.NutrientId == _dryMatterId && row.NutrientTypeName == BestmixFormulaNutrientValueType.OnProduct.Name))
                .Select(row => row.DomainKey);
            HashSet<string> constraintNutrients = new HashSet<string>(constraints);
            if (_sharedState.AnalysisGridNutrientSelectionTableId != null)
            {
                // Fetches the selection table by its id through the API client.
                NutrientSelectionTable nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(_sharedState.AnalysisGridNutrientSelectionTableId.Value);
                // The entries are sorted by Sequence and then filtered to those listing the
                // formula's animal type.
                List<NutrientSelectionValue> selectedNutrients = nutrientSelectionTable.NutrientSelectionValues.OrderBy(x => x.Sequence)
                    .Where(x => x.AnimalTypeIds.Contains(_sharedState.Formula.AnimalTypeId)).ToList();

                foreach (NutrientSelectionValue row in selectedNutrients)
                {
                    // A temporary row is created only to get its DomainKey, so the keys match
                    // those of the real result rows. The same is done for each value type below.
                    string absoluteRow = new FormulaParametricsOptimizationAnalysisRow(row.NutrientId, BestmixFormulaNutrientValueType.Absolute.Name).DomainKey;
                    // A value type is added when the table asks for it or when that row is
                    // constrained. For example, a nutrient flagged only Absolute but constrained
                    // on DM adds its absolute and on-DM keys.
                    if (row.Absolute || constraintNutrients.Contains(absoluteRow))
                    {
                        sequence.Add(absoluteRow);
                    }

                    string onProductRow = new FormulaParametricsOptimizationAnalysisRow(row.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name).DomainKey;
                    if (row.OnProduct || constraintNutrients.Contains(onProductRow))
                    {
                        sequence.Add(onProductRow);
                    }

                    string onDMRow = new FormulaParametricsOptimizationAnalysisRow(row.NutrientId, BestmixFormulaNutrientValueType.OnDM.Name).DomainKey;
                    if (row.OnDryMatter || constraintNutrients.Contains(onDMRow))
                    {
                        sequence.Add(onDMRow);
                    }

                    string onRefRow = new FormulaParametricsOptimizationAnalysisRow(row.NutrientId, BestmixFormulaNutrientValueType.OnRef.Name).DomainKey;
                    if (row.OnReferenceNutrient || constraintNutrients.Contains(onRefRow))
                    {
                        sequence.Add(onRefRow);
                    }

                    string onVolumeRow = new FormulaParametricsOptimizationAnalysisRow(row.NutrientId, BestmixFormulaNutrientValueType.OnVolume.Name).DomainKey;
                    if (row.OnVolume || constraintNutrients.Contains(onVolumeRow))
                    {
                        sequence.Add(onVolumeRow);
                    }
                }
            }

            // Constrained keys are added last; since sequence is a set, a key appears at most
            // once.
            sequence.AddRange(constraintNutrients);

            NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string> analysisContextSequencer = new NorrorelSequencer<FormulaParametricsOptimizationAnalysisRow, string>(
                x => x.DomainKey, sequence.ToList());
            return analysisContextSequencer;
        }

        #region Decorations
        /// <summary>
        /// Cells are coloured yellow only outside the first solution column, with highlighting
        /// switched on, and where the value differs.
        /// </summary>
        private NorrorelGridCellDecoration ParametricsBaseDecorator(int index, bool isDifferent)
        {
            NorrorelGridCellDecoration styler = new NorrorelGridCellDecoration();

            if (index > 0 && _optimizationShell.HighLight && isDifferent)
            {
                styler.BackgroundColor = BestmixColor.GridCellColorYellow;
            }

            return styler;
        }
        /// <summary>
        /// Adds the equation icon on top of the base styling when the value comes from an equation.
        /// </summary>
        private NorrorelGridCellDecoration ParametricsAnalysisDecorator(int index, bool isDifferent, bool supplyFromEquation)
        {
            NorrorelGridCellDecoration styler = ParametricsBaseDecorator(index, isDifferent);

            if (supplyFromEquation)
            {
                styler.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            return styler;
        }
        #endregion Decorations
    }
}
