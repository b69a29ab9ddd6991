/*
 * Builds the Composition tab of a deviation report: a hierarchical grid that compares the
 * composition of a source formula with the constraints of a target formula. Build creates the
 * instance and then calls InitializeGrid, which runs base initialisation, then RebuildGrid, then
 * RepopulateRowsForGrid. RebuildGrid calls CreateCompositionContext, which first calls
 * SetVisibleColumns to copy the shared configuration into the visibility flags and then defines
 * the columns and bands. RepopulateRowsForGrid builds the rows once, through a diff tree from
 * CompareRecipeHelper and the AddRow callback, and SetParentsToShow then flags the ancestor rows.
 * Columns and bands hold lambdas over the visibility flags, and the grid reads rows and filter
 * through lambdas too, so SetDeviationType and ApplyFilter take effect without a new grid context.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DynamicQueries;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Norrorel.Framework.Frontend.Classes.Menu;
    using Bestmix.Business;
    using Bestmix.Business.Calculation;
    using Bestmix.Business.Helpers;
    using Bestmix.Business.Helpers.Formulas;
    using Bestmix.Business.Helpers.Formulas.PushPull;
    using Bestmix.Business.Helpers.UnitConverter;
    using Bestmix.Business.SharedFunctionExecutors;
    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Blobs.Swing.Constraints;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.Dtos;
    using Bestmix.Domain.Dtos.Formulas.Deviation;
    using Bestmix.Domain.Dtos.Multiblend;
    using Bestmix.Domain.Enums;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
    using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

    /// <summary>
    /// Tab view model for composition deviations; a new instance is normally obtained through
    /// Build, so the grid and rows are ready before it is shown.
    /// </summary>
    public class DeviationReportCompositionControlViewModel : DeviationReportTabViewModelBase
    {
        /// <summary>
        /// Source of the report configuration. Its Settings are read each time the grid is built,
        /// the comparison tree is built or a row is added, so later changes show up at those
        /// points.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Working data set created from the client context. It supplies the unit system, whether
        /// swing is enabled and the composition display type used for the column headers.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Number of decimals given to every numeric column. It is fixed when the constructor runs:
        /// 4 when the user setting is absent, otherwise the stored value parsed from JSON.
        /// </summary>
        private readonly int _compositionDecimals;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Both formulas are set once in the constructor and passed to the comparison helper. The
        /// target formula is also used for the unit conversion and factor calculations in AddRow.
        /// </summary>
        private Formula SourceFormula { get; set; }
        private Formula TargetFormula { get; set; }

        /// <summary>
        /// ApplyFilter replaces this filter as a whole. The grid context reads it through
        /// DynamicFixedFilter, so a new instance is picked up without rebuilding the grid.
        /// Assigning an equal filter raises no notification.
        /// </summary>
        private NorrorelFilter<DeviationRecipeCompositionRow> _fixedFilter;
        public NorrorelFilter<DeviationRecipeCompositionRow> FixedFilter
        {
            get => _fixedFilter;
            private set
            {
                if (Equals(_fixedFilter, value)) return;
                _fixedFilter = value;
                OnPropertyChanged(nameof(FixedFilter));
            }
        }

        /// <summary>
        /// Token used as the caption of this tab.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

        /// <summary>
        /// Null until BuildCompositionRows assigns it. RepopulateRowsForGrid uses null or empty to
        /// decide whether the rows still need to be built.
        /// </summary>
        private DeviationRecipeCompositionRowCollection _compositionRows;
        public DeviationRecipeCompositionRowCollection CompositionRows
        {
            get => _compositionRows;
            private set
            {
                if (Equals(_compositionRows, value)) return;
                _compositionRows = value;
                OnPropertyChanged(nameof(CompositionRows));
            }
        }

        /// <summary>
        /// Created in the constructor from the source formula and the composition unit. It supplies
        /// the percent-or-batch column tokens and the token passed to every row.
        /// </summary>
        private FormulaTranslatedEnumHelper _formulaTranslatedEnumHelper;
        public FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper
        {
            get => _formulaTranslatedEnumHelper;
            private set
            {
                if (Equals(_formulaTranslatedEnumHelper, value)) return;
                _formulaTranslatedEnumHelper = value;
                OnPropertyChanged(nameof(FormulaTranslatedEnumHelper));
            }
        }

        /// <summary>
        /// Besides its own name, the setter notifies both min/max deviation properties, because
        /// those are computed from this flag.
        /// </summary>
        private bool _isMinimumMaximumVisible;
        public bool IsMinimumMaximumVisible
        {
            get => _isMinimumMaximumVisible;
            private set
            {
                if (_isMinimumMaximumVisible == value) return;
                _isMinimumMaximumVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsMinimumMaximumVisible));
            }
        }

        /// <summary>
        /// Like the min/max flag, a change here also notifies the two lower/upper limit deviation
        /// properties that depend on it.
        /// </summary>
        private bool _isLowerUpperLimitVisible;
        public bool IsLowerUpperLimitVisible
        {
            get => _isLowerUpperLimitVisible;
            private set
            {
                if (_isLowerUpperLimitVisible == value) return;
                _isLowerUpperLimitVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged(nameof(IsLowerUpperLimitVisible));
            }
        }

        /// <summary>
        /// The swing band and its columns exist in the grid only if this flag was true when
        /// CreateCompositionContext ran. Setting it to true later does not add them until the grid
        /// context is rebuilt.
        /// </summary>
        private bool _isSwingMinMaxVisible;
        public bool IsSwingMinMaxVisible
        {
            get => _isSwingMinMaxVisible;
            private set
            {
                if (_isSwingMinMaxVisible == value) return;
                _isSwingMinMaxVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
                OnPropertyChanged(nameof(IsSwingMinMaxVisible));
            }
        }

        /// <summary>
        /// True only when the rounded-batch setting is on and the validate type is Recipe; see
        /// SetVisibleColumns.
        /// </summary>
        private bool _isRoundedBatchVisible;
        public bool IsRoundedBatchVisible
        {
            get => _isRoundedBatchVisible;
            private set
            {
                if (_isRoundedBatchVisible == value) return;
                _isRoundedBatchVisible = value;
                OnPropertyChanged(nameof(IsRoundedBatchVisible));
            }
        }

        private bool _isIngoingWeightVisible;
        public bool IsIngoingWeightVisible
        {
            get => _isIngoingWeightVisible;
            private set
            {
                if (_isIngoingWeightVisible == value) return;
                _isIngoingWeightVisible = value;
                OnPropertyChanged(nameof(IsIngoingWeightVisible));
            }
        }

        private bool _isValueTypeVisible;
        public bool IsValueTypeVisible
        {
            get => _isValueTypeVisible;
            private set
            {
                if (_isValueTypeVisible == value) return;
                _isValueTypeVisible = value;
                OnPropertyChanged(nameof(IsValueTypeVisible));
            }
        }

        private bool _isTypeVisible;
        public bool IsTypeVisible
        {
            get => _isTypeVisible;
            private set
            {
                if (_isTypeVisible == value) return;
                _isTypeVisible = value;
                OnPropertyChanged(nameof(IsTypeVisible));
            }
        }

        private bool _isCompositionTypeInSubRecipeVisible;
        public bool IsCompositionTypeInSubRecipeVisible
        {
            get => _isCompositionTypeInSubRecipeVisible;
            private set
            {
                if (_isCompositionTypeInSubRecipeVisible == value) return;
                _isCompositionTypeInSubRecipeVisible = value;
                OnPropertyChanged(nameof(IsCompositionTypeInSubRecipeVisible));
            }
        }

        /// <summary>
        /// Not set by SetVisibleColumns; only SetDeviationType changes it. It therefore starts as
        /// false, and every absolute deviation column stays hidden until SetDeviationType is
        /// called.
        /// </summary>
        private bool _isAbsoluteDeviationVisible;
        public bool IsAbsoluteDeviationVisible
        {
            get => _isAbsoluteDeviationVisible;
            private set
            {
                if (_isAbsoluteDeviationVisible == value) return;
                _isAbsoluteDeviationVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationSwingVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationLimitVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationVisible));
            }
        }

        /// <summary>
        /// Percentual counterpart of the absolute flag. It is also set only through
        /// SetDeviationType, and its setter notifies the three percentual combined properties.
        /// </summary>
        private bool _isPercentualDeviationVisible;
        public bool IsPercentualDeviationVisible
        {
            get => _isPercentualDeviationVisible;
            private set
            {
                if (_isPercentualDeviationVisible == value) return;
                _isPercentualDeviationVisible = value;
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationSwingVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationLimitVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationVisible));
            }
        }

        /// <summary>
        /// The combined flags are what the deviation columns bind to. For example, with min/max
        /// visible and absolute deviation off, Minimum and Maximum are shown while the absolute
        /// min/max deviation column is hidden.
        /// </summary>
        public bool IsAbsoluteDeviationMinMaxVisible => IsMinimumMaximumVisible && IsAbsoluteDeviationVisible;
        public bool IsPercentualDeviationMinMaxVisible => IsMinimumMaximumVisible && IsPercentualDeviationVisible;
        public bool IsAbsoluteDeviationSwingVisible => IsSwingMinMaxVisible && IsAbsoluteDeviationVisible;

        public bool IsPercentualDeviationSwingVisible => IsSwingMinMaxVisible && IsPercentualDeviationVisible;

        public bool IsAbsoluteDeviationLimitVisible => IsLowerUpperLimitVisible && IsAbsoluteDeviationVisible;

        public bool IsPercentualDeviationLimitVisible => IsLowerUpperLimitVisible && IsPercentualDeviationVisible;

        /// <summary>
        /// The constructor only prepares state: settings, formulas and the translated-enum helper.
        /// No grid or rows exist until InitializeGrid runs.
        /// </summary>
        public DeviationReportCompositionControlViewModel(ISharedConfiguration sharedstate, Formula sourceFormula, Formula targetFormula)
        {
            this._sharedState = sharedstate;
            this._wds = new WorkingDataSet(this.ClientContext);
            this._applicationSettings = new ApplicationSettings(this.ClientContext);
            // A missing key gives null, which falls back to 4 decimals. A stored JSON value such
            // as 2 gives two decimals for all numeric columns.
            var compositionDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            this._compositionDecimals = compositionDecimals == null ? 4 : compositionDecimals.FromJson<int>();

            this.SourceFormula = sourceFormula;
            this.TargetFormula = targetFormula;

            // Falls back to an empty string when the unit system or its composition unit is
            // missing, so the helper and the ingoing-weight header never receive null.
            var compositionUnit = this._wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            this.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(this.SourceFormula, compositionUnit);
            this.FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
        }

        /// <summary>
        /// Async factory, needed because a constructor cannot await InitializeGrid. The instance it
        /// returns already has its grid context and, when the comparison yields any, its rows.
        /// </summary>
        public static async Task<DeviationReportCompositionControlViewModel> Build(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetRecipe)
        {
            var deviationReportCompositionViewModel = new DeviationReportCompositionControlViewModel(sharedstate, sourceRecipe, targetRecipe);

            await deviationReportCompositionViewModel.InitializeGrid();

            return deviationReportCompositionViewModel;
        }

        /// <summary>
        /// Replaces GridContext with a newly built context. This also re-reads the configuration,
        /// because CreateCompositionContext calls SetVisibleColumns first.
        /// </summary>
        protected override void RebuildGrid()
        {
            this.GridContext = this.CreateCompositionContext();
        }

        /// <summary>
        /// The order matters. RebuildGrid sets the visibility flags through SetVisibleColumns, and
        /// both AddRow (row colouring) and SetParentsToShow read those flags. Building rows before
        /// the grid would therefore evaluate them with every flag false.
        /// </summary>
        public async Task InitializeGrid()
        {
            await base.OnInitialized();
            this.RebuildGrid();
            await this.RepopulateRowsForGrid();
        }

        /// <summary>
        /// Builds rows only when there are none. Repeated calls keep the existing collection, but a
        /// comparison that produced no rows is run again on each call.
        /// </summary>
        protected async override Task RepopulateRowsForGrid()
        {
            if (this.CompositionRows.IsNullOrEmpty())
                await this.BuildCompositionRows();
        }

        /// <summary>
        /// Each activation rebuilds the grid context, so configuration changes reach the columns
        /// and bands. The existing rows and their parent-shown flags are kept as they are.
        /// </summary>
        public async override Task OnActivated()
        {
            await base.OnActivated();
            this.RebuildGrid();
        }

        /// <summary>
        /// Copies the configuration switches into the visibility flags; the setters raise change
        /// notifications only for values that differ. Swing needs three conditions: its setting,
        /// swing being enabled in the data set, and validation against recipe constraints. Rounded
        /// batch needs its setting and the Recipe validate type.
        /// </summary>
        private void SetVisibleColumns()
        {
            this.IsMinimumMaximumVisible = this._sharedState.Configuration.Settings.CompositionMinMax;
            this.IsLowerUpperLimitVisible = this._sharedState.Configuration.Settings.CompositionLowerLimitUpperLimit;
            this.IsSwingMinMaxVisible = this._sharedState.Configuration.Settings.CompositionSwingMinSwingMax && this._wds.SwingEnabled() && this._sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            this.IsValueTypeVisible = this._sharedState.Configuration.Settings.CompositionValueType;
            this.IsCompositionTypeInSubRecipeVisible = this._sharedState.Configuration.Settings.CompositionTypeInSubRecipe;
            this.IsRoundedBatchVisible = this._sharedState.Configuration.Settings.CompositionRoundedBatch && this._sharedState.Configuration.Settings.ValidateType == BestmixRecipeCompositionDisplayType.Recipe.Name;
            this.IsIngoingWeightVisible = this._sharedState.Configuration.Settings.CompositionIngoingWeight;
            this.IsTypeVisible = this._sharedState.Configuration.Settings.CompositionType;
        }

        /// <summary>
        /// Creates the grid definition. Visibility is refreshed first because several columns, and
        /// the whole swing band, are added only when their flag is true at this moment.
        /// </summary>
        private NorrorelGridContext<DeviationRecipeCompositionRow> CreateCompositionContext()
        {
            var compositionUnit = this._wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            SetVisibleColumns();

            var ctx = new NorrorelGridContext<DeviationRecipeCompositionRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };
            // Code stays fixed while scrolling. Extended description, and status when statuses are
            // used, are added but start hidden.
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image).WithIsFixed(true);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
            if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
            { 
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            // Amount on type is always present, whatever the configuration.
            ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, false, this._compositionDecimals);

            if (this.IsTypeVisible)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TranslatedConstraintType);
            }

            if (this.IsValueTypeVisible)
            {
                ctx.AddFieldNumeric(this.FormulaTranslatedEnumHelper.FieldPercOrBatchToken, x => x.VisualAmountPercentageMain, false, this._compositionDecimals);
            }

            if (this.IsIngoingWeightVisible)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnit), x => x.VisualAmountAbsoluteMain, false, this._compositionDecimals);
            }

            if (this.IsCompositionTypeInSubRecipeVisible)
            {
                ctx.AddFieldNumeric(this.FormulaTranslatedEnumHelper.FieldPercOrBatchInSubRecipeToken, x => x.VisualAmountPercentageFE, false, this._compositionDecimals);
            }

            if (this.IsRoundedBatchVisible)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_RoundedBatch, x => x.RoundedBatch, false, this._compositionDecimals);
            }

            // Chooses the percentage or batch token from the working data set's display type. It
            // is inserted into the headers of every percentual deviation column.
            var percentageOrBatchToken = this._wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                ? BestmixToken.Field_Percentage
                : BestmixToken.Field_Batch;

            // Every field added so far is moved into one unnamed band that cannot be moved. This
            // must run before the constraint columns are added, since ForEach only reaches the
            // fields that already exist.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            ctx.GridFields.ForEach(x => x.Band = emptyBand);
            ctx.GridBands.Add(emptyBand);

            // Dynamic band: the grid re-evaluates the visibility lambda, so a change in
            // IsMinimumMaximumVisible shows or hides it without a new context.
            var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
            minMaxBand.WithDynamicIsVisible(() => this.IsMinimumMaximumVisible);
            ctx.GridBands.Add(minMaxBand);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => this.IsMinimumMaximumVisible);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => this.IsMinimumMaximumVisible);
            // The deviation columns bind to the combined flags, so they appear only when their
            // band is visible and the matching deviation type has been turned on through
            // SetDeviationType.
            ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => this.IsAbsoluteDeviationMinMaxVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageOrBatchToken), x => x.PercentualDeviationMinMax, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(minMaxBand)
                .WithDynamicIsVisible(() => this.IsPercentualDeviationMinMaxVisible);

            // Lower/upper limit band, built the same way as the min/max band and tied to
            // IsLowerUpperLimitVisible.
            var lowerUpperLimitBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
            lowerUpperLimitBand.WithDynamicIsVisible(() => this.IsLowerUpperLimitVisible);
            ctx.GridBands.Add(lowerUpperLimitBand);
            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => this.IsLowerUpperLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => this.IsLowerUpperLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationLowerUpper, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => this.IsAbsoluteDeviationLimitVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageOrBatchToken), x => x.PercentualDeviationLowerUpper, false, this._compositionDecimals)
                .WithIsSortable(true)
                .WithAllowMoving(true)
                .WithBand(lowerUpperLimitBand)
                .WithDynamicIsVisible(() => this.IsPercentualDeviationLimitVisible);

            // Unlike the other two bands, the swing band is created only when swing was visible at
            // build time. Its dynamic visibility can later hide it but cannot add it.
            if (this.IsSwingMinMaxVisible)
            {
                var swingBand = new NorrorelGridBand(BestmixToken.UiLabel_SwingMinSwingMax)
                    .WithAllowMoving(true)
                    .WithIsDynamic(true);
                swingBand.WithDynamicIsVisible(() => this.IsSwingMinMaxVisible);
                ctx.GridBands.Add(swingBand);
                ctx.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.SwingMinimum, false, this._compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingBand)
                    .WithDynamicIsVisible(() => this.IsSwingMinMaxVisible);
                ctx.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.SwingMaximum, false, this._compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingBand)
                    .WithDynamicIsVisible(() => this.IsSwingMinMaxVisible);
                ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationSwing, false, this._compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingBand)
                    .WithDynamicIsVisible(() => this.IsAbsoluteDeviationSwingVisible);
                ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageOrBatchToken), x => x.PercentualDeviationSwing, false, this._compositionDecimals)
                    .WithIsSortable(true)
                    .WithAllowMoving(true)
                    .WithBand(swingBand)
                    .WithDynamicIsVisible(() => this.IsPercentualDeviationSwingVisible);
            }

            // Expand and collapse act on this context and are always enabled.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, this.CommandBuilder.CreateAsync(() => ExpandAll(ctx)), () => true),
                new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, this.CommandBuilder.CreateAsync(() => CollapseAll(ctx)), () => true),
            };
            // The rows are supplied through a lambda, so assigning a new CompositionRows
            // collection reaches the grid without rebuilding the context. The grid shows the rows
            // as a tree.
            ctx.DynamicItems = () => this.CompositionRows;
            ctx.IsHierarchical = true;
            ctx.ShowAutoFilterRow = false;
            ctx.EnableCustomRowColoring = true;
            // The column layout is saved and restored under the composition grid layout key of the
            // deviation report.
            ctx.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_Composition_GridLayout);
            ctx.DynamicFixedFilter = () => this.FixedFilter;

            return ctx;
        }

        /// <summary>
        /// Sets both deviation types. The percentual setter runs first, then the absolute one, and
        /// each notifies the combined properties that depend on it. The six combined properties are
        /// then notified again by name. No work is awaited; the method completes synchronously.
        /// </summary>
        public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
        {
            this.IsPercentualDeviationVisible = percentualDeviationVisible;
            this.IsAbsoluteDeviationVisible = absoluteDeviationVisible;

            this.NotifyOfPropertyChange("IsAbsoluteDeviationMinMaxVisible");
            this.NotifyOfPropertyChange("IsPercentualDeviationMinMaxVisible");
            this.NotifyOfPropertyChange("IsAbsoluteDeviationLimitVisible");
            this.NotifyOfPropertyChange("IsPercentualDeviationLimitVisible");
            this.NotifyOfPropertyChange("IsAbsoluteDeviationSwingVisible");
            this.NotifyOfPropertyChange("IsPercentualDeviationSwingVisible");

            await Task.CompletedTask;
        }

        /// <summary>
        /// Compares source and target into a tree and receives a map of differences keyed by typed
        /// ids. MatchOnCode decides how materials are paired. The comparer then walks the tree and
        /// calls AddRow for each node to fill compositionRows.
        /// </summary>
        public async Task BuildCompositionRows()
        {
            var comparer = new CompareRecipeHelper(new BestmixSharedBusinessServices(this.SharedBusinessServices));
            var sourceTree = comparer.CreateDiffMaterialTree(this.SourceFormula, this.TargetFormula, out Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> diffMap, this._sharedState.Configuration.Settings.MatchOnCode);
            // The difference map is keyed by the target's dimension id. A target with no
            // FormulaDimension gives a single entry with key 0.
            var formulaTypes = new Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> { { this.TargetFormula.FormulaDimension == null ? 0 : this.TargetFormula.FormulaDimension.DimensionId, diffMap } };
            var compositionRows = new DeviationRecipeCompositionRowCollection();
            await comparer.TrackParentFormulasDeviation(compositionRows, sourceTree, this.SourceFormula, this.TargetFormula, formulaTypes, this.AddRow);

            // The filled collection is wrapped in a new instance and assigned, which raises the
            // change notification. Parent flags are set afterwards, over the final rows.
            this.CompositionRows = new DeviationRecipeCompositionRowCollection(compositionRows);
            this.SetParentsToShow();
        }

        /// <summary>
        /// Row factory callback for the comparer. It returns null when there is no source
        /// composition value, and otherwise a row built from the source value and the target
        /// constraints. Helpers, the reference value and the unit converter are created on every
        /// call, before the null check.
        /// </summary>
        private async Task<DeviationRecipeCompositionRow> AddRow(NorrorelTreeNode treeNode, CompositionValue sourceCompositionValue, MaterialConstraint sourceMaterialConstraint, MaterialConstraint targetMaterialConstraint, MainMaterialConstraint targetMainMaterialConstraint, SwingMaterialConstraint targetSwingMaterialConstraint)
        {
            var useRecipeVersions = this._applicationSettings.UseRecipeVersions;
            var pushPullCacheHelper = new FormulaPushPullFrameworkCacheHelper(this.SharedBusinessServices);
            var bestmixSharedBusinessServices = new BestmixSharedBusinessServices(this.SharedBusinessServices);
            var formulaHelper = new FormulaHelper(bestmixSharedBusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(bestmixSharedBusinessServices, formulaHelper);
            var sourceConvertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(this.TargetFormula);
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(bestmixSharedBusinessServices);
            if (sourceCompositionValue != null)
            {
                var rowToAdd = new DeviationRecipeCompositionRow(
                treeNode,
                sourceCompositionValue,
                sourceMaterialConstraint,
                targetMainMaterialConstraint,
                targetMaterialConstraint,
                targetSwingMaterialConstraint,
                useRecipeVersions,
                this.FormulaTranslatedEnumHelper.Token);

                // Only when validating against framework constraints, and only when there is a
                // target material constraint, are the row's constraint values replaced by
                // framework values scaled by a factor.
                if (this._sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.FrameworkConstraints.Name && targetMaterialConstraint != null)
                {
                    // The factor comes from the target formula and the constraint type.
                    // ApplyFactor100 may return null, and then the factor falls back to 1.0, so
                    // the framework values are applied unscaled.
                    var factor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(this.TargetFormula, this.TargetFormula, targetMaterialConstraint.ConstraintType, sourceConvertReferenceValueFromBase, unitCompositionConverter);
                    var adjustFactor = formulaHelper.ApplyFactor100(this.TargetFormula, this.TargetFormula, factor, targetMaterialConstraint.ConstraintType.IsAbsOrDmConstraint());
                    factor = adjustFactor ?? 1.0;

                    // A constraint without a min/max or limits command id gets a null command, and
                    // the matching framework values are then skipped.
                    PushPullCommand minMaxCommand = targetMaterialConstraint.MinMaxCommandId != null
                        ? await pushPullCacheHelper.GetPushPullCommand(targetMaterialConstraint.MinMaxCommandId.Value)
                        : null;
                    PushPullCommand limitsCommand = targetMaterialConstraint.LimitsCommandId != null
                        ? await pushPullCacheHelper.GetPushPullCommand(targetMaterialConstraint.LimitsCommandId.Value)
                        : null;

                    // Runs whenever this branch is entered, even when neither command resolves.
                    // Only the modes whose command is non-null are then filled through
                    // SetFrameworkMaterialConstraint.
                    rowToAdd.ClearMaterialConstraint();
                    if (minMaxCommand is not null)
                    {
                        var minMax = await pushPullCacheHelper.GetFrameworkMaterialConstraint(this.TargetFormula as Recipe, targetMaterialConstraint, FormulaPushPullRestoreMode.MinMax);
                        rowToAdd.SetFrameworkMaterialConstraint(minMax, FormulaPushPullRestoreMode.MinMax, factor);
                    }
                    if (limitsCommand is not null)
                    {
                        var limits = await pushPullCacheHelper.GetFrameworkMaterialConstraint(this.TargetFormula as Recipe, targetMaterialConstraint, FormulaPushPullRestoreMode.Limits);
                        rowToAdd.SetFrameworkMaterialConstraint(limits, FormulaPushPullRestoreMode.Limits, factor);
                    }
                }
                // Colours the row from its min/max and lower/upper deviations, each gated by its
                // current visibility flag. The swing part is always passed as disabled with 0.
                this.SetRowColors(rowToAdd, this.IsMinimumMaximumVisible, rowToAdd.AbsoluteDeviationMinMax, this.IsLowerUpperLimitVisible, rowToAdd.AbsoluteDeviationLowerUpper, false, 0d);

                return rowToAdd;
            }

            return null;
        }

        /// <summary>
        /// Builds a new filter from the chosen option and the visibility flags at call time, then
        /// replaces FixedFilter. Any option other than WithConstraints or WithDeviation yields a
        /// filter with no fields.
        /// </summary>
        public override void ApplyFilter(string deviationReportFilterOption)
        {
            var filter = new NorrorelFilter<DeviationRecipeCompositionRow>();

            // Each visible group appends three fields: the constraint-parent flag, then its two
            // constraint values tested for not-null. For example, with min/max and limits both
            // visible, six fields are added.
            if (deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
            {
                if (this.IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Minimum, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Maximum, NorrorelFilterOperator.NotNull, true);
                }

                if (this.IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.UpperLimit, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.LowerLimit, NorrorelFilterOperator.NotNull, true);
                }

                if (this.IsSwingMinMaxVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SwingMaximum, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SwingMinimum, NorrorelFilterOperator.NotNull, true);
                }
            }
            else if (deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
            {
                if (this.IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.NotNull, true);
                }

                if (this.IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.NotNull, true);
                }

                if (this.IsSwingMinMaxVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equal, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationSwing, NorrorelFilterOperator.NotNull, true);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationSwing, NorrorelFilterOperator.NotNull, true);
                }
            }

            this.FixedFilter = filter;
        }

        /// <summary>
        /// For every row, looks up its ancestors in the whole collection and flags them when the
        /// row has a deviation or a constraint in a visible group. ApplyFilter tests these flags.
        /// </summary>
        private void SetParentsToShow()
        {
            foreach (var currentStructureComposition in this.CompositionRows)
            {
                var parents = currentStructureComposition.FindAllParents(this.CompositionRows);
                if (currentStructureComposition.HasMinMaxDeviation(this.IsMinimumMaximumVisible) ||
                    currentStructureComposition.HasLowerUpperLimitDeviation(this.IsLowerUpperLimitVisible) ||
                    currentStructureComposition.HasSwingMinMaxDeviation(this.IsSwingMinMaxVisible))
                {
                    // Flags are only ever set to true here. A parent flagged by any one descendant
                    // stays flagged, and rows built under earlier flag values are not reset.
                    parents.ForEach(x => x.IsDeviationParentShown = true);
                }
                if (currentStructureComposition.HasMinMaxConstraint(this.IsMinimumMaximumVisible) ||
                    currentStructureComposition.HasLowerUpperLimitConstraint(this.IsLowerUpperLimitVisible) ||
                    currentStructureComposition.HasSwingMinMaxConstraint(this.IsSwingMinMaxVisible))
                {
                    parents.ForEach(x => x.IsConstraintParentShown = true);
                }
            }
        }
    }
}
