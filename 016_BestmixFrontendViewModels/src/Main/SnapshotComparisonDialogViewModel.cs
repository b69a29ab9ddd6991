/*
 * Builds a dialog that lays a formula's values side by side across snapshot times in four grids:
 * composition, consolidated composition, nutrient analysis and parameters. Initialize calls the
 * FormulaComposeSnapshotComparisonRows shared function, and InitializeGrids stores the returned
 * row collections, selects and filters the analysis rows, computes display values, then builds the
 * form and grid contexts. Each grid gets one dynamic column per snapshot time, and column i reads
 * element i of each row's value list, so the key order of the snapshot dictionary fixes the column
 * order. The value-option and highlight forms recompute VisualValue on the rows and flip
 * ToggleDecoration so that cell decorators run again. Clearing snapshots fetches fresh rows and
 * rebuilds every context through the same InitializeGrids path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.HasSnapshots;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main
{
    /// <summary>
    /// The constructor only stores its inputs. The option, form and grid contexts stay null until
    /// Initialize has been awaited.
    /// </summary>
    public class SnapshotComparisonDialogViewModel : DialogViewModelBase, ICanConfirm
    {
        /// <summary>
        /// The formula being compared. Its runtime type (Recipe, Ration or Product) selects the
        /// price permission and the decimals setting key used below.
        /// </summary>
        public Formula Entity;
        private WorkingDataSet _wds;
        /// <summary>
        /// Selects how snapshot cells are shown: plain value, difference or difference percentage.
        /// It starts at the plain value option.
        /// </summary>
        private string _valueOptionName = BestmixSequenceComparisonValue.Value.Name;
        /// <summary>
        /// Read by SnapshotDecorator. It starts as true, so changed cells are highlighted on first
        /// display.
        /// </summary>
        private bool _highLight = true;
        /// <summary>
        /// Keys of _snapshotInformationByTime, in dictionary order. A column's index in every grid
        /// equals the time's position here, and each row's per-snapshot value list is indexed the
        /// same way.
        /// </summary>
        private List<DateTime> _snapshotTimes;
        private SnapshotCompositionRowCollection _composition;
        private SnapshotConsolidatedCompositionRowCollection _consolidatedComposition;
        private SnapshotAnalysisRowCollection _analysis;
        /// <summary>
        /// The analysis rows actually bound to the analysis grid: _analysis after nutrient
        /// selection and filtering. The same instance is cleared and refilled by
        /// ApplyNutrientSelection, so the grid's DynamicItems closure keeps pointing at current
        /// content.
        /// </summary>
        private SnapshotAnalysisRowCollection _analysisForNST;
        /// <summary>
        /// Orders analysis rows by DomainKey according to the list built in ApplyNutrientSelection.
        /// Rows flagged as optimization status rows are passed to it separately.
        /// </summary>
        private NorrorelSequencer<SnapshotAnalysisRow, string> _analysisSequencer;
        private SnapshotParameterRowCollection _parameters;
        private string _compositionValueTypeName;
        private string _consolidatedCompositionValueTypeName;
        /// <summary>
        /// Nutrient selection table id. When it is null, ApplyNutrientSelection falls back to every
        /// sequenced nutrient in all value types.
        /// </summary>
        private int? _nutrientSelectionTableId;
        /// <summary>
        /// Decides whether the composition grids show all top rows, including price rows, or only
        /// the optimization status rows at the top.
        /// </summary>
        private bool _hasFunctionShowPrices;
        private int? _dryMatterId;
        private readonly ApplicationSettings _applicationSettings;
        private bool _isConsolidatedCompositionShown;
        /// <summary>
        /// Per snapshot time, whether it is a real snapshot (drives the header image) and the text
        /// used as the column header.
        /// </summary>
        private Dictionary<DateTime, (bool IsSnapshot, string DisplayDate)> _snapshotInformationByTime;
        private ToggleView _comparisonView;
        private string _nutrientViewName;
        /// <summary>
        /// Pairs of nutrient id and value type name. The WithValues nutrient view uses them to keep
        /// only rows that have a value.
        /// </summary>
        private List<Tuple<int, string>> _nutrientIdsWithValueType;
        /// <summary>
        /// Value type names the user selected. Analysis rows of other types are removed, except dry
        /// matter rows.
        /// </summary>
        private List<string> _selectedNutrientValueTypeNames;
        private List<BestmixFormulaConsolidatedMaterialConstraintType> _compositionValueTypes;
        private SnapshotComparisonDataViewModel _dataViewModel;

        public override NorrorelImage Image => BestmixImage.CompareSnapshot;

        private NorrorelFormContext<SnapshotComparisonDialogViewModel> _optionResetButtonFormContext;
        public NorrorelFormContext<SnapshotComparisonDialogViewModel> OptionResetButtonFormContext
        {
            get => _optionResetButtonFormContext;
            set
            {
                if (Equals(_optionResetButtonFormContext, value))
                    return;
                _optionResetButtonFormContext = value;
                OnPropertyChanged(nameof(OptionResetButtonFormContext));
            }
        }

        private NorrorelFormContext<SnapshotComparisonDialogViewModel> _optionValuesFormContext;
        public NorrorelFormContext<SnapshotComparisonDialogViewModel> OptionValuesFormContext
        {
            get => _optionValuesFormContext;
            set
            {
                if (Equals(_optionValuesFormContext, value))
                    return;
                _optionValuesFormContext = value;
                OnPropertyChanged(nameof(OptionValuesFormContext));
            }
        }

        private NorrorelFormContext<SnapshotComparisonDialogViewModel> _optionHighlightFormContext;
        public NorrorelFormContext<SnapshotComparisonDialogViewModel> OptionHighlightFormContext
        {
            get => _optionHighlightFormContext;
            set
            {
                if (Equals(_optionHighlightFormContext, value))
                    return;
                _optionHighlightFormContext = value;
                OnPropertyChanged(nameof(OptionHighlightFormContext));
            }
        }

        private NorrorelFormContext2<SnapshotComparisonDialogViewModel> _compositionFormContext;
        public NorrorelFormContext2<SnapshotComparisonDialogViewModel> CompositionFormContext
        {
            get => _compositionFormContext;
            set
            {
                if (Equals(_compositionFormContext, value))
                    return;
                _compositionFormContext = value;
                OnPropertyChanged(nameof(CompositionFormContext));
            }
        }

        private NorrorelGridContext<SnapshotCompositionRow> _compositionGridContext;
        public NorrorelGridContext<SnapshotCompositionRow> CompositionGridContext
        {
            get => _compositionGridContext;
            set
            {
                if (Equals(_compositionGridContext, value))
                    return;
                _compositionGridContext = value;
                OnPropertyChanged(nameof(CompositionGridContext));
            }
        }

        private NorrorelFormContext2<SnapshotComparisonDialogViewModel> _consolidatedCompositionFormContext;
        public NorrorelFormContext2<SnapshotComparisonDialogViewModel> ConsolidatedCompositionFormContext
        {
            get => _consolidatedCompositionFormContext;
            set
            {
                if (Equals(_consolidatedCompositionFormContext, value))
                    return;
                _consolidatedCompositionFormContext = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionFormContext));
            }
        }

        private NorrorelGridContext<SnapshotConsolidatedCompositionRow> _consolidatedCompositionGridContext;
        public NorrorelGridContext<SnapshotConsolidatedCompositionRow> ConsolidatedCompositionGridContext
        {
            get => _consolidatedCompositionGridContext;
            set
            {
                if (Equals(_consolidatedCompositionGridContext, value))
                    return;
                _consolidatedCompositionGridContext = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionGridContext));
            }
        }

        private NorrorelGridContext<SnapshotAnalysisRow> _analysisGridContext;
        public NorrorelGridContext<SnapshotAnalysisRow> AnalysisGridContext
        {
            get => _analysisGridContext;
            set
            {
                if (Equals(_analysisGridContext, value))
                    return;
                _analysisGridContext = value;
                OnPropertyChanged(nameof(AnalysisGridContext));
            }
        }

        private NorrorelGridContext<SnapshotParameterRow> _parameterGridContext;
        public NorrorelGridContext<SnapshotParameterRow> ParameterGridContext
        {
            get => _parameterGridContext;
            set
            {
                if (Equals(_parameterGridContext, value))
                    return;
                _parameterGridContext = value;
                OnPropertyChanged(nameof(ParameterGridContext));
            }
        }

        public string ValueOptionName
        {
            get => _valueOptionName;
            set
            {
                if (string.Equals(_valueOptionName, value, StringComparison.Ordinal))
                    return;
                _valueOptionName = value;
                OnPropertyChanged(nameof(ValueOptionName));
            }
        }

        public bool HighLight
        {
            get => _highLight;
            set
            {
                if (_highLight == value)
                    return;
                _highLight = value;
                OnPropertyChanged(nameof(HighLight));
            }
        }

        public string CompositionValueTypeName
        {
            get => _compositionValueTypeName;
            set
            {
                if (string.Equals(_compositionValueTypeName, value, StringComparison.Ordinal))
                    return;
                _compositionValueTypeName = value;
                // CompositionValueType is derived from this name, so its change is raised as well
                // to keep a bound combobox in step.
                OnPropertyChanged(nameof(CompositionValueType));
                OnPropertyChanged(nameof(CompositionValueTypeName));
            }
        }

        public string ConsolidatedCompositionValueTypeName
        {
            get => _consolidatedCompositionValueTypeName;
            set
            {
                if (string.Equals(_consolidatedCompositionValueTypeName, value, StringComparison.Ordinal))
                    return;
                _consolidatedCompositionValueTypeName = value;
                // ConsolidatedCompositionValueType is looked up by this name, so its change
                // notification is raised here too.
                OnPropertyChanged(nameof(ConsolidatedCompositionValueType));
                OnPropertyChanged(nameof(ConsolidatedCompositionValueTypeName));
            }
        }

        public int? DryMatterId
        {
            get => _dryMatterId;
            private set
            {
                // Equals on boxed nullables treats two nulls as equal and compares values
                // otherwise, so an unchanged id raises no notification.
                if (Equals(_dryMatterId, value))
                    return;
                _dryMatterId = value;
                OnPropertyChanged(nameof(DryMatterId));
            }
        }

        public bool IsConsolidatedCompositionShown
        {
            get => _isConsolidatedCompositionShown;
            private set
            {
                if (_isConsolidatedCompositionShown == value)
                    return;
                _isConsolidatedCompositionShown = value;
                OnPropertyChanged(nameof(IsConsolidatedCompositionShown));
            }
        }

        public ToggleView ComparisonView
        {
            get => _comparisonView;
            set
            {
                if (_comparisonView == value)
                    return;
                _comparisonView = value;
                OnPropertyChanged(nameof(ComparisonView));
            }
        }

        public string NutrientViewName
        {
            get => _nutrientViewName;
            set
            {
                if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
                    return;
                _nutrientViewName = value;
                OnPropertyChanged(nameof(NutrientViewName));
            }
        }

        public List<Tuple<int, string>> NutrientIdsWithValueType
        {
            get => _nutrientIdsWithValueType;
            set
            {
                if (Equals(_nutrientIdsWithValueType, value)) return;
                _nutrientIdsWithValueType = value;
                OnPropertyChanged(nameof(NutrientIdsWithValueType));
            }
        }

        public List<string> SelectedNutrientValueTypeNames
        {
            get => _selectedNutrientValueTypeNames;
            set
            {
                if (Equals(_selectedNutrientValueTypeNames, value)) return;
                _selectedNutrientValueTypeNames = value;
                OnPropertyChanged(nameof(SelectedNutrientValueTypeNames));
            }
        }

        public string ComparisonViewToolTip => BestmixToken.Tooltip_View;

        /// <summary>
        /// Exposes the name-based selection as an object for the combobox. The getter returns null
        /// when no entry in CompositionValueTypes has the stored name.
        /// </summary>
        public BestmixFormulaConsolidatedMaterialConstraintType CompositionValueType
        {
            // Looks the type up by name on every read instead of caching it, so replacing
            // CompositionValueTypes or the name changes the result at once.
            get => CompositionValueTypes.FirstOrDefault(x => x.Name == CompositionValueTypeName);
            set
            {
                if (Equals(CompositionValueType, value))
                    return;
                // Only the name is stored. Assigning it raises notifications for both the name and
                // this property.
                CompositionValueTypeName = value.Name;
                OnPropertyChanged(nameof(CompositionValueType));
            }
        }

        public BestmixFormulaConsolidatedMaterialConstraintType ConsolidatedCompositionValueType
        {
            // Uses the same list of value types as the composition grid, matched against a
            // separate name, so the two grids can show different types.
            get => CompositionValueTypes.FirstOrDefault(x => x.Name == ConsolidatedCompositionValueTypeName);
            set
            {
                if (Equals(ConsolidatedCompositionValueType, value))
                    return;
                ConsolidatedCompositionValueTypeName = value.Name;
                OnPropertyChanged(nameof(ConsolidatedCompositionValueType));
            }
        }

        /// <summary>
        /// Replacing the list can change what both derived selections resolve to, so both are
        /// re-announced with the list itself.
        /// </summary>
        public List<BestmixFormulaConsolidatedMaterialConstraintType> CompositionValueTypes
        {
            get => _compositionValueTypes;
            set
            {
                if (Equals(_compositionValueTypes, value))
                    return;
                _compositionValueTypes = value;
                OnPropertyChanged(nameof(CompositionValueType));
                OnPropertyChanged(nameof(ConsolidatedCompositionValueType));
                OnPropertyChanged(nameof(CompositionValueTypes));
            }
        }

        public SnapshotComparisonDataViewModel DataViewModel
        {
            get => _dataViewModel;
            set
            {
                if (Equals(_dataViewModel, value)) return;
                _dataViewModel = value;
                OnPropertyChanged(nameof(DataViewModel));
            }
        }

        /// <summary>
        /// Checked each time it is read. When it is false, CreateAndSetOptionFormContexts adds no
        /// clear-snapshots button.
        /// </summary>
        public bool HasFunctionClearSnapshot => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_ClearSnapshot, false);

        public SnapshotComparisonDialogViewModel(
            Formula formula,
            int? nstId,
            List<BestmixFormulaConsolidatedMaterialConstraintType> compositionValueTypes,
            List<BestmixFormulaNutrientValueType> selectedNutrientValueTypes,
            IEnumerable<Tuple<int, string>> nutrientIdsWithValueType,
            string nutrientViewName)
        {
            UseModernStyle = false;
            // The title joins the compare label, the formula's domain type name in lower case with
            // UI language capitalization, and the formula's string form.
            DialogTitle = NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_CompareSnapshots.TokenTranslatedValue} {formula.GetTypedId().DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()} - {formula}");
            // Restores the window's saved size, or creates a setting with a default size of 800 by
            // 600.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_Snapshot_Comparison_Dialog, 800d, 600d);
            Entity = formula;
            _nutrientSelectionTableId = nstId;
            // Created once here. ApplyNutrientSelection only clears and refills it, so grid
            // closures built later keep a valid reference.
            _analysisForNST = new SnapshotAnalysisRowCollection();
            _applicationSettings = new ApplicationSettings(ClientContext);
            CompositionValueTypes = compositionValueTypes;
            ComparisonView = ToggleView.TabView;
            // Only the names are kept; ApplyNutrientFilters compares rows against these names.
            SelectedNutrientValueTypeNames = selectedNutrientValueTypes.Select(x => x.Name).ToList();
            NutrientViewName = nutrientViewName;
            NutrientIdsWithValueType = nutrientIdsWithValueType.ToList();

            // The data view model gets this instance, so it can read the state held here.
            DataViewModel = new SnapshotComparisonDataViewModel(this);
        }

        /// <summary>
        /// Sets up value type defaults, fetches the comparison rows from the server, then builds
        /// the grids. It must complete before the view uses any form or grid context.
        /// </summary>
        public async Task Initialize()
        {
            _wds = new WorkingDataSet(ClientContext);

            // Formulas with absolute composition start on the Absolute type, all others on
            // AmountMain. The same rule applies to the consolidated grid on the next line.
            CompositionValueTypeName = Entity.HasAbsoluteComposition ? BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name : BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            ConsolidatedCompositionValueTypeName = Entity.HasAbsoluteComposition ? BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name : BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;

            // The shared function returns JSON, which is deserialized into the snapshot rows and
            // the per-time information used by InitializeGrids.
            var result = (await ExecuteSharedFunction(SharedFunction.FormulaComposeSnapshotComparisonRows, Entity)).Result.Json.FromJson<FormulaSnapshotRowsArg>();
            // Must be set before InitializeGrids. ApplyNutrientSelection compares rows against
            // DryMatterId to mark dry matter as required and to exempt it from the filters.
            DryMatterId = _applicationSettings.SystemNutrientDryMatterId;

            await InitializeGrids(result);
        }

        public void SwitchView(ToggleView view)
        {
            ComparisonView = view;
        }

        /// <summary>
        /// Used both by Initialize and by ResetSnapshots. Every field read by the grid closures is
        /// replaced first, then values are computed, and only after that are the contexts rebuilt.
        /// </summary>
        private async Task InitializeGrids(FormulaSnapshotRowsArg customArg)
        {
            // The snapshot times come from the dictionary keys. Their order becomes the column
            // order of all four grids.
            _snapshotInformationByTime = customArg.SnapshotInformationByTime;
            _snapshotTimes = _snapshotInformationByTime.Keys.ToList();
            _composition = customArg.SnapshotCompositionRowCollection;
            _consolidatedComposition = customArg.SnapshotConsolidatedCompositionRowCollection;
            _analysis = customArg.SnapshotAnalysisRowCollection;
            _parameters = customArg.SnapshotParameterRowCollection;
            // && binds tighter than ||, so each entity type is checked only against its own price
            // permission. Other formula types get false.
            _hasFunctionShowPrices = Entity is Recipe && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices, false)
                                     || Entity is Ration && Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices, false)
                                     || Entity is Product && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices, false);

            // Runs before any grid is built, so _analysisForNST and _analysisSequencer are filled
            // before the analysis grid reads them.
            await ApplyNutrientSelection();
            // Visual values are computed before the composition grid is created, so its first
            // render shows the selected type and option.
            SetCompositionVisualValues(CompositionValueTypeName, ValueOptionName);

            CreateAndSetOptionFormContexts();
            CreateAndSetCompositionFormContext();
            CreateAndSetCompositionGridContext();

            // The consolidated grid is computed and built only when its check passes. Otherwise
            // its contexts keep their previous values, which is null on the first call.
            IsConsolidatedCompositionShown = ShowConsolidatedComposition();
            if (IsConsolidatedCompositionShown)
            {
                SetConsolidatedCompositionVisualValues(ConsolidatedCompositionValueTypeName, ValueOptionName);
                CreateAndSetConsolidatedCompositionFormContext();
                CreateAndSetConsolidatedCompositionGridContext();
            }

            CreateAndSetAnalysisGridContext();
            CreateAndSetParameterGridContext();
        }

        /// <summary>
        /// Builds the three small option forms above the grids: clear snapshots, value display
        /// option and highlight toggle. Each uses this view model as its dynamic entity.
        /// </summary>
        private void CreateAndSetOptionFormContexts()
        {
            var resetButtonContext = new NorrorelFormContext<SnapshotComparisonDialogViewModel>();
            var valuesContext = new NorrorelFormContext<SnapshotComparisonDialogViewModel>();
            var highlightContext = new NorrorelFormContext<SnapshotComparisonDialogViewModel>();

            // Without the clear-snapshot permission no button is added, and
            // OptionResetButtonFormContext keeps whatever it held before.
            if (HasFunctionClearSnapshot)
            {
                resetButtonContext.AddFieldRoundedButton(NorrorelTranslateToken.Empty, BestmixToken.Button_ClearSnapshots, DisplayWidth.W150, ResetSnapshots);
                resetButtonContext.ShowLabels = false;
                resetButtonContext.DynamicEntity = () => this;
                OptionResetButtonFormContext = resetButtonContext;
            }

            // Choosing a value option recomputes display values in all four grids, using the
            // current composition type names and the chosen option.
            valuesContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty, x => x.ValueOptionName, BestmixSequenceComparisonValue.GetAll(), (arg) => { SetVisualValues(CompositionValueTypeName, ConsolidatedCompositionValueTypeName, arg); return Task.FromResult(true); }, DisplayWidth.W150, false);

            // The checkbox is bound to HighLight. Its change handler also triggers a redecoration
            // of every grid.
            highlightContext.AddFieldCheckBox(BestmixToken.Field_HighlightChangedValues, x => x.HighLight, HighlightCheckboxChanged);

            valuesContext.ShowLabels = false;
            valuesContext.DynamicEntity = () => this;

            highlightContext.DynamicEntity = () => this;

            OptionValuesFormContext = valuesContext;
            OptionHighlightFormContext = highlightContext;
        }

        /// <summary>
        /// Recomputes the display values of all four grids. Composition grids also use their own
        /// value type names; analysis and parameter grids depend only on the option.
        /// </summary>
        private void SetVisualValues(string compositionValueTypeName, string consolidatedCompositionValueTypeName, string valueOptionName)
        {
            SetCompositionVisualValues(compositionValueTypeName, valueOptionName);
            SetConsolidatedCompositionVisualValues(consolidatedCompositionValueTypeName, valueOptionName);
            SetAnalysisVisualValues(valueOptionName);
            SetParameterVisualValues(valueOptionName);
        }

        /// <summary>
        /// Asks the server to clear the snapshots (the boolean argument is true) and rebuilds
        /// everything from the returned rows. The wait cursor and busy indicator are released when
        /// the using blocks end, including when an exception is thrown.
        /// </summary>
        private async Task ResetSnapshots(INorrorelFormField norrorelFormField)
        {
            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    var result = (await ExecuteSharedFunction(SharedFunction.ResetSnapshots, Entity, new FunctionArgument().WithBool(true))).Result.Json.FromJson<FormulaSnapshotRowsArg>();

                    // Reuses the full initialization path, so all contexts, including the option
                    // forms, are replaced by new instances.
                    await InitializeGrids(result);
                }
            }
        }

        /// <summary>
        /// Only the change matters, not the resulting value. Each grid registers ToggleDecoration
        /// with its decorator, so flipping it on every row makes the decorators run again and read
        /// the new HighLight.
        /// </summary>
        private Task HighlightCheckboxChanged(bool value)
        {
            HighLight = value;
            _composition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            _consolidatedComposition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            _analysis.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            _parameters.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
            return Task.FromResult(true);
        }

        /// <summary>
        /// A combobox, shown without a label, that switches the composition grid between value
        /// types. Selecting one recomputes only that grid and keeps the current value option.
        /// </summary>
        private void CreateAndSetCompositionFormContext()
        {
            var context = new NorrorelFormContext2<SnapshotComparisonDialogViewModel>(this);

            context.AddFieldComboboxStyleLookup(NorrorelTranslateToken.Empty, x => x.CompositionValueType, () => CompositionValueTypes, dto =>
            {
                SetCompositionVisualValues(dto.Name, ValueOptionName);
                return Task.CompletedTask;
            });
            context.ShowLabels = false;
            CompositionFormContext = context;
        }

        private void CreateAndSetCompositionGridContext()
        {
            // Hierarchical, so rows can be expanded and collapsed through the context menu. The
            // fixed-items sort handler is set for this grid and the consolidated one.
            var context = new NorrorelGridContext<SnapshotCompositionRow>
            {
                ShowAutoFilterRow = false,
                IsHierarchical = true,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            // The code cell is decorated from the current row's image. The null-conditional passes
            // null when there is no current row.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithDecorator<SnapshotCompositionRow>(x => DecorationHelper.ValueDecoratingCode(x.CurrentRow?.Image));
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);

            // The status column is added, hidden, when either recipe statuses or general statuses
            // are in use.
            if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            // The concentrate column appears only for formulas formulated as concentrate, and it
            // cannot be sorted.
            if (Entity.FormulateAsConcentrate)
            {
                context.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, false).WithIsSortable(false);
            }

            // Runs before the snapshot columns are added, so only the descriptive columns are
            // marked fixed.
            context.GridFields.ForEach(x => x.IsFixed = true);

            // Lists the property each snapshot column's decorator depends on.
            // HighlightCheckboxChanged and the visual value methods flip it to force redecoration.
            var lambdas = new Expression<Func<SnapshotCompositionRow, object>>[]
            {
                x => x.ToggleDecoration
            };
            // Finds the last snapshot time earlier than the previous solution time, compared in
            // local time. Example: times 08:00, 10:00 and 12:00 with a previous solution at 11:00
            // give 10:00. If none is earlier, the result is default(DateTime), which matches no
            // column unless a key equals DateTime.MinValue.
            var lastSnapshotTimeBeforeCalculation = _snapshotTimes.LastOrDefault(x => x.ToLocalTime() < Entity.PreviousSolutionDateTime.ToLocalTime());
            var counter = 0;
            foreach (var snapshotTime in _snapshotTimes)
            {
                var isLastSnapshotBeforeCalculation = snapshotTime == lastSnapshotTimeBeforeCalculation;
                var (isSnapshot, displayDate) = _snapshotInformationByTime[snapshotTime];
                // A fresh copy per iteration. The lambdas below would otherwise capture counter
                // itself, and once the loop finished they would all read the final count, one past
                // the last valid index.
                var tempCounter = counter;
                // Each snapshot column shows CompositionValues[i].VisualValue, with the row's data
                // type and decimal count. No list values are supplied.
                context.AddFieldVariableType("SnapshotCompositionValue", NorrorelTranslateToken.FromText(displayDate), x => x.CompositionValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.NrOfDecimals)
                    .WithDecorator(arg => SnapshotDecorator(tempCounter, arg.CurrentRow.CompositionValues[tempCounter].OptimizationStatus, arg.CurrentRow.CompositionValues[tempCounter].IsDifferent), lambdas)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithHeaderImage(isLastSnapshotBeforeCalculation ? BestmixImage.PreviousSolution : (isSnapshot ? BestmixImage.Snapshot : NorrorelImage.None))
                    .WithIsDynamic(true);
                counter += 1;
            }

            // With price permission, every IsTopRow row is pinned at the top and the full
            // collection is also the item source. Without it, only optimization status rows are
            // pinned, and every IsTopRow row is dropped from the items, so other top rows are not
            // shown.
            if (_hasFunctionShowPrices)
            {
                context.DynamicTopItems = () => _composition.Where(x => x.IsTopRow).ToList();
                context.DynamicItems = () => _composition;
            }
            else
            {
                context.DynamicTopItems = () => _composition.Where(x => x.IsOptimizationStatusRow).ToList();
                context.DynamicItems = () => _composition.Where(x => !x.IsTopRow).ToList();
            }

            // Expects the composition collection to contain at least one row; First throws on an
            // empty sequence.
            context.SelectedItem = _composition.First();
            // Expand and collapse exist only on this grid, because it is the only hierarchical
            // one.
            context.ContextMenuItems = new()
            {
                new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(ExpandAll)),
                new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(CollapseAll))
            };
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_Snapshot_Composition_Grid);
            CompositionGridContext = context;
        }

        /// <summary>
        /// Stores the chosen type and option, then recomputes every composition cell. Each cell is
        /// compared with the previous column's raw value, and the first column is compared with 0.
        /// </summary>
        private void SetCompositionVisualValues(string valueTypeName, string valueOptionName)
        {
            CompositionValueTypeName = valueTypeName;
            ValueOptionName = valueOptionName;
            // Rations read the ration decimals setting and all other formulas the recipe one, with
            // 4 as the fallback when no setting exists.
            var defaultNrOfDecimals = UserSettingsService.Data.GetValueForKey(Entity is Ration ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            foreach (var row in _composition)
            {
                // Price rows use the general price decimals setting, falling back to 2. Other rows
                // use the composition decimals from above.
                row.NrOfDecimals = row.IsPriceRow ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2 : defaultNrOfDecimals;
                double? compareValue = 0;
                foreach (var value in row.CompositionValues)
                {
                    // The comparison value trails by one column. Example: raw values 10, 12 and 9
                    // are compared with 0, 10 and 12 in turn.
                    value.SetVisualValue(valueTypeName, compareValue, row.IsPriceRow, row.IsOptimizationStatusRow, row.NrOfDecimals);
                    // Taken from Value, not VisualValue, so later comparisons use raw numbers even
                    // after a difference has been written for display.
                    compareValue = value.Value;
                    // Optimization status rows keep what SetVisualValue produced; no difference
                    // display applies to them.
                    if (row.IsOptimizationStatusRow)
                        continue;

                    if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
                    {
                        value.VisualValue = value.Difference;
                    }
                    else if (ValueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
                    {
                        value.VisualValue = value.DifferencePercentage;
                    }
                }
            }
            // Forces the composition grid to rerun its decorators after the values change.
            _composition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
        }

        /// <summary>
        /// The consolidated grid is hidden when included formulas are blocked and the user may not
        /// ignore that, or when any included sub-formula other than one with Id -1 cannot be read.
        /// </summary>
        private bool ShowConsolidatedComposition()
        {
            var blockedRecipeCheckRequired = !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) &&
                                             BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity);

            // Sub-formulas with Id -1 are skipped, so they never hide the consolidated grid
            // through this read check.
            var anyRecipeWithoutConsolidatedPermissions = Entity.IncludedSubFormulas.Where(x => !(x.Id == -1)).Any(subFormula =>
                !Permissions.HasDataPermission(subFormula, EntityPermission.Read));

            return !blockedRecipeCheckRequired && !anyRecipeWithoutConsolidatedPermissions;
        }

        private void CreateAndSetConsolidatedCompositionFormContext()
        {
            // Mirrors the composition selector but is bound to the consolidated type, so changing
            // it recomputes only the consolidated grid.
            var context = new NorrorelFormContext2<SnapshotComparisonDialogViewModel>(this);

            context.AddFieldComboboxStyleLookup(NorrorelTranslateToken.Empty, x => x.ConsolidatedCompositionValueType, () => CompositionValueTypes, dto =>
            {
                SetConsolidatedCompositionVisualValues(dto.Name, ValueOptionName);
                return Task.CompletedTask;
            });
            context.ShowLabels = false;
            ConsolidatedCompositionFormContext = context;
        }

        /// <summary>
        /// Built like the composition grid, but flat, with no code decoration, status shown only
        /// under UseStatuses, and no expand or collapse menu.
        /// </summary>
        private void CreateAndSetConsolidatedCompositionGridContext()
        {
            var context = new NorrorelGridContext<SnapshotConsolidatedCompositionRow>
            {
                ShowAutoFilterRow = false,
                IsHierarchical = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

            if (_applicationSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription).WithIsVisible(false);
            }

            if (Entity.FormulateAsConcentrate)
            {
                context.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, false).WithIsSortable(false);
            }

            context.GridFields.ForEach(x => x.IsFixed = true);

            var lambdas = new Expression<Func<SnapshotConsolidatedCompositionRow, object>>[]
            {
                x => x.ToggleDecoration
            };
            // Same previous-solution lookup as the composition grid, so both grids mark the same
            // column.
            var lastSnapshotTimeBeforeCalculation = _snapshotTimes.LastOrDefault(x => x.ToLocalTime() < Entity.PreviousSolutionDateTime.ToLocalTime());
            var counter = 0;
            foreach (var snapshotTime in _snapshotTimes)
            {
                var isLastSnapshotBeforeCalculation = snapshotTime == lastSnapshotTimeBeforeCalculation;
                var (isSnapshot, displayDate) = _snapshotInformationByTime[snapshotTime];
                // A per-iteration copy, so each column's value and decorator lambdas keep their
                // own index.
                var tempCounter = counter;
                context.AddFieldVariableType("SnapshotConsolidatedCompositionValue", NorrorelTranslateToken.FromText(displayDate), x => x.ConsolidatedCompositionValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.NrOfDecimals)
                    .WithDecorator(arg => SnapshotDecorator(tempCounter, arg.CurrentRow.ConsolidatedCompositionValues[tempCounter].OptimizationStatus, arg.CurrentRow.ConsolidatedCompositionValues[tempCounter].IsDifferent), lambdas)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithHeaderImage(isLastSnapshotBeforeCalculation ? BestmixImage.PreviousSolution : (isSnapshot ? BestmixImage.Snapshot : NorrorelImage.None))
                    .WithIsDynamic(true);
                counter += 1;
            }

            // Same top-row rule as the composition grid: price permission keeps all top rows,
            // otherwise only status rows are pinned and other top rows are dropped.
            if (_hasFunctionShowPrices)
            {
                context.DynamicTopItems = () => _consolidatedComposition.Where(x => x.IsTopRow).ToList();
                context.DynamicItems = () => _consolidatedComposition;
            }
            else
            {
                context.DynamicTopItems = () => _consolidatedComposition.Where(x => x.IsOptimizationStatusRow).ToList();
                context.DynamicItems = () => _consolidatedComposition.Where(x => !x.IsTopRow).ToList();
            }

            // Expects at least one consolidated row; First throws on an empty collection.
            context.SelectedItem = _consolidatedComposition.First();
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_Snapshot_ConsolidatedComposition_Grid);
            ConsolidatedCompositionGridContext = context;
        }

        /// <summary>
        /// Same calculation as SetCompositionVisualValues, applied to the consolidated rows and
        /// their own value type name.
        /// </summary>
        private void SetConsolidatedCompositionVisualValues(string valueTypeName, string valueOptionName)
        {
            ConsolidatedCompositionValueTypeName = valueTypeName;
            ValueOptionName = valueOptionName;
            var defaultNrOfDecimals = UserSettingsService.Data.GetValueForKey(Entity is Ration ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            foreach (var row in _consolidatedComposition)
            {
                row.NrOfDecimals = row.IsPriceRow ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2 : defaultNrOfDecimals;
                // Starts each row at 0, so the first column is compared with zero and each later
                // column with the raw value of the column before it.
                double? compareValue = 0;
                foreach (var value in row.ConsolidatedCompositionValues)
                {
                    value.SetVisualValue(valueTypeName, compareValue, row.IsPriceRow, row.IsOptimizationStatusRow, row.NrOfDecimals);
                    compareValue = value.Value;
                    if (row.IsOptimizationStatusRow)
                        continue;

                    if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
                    {
                        value.VisualValue = value.Difference;
                    }
                    else if (ValueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
                    {
                        value.VisualValue = value.DifferencePercentage;
                    }
                }
            }
            _consolidatedComposition.ForEach(x => x.ToggleDecoration = !x.ToggleDecoration);
        }

        /// <summary>
        /// The analysis grid shows the selected and filtered rows in _analysisForNST, ordered by
        /// the sequencer built in ApplyNutrientSelection.
        /// </summary>
        private void CreateAndSetAnalysisGridContext()
        {
            var context = new NorrorelGridContext<SnapshotAnalysisRow>
            {
                ShowAutoFilterRow = false
            };

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.NutrientType.DisplayValue);

            // Only the five descriptive columns exist at this point, so only they become fixed.
            context.GridFields.ForEach(x => x.IsFixed = true);

            var lambdas = new Expression<Func<SnapshotAnalysisRow, object>>[]
            {
                    x => x.ToggleDecoration
            };

            var counter = 0;
            foreach (var snapshotTime in _snapshotTimes)
            {
                // Analysis columns get only the snapshot image; no previous-solution marker is
                // placed here.
                var (isSnapshot, displayDate) = _snapshotInformationByTime[snapshotTime];
                // A per-iteration copy of the column index, for the same reason as in the
                // composition grid.
                var tempCounter = counter;
                context.AddFieldVariableType("SnapshotAnalysisValue", NorrorelTranslateToken.FromText(displayDate), x => x.AnalysisValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.NrOfDecimals)
                    .WithDecorator(arg => SnapshotDecorator(tempCounter, arg.CurrentRow.AnalysisValues[tempCounter].OptimizationStatus, arg.CurrentRow.AnalysisValues[tempCounter].IsDifferent), lambdas)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(isSnapshot ? BestmixImage.Snapshot : NorrorelImage.None)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithIsDynamic(true);
                counter += 1;
            }

            // The closures read the fields on each call, so refilling _analysisForNST or replacing
            // _analysisSequencer shows up without rebuilding the grid.
            context.DynamicTopItems = () => _analysisForNST.Where(x => x.IsOptimizationStatusRow).ToList();
            context.DynamicItems = () => _analysisForNST;
            context.DynamicSequencer = () => _analysisSequencer;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_Snapshot_Analysis_Grid);
            AnalysisGridContext = context;
        }

        /// <summary>
        /// Runs over every analysis row, not only the displayed ones. _analysisForNST holds the
        /// same row objects, so displayed rows are updated too.
        /// </summary>
        private void SetAnalysisVisualValues(string valueOptionName)
        {
            _analysis.ForEach(x =>
            {
                x.AnalysisValues.ForEach(y => y.SetVisualValue(valueOptionName, x.IsOptimizationStatusRow, x.NrOfDecimals));
            });
        }

        /// <summary>
        /// Builds the set of row keys to show and the display order for the analysis grid, then
        /// fills _analysisForNST. Rows with constraints, and the dry matter on-product row, are
        /// treated as required and survive both the selection and the later filters.
        /// </summary>
        private async Task ApplyNutrientSelection()
        {
            var sequence = new HashSet<string>();
            var constraintNutrients = new HashSet<string>();
            foreach (var snapshotAnalysisRow in _analysis)
            {
                // A row counts as required if it has constraints, or if it is the dry matter row
                // of the OnProduct value type even without constraints.
                if (!snapshotAnalysisRow.HasConstraints && !(snapshotAnalysisRow.NutrientId == DryMatterId && snapshotAnalysisRow.NutrientTypeName == BestmixFormulaNutrientValueType.OnProduct.Name))
                    continue;

                constraintNutrients.Add(snapshotAnalysisRow.DomainKey);
            }


            // With a selection table, each nutrient's flags choose which of the six value types to
            // show. Without one, every sequenced nutrient is shown in all six types.
            if (_nutrientSelectionTableId.HasValue)
            {
                var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(_nutrientSelectionTableId.Value);

                // Only entries for the formula's animal type are used, taken in the table's
                // Sequence order.
                var nutrientSelectionValues = nutrientSelectionTable.NutrientSelectionValues.OrderBy(x => x.Sequence)
                    .Where(x => x.AnimalTypeIds.Contains(Entity.AnimalTypeId)).ToList();

                foreach (var nutrientSelectionValue in nutrientSelectionValues)
                {
                    // A row is created here only to compute its DomainKey, so the keys match those
                    // of the server rows for the same nutrient and value type.
                    var key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.Absolute.Name).DomainKey;
                    // A type is added when the table flags it or when a required row has that key.
                    // Example: a nutrient flagged only OnProduct, with a constraint on OnDM, gets
                    // its OnProduct and OnDM keys.
                    if (nutrientSelectionValue.Absolute || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }

                    key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name).DomainKey;
                    if (nutrientSelectionValue.OnProduct || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }

                    key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.OnDM.Name).DomainKey;
                    if (nutrientSelectionValue.OnDryMatter || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }

                    key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.OnRef.Name).DomainKey;
                    if (nutrientSelectionValue.OnReferenceNutrient || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }

                    key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.OnVolume.Name).DomainKey;
                    if (nutrientSelectionValue.OnVolume || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }

                    key = new SnapshotAnalysisRow(nutrientSelectionValue.NutrientId, BestmixFormulaNutrientValueType.InConcentrate.Name).DomainKey;
                    if (nutrientSelectionValue.InConcentrate || constraintNutrients.Contains(key))
                    {
                        sequence.Add(key);
                    }
                }
            }
            else
            {
                // The boolean argument to GetAllSequencedNutrientIds is true.
                var nutrientIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(true);
                foreach (var nutrientId in nutrientIds)
                {
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.Absolute.Name).DomainKey);
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.OnProduct.Name).DomainKey);
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.OnDM.Name).DomainKey);
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.OnRef.Name).DomainKey);
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.OnVolume.Name).DomainKey);
                    sequence.Add(new SnapshotAnalysisRow(nutrientId, BestmixFormulaNutrientValueType.InConcentrate.Name).DomainKey);
                }
            }

            // Adds the required keys again, covering required rows whose nutrient was not selected
            // by the table. The HashSet ignores duplicates.
            sequence.AddRange(constraintNutrients);

            // The sequencer orders rows by DomainKey using the built key list, with optimization
            // status rows identified separately.
            _analysisSequencer = new NorrorelSequencer<SnapshotAnalysisRow, string>(x => x.DomainKey, sequence.ToList(), x => x.IsOptimizationStatusRow);

            // Cleared rather than replaced, so the analysis grid's DynamicItems closure keeps
            // seeing this same collection.
            _analysisForNST.Clear();

            // Keeps only rows whose key is in the sequence. Join returns the original row objects,
            // in _analysis order, and each key appears at most once in a HashSet, so no row is
            // duplicated here.
            _analysisForNST.AddRange(_analysis.Join(sequence, x => x.DomainKey, y => y, (x, _) => x));

            // Gives each kept row the sort position the sequencer assigns to it.
            _analysisForNST.ForEach(x => x.DisplaySequence = _analysisSequencer.GetSequenceForRow(x));

            ApplyNutrientFilters(_analysisForNST, constraintNutrients);

            // Appended after filtering, so the nutrient filters cannot remove the first row of
            // _analysis.
            _analysisForNST.Add(_analysis.First());
        }

        /// <summary>
        /// Narrows the selected rows in place. The view name applies an optional first filter, and
        /// the selected value types always apply a second. Dry matter rows are exempt from every
        /// removal.
        /// </summary>
        private void ApplyNutrientFilters(SnapshotAnalysisRowCollection selectedNutrientsWithConstraintTypes, HashSet<string> requiredNutrientWithConstraints)
        {
            // WithValues keeps rows whose nutrient and type pair has a value, rows with required
            // keys, and dry matter.
            if (NutrientViewName == BestmixRecipeViewAnalysis.WithValues.Name)
            {
                selectedNutrientsWithConstraintTypes.RemoveAll(x =>
                    !NutrientIdsWithValueType.Any(n => n.Item1 == x.NutrientId && n.Item2 == x.NutrientTypeName) && !requiredNutrientWithConstraints.Any(n => n == x.DomainKey) && x.NutrientId != DryMatterId);
            }
            else if (NutrientViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
            {
                // WithConstraints keeps only rows with required keys, plus dry matter. Any other
                // view name skips this step.
                selectedNutrientsWithConstraintTypes.RemoveAll(x => !requiredNutrientWithConstraints.Any(n => n == x.DomainKey) && x.NutrientId != DryMatterId);
            }

            // Removes rows whose value type was not selected, even if they are required, unless
            // the row is dry matter.
            selectedNutrientsWithConstraintTypes.RemoveAll(x => !SelectedNutrientValueTypeNames.Contains(x.NutrientTypeName) && x.NutrientId != DryMatterId);
        }

        /// <summary>
        /// The parameter grid shows one column per snapshot. Each cell's data type and list values
        /// come from the parameter value and its parameter, so cells can render as typed values or
        /// list choices.
        /// </summary>
        private void CreateAndSetParameterGridContext()
        {
            var context = new NorrorelGridContext<SnapshotParameterRow>
            {
                ShowAutoFilterRow = false
            };

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription);

            context.GridFields.ForEach(x => x.IsFixed = true);

            var lambdas = new Expression<Func<SnapshotParameterRow, object>>[]
            {
                x => x.ToggleDecoration
            };

            var counter = 0;
            foreach (var snapshotTime in _snapshotTimes)
            {
                var (isSnapshot, displayDate) = _snapshotInformationByTime[snapshotTime];
                // A per-iteration copy of the column index, captured by the value, type and
                // decorator lambdas.
                var tempCounter = counter;
                // Unlike the other grids, the data type is read per cell from ParameterValues[i],
                // and list values come from the row's parameter.
                context.AddFieldVariableType("ParameterValue", NorrorelTranslateToken.FromText(displayDate), x => x.ParameterValues[tempCounter].VisualValue, x => x.ParameterValues[tempCounter].DataType, x => x.Parameter.ListValues, x => x.NrOfDecimals)
                    .WithDecorator(arg => SnapshotDecorator(tempCounter, arg.CurrentRow.ParameterValues[tempCounter].OptimizationStatus, arg.CurrentRow.ParameterValues.Any() && arg.CurrentRow.ParameterValues[tempCounter].IsDifferent), lambdas)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithIsDynamic(true)
                    .WithHeaderImage(isSnapshot ? BestmixImage.Snapshot : NorrorelImage.None)
                    .HorizontalAlignment = NorrorelGridFieldAlignment.Right;
                counter += 1;
            }

            context.DynamicTopItems = () => _parameters.Where(x => x.IsOptimizationStatusRow).ToList();
            context.DynamicItems = () => _parameters;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_Snapshot_Parameter_Grid);
            ParameterGridContext = context;
        }
        /// <summary>
        /// Recomputes every parameter cell. The third argument is false for a row's first value and
        /// true for all later ones; for values a, b and c it is false, true, true.
        /// </summary>
        private void SetParameterVisualValues(string valueOptionName)
        {
            _parameters.ForEach(x =>
            {
                x.ParameterValues.ForEach(y => y.SetVisualValue(valueOptionName, x.IsOptimizationStatusRow, y != x.ParameterValues.First()));
            });
        }

        /// <summary>
        /// Picks a cell background. An optimization status colour wins over everything else, the
        /// first snapshot column is never highlighted, and other cells turn yellow only when
        /// highlighting is on and the value differs.
        /// </summary>
        private NorrorelGridCellDecoration SnapshotDecorator(int index, string optimizationStatusName, bool isDifferent)
        {
            var decoration = new NorrorelGridCellDecoration();
            // Cells of optimization status rows carry a status name and are coloured by status
            // whether or not HighLight is on.
            if (!string.IsNullOrEmpty(optimizationStatusName))
            {
                decoration.BackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(optimizationStatusName);
                return decoration;
            }

            // Index 0 is the earliest column, so there is no earlier snapshot to differ from.
            if (index == 0)
                return decoration;

            if (!HighLight)
                return decoration;

            if (isDifferent)
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;

            return decoration;
        }

        /// <summary>
        /// Expands every node of the composition grid. The context menu built in
        /// CreateAndSetCompositionGridContext calls it.
        /// </summary>
        private Task ExpandAll()
        {
            CompositionGridContext.ExpandAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Collapses every node of the composition grid. It is wired to the same context menu as
        /// ExpandAll.
        /// </summary>
        private Task CollapseAll()
        {
            CompositionGridContext.CollapseAllNodes();
            return Task.CompletedTask;
        }
    }
}
