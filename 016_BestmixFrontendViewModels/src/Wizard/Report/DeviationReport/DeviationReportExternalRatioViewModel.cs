/*
 * Shows the external ratio constraints of a source and a target formula side by side in a
 * deviation report grid, with optional minimum/maximum and lower/upper limit sections and their
 * deviation columns. Build creates the view model and awaits the inherited InitializeGrid before
 * returning it. RebuildGrid reads the configured column flags and builds a fresh grid context.
 * RepopulateRowsForGrid fills ExternalRatioRows using those same flags. The grid reads rows,
 * filter and banded-column visibility through delegates, so assigning ExternalRatioRows or
 * FixedFilter, or changing a flag through ApplyFilter or SetDeviationType, takes effect without
 * rebuilding the context.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport
{
    /// <summary>
    /// Adds ratio-specific columns, visibility flags and row filtering on top of the shared
    /// external constraint deviation view model.
    /// </summary>
    public class DeviationReportExternalRatioViewModel : DeviationReportExternalConstraintViewModel
    {
        /// <summary>
        /// Rows currently shown; the grid reads this through the DynamicItems delegate rather than
        /// holding its own copy.
        /// </summary>
        private DeviationRecipeExternalConstraintRowCollection m_externalratio;

        /// <summary>
        /// Filter the grid reads through DynamicFixedFilter; it is replaced as a whole by
        /// ApplyFilter.
        /// </summary>
        private NorrorelFilter<DeviationRecipeExternalConstraintRow> m_fixedfilter;
        /// <summary>
        /// Only SetDeviationType changes this; it stays false until that call, which hides both
        /// absolute deviation columns.
        /// </summary>
        private bool m_isabsolutedeviationvisible;

        /// <summary>
        /// These four flags are loaded from configuration settings by SetVisibleColumns on each
        /// grid rebuild.
        /// </summary>
        private bool m_isminimummaximumvisible;
        private bool m_ispercentualdeviationvisible;
        private bool m_isingoingweightvisible;
        private bool m_isupperlowerlimitvisible;
        private bool m_istypevisible;

        /// <summary>
        /// The base constructor runs first, so SourceFormula is already set when the ratio
        /// constraint enums are registered. Registration happens here, before any rows are built.
        /// </summary>
        public DeviationReportExternalRatioViewModel(ISharedConfiguration sharedstate, Formula sourceFormula, Formula targetFormula) : base(sharedstate, sourceFormula, targetFormula)
        {
            FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
            FormulaTranslatedEnumHelper.RegisterTranslatedExternalConstraintsEnums(BestmixExternalMaterialConstraintType.Ratio, SourceFormula);
        }

        /// <summary>
        /// Async factory, because a constructor cannot await grid initialisation; callers get an
        /// instance whose InitializeGrid has already completed.
        /// </summary>
        public static async Task<DeviationReportExternalRatioViewModel> Build(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetRecipe)
        {
            var viewModel = new DeviationReportExternalRatioViewModel(sharedstate, sourceRecipe, targetRecipe);

            await viewModel.InitializeGrid();

            return viewModel;
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.Field_ExternalRatio; }
        }

        /// <summary>
        /// Setter raises a change notification only when a different collection is assigned, so
        /// reassigning the same instance does not refresh bindings.
        /// </summary>
        public DeviationRecipeExternalConstraintRowCollection ExternalRatioRows
        {
            get
            {
                return m_externalratio;
            }

            private set
            {
                if (Equals(m_externalratio, value))
                    return;

                m_externalratio = value;
                OnPropertyChanged(() => ExternalRatioRows);
            }
        }

        public NorrorelFilter<DeviationRecipeExternalConstraintRow> FixedFilter
        {
            get
            {
                return m_fixedfilter;
            }

            private set
            {
                if (Equals(m_fixedfilter, value))
                    return;

                m_fixedfilter = value;
                OnPropertyChanged(() => FixedFilter);
            }
        }

        /// <summary>
        /// Controls the minimum/maximum band. The two min/max deviation properties are computed
        /// from this flag, so the setter notifies them as well as itself.
        /// </summary>
        public bool IsMinimumMaximumVisible
        {
            get { return m_isminimummaximumvisible; }

            private set
            {
                if (m_isminimummaximumvisible == value)
                    return;

                m_isminimummaximumvisible = value;
                OnPropertyChanged(() => IsAbsoluteDeviationMinMaxVisible);
                OnPropertyChanged(() => IsPercentualDeviationMinMaxVisible);
                OnPropertyChanged(() => IsMinimumMaximumVisible);
            }
        }

        /// <summary>
        /// Controls the lower/upper limit band; the setter also notifies the two limit deviation
        /// properties derived from it.
        /// </summary>
        public bool IsLowerUpperLimitVisible
        {
            get { return m_isupperlowerlimitvisible; }

            private set
            {
                if (m_isupperlowerlimitvisible == value)
                    return;

                m_isupperlowerlimitvisible = value;
                OnPropertyChanged(() => IsAbsoluteDeviationLimitVisible);
                OnPropertyChanged(() => IsPercentualDeviationLimitVisible);
                OnPropertyChanged(() => IsLowerUpperLimitVisible);
            }
        }

        public bool IsIngoingWeightVisible
        {
            get { return m_isingoingweightvisible; }

            private set
            {
                if (m_isingoingweightvisible == value)
                    return;

                m_isingoingweightvisible = value;
                OnPropertyChanged(() => IsIngoingWeightVisible);
            }
        }

        /// <summary>
        /// Read only once, when the grid context is built; changing it later does not add or remove
        /// the type column until the next rebuild.
        /// </summary>
        public bool IsTypeVisible
        {
            get { return m_istypevisible; }

            private set
            {
                if (m_istypevisible == value)
                    return;

                m_istypevisible = value;
                OnPropertyChanged(() => IsTypeVisible);
            }
        }

        /// <summary>
        /// Setter notifies both absolute deviation columns, the min/max one and the limit one,
        /// because each combines this flag with a section flag.
        /// </summary>
        public bool IsAbsoluteDeviationVisible
        {
            get
            {
                return m_isabsolutedeviationvisible;
            }

            private set
            {
                if (m_isabsolutedeviationvisible == value)
                    return;

                m_isabsolutedeviationvisible = value;
                OnPropertyChanged(() => IsAbsoluteDeviationMinMaxVisible);
                OnPropertyChanged(() => IsAbsoluteDeviationLimitVisible);
                OnPropertyChanged(() => IsAbsoluteDeviationVisible);
            }
        }

        public bool IsPercentualDeviationVisible
        {
            get
            {
                return m_ispercentualdeviationvisible;
            }

            private set
            {
                if (m_ispercentualdeviationvisible == value)
                    return;

                m_ispercentualdeviationvisible = value;
                OnPropertyChanged(() => IsPercentualDeviationMinMaxVisible);
                OnPropertyChanged(() => IsPercentualDeviationLimitVisible);
                OnPropertyChanged(() => IsPercentualDeviationVisible);
            }
        }

        /// <summary>
        /// True only when both the section and the deviation kind are on; for example, min/max
        /// shown but absolute deviation off gives false, which hides the absolute column in the
        /// min/max band.
        /// </summary>
        public bool IsAbsoluteDeviationMinMaxVisible
        {
            get
            {
                return IsMinimumMaximumVisible && IsAbsoluteDeviationVisible;
            }
        }

        public bool IsPercentualDeviationMinMaxVisible
        {
            get
            {
                return IsMinimumMaximumVisible && IsPercentualDeviationVisible;
            }
        }

        public bool IsAbsoluteDeviationLimitVisible
        {
            get
            {
                return IsLowerUpperLimitVisible && IsAbsoluteDeviationVisible;
            }
        }

        public bool IsPercentualDeviationLimitVisible
        {
            get
            {
                return IsLowerUpperLimitVisible && IsPercentualDeviationVisible;
            }
        }

        /// <summary>
        /// Replaces the whole grid context, which re-reads the configuration flags through
        /// SetVisibleColumns.
        /// </summary>
        protected override void RebuildGrid()
        {
            GridContext = CreateExternalRatioContext();
        }

        /// <summary>
        /// Passes the current min/max and limit flags, so rows match the columns only if
        /// SetVisibleColumns has already run; before that, both flags are still false.
        /// </summary>
        protected override async Task RepopulateRowsForGrid()
        {
             ExternalRatioRows = await BuildExternalConstraintRows(SourceFormula, TargetFormula, BestmixExternalMaterialConstraintType.Ratio, FormulaTranslatedEnumHelper, IsMinimumMaximumVisible, IsLowerUpperLimitVisible, false);
        }

        /// <summary>
        /// Assigning through the private setters raises notifications only for flags whose value
        /// actually changed. The absolute and percentual deviation flags are not read from settings
        /// here.
        /// </summary>
        private void SetVisibleColumns()
        {
            IsMinimumMaximumVisible = SharedState.Configuration.Settings.ExternalRatioMinMax;
            IsLowerUpperLimitVisible = SharedState.Configuration.Settings.ExternalRatioLowerUpper;
            IsIngoingWeightVisible = SharedState.Configuration.Settings.ExternalRatioIngoingWeight;
            IsTypeVisible = SharedState.Configuration.Settings.ExternalRatioConstraintType;
        }

        /// <summary>
        /// Builds the grid in three bands: an unnamed fixed band holding the identifying columns,
        /// then a min/max band and a limit band. Each dynamic band has a measure column, a second
        /// measure column, an absolute deviation column and a percentual deviation column.
        /// </summary>
        private NorrorelGridContext<DeviationRecipeExternalConstraintRow> CreateExternalRatioContext()
        {
            var workingDataset = new WorkingDataSet(ClientContext);
            // Falls back to an empty unit label when the working data set has no unit system or no
            // composition unit description.
            var unit = workingDataset.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            // Must run before the IsTypeVisible and IsIngoingWeightVisible checks below, because
            // those two columns are included or left out at build time rather than through a
            // visibility delegate.
            SetVisibleColumns();
            var context = new NorrorelGridContext<DeviationRecipeExternalConstraintRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // Added but hidden by default.
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, false, CompositionDecimals);

            if (IsTypeVisible)
                context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TranslatedConstraintType);

            if (IsIngoingWeightVisible)
                context.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(unit), x => x.VisualAmountAbsoluteMain, false, CompositionDecimals);

            // Labels the percentual deviation columns as a percentage when the composition display
            // type is InPercent, and as a batch value for any other display type.
            var displayToken = CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ?
                               BestmixToken.Field_Percentage : BestmixToken.Field_Batch;

            // The unnamed band is not movable, which keeps the identifying columns in place.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            // Assigns the unnamed band to every field added so far; the banded fields below are
            // added afterwards, so this loop does not reach them.
            context.GridFields.ForEach(x => x.Band = emptyBand);
            context.GridBands.Add(emptyBand);

            // Band visibility is a delegate evaluated by the grid, so toggling
            // IsMinimumMaximumVisible shows or hides the band without building a new context.
            var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum).WithAllowMoving(true).WithIsDynamic(true);
            minMaxBand.WithDynamicIsVisible(() => IsMinimumMaximumVisible);
            context.GridBands.Add(minMaxBand);

            context.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(minMaxBand)
                   .WithDynamicIsVisible(() => IsMinimumMaximumVisible);

            context.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(minMaxBand)
                   .WithDynamicIsVisible(() => IsMinimumMaximumVisible);

            // Appears only when both the min/max section and absolute deviation are enabled.
            context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(minMaxBand)
                   .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);

            // Uses the same deviation token as the limit band's percentual column, parameterised
            // with the percentage or batch label.
            context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(displayToken), x => x.PercentualDeviationMinMax, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(minMaxBand)
                   .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);


            // Mirrors the min/max band for the lower and upper limits, with visibility driven by
            // IsLowerUpperLimitVisible.
            var limitBand = new NorrorelGridBand(BestmixToken.UiLabel_LowerLimitUpperLimit).WithAllowMoving(true).WithIsDynamic(true);
            limitBand.WithDynamicIsVisible(() => IsLowerUpperLimitVisible);
            context.GridBands.Add(limitBand);

            context.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.LowerLimit, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(limitBand)
                   .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);

            context.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.UpperLimit, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(limitBand)
                   .WithDynamicIsVisible(() => IsLowerUpperLimitVisible);

            context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationLowerUpper, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(limitBand)
                   .WithDynamicIsVisible(() => IsAbsoluteDeviationLimitVisible);

            context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(displayToken), x => x.PercentualDeviationLowerUpper, false, CompositionDecimals)
                   .WithIsSortable(true)
                   .WithAllowMoving(true)
                   .WithBand(limitBand)
                   .WithDynamicIsVisible(() => IsPercentualDeviationLimitVisible);

            // Returns whatever collection is in ExternalRatioRows at the time the grid asks, so
            // repopulating rows does not require a rebuild.
            context.DynamicItems = () => ExternalRatioRows;
            context.ShowAutoFilterRow = false;
            context.EnableCustomRowColoring = true;

            // Grid layout for this grid is stored under its own user-setting key.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_ExternalRatio_GridLayout);
            // The grid reads the latest filter through this delegate, so ApplyFilter only needs to
            // replace FixedFilter.
            context.DynamicFixedFilter = () => FixedFilter;

            return context;
        }

        /// <summary>
        /// Builds filter fields only for sections that are currently visible, each joined with Or.
        /// If neither section is visible, or the option matches neither known filter name, the new
        /// filter has no fields.
        /// </summary>
        public override void ApplyFilter(string deviationReportFilterOption)
        {
            var filter = new NorrorelFilter<DeviationRecipeExternalConstraintRow>();

            // WithConstraints filters on the raw constraint columns: minimum and maximum, and
            // upper and lower limit.
            if (deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
            {
                if (IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Minimum, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Maximum, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                }

                if (IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.UpperLimit, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.LowerLimit, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                }
            }
            else if (deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
            {
                if (IsMinimumMaximumVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                }

                if (IsLowerUpperLimitVisible)
                {
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationLowerUpper, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationLowerUpper, NorrorelFilterOperator.NotEquals, true, NorrorelFilterFieldParenthesisMode.None);
                }
            }

            // A new filter instance is assigned on every call.
            FixedFilter = filter;
        }

        /// <summary>
        /// Setting the percentual flag and then the absolute flag lets each setter notify its own
        /// derived properties. The four explicit notifications that follow are still raised when
        /// neither flag changed, because the setters return early on an unchanged value.
        /// </summary>
        public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
        {
            IsPercentualDeviationVisible = percentualDeviationVisible;
            IsAbsoluteDeviationVisible = absoluteDeviationVisible;
            NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
            NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
            NotifyOfPropertyChange(nameof(IsAbsoluteDeviationLimitVisible));
            NotifyOfPropertyChange(nameof(IsPercentualDeviationLimitVisible));

            // Nothing here waits on real work; the returned task is already complete.
            await Task.CompletedTask;
        }
    }
}
