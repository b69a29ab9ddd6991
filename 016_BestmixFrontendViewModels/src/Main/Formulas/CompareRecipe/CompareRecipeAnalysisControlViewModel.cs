/*
 * Drives the analysis tab of a recipe comparison. It builds a banded grid that shows each
 * nutrient's constraint values for a source and a target recipe side by side, loads the rows from
 * a shared server function, and turns a chosen filter option into a fixed grid filter.
 * CreateAnalysisContext lays out the columns once per RebuildGrid call. The grid reads the rows
 * and the filter back through expressions over the Rows and FixedFilter properties, so
 * RepopulateRowsForGrid and ApplyFilter can change what is shown without building the grid again.
 * Band visibility follows the comparison settings in Configuration, read each time a visibility
 * property is evaluated. The two swing bands are built only when the working data set reports
 * swing as enabled, and ApplyFilter adds swing conditions only under the same check.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    /// <summary>
    /// Uses the row collection, fixed filter, configuration, helper and difference-column
    /// visibility flags that CompareRecipeTabViewModelBase provides, and supplies the
    /// analysis-specific grid layout, row loading and filter rules through its overrides.
    /// </summary>
    public class CompareRecipeAnalysisControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeAnalysisRowCollection, CompareRecipeAnalysisRow>
    {
        /// <summary>
        /// Identifies the stored layout settings for this grid; CreateAnalysisContext passes it to
        /// GetOrCreateUserSetting and is its only reader in this class.
        /// </summary>
        private readonly NorrorelUserSettingKey _gridUserSettingKey;

        /// <summary>
        /// Created once in the constructor from the client context and kept for the lifetime of the
        /// view model.
        /// </summary>
        private readonly WorkingDataSet _wds;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;

        /// <summary>
        /// Each Is...Visible property reads the current comparison setting on every access rather
        /// than caching it. The band and column visibility lambdas in CreateAnalysisContext and the
        /// checks in ApplyFilter therefore see a setting change the next time they are evaluated.
        /// </summary>
        public bool IsValueVisible => Configuration.Settings.AnalysisValue;

        public bool IsTargetVisible => Configuration.Settings.AnalysisTarget;

        public bool IsMinimumVisible => Configuration.Settings.AnalysisMinimum;

        public bool IsMaximumVisible => Configuration.Settings.AnalysisMaximum;

        public bool IsLowerLimitVisible => Configuration.Settings.AnalysisLower;

        public bool IsUpperlimitVisible => Configuration.Settings.AnalysisUpper;

        public bool IsSwingMinVisible => Configuration.Settings.AnalysisSwingMinimum;

        public bool IsSwingMaxVisible => Configuration.Settings.AnalysisSwingMaximum;

        /// <summary>
        /// Takes the shared comparison helper, which is handed to the base class, and the key under
        /// which this grid's user settings are stored.
        /// </summary>
        public CompareRecipeAnalysisControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey)
            : base(viewModelHelper)
        {
            _gridUserSettingKey = gridUserSettingKey;
            // The working data set is used only to ask whether swing is enabled when the grid
            // columns are built and when the filter is applied.
            _wds = new WorkingDataSet((INorrorelContext)base.ClientContext);
        }

        /// <summary>
        /// Replaces the whole grid context, so any change to the column layout, including the swing
        /// bands appearing or disappearing, takes effect only through this call.
        /// </summary>
        protected override void RebuildGrid()
        {
            GridContext = CreateAnalysisContext();
        }

        /// <summary>
        /// Asks the shared server function for the analysis rows, passing the comparison's shared
        /// state and no extra argument, and reads the rows from the JSON in the response. The
        /// deserialized rows are copied into the existing Rows collection with ReplaceAll instead
        /// of assigning a new collection. The grid's DynamicItems expression therefore keeps
        /// reading the same collection instance.
        /// </summary>
        protected override async Task RepopulateRowsForGrid()
        {
            var norrorelResponse = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForAnalysisTab, null);
            string json = norrorelResponse.Result.Json;
            // The null is cast only to select the FromJson overload that takes
            // JsonSerializerSettings.
            CompareRecipeAnalysisRowCollection compareRecipeAnalysisRowCollection = json.FromJson<CompareRecipeAnalysisRowCollection>((JsonSerializerSettings)null);
            // The cast selects the ReplaceAll overload taking a sequence of rows; the deserialized
            // collection is passed as that sequence.
            Rows.ReplaceAll((IEnumerable<CompareRecipeAnalysisRow>)compareRecipeAnalysisRowCollection);
        }

        /// <summary>
        /// Builds the grid after the base initialization and makes sure Rows is not null when
        /// initialization ends, so the DynamicItems expression and later ReplaceAll calls have a
        /// collection to work on.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Building the grid before Rows exists works because the DynamicItems lambda reads the
            // Rows property when the grid evaluates it, not when the context is created.
            RebuildGrid();
            // A collection that already exists at this point is kept rather than replaced.
            if (Rows == null)
            {
                Rows = new CompareRecipeAnalysisRowCollection();
            }
        }

        /// <summary>
        /// Adds nothing to the base activation; neither the grid nor the rows are rebuilt here.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        /// <summary>
        /// Builds the full column layout: a fixed, unlabeled band with the nutrient identification
        /// columns, then one movable band per constraint kind, each holding the same four numeric
        /// columns. With swing enabled this gives 9 bands and 5 + 8 × 4 = 37 fields. Without swing
        /// it gives 7 bands and 5 + 6 × 4 = 29 fields.
        /// </summary>
        private NorrorelGridContext<CompareRecipeAnalysisRow> CreateAnalysisContext()
        {
            // GridBands is created here because every band below is added to it.
            NorrorelGridContext<CompareRecipeAnalysisRow> norrorelGridContext = new NorrorelGridContext<CompareRecipeAnalysisRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };
            norrorelGridContext.AddFieldLabel(FormulaAnalysisGridFieldKey.Code, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.NutrientCode));
            norrorelGridContext.AddFieldLabel(FormulaAnalysisGridFieldKey.Descr, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.NutrientDescription));
            // The extended description column starts hidden and, unlike the numeric columns, has
            // no visibility lambda tied to a setting.
            norrorelGridContext.AddFieldLabel(FormulaAnalysisGridFieldKey.ExtDescr, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.NutrientExtendedDescription)).WithIsVisible(false);
            norrorelGridContext.AddFieldLabel(FormulaAnalysisGridFieldKey.Unit, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.NutrientUnitName));
            norrorelGridContext.AddFieldLabel(FormulaAnalysisGridFieldKey.Type, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.ConstraintTypeDisplayValue));
            // The leading band has an empty caption, cannot be moved and is marked fixed, which
            // keeps the nutrient columns together while the constraint bands can be reordered.
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(allowMoving: false).WithIsFixed(true);
            // This ForEach must stay between the label fields and the first numeric field. At this
            // point GridFields holds only the fields added so far, the five label fields. Moved
            // further down, it would also pull the numeric fields into the empty band and override
            // their WithBand assignments.
            norrorelGridContext.GridFields.ForEach(delegate (NorrorelGridField x)
            {
                x.Band = emptyBand;
            });
            norrorelGridContext.GridBands.Add(emptyBand);
            // Every constraint band follows this pattern: movable, dynamic, and visible according
            // to one configuration setting through a lambda. Four numeric columns follow it, for
            // source, target, absolute difference and percentage difference.
            NorrorelGridBand gridBand = new NorrorelGridBand(NorrorelTranslateToken.Value).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand.WithDynamicIsVisible(() => IsValueVisible);
            norrorelGridContext.GridBands.Add(gridBand);
            // Source and target columns take their decimal places per row from NumberOfDecimals
            // and are neither sortable nor movable. They repeat the band's visibility condition on
            // the field itself. Their captions come from the helper's SourceHeaderToken and
            // TargetHeaderToken rather than from fixed tokens.
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintValue), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsValueVisible)
                .WithBand(gridBand);
            // Only the target column of each band carries the CompareReport header image.
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintValue), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsValueVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand);
            // The difference columns take their visibility from the shared base-class flags, not
            // from this band's setting, so one flag switches the absolute difference column of
            // every band at once.
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.ValueDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand);
            // The percentage difference always uses a fixed 2 decimals instead of the row's
            // NumberOfDecimals. For example, a row with NumberOfDecimals 4 shows its source and
            // target values with 4 decimals and its percentage with 2.
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.ValueDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand);
            NorrorelGridBand gridBand2 = new NorrorelGridBand(NorrorelTranslateToken.Target).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand2.WithDynamicIsVisible(() => IsTargetVisible);
            norrorelGridContext.GridBands.Add(gridBand2);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintTarget), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsTargetVisible)
                .WithBand(gridBand2);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintTarget), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsTargetVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand2);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand2);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand2);
            NorrorelGridBand gridBand3 = new NorrorelGridBand(NorrorelTranslateToken.Minimum).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand3.WithDynamicIsVisible(() => IsMinimumVisible);
            norrorelGridContext.GridBands.Add(gridBand3);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintMinimum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsMinimumVisible)
                .WithBand(gridBand3);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintMinimum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsMinimumVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand3);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MinimumDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand3);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MinimumDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand3);
            NorrorelGridBand gridBand4 = new NorrorelGridBand(NorrorelTranslateToken.Maximum).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand4.WithDynamicIsVisible(() => IsMaximumVisible);
            norrorelGridContext.GridBands.Add(gridBand4);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintMaximum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsMaximumVisible)
                .WithBand(gridBand4);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintMaximum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsMaximumVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand4);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MaximumDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand4);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MaximumDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand4);
            // The lower and upper limit bands take their captions from Bestmix field tokens, while
            // the value, target, minimum and maximum bands use framework tokens.
            NorrorelGridBand gridBand5 = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand5.WithDynamicIsVisible(() => IsLowerLimitVisible);
            norrorelGridContext.GridBands.Add(gridBand5);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintLowerLimit), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsLowerLimitVisible)
                .WithBand(gridBand5);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintLowerLimit), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsLowerLimitVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand5);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.LowerLimitDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand5);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.LowerLimitDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand5);
            NorrorelGridBand gridBand6 = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
            gridBand6.WithDynamicIsVisible(() => IsUpperlimitVisible);
            norrorelGridContext.GridBands.Add(gridBand6);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintUpperLimit), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsUpperlimitVisible)
                .WithBand(gridBand6);
            norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintUpperLimit), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsUpperlimitVisible)
                .WithHeaderImage(BestmixImage.CompareReport)
                .WithBand(gridBand6);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.UpperLimitDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                .WithBand(gridBand6);
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.UpperLimitDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                .WithBand(gridBand6);
            // Swing is checked only here, at build time; if it changes later, the swing bands
            // appear or disappear only after RebuildGrid runs again.
            if (_wds.SwingEnabled())
            {
                // The swing minimum and maximum bands use the same four-column pattern as the
                // other bands, with IsSwingMinVisible and IsSwingMaxVisible as their conditions.
                NorrorelGridBand gridBand7 = new NorrorelGridBand(BestmixToken.Field_SwingMin).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
                gridBand7.WithDynamicIsVisible(() => IsSwingMinVisible);
                norrorelGridContext.GridBands.Add(gridBand7);
                norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintSwingMinimum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsSwingMinVisible)
                    .WithBand(gridBand7);
                norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintSwingMinimum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsSwingMinVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(gridBand7);
                norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMinimumDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(gridBand7);
                norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMinimumDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(gridBand7);
                NorrorelGridBand gridBand8 = new NorrorelGridBand(BestmixToken.Field_SwingMax).WithAllowMoving(allowMoving: true).WithIsDynamic(isDynamic: true);
                gridBand8.WithDynamicIsVisible(() => IsSwingMaxVisible);
                norrorelGridContext.GridBands.Add(gridBand8);
                norrorelGridContext.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintSwingMaximum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsSwingMaxVisible)
                    .WithBand(gridBand8);
                norrorelGridContext.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintSwingMaximum), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsSwingMaxVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(gridBand8);
                norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Difference, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMaximumDifference), hideIfEmptyColumn: false, (Expression<Func<CompareRecipeAnalysisRow, int?>>)((CompareRecipeAnalysisRow x) => x.NumberOfDecimals)).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(gridBand8);
                norrorelGridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMaximumDifferencePerc), hideIfEmptyColumn: false, 2).WithIsSortable(isSortable: false).WithAllowMoving(allowMoving: false).WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(gridBand8);
            }
            // Rows and FixedFilter are handed over as expressions over this view model's
            // properties rather than as values. Replacing the row contents, or assigning a new
            // FixedFilter in ApplyFilter, is therefore picked up without rebuilding the context.
            norrorelGridContext.DynamicItems = (Expression<Func<IEnumerable<CompareRecipeAnalysisRow>>>)((() => Rows));
            norrorelGridContext.ShowAutoFilterRow = true;
            // Layout settings are looked up, or created, under the key given to the constructor.
            norrorelGridContext.UserSettings = (IControlUserSetting)base.UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            norrorelGridContext.DynamicFixedFilter = (Expression<Func<INorrorelFilter>>)((() => FixedFilter));
            return norrorelGridContext;
        }

        /// <summary>
        /// Rebuilds FixedFilter from scratch on every call, based on a filter option name.
        /// WithValues adds a condition on the source and target value of every visible band.
        /// WithDifference adds one on the absolute difference of every visible band. Any other name
        /// leaves the new filter empty, which replaces and so clears an earlier filter, and
        /// percentage difference columns are never filtered on. Example: with only Value and
        /// Minimum visible, WithValues adds four conditions and WithDifference adds two
        /// (ValueDifference and MinimumDifference).
        /// </summary>
        public override void ApplyFilter(string compareRecipeFilterOption)
        {
            NorrorelFilter<CompareRecipeAnalysisRow> norrorelFilter = new NorrorelFilter<CompareRecipeAnalysisRow>();
            // Options are matched by Name using C# string equality, which is ordinal and
            // case-sensitive, so the value passed in must match the Name exactly.
            if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
            {
                // Visibility is read when ApplyFilter is called; showing or hiding a band
                // afterwards leaves the filter unchanged until ApplyFilter runs again.
                if (IsValueVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintValue));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintValue));
                }
                if (IsTargetVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintTarget));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintTarget));
                }
                if (IsMinimumVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintMinimum));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintMinimum));
                }
                if (IsMaximumVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintMaximum));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintMaximum));
                }
                if (IsLowerLimitVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintLowerLimit));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintLowerLimit));
                }
                if (IsUpperlimitVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintUpperLimit));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintUpperLimit));
                }
                // These conditions apply only when swing is enabled, as the swing bands are built
                // in CreateAnalysisContext only then.
                if (IsSwingMinVisible && _wds.SwingEnabled())
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintSwingMinimum));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintSwingMinimum));
                }
                if (IsSwingMaxVisible && _wds.SwingEnabled())
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SourceConstraintSwingMaximum));
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetConstraintSwingMaximum));
                }
            }
            else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
            {
                // In this branch only the absolute difference column of each visible band is
                // checked, never the source or target values.
                if (IsValueVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.ValueDifference));
                }
                if (IsTargetVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.TargetDifference));
                }
                if (IsMinimumVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MinimumDifference));
                }
                if (IsMaximumVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.MaximumDifference));
                }
                if (IsLowerLimitVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.LowerLimitDifference));
                }
                if (IsUpperlimitVisible)
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.UpperLimitDifference));
                }
                // The same swing check as in the WithValues branch keeps these conditions off
                // columns that were not built.
                if (IsSwingMinVisible && _wds.SwingEnabled())
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMinimumDifference));
                }
                if (IsSwingMaxVisible && _wds.SwingEnabled())
                {
                    FilterOutZeroAndNullValues(norrorelFilter, (Expression<Func<CompareRecipeAnalysisRow, object>>)((CompareRecipeAnalysisRow x) => x.SwingMaximumDifference));
                }
            }
            // Assigned even when no condition was added; the grid picks up the new filter through
            // its DynamicFixedFilter expression.
            FixedFilter = norrorelFilter;
        }
    }
}
