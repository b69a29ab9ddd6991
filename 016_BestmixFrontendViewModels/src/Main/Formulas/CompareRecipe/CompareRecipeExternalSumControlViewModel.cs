/*
 * Shows the external sum constraints of a source and a target recipe side by side in a banded
 * grid, with difference columns between them. RepopulateRowsForGrid asks a shared function for the
 * rows of the Sum constraint type and loads the JSON result into Rows. CreateExternalSumContext
 * builds the grid once per RebuildGrid call, while band and column visibility, the row source and
 * the fixed filter are lambdas that read configuration, Rows and FixedFilter whenever the grid
 * asks. ApplyFilter builds a new filter from the chosen option and the visible bands and stores it
 * in FixedFilter, which the grid picks up without a rebuild.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    /// <summary>
    /// A comparison tab over external sum constraint rows; each row carries source and target
    /// values, their absolute and percentage differences, and the translated constraint type of
    /// each side.
    /// </summary>
    public class CompareRecipeExternalSumControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow>
    {
        /// <summary>
        /// Key of the persisted grid layout, used only when the grid context is created, where the
        /// setting is fetched or created.
        /// </summary>
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        /// <summary>
        /// Decimal places for every value and absolute-difference column; the difference-percentage
        /// columns always use 2 instead.
        /// </summary>
        private readonly int _compositionDecimals;
        /// <summary>
        /// Created once in the constructor and read while the grid is built: it supplies the
        /// composition unit for a band header, the composition display type and the swing flag.
        /// </summary>
        private readonly WorkingDataSet _wds;

        public CompareRecipeExternalSumControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
        {
            _gridUserSettingKey = gridUserSettingKey;

            // The setting is stored as JSON; with no stored value the grid falls back to 4
            // decimals, and a stored "3" gives 3.
            string? compositionDecimalsJson = base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            _compositionDecimals = compositionDecimalsJson == null ? 4 : compositionDecimalsJson.FromJson<int>();
            _wds = new WorkingDataSet(ClientContext);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalSum;

        /// <summary>
        /// Replaces the whole grid context, so changes to the unit system, display type or swing
        /// flag only show up after this runs again.
        /// </summary>
        protected override void RebuildGrid() => GridContext = CreateExternalSumContext();

        /// <summary>
        /// Passes the Sum type name as a string argument so the shared function returns only sum
        /// rows, then deserializes the JSON result and swaps the rows inside the existing Rows
        /// collection. Rows must be non-null here; OnInitialized assigns an empty collection when
        /// the base leaves it null.
        /// </summary>
        protected override async Task RepopulateRowsForGrid() => Rows.ReplaceAll((await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForExternalConstraintTabs, new FunctionArgument().WithString(BestmixExternalMaterialConstraintType.Sum.Name))).Result.Json.FromJson<CompareRecipeExternalConstraintRowCollection>());
        

        #region Column visibility

        /// <summary>
        /// Each flag reads Configuration.Settings on every call, with no caching, so the grid
        /// lambdas and ApplyFilter always see the current configuration.
        /// </summary>
        public bool IsIngoingWeightVisible => Configuration.Settings.ExternalSumIngoingWeight;
        public bool IsPercentBatchVisible => Configuration.Settings.ExternalSumValueType;
        public bool IsTypeVisible => Configuration.Settings.ExternalSumConstraintType;
        public bool IsMinimumVisible => Configuration.Settings.ExternalSumMinimum;
        public bool IsMaximumVisible => Configuration.Settings.ExternalSumMaximum;
        public bool IsLowerLimitVisible => Configuration.Settings.ExternalSumLower;
        public bool IsUpperlimitVisible => Configuration.Settings.ExternalSumUpper;
        public bool IsSwingMinVisible => Configuration.Settings.ExternalSumSwingMinimum;
        public bool IsSwingMaxVisible => Configuration.Settings.ExternalSumSwingMaximum;

        #endregion

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Gives the grid an empty collection to show and ReplaceAll a target, in case the base
            // initialization left Rows null.
            Rows ??= [];
        }

        public override async Task OnActivated() => await base.OnActivated();

        #region Grid creation

        /// <summary>
        /// Adds three identifying label columns in a fixed, unnamed band. After them come bands for
        /// ingoing weight, percentage or batch, minimum, maximum, lower limit and upper limit, plus
        /// the two swing bands when swing is enabled. Every band after the first shows source,
        /// target, difference and difference percentage, and the limit bands also show the source
        /// and target constraint type.
        /// </summary>
        private NorrorelGridContext<CompareRecipeExternalConstraintRow> CreateExternalSumContext()
        {
            var context = new NorrorelGridContext<CompareRecipeExternalConstraintRow>();

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // The extended description column exists but starts hidden.
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
            // At this point GridFields holds only the three label fields, so only they join the
            // fixed band; every later field gets its band through WithBand. Moving this line below
            // the other fields would pull them all into the fixed band.
            context.GridFields.ForEach(x => x.Band = emptyBand);
            context.GridBands.Add(emptyBand);

            // Falls back to an empty string when the unit system or its composition unit is null,
            // so the header parameter is never null.
            string unitDescription = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            var absoluteBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(unitDescription)).WithAllowMoving(true).WithIsDynamic(true);
            absoluteBand.WithDynamicIsVisible(() => IsIngoingWeightVisible);
            context.GridBands.Add(absoluteBand);

            // Visibility is passed as lambdas, so toggling the setting shows or hides the columns
            // without a rebuild. Source and target columns follow the band flag, while the
            // difference columns follow the base flags IsDifferenceAbsoluteVisible and
            // IsDifferencePercentualVisible. Target columns carry the compare image in their
            // header.
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountAbsoluteMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithBand(absoluteBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountAbsoluteMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(absoluteBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountAbsoluteMainDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(absoluteBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountAbsoluteMainDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(absoluteBand);

            // The override display type wins over the plain one. For example, with no override and
            // the name OnBatchWeight, the band is titled Batch; any other resolved name, null
            // included, gives Percentage.
            var percentageBand = new NorrorelGridBand((_wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName) == BestmixCompositionDisplayType.OnBatchWeight.Name ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage).WithAllowMoving(true).WithIsDynamic(true);
            percentageBand.WithDynamicIsVisible(() => IsPercentBatchVisible);
            context.GridBands.Add(percentageBand);

            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountPercentageMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsPercentBatchVisible).WithBand(percentageBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountPercentageMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsPercentBatchVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(percentageBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountPercentageMainDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(percentageBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountPercentageMainDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(percentageBand);

            var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true);
            minimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
            context.GridBands.Add(minimumBand);

            // The Type columns come in pairs: source type before the source value and target type
            // before the target value. They all follow IsTypeVisible, and the same pair repeats in
            // each limit band so the constraint type sits next to that band's values.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(minimumBand);
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(minimumBand);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(minimumBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(minimumBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(minimumBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(minimumBand);

            var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true);
            maximumBand.WithDynamicIsVisible(() => IsMaximumVisible);
            context.GridBands.Add(maximumBand);

            // Same layout as the minimum band: type and value for source, then for target, then
            // the two difference columns, bound to the maximum fields.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(maximumBand);
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(maximumBand);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(maximumBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(maximumBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(maximumBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(maximumBand);

            var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
            lowerLimitBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
            context.GridBands.Add(lowerLimitBand);

            // Same layout again, bound to the lower-limit fields and shown through
            // IsLowerLimitVisible.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(lowerLimitBand);
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithBand(lowerLimitBand);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(lowerLimitBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualLowerLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(lowerLimitBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(lowerLimitBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(lowerLimitBand);

            var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
            upperLimitBand.WithDynamicIsVisible(() => IsUpperlimitVisible);
            context.GridBands.Add(upperLimitBand);

            // Same layout for the upper-limit fields; the band flag is IsUpperlimitVisible.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(upperLimitBand);
            context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithBand(upperLimitBand);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(upperLimitBand);
            context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualUpperLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(upperLimitBand);
            context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(upperLimitBand);
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(upperLimitBand);

            // Swing is checked once, at build time. When it is off, the swing bands are never
            // created, and IsSwingMinVisible and IsSwingMaxVisible have no effect until the grid
            // is rebuilt with swing enabled.
            if (_wds.SwingEnabled())
            {
                var swingMinBand = new NorrorelGridBand(BestmixToken.Field_SwingMin).WithAllowMoving(true).WithIsDynamic(true);
                swingMinBand.WithDynamicIsVisible(() => IsSwingMinVisible);
                context.GridBands.Add(swingMinBand);

                // Same type, value and difference layout as the limit bands, bound to the swing
                // minimum fields.
                context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(swingMinBand);
                context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualSwingMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsSwingMinVisible).WithBand(swingMinBand);
                context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMinBand);
                context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualSwingMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsSwingMinVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMinBand);
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualSwingMinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(swingMinBand);
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualSwingMinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(swingMinBand);

                var swingMaxBand = new NorrorelGridBand(BestmixToken.Field_SwingMax).WithAllowMoving(true).WithIsDynamic(true);
                swingMaxBand.WithDynamicIsVisible(() => IsSwingMaxVisible);
                context.GridBands.Add(swingMaxBand);

                // The swing maximum band mirrors the swing minimum band with the maximum fields.
                context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(swingMaxBand);
                context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualSwingMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsSwingMaxVisible).WithBand(swingMaxBand);
                context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMaxBand);
                context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualSwingMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsSwingMaxVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(swingMaxBand);
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualSwingMaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(swingMaxBand);
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualSwingMaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(swingMaxBand);
            }

            // The grid reads Rows and FixedFilter through these lambdas each time. A new row set
            // from ReplaceAll, or a new filter from ApplyFilter, therefore reaches the grid
            // without a new context.
            context.DynamicItems = () => Rows;
            // The auto filter row is hidden; rows are narrowed only through the fixed filter built
            // by ApplyFilter.
            context.ShowAutoFilterRow = false;
            // Loads the layout stored under the key given to the constructor, creating it when
            // none exists yet.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            context.DynamicFixedFilter = () => FixedFilter;

            return context;
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Starts from a new, empty filter on every call, so any option other than the two handled
        /// names, null included, leaves an empty filter and drops the previous one.
        /// </summary>
        public override void ApplyFilter(string? compareRecipeFilterOption)
        {
            var filter = new NorrorelFilter<CompareRecipeExternalConstraintRow>();

            // WithValues adds a zero-or-null check on both the source and the target value for
            // each band that is currently visible, so hidden bands never affect which rows remain.
            // The percentage and swing bands add no checks.
            if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
            {
                // Both sides are checked, so a row can be dropped for a zero or null on either
                // side, depending on how FilterOutZeroAndNullValues combines its conditions.
                if (IsIngoingWeightVisible)
                {
                    FilterOutZeroAndNullValues(filter, x => x.SourceVisualAmountAbsoluteMain);
                    FilterOutZeroAndNullValues(filter, x => x.TargetVisualAmountAbsoluteMain);
                }

                // The minimum, maximum and limit checks below follow the same pattern, each
                // guarded by the flag of its own band.
                if (IsMinimumVisible)
                {
                    FilterOutZeroAndNullValues(filter, x => x.SourceVisualMinimum);
                    FilterOutZeroAndNullValues(filter, x => x.TargetVisualMinimum);
                }

                if (IsMaximumVisible)
                {
                    FilterOutZeroAndNullValues(filter, x => x.SourceVisualMaximum);
                    FilterOutZeroAndNullValues(filter, x => x.TargetVisualMaximum);
                }

                if (IsLowerLimitVisible)
                {
                    FilterOutZeroAndNullValues(filter, x => x.SourceVisualLowerLimit);
                    FilterOutZeroAndNullValues(filter, x => x.TargetVisualLowerLimit);
                }

                if (IsUpperlimitVisible)
                {
                    FilterOutZeroAndNullValues(filter, x => x.SourceVisualUpperLimit);
                    FilterOutZeroAndNullValues(filter, x => x.TargetVisualUpperLimit);
                }
            }
            else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
            {
                // WithDifference checks only the absolute difference field of each visible band,
                // not the difference percentage; for example, with only the minimum band visible,
                // VisualMinimumDifference is the sole condition.
                if (IsIngoingWeightVisible) FilterOutZeroAndNullValues(filter, x => x.VisualAmountAbsoluteMainDifference);
                if (IsMinimumVisible) FilterOutZeroAndNullValues(filter, x => x.VisualMinimumDifference);
                if (IsMaximumVisible) FilterOutZeroAndNullValues(filter, x => x.VisualMaximumDifference);
                if (IsLowerLimitVisible) FilterOutZeroAndNullValues(filter, x => x.VisualLowerLimitDifference);
                if (IsUpperlimitVisible) FilterOutZeroAndNullValues(filter, x => x.VisualUpperLimitDifference);
            }

            // Replacing FixedFilter is enough: the grid reads it through DynamicFixedFilter, so
            // the new filter applies on its next read.
            FixedFilter = filter;
        }

        #endregion
    }
}
