/*
 * Builds and fills a comparison grid that shows one source's consolidated composition next to the
 * same values for each target dimension, with absolute and percentage differences. On
 * initialization the base runs first, then the grid context is built, and finally Rows is
 * guaranteed to exist; RepopulateRowsForGrid later fetches rows as JSON through a shared function
 * and swaps them into Rows. The grid reads Rows and FixedFilter through delegates, so new rows or
 * a new filter from ApplyFilter show up without rebuilding the grid. Six value groups each become
 * a band whose visibility follows a configuration flag, and ApplyFilter builds its conditions only
 * from the groups that are currently visible.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    /// <summary>
    /// Tab view model for the consolidated composition comparison, typed to its row collection and
    /// row so the base can hold Rows and GridContext for it.
    /// </summary>
    public class CompareRecipeDimensionConsolidatedCompositionControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionConsolidatedCompositionRowCollection, CompareRecipeDimensionConsolidatedCompositionRow>
    {
        /// <summary>
        /// Key under which the grid's layout settings are fetched or created in
        /// CreateConsolidatedCompositionContext; it is supplied by the caller, so different hosts
        /// can keep separate layouts.
        /// </summary>
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        /// <summary>
        /// Decimal places for composition value and absolute difference columns; percentage
        /// difference columns ignore it and always use 2.
        /// </summary>
        private readonly int _compositionDecimals;
        /// <summary>
        /// Read only while the grid is built: its unit system gives the ingoing weight band header,
        /// and its display type names choose between the batch and percentage headers.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Queried while the grid is built to decide whether a status column is added.
        /// </summary>
        private ApplicationSettings _appSettings;

        public CompareRecipeDimensionConsolidatedCompositionControlViewModel(
            CompareRecipeViewModelHelper viewModelHelper,
            NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
        {
            _gridUserSettingKey = gridUserSettingKey;

            // The stored setting is JSON, so it is parsed to an int; when the key is absent the
            // null-conditional yields null and the default applies, e.g. a stored "2" gives 2
            // decimals and no stored value gives 4.
            _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            // Both helpers are created once per view model from ClientContext, so a later change
            // to the unit system or statuses is only seen after a new view model is created.
            _wds = new WorkingDataSet(ClientContext);
            _appSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// Token for the tab caption.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get { return BestmixToken.Navigation_ConsolidatedComposition; } }

        /// <summary>
        /// These flags read Configuration on every access instead of caching it, so the grid's
        /// visibility lambdas and ApplyFilter always see the current settings.
        /// </summary>
        public bool IsIngoingWeightVisible => Configuration.Settings.ConsolidatedCompositionIngoingWeight;
        public bool IsPercentBatchVisible => Configuration.Settings.ConsolidatedCompositionValueType;
        public bool IsTypeVisible => Configuration.Settings.ConsolidatedCompositionType;
        public bool IsMinimumVisible => Configuration.Settings.ConsolidatedCompositionMinimum;
        public bool IsMaximumVisible => Configuration.Settings.ConsolidatedCompositionMaximum;
        public bool IsLowerLimitVisible => Configuration.Settings.ConsolidatedCompositionLower;
        public bool IsUpperlimitVisible => Configuration.Settings.ConsolidatedCompositionUpper;

        /// <summary>
        /// Replaces the whole grid context, so every band and column, including one set of columns
        /// per dimension, is recreated from the current dimensions and settings.
        /// </summary>
        protected override void RebuildGrid()
        {
            GridContext = CreateConsolidatedCompositionContext();
        }

        protected override async Task RepopulateRowsForGrid()
        {
            // Runs the server-side function with the helper's shared state and a null argument;
            // the row data comes back as JSON in Result.Json.
            var result = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareRecipeDimensionGetRowsForConsolidatedCompositionTab, null);

            // Deserialized into the same collection type the grid is typed to.
            var rows = result.Result.Json.FromJson<CompareRecipeDimensionConsolidatedCompositionRowCollection>();
            // Refills Rows rather than assigning a new collection; OnInitialized makes sure a
            // collection exists before this is used.
            Rows.ReplaceAll(rows);
        }

        public override async Task OnInitialized()
        {
            // Base initialization comes first so that anything it prepares, such as the helper's
            // dimensions used below, is ready before the grid is built.
            await base.OnInitialized();
            // Building the grid before Rows exists is fine because the context reaches Rows
            // through a delegate only when it needs items.
            RebuildGrid();

            // Assigns only when Rows is still null, so any collection that is already present is
            // kept.
            Rows ??= new CompareRecipeDimensionConsolidatedCompositionRowCollection();
        }

        /// <summary>
        /// Builds the grid in a fixed order: identity columns in a pinned band, then six value
        /// bands each holding a source column, and then, for each dimension, a value, difference
        /// and percentage-difference column in every band.
        /// </summary>
        private NorrorelGridContext<CompareRecipeDimensionConsolidatedCompositionRow> CreateConsolidatedCompositionContext()
        {
            var context = new NorrorelGridContext<CompareRecipeDimensionConsolidatedCompositionRow>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            // Identity columns, in order: code, description, a hidden extended description and
            // customer.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

            // The status column exists only when the application uses statuses, and even then it
            // starts hidden.
            if (_appSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
                    .WithIsVisible(false);
            }

            // EMPTY BAND
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
                .WithAllowMoving(false)
                .WithIsFixed(true);

            // At this point GridFields holds only the identity columns, so only they are placed in
            // the pinned, non-movable band; numeric columns added later set their own band through
            // WithBand.
            context.GridFields.ForEach(x =>
            {
                x.Band = emptyBand;
            });

            // Added first, so the pinned identity band comes before the value bands.
            context.GridBands.Add(emptyBand);

            // INGOING WEIGHT

            var ingoingWeightBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(_wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty))
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible);
            // The header shows the composition unit's description; if the unit system or its
            // composition unit is missing, the parameter falls back to an empty string instead of
            // failing. Bands can be moved and are shown or hidden through the flag lambda.
            context.GridBands.Add(ingoingWeightBand);

            // Source column of the band: it is headed by the helper's source dimension token,
            // cannot be sorted or moved, and follows the same flag as its band.
            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualAmountAbsoluteMain, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                .WithBand(ingoingWeightBand);

            // PERCENTAGE / BATCH

            var batchPercentualBand = new NorrorelGridBand((_wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName) == BestmixCompositionDisplayType.OnBatchWeight.Name ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsPercentBatchVisible);
            // The header uses the display type override when set, otherwise the default type; only
            // OnBatchWeight gives the Batch header, and any other type, including null, gives
            // Percentage.
            context.GridBands.Add(batchPercentualBand);

            // Source percentage or batch value, with the same decimals as the weight column.
            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualAmountPercentageMain, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsPercentBatchVisible)
                .WithBand(batchPercentualBand);

            // MINIMUM

            var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsMinimumVisible);
            // Minimum band, built in the same way and driven by IsMinimumVisible.
            context.GridBands.Add(minimumBand);

            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualMinimum, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMinimumVisible)
                .WithBand(minimumBand);

            // MAXIMUM

            var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsMaximumVisible);
            // Maximum band, driven by IsMaximumVisible.
            context.GridBands.Add(maximumBand);

            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualMaximum, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMaximumVisible)
                .WithBand(maximumBand);

            // LOWER LIMIT

            var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsLowerLimitVisible);
            // Lower limit band, driven by IsLowerLimitVisible.
            context.GridBands.Add(lowerLimitBand);

            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualLowerLimit, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsLowerLimitVisible)
                .WithBand(lowerLimitBand);

            // UPPER LIMIT

            var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsUpperlimitVisible);
            // Upper limit band, driven by IsUpperlimitVisible.
            context.GridBands.Add(upperLimitBand);

            context.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceConsolidatedCompositionValue.VisualUpperLimit, false, _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsUpperlimitVisible)
                .WithBand(upperLimitBand);

            // DIMENSIONS
            foreach (var dimension in ViewModelHelper.Dimensions)
            {
                // Header is code, a spaced dash and description, e.g. code D1 with description
                // Summer gives "D1 - Summer". Every lambda below captures this iteration's
                // dimension, since foreach gives each pass its own variable, and reads the row's
                // target values keyed by that dimension's Id, so each row needs an entry for every
                // dimension shown.
                var dimensionHeaderToken = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

                // INGOING WEIGHT
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountAbsoluteMain, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(ingoingWeightBand);

                // Sits in the weight band but is shown according to IsDifferenceAbsoluteVisible
                // rather than the band's own flag, so differences can be hidden while values stay
                // visible.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountAbsoluteMainDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingoingWeightBand);

                // Percentage difference is fixed at 2 decimals whatever the composition decimals
                // setting is, and is controlled by IsDifferencePercentualVisible.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountAbsoluteMainDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingoingWeightBand);

                // PERCENTAGE / BATCH
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountPercentageMain, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsPercentBatchVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(batchPercentualBand);

                // Absolute difference of the percentage or batch value against the source, using
                // composition decimals.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountPercentageMainDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(batchPercentualBand);

                // Percentage difference for the percentage or batch value, 2 decimals.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualAmountPercentageMainDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(batchPercentualBand);

                // MINIMUM
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMinimum, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsMinimumVisible)
                    .WithBand(minimumBand);

                // Unlike the weight, percentage, lower and upper value columns, the minimum value
                // column above has no header image.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMinimumDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(minimumBand);

                // Percentage difference of the minimum, 2 decimals.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMinimumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(minimumBand);

                // MAXIMUM
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMaximum, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsMaximumVisible)
                    .WithBand(maximumBand);

                // The maximum value column likewise has no header image; this is its absolute
                // difference.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMaximumDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(maximumBand);

                // Percentage difference of the maximum, 2 decimals.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualMaximumDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(maximumBand);

                // LOWER LIMIT
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualLowerLimit, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsLowerLimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerLimitBand);

                // Absolute difference of the lower limit against the source.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualLowerLimitDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(lowerLimitBand);

                // Percentage difference of the lower limit, 2 decimals.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualLowerLimitDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(lowerLimitBand);

                // UPPER LIMIT
                context.AddFieldNumeric(dimensionHeaderToken, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualUpperLimit, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsUpperlimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperLimitBand);

                // Absolute difference of the upper limit against the source.
                context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualUpperLimitDifference, false, _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(upperLimitBand);

                // Percentage difference of the upper limit, 2 decimals; this closes the fifteen
                // columns added per dimension across the band groups.
                context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetConsolidatedCompositionValues[dimension.Id].VisualUpperLimitDifferencePerc, false, 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(upperLimitBand);

            }
            // The grid pulls items through this delegate, so it always shows the current Rows.
            context.DynamicItems = () => Rows;
            // The auto-filter row is turned off; filtering is done only through the fixed filter
            // from ApplyFilter.
            context.ShowAutoFilterRow = false;
            // Layout settings are fetched or created under the key given to the constructor.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            // Read lazily, so a new FixedFilter from ApplyFilter applies without rebuilding the
            // grid.
            context.DynamicFixedFilter = () => FixedFilter;
            return context;
        }

        /// <summary>
        /// Maps a filter option name to a row filter built from the bands that are currently
        /// visible; it compares against the option names, so an unknown option leaves the filter
        /// empty.
        /// </summary>
        public override void ApplyFilter(string compareRecipeFilterOption)
        {
            // A new filter is built on every call, so earlier conditions never carry over.
            var filter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<CompareRecipeDimensionConsolidatedCompositionRow>();

            // WithValues: for each visible group, adds the helper's condition on the source value
            // together with an Or condition on the row flag that reports a target value.
            if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
            {
                if (IsIngoingWeightVisible)
                {
                    // Source ingoing weight goes through FilterOutZeroAndNullValues before the
                    // target flag is added.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualAmountAbsoluteMain);
                    // Compares the row's boolean flag against true with IsEqualOrGreaterThan and
                    // joins it with Or.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetAbsoluteMain, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsPercentBatchVisible)
                {
                    // Same pair for the percentage or batch value.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualAmountPercentageMain);
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetPercentageMain, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsMinimumVisible)
                {
                    // Same pair for the minimum.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualMinimum);
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetMinimum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsMaximumVisible)
                {
                    // Same pair for the maximum.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualMaximum);
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetMaximum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsLowerLimitVisible)
                {
                    // Same pair for the lower limit.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualLowerLimit);
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetLowerLimit, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsUpperlimitVisible)
                {
                    // Same pair for the upper limit.
                    FilterOutZeroAndNullValues(filter, x => x.SourceConsolidatedCompositionValue.VisualUpperLimit);
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyTargetUpperLimit, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }
            }
            else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
            {
                // WithDifference: adds only the row's any-difference flag for each visible group,
                // with no condition on source values.
                if (IsIngoingWeightVisible)
                {
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceAbsoluteMain, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsPercentBatchVisible)
                {
                    // Difference flag for the percentage or batch value.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferencePercentageMain, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsMinimumVisible)
                {
                    // Difference flag for the minimum.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsMaximumVisible)
                {
                    // Difference flag for the maximum.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsLowerLimitVisible)
                {
                    // Difference flag for the lower limit.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceLowerLimit, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }

                if (IsUpperlimitVisible)
                {
                    // Difference flag for the upper limit.
                    filter.AddFilterField(Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceUpperLimit, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.IsEqualOrGreaterThan, true);
                }
            }

            // Always assigned, even when no condition was added, so an unknown option or a case
            // with no visible groups replaces the earlier filter with an empty one.
            FixedFilter = filter;
        }
    }
}
