/*
 * Builds one tab of a deviation report: a grid that compares a source formula's consolidated
 * composition with the target formula's consolidated material constraints. Build constructs the
 * view model and awaits InitializeGrid, which builds the grid context and then fills the rows;
 * OnActivated rebuilds the grid on every activation but fills rows only when none are loaded yet.
 * The visibility flags are read from shared configuration while the grid is built, and the same
 * flags then drive the row colouring, the derived column visibilities and ApplyFilter. The grid
 * reads the rows and the fixed filter through delegates, so replacing either property takes effect
 * without building a new context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.SharedFunctionExecutors;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport
{
    public class DeviationReportConsolidatedCompositionControlViewModel : DeviationReportTabViewModelBase
    {
        /// <summary>
        /// Shared report configuration; its Settings decide which column groups are shown and
        /// whether rows use framework constraints.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        private readonly WorkingDataSet _wds;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Decimal places for every numeric column, read once in the constructor from the user
        /// setting, or 4 when that setting is absent.
        /// </summary>
        private readonly int _compositionDecimals;

        private Formula SourceFormula { get; }
        private Formula TargetFormula { get; }
        /// <summary>
        /// Filter built by ApplyFilter and read by the grid through DynamicFixedFilter.
        /// </summary>
        private NorrorelFilter<DeviationRecipeConsolidatedCompositionRow> _fixedFilter;
        /// <summary>
        /// Rows shown in the grid; the grid reads them through DynamicItems, and
        /// RepopulateRowsForGrid refills them only when the collection is null or empty.
        /// </summary>
        private DeviationRecipeConsolidatedCompositionRowCollection _compositionRows;
        private bool _isMinimumMaximumVisible;
        private bool _isLowerUpperLimitVisible;
        private bool _isIngoingWeightVisible;
        private bool _isPercentBatchValueVisible;
        private bool _isTypeVisible;
        private bool _isAbsoluteDeviationVisible;
        private bool _isPercentualDeviationVisible;

        public NorrorelFilter<DeviationRecipeConsolidatedCompositionRow> FixedFilter
        {
            get => _fixedFilter;
            private set
            {
                // Skips the notification when the same instance (or an equal one) is assigned
                // again.
                if (Equals(_fixedFilter, value))
                {
                    return;
                }

                _fixedFilter = value;
                OnPropertyChanged(nameof(FixedFilter));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

        public DeviationRecipeConsolidatedCompositionRowCollection CompositionRows
        {
            get => _compositionRows;
            private set
            {
                if (Equals(_compositionRows, value))
                {
                    return;
                }

                _compositionRows = value;
                OnPropertyChanged(nameof(CompositionRows));
            }
        }

        public bool IsMinimumMaximumVisible
        {
            get => _isMinimumMaximumVisible;
            // Setting this flag also raises change notifications for the two derived min/max
            // deviation properties, because their values are computed from it.
            private set
            {
                if (_isMinimumMaximumVisible == value)
                {
                    return;
                }

                _isMinimumMaximumVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsMinimumMaximumVisible));
            }
        }

        public bool IsLowerUpperLimitVisible
        {
            get => _isLowerUpperLimitVisible;
            // Changing this flag also raises notifications for the two derived limit deviation
            // properties that combine it with the deviation-type flags.
            private set
            {
                if (_isLowerUpperLimitVisible == value)
                {
                    return;
                }

                _isLowerUpperLimitVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged(nameof(IsLowerUpperLimitVisible));
            }
        }

        public bool IsIngoingWeightVisible
        {
            get => _isIngoingWeightVisible;
            private set
            {
                if (_isIngoingWeightVisible == value)
                {
                    return;
                }

                _isIngoingWeightVisible = value;
                OnPropertyChanged(nameof(IsIngoingWeightVisible));
            }
        }

        public bool IsPercentBatchValueVisible
        {
            get => _isPercentBatchValueVisible;
            private set
            {
                if (_isPercentBatchValueVisible == value)
                {
                    return;
                }

                _isPercentBatchValueVisible = value;
                OnPropertyChanged(nameof(IsPercentBatchValueVisible));
            }
        }

        public bool IsTypeVisible
        {
            get => _isTypeVisible;
            private set
            {
                if (_isTypeVisible == value)
                {
                    return;
                }

                _isTypeVisible = value;
                OnPropertyChanged(nameof(IsTypeVisible));
            }
        }

        public bool IsAbsoluteDeviationVisible
        {
            get => _isAbsoluteDeviationVisible;
            // Combined with the min/max and limit flags to decide whether the absolute deviation
            // columns in each band are visible, so both derived properties are notified.
            private set
            {
                if (_isAbsoluteDeviationVisible == value)
                {
                    return;
                }

                _isAbsoluteDeviationVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationVisible));
            }
        }

        public bool IsPercentualDeviationVisible
        {
            get => _isPercentualDeviationVisible;
            // Combined with the band flags in the same way as the absolute flag, so both derived
            // properties are notified.
            private set
            {
                if (_isPercentualDeviationVisible == value)
                {
                    return;
                }

                _isPercentualDeviationVisible = value;
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationVisible));
            }
        }

        /// <summary>
        /// A deviation column is shown only when both its band and its deviation type are enabled.
        /// For example, min/max on with absolute off hides the absolute min/max deviation column
        /// but keeps Minimum and Maximum.
        /// </summary>
        public bool IsAbsoluteDeviationMinMaxVisible => this.IsMinimumMaximumVisible && this.IsAbsoluteDeviationVisible;

        public bool IsPercentualDeviationMinMaxVisible => this.IsMinimumMaximumVisible && this.IsPercentualDeviationVisible;

        public bool IsAbsoluteDeviationLimitVisible => this.IsLowerUpperLimitVisible && this.IsAbsoluteDeviationVisible;

        public bool IsPercentualDeviationLimitVisible => this.IsLowerUpperLimitVisible && this.IsPercentualDeviationVisible;

        /// <summary>
        /// Only stores its inputs and reads settings; it loads no rows. Use Build, or call
        /// InitializeGrid afterwards, to get a populated grid.
        /// </summary>
        public DeviationReportConsolidatedCompositionControlViewModel(
            ISharedConfiguration sharedstate,
            Formula sourceRecipe,
            Formula targetRecipe)
        {
            this._sharedState = sharedstate;
            this._wds = new WorkingDataSet(base.ClientContext);
            this._applicationSettings = new ApplicationSettings(base.ClientContext);
            // The setting is stored as JSON, so a present value is deserialized to an int; a
            // missing value falls back to 4 decimals.
            var compositionDecimalsJson = base.UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            this._compositionDecimals = compositionDecimalsJson == null ? 4 : compositionDecimalsJson.FromJson<int>();
            this.SourceFormula = sourceRecipe;
            this.TargetFormula = targetRecipe;
        }

        /// <summary>
        /// Async factory: a constructor cannot await, so the grid and the first row load are
        /// awaited here before the instance is returned.
        /// </summary>
        public static async Task<DeviationReportConsolidatedCompositionControlViewModel> Build(
            ISharedConfiguration sharedstate,
            Formula sourceRecipe,
            Formula targetRecipe)
        {
            DeviationReportConsolidatedCompositionControlViewModel deviationReportConsolidatedCompositionViewModel =
                new DeviationReportConsolidatedCompositionControlViewModel(sharedstate, sourceRecipe, targetRecipe);
            await deviationReportConsolidatedCompositionViewModel.InitializeGrid();
            return deviationReportConsolidatedCompositionViewModel;
        }

        protected override void RebuildGrid()
        {
            // Replaces the whole grid context. Building it also refreshes the visibility flags
            // from configuration.
            base.GridContext = CreateConsolidatedCompositionContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // Rows are computed only when none are loaded, so later activations reuse the existing
            // rows instead of recalculating them.
            if (this.CompositionRows.IsNullOrEmpty())
            {
                this.CompositionRows = await SetConsolidatedCompositionRows();
            }
        }

        public async Task InitializeGrid()
        {
            // The grid must be built before the rows are loaded, because building it sets the
            // visibility flags that row colouring reads.
            RebuildGrid();
            // An empty collection makes the following repopulate call load the rows.
            this.CompositionRows = new DeviationRecipeConsolidatedCompositionRowCollection();
            await RepopulateRowsForGrid();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // The grid is rebuilt on each activation so configuration changes show up, while the
            // rows already loaded are kept.
            RebuildGrid();
            await RepopulateRowsForGrid();
        }

        /// <summary>
        /// Copies the configuration switches into the visibility properties. The setters raise
        /// notifications only for values that actually change.
        /// </summary>
        private void SetVisibleColumns()
        {
            this.IsMinimumMaximumVisible = this._sharedState.Configuration.Settings.ConsolidatedCompositionMinMax;
            this.IsLowerUpperLimitVisible = this._sharedState.Configuration.Settings.ConsolidatedCompositionLowerLimitUpperLimit;
            this.IsIngoingWeightVisible = this._sharedState.Configuration.Settings.ConsolidatedCompositionIngoingWeight;
            this.IsPercentBatchValueVisible = this._sharedState.Configuration.Settings.ConsolidatedCompositionValueType;
            this.IsTypeVisible = this._sharedState.Configuration.Settings.ConsolidatedCompositionType;
        }

        private NorrorelGridContext<DeviationRecipeConsolidatedCompositionRow> CreateConsolidatedCompositionContext()
        {
            // Falls back to an empty unit name when there is no unit system or composition unit;
            // the name is used as a parameter in column captions.
            var unitCompositionName = this._wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            FormulaTranslatedEnumHelper formulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(this.SourceFormula, unitCompositionName, null);
            // Called here so that the columns added only when a flag is set below use current
            // configuration values.
            this.SetVisibleColumns();
            #region GridContext

            var ctx = new NorrorelGridContext<DeviationRecipeConsolidatedCompositionRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            if (this._applicationSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }
            // The amount column is always present, whatever the configuration.
            ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, numberOfDecimals: this._compositionDecimals);
            // These three columns are included or left out only when the context is built, unlike
            // the banded columns further down, whose visibility is checked dynamically.
            if (IsTypeVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.ConstraintType.DisplayValue);
            }
            if (IsPercentBatchValueVisible)
            {
                ctx.AddFieldNumeric(formulaTranslatedEnumHelper.FieldPercOrBatchToken, x => x.VisualAmountPercentage, numberOfDecimals: this._compositionDecimals);
            }
            if (IsIngoingWeightVisible)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(unitCompositionName), x => x.VisualAmountAbsolute, numberOfDecimals: this._compositionDecimals);
            }

            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            // Runs before the banded columns are added, so only the columns defined so far are
            // placed in this unnamed band.
            ctx.GridFields.ForEach(x => x.Band = emptyBand);
            ctx.GridBands.Add(emptyBand);

            // Percentage when the working data set displays composition in percent, otherwise
            // Batch; used as the parameter in the percentual deviation captions of both bands.
            NorrorelTranslateToken token = this._wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                ? BestmixToken.Field_Percentage
                : BestmixToken.Field_Batch;
            var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum) { IsDynamic = true }.WithAllowMoving(true);
            // The band and each of its columns use lambdas, so later flag changes show or hide
            // them without rebuilding the context.
            minMaxBand.WithDynamicIsVisible(() => IsMinimumMaximumVisible);
            ctx.GridBands.Add(minMaxBand);

            ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => IsMinimumMaximumVisible);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => IsMinimumMaximumVisible);
            // Uses the combined property, so this column also needs the absolute deviation type to
            // be enabled.
            ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(token), x => x.PercentualDeviationMinMax, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);

            // Same layout as the min/max band, but for lower and upper limits and their
            // deviations.
            var lowerUpperLimitBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit) { IsDynamic = true }.WithAllowMoving(true);
            lowerUpperLimitBand.WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
            ctx.GridBands.Add(lowerUpperLimitBand);
            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationLowerUpper, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => IsAbsoluteDeviationLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(token), x => x.PercentualDeviationLowerUpper, numberOfDecimals: this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => IsPercentualDeviationLimitVisible);

            // A delegate rather than the collection itself, so the grid always reads the current
            // CompositionRows even after the property is replaced.
            ctx.DynamicItems = () => this.CompositionRows;
            ctx.IsHierarchical = true;
            ctx.ShowAutoFilterRow = false;
            // Custom row colouring is enabled so the colours that SetRowColors assigns to each row
            // are applied.
            ctx.EnableCustomRowColoring = true;
            ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(Bestmix.Domain.NorrorelEnums.UserSettingKey.DeviationReport_ConsolidatedComposition_GridLayout);
            // Read through a delegate so that each new filter assigned by ApplyFilter is picked
            // up.
            ctx.DynamicFixedFilter = () => this.FixedFilter;

            #endregion GridContext

            return ctx;
        }

        /// <summary>
        /// The setters already notify the derived properties when a flag changes. The explicit
        /// notifications below fire even when neither flag changed. Nothing is awaited; the method
        /// returns a completed task.
        /// </summary>
        public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
        {
            this.IsPercentualDeviationVisible = percentualDeviationVisible;
            this.IsAbsoluteDeviationVisible = absoluteDeviationVisible;
            this.NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
            this.NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
            this.NotifyOfPropertyChange(nameof(IsAbsoluteDeviationLimitVisible));
            this.NotifyOfPropertyChange(nameof(IsPercentualDeviationLimitVisible));
            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds one row for each consolidated material of the source formula, pairing it with the
        /// target formula's constraint for the same material. The source and target formulas and
        /// the helpers created here supply the amounts, conversion factors and push/pull commands.
        /// </summary>
        public async Task<DeviationRecipeConsolidatedCompositionRowCollection> SetConsolidatedCompositionRows()
        {
            var result = new DeviationRecipeConsolidatedCompositionRowCollection();
            var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
            var consolidatedCompositionHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(bestmixSharedBusinessServices);
            var pushPullCacheHelper = new FormulaPushPullFrameworkCacheHelper(this.SharedBusinessServices);
            var formulaHelper = new FormulaHelper(bestmixSharedBusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(bestmixSharedBusinessServices, formulaHelper);
            // The reference value comes from the target formula, although the variable name says
            // source; it is used below only when computing the constraint factor.
            var sourceConvertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(this.TargetFormula);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(bestmixSharedBusinessServices);

            // Sorts by absolute amount, largest first; a null amount sorts as -1. For example,
            // amounts 5, null, 2 come out as 5, 2, null.
            var consolidatedComposition = consolidatedCompositionHelper.ConsolidateComposition(this.SourceFormula)
                .OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
            // Target constraints are indexed by material id. ToDictionary throws if two
            // constraints share a material id.
            var targetConsolidatedCompositionCollectionById = this.TargetFormula.ConsolidatedMaterialConstraints.ToDictionary(x => x.Material.Id);
            // Every material is checked before any row is built, so a single non-ingredient
            // material aborts the whole load with NotImplementedException.
            consolidatedComposition.Select(material => material.MaterialTypeName).ForEach(materialTypeName =>
            {
                if (materialTypeName != BestmixDomainType.Ingredient.Name) throw new NotImplementedException("Consolidated composition with " + materialTypeName);
            });

            foreach (var material in consolidatedComposition)
            {
                // Looks up the ingredient list object by material id in the API client's cache.
                var listIngredient = base.ApiClient.ListObjectCache.Get<Domain.ListObjects.ListIngredient>(material.MaterialId, true);
                // May yield no target row for a material that has no constraint in the target; the
                // null check below handles that case.
                var targetRow = targetConsolidatedCompositionCollectionById.GetValueForKey(material.MaterialId);
                var rowToAdd = new DeviationRecipeConsolidatedCompositionRow(listIngredient, material, targetRow);
                // Framework constraints replace the row's constraint values only when
                // configuration asks for them and a target constraint exists; in every other case
                // the row keeps the values its constructor derived.
                if (this._sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.FrameworkConstraints.Name 
                    && targetRow != null)
                {
                    var materialConstraintFactor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(
                                                                this.TargetFormula,
                                                                this.TargetFormula,
                                                                targetRow.ConstraintType,
                                                                sourceConvertReferenceValueFromBase,
                                                                unitConverterComposition);

                    // Adjusts the factor through ApplyFactor100, using the absolute or dry-matter
                    // check on the constraint type; a null result falls back to a neutral factor
                    // of 1.
                    materialConstraintFactor = formulaHelper.ApplyFactor100(TargetFormula, TargetFormula, materialConstraintFactor, targetRow.ConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1d);

                    // A command is fetched only when its id is set; a missing id leaves the
                    // command null and skips that mode below.
                    PushPullCommand minMaxCommand = targetRow.MinMaxCommandId.HasValue ? await pushPullCacheHelper.GetPushPullCommand(targetRow.MinMaxCommandId.Value) : null;
                    PushPullCommand limitsCommand = targetRow.LimitsCommandId.HasValue ? await pushPullCacheHelper.GetPushPullCommand(targetRow.LimitsCommandId.Value) : null;

                    // Clears the row's constraint values first, so a mode without a push/pull
                    // command stays empty instead of keeping the values from the target row.
                    rowToAdd.ClearMaterialConstraint();

                    if (minMaxCommand is not null)
                    {
                        var frameworkConsolidatedMaterialConstraint = await pushPullCacheHelper.GetFrameworkConsolidatedMaterialConstraint(targetRow, FormulaPushPullRestoreMode.MinMax);
                        // Applies the framework min/max constraint, scaled by the factor computed
                        // above.
                        rowToAdd.SetFrameworkMaterialConstraint(frameworkConsolidatedMaterialConstraint, FormulaPushPullRestoreMode.MinMax, materialConstraintFactor);
                    }
                    if (limitsCommand is not null)
                    {
                        var frameworkConsolidatedMaterialConstraint = await pushPullCacheHelper.GetFrameworkConsolidatedMaterialConstraint(targetRow, FormulaPushPullRestoreMode.Limits);
                        rowToAdd.SetFrameworkMaterialConstraint(frameworkConsolidatedMaterialConstraint, FormulaPushPullRestoreMode.Limits, materialConstraintFactor);
                    }
                    // Colours depend on the band flags, which the grid build sets; when rows are
                    // computed before any grid build, both flags are still false.
                    this.SetRowColors(rowToAdd, this.IsMinimumMaximumVisible, rowToAdd.AbsoluteDeviationMinMax, this.IsLowerUpperLimitVisible, rowToAdd.AbsoluteDeviationLowerUpper);
                    result.Add(rowToAdd);
                }
                else
                {
                    this.SetRowColors(rowToAdd, this.IsMinimumMaximumVisible, rowToAdd.AbsoluteDeviationMinMax, this.IsLowerUpperLimitVisible, rowToAdd.AbsoluteDeviationLowerUpper);
                    result.Add(rowToAdd);
                }

            }
            return result;
        }

        public override void ApplyFilter(string deviationReportFilterOption)
        {
            var filter = new NorrorelFilter<DeviationRecipeConsolidatedCompositionRow>();

            // WithConstraints keeps rows that have any constraint value in a visible band; the OR
            // operator lets any one non-null field qualify a row.
            if (deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
            {
                if (this.IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.Minimum, NorrorelFilterOperator.IsNotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.Maximum, NorrorelFilterOperator.IsNotNull, true);
                }
                // When both bands are visible, all four conditions are combined with OR. When
                // neither is visible, the filter stays empty.
                if (this.IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.UpperLimit, NorrorelFilterOperator.IsNotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.LowerLimit, NorrorelFilterOperator.IsNotNull, true);
                }
            }
            else if (deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
            {
                if (this.IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.IsNotNull, true);
                }
                if (this.IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.OR, x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.IsNotNull, true);
                }
            }
            // Any other option leaves the filter empty. The grid reads the new filter through
            // DynamicFixedFilter.
            this.FixedFilter = filter;
        }

    }
}
