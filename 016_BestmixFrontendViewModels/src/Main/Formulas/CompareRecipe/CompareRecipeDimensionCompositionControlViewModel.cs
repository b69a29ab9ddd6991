/*
 * Builds and fills the Composition tab of a recipe comparison as a hierarchical grid: the source
 * recipe's composition values sit next to each target dimension's values and their absolute and
 * percentual differences. The grid layout is built once, and rows are loaded separately through a
 * shared function and deserialized from JSON. After each load, parent rows are flagged so that a
 * later row filter keeps the ancestors of matching rows visible. The grid reads its rows and its
 * fixed filter through lambdas, so replacing either one later takes effect without rebuilding the
 * layout.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    /// <summary>
    /// Tab view model for the composition comparison. The generic arguments fix the row collection
    /// type and row type that the base class works with through Rows, GridContext and FixedFilter.
    /// </summary>
    public class CompareRecipeDimensionCompositionControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionCompositionRowCollection, CompareRecipeDimensionCompositionRow>
    {
        /// <summary>
        /// Key for the persisted grid layout. It is handed to the user settings service when the
        /// grid context is created, so each instance can keep its own column layout.
        /// </summary>
        private readonly NorrorelUserSettingKey _gridUserSettingKey;
        /// <summary>
        /// Number of decimals used for every composition value and absolute difference column.
        /// Percentual difference columns always use 2 decimals instead.
        /// </summary>
        private readonly int _compositionDecimals;
        /// <summary>
        /// Working data set for this client context. It supplies the unit system, the composition
        /// display type and whether swing is enabled, and all of these shape the bands the grid
        /// gets.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Application settings. They are read only to decide whether the Status column exists.
        /// </summary>
        private ApplicationSettings _appSettings;

        /// <summary>
        /// Reads the decimals setting and creates the data helpers up front, because
        /// CreateCompositionContext relies on these fields when OnInitialized builds the grid.
        /// </summary>
        public CompareRecipeDimensionCompositionControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey)
            : base(viewModelHelper)
        {
            _gridUserSettingKey = gridUserSettingKey;
            // The setting comes back as a JSON string, or null when the user has never set it.
            var compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            // A missing setting falls back to 4 decimals. A stored value such as "6" is
            // deserialized to the int 6.
            _compositionDecimals = compositionDecimals == null ? 4 : compositionDecimals.FromJson<int>();
            // Both helpers are tied to the same ClientContext that the base class exposes, so they
            // reflect the current client's data and settings.
            _wds = new WorkingDataSet(ClientContext);
            _appSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// Tab header text shown for this tab.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

        /// <summary>
        /// All visibility flags below are read live from Configuration.Settings on every access.
        /// The grid's dynamic visibility lambdas and ApplyFilter therefore always see the current
        /// configuration, not a value captured at construction.
        /// </summary>
        public bool IsIngoingWeightVisible => Configuration.Settings.CompositionIngoingWeight;
        public bool IsPercentBatchVisible => Configuration.Settings.CompositionValueType;
        public bool IsTypeVisible => Configuration.Settings.CompositionType;
        public bool IsMinimumVisible => Configuration.Settings.CompositionMinimum;
        public bool IsMaximumVisible => Configuration.Settings.CompositionMaximum;
        public bool IsLowerLimitVisible => Configuration.Settings.CompositionLower;
        public bool IsUpperlimitVisible => Configuration.Settings.CompositionUpper;
        public bool IsSwingMinimumVisible => Configuration.Settings.CompositionSwingMinimum;
        public bool IsSwingMaximumVisible => Configuration.Settings.CompositionSwingMaximum;

        /// <summary>
        /// Replaces the whole grid context with a fresh layout. It must run again whenever the
        /// dimension list or the band-shaping settings change, because the columns are fixed when
        /// the context is created.
        /// </summary>
        protected override void RebuildGrid()
        {
            GridContext = CreateCompositionContext();
        }

        /// <summary>
        /// Reloads the rows from the shared function, then recomputes the parent-visibility flags
        /// that the filters depend on.
        /// </summary>
        protected override async Task RepopulateRowsForGrid()
        {
            // Configuration or Settings may be null here, so MatchOnCode can be passed as null.
            // The function runs with the helper's shared comparison state and returns its rows as
            // JSON.
            var result = (await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareRecipeDimensionGetRowsForCompositionTab, new FunctionArgument().WithBool(Configuration?.Settings?.MatchOnCode))).Result;
            // Rows is replaced in place rather than reassigned, so the collection instance the
            // grid reads through DynamicItems stays the same.
            Rows.ReplaceAll(result.Json.FromJson<CompareRecipeDimensionCompositionRowCollection>());

            // Must follow the ReplaceAll call, because the flags are set on the newly deserialized
            // row objects. Without it, the filters' parent terms would not be set by this load,
            // and parent rows of matching rows could be filtered out.
            SetParentsToShow();
        }

        /// <summary>
        /// Builds the grid first and then sets an empty row collection. The order is harmless
        /// because the grid reads Rows through a lambda when it needs items, not when the context
        /// is created.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            RebuildGrid();
            Rows = new CompareRecipeDimensionCompositionRowCollection();
        }

        /// <summary>
        /// Builds the full column layout. A fixed information band comes first, then one band per
        /// measure (ingoing weight, percentage or batch, minimum, maximum, lower limit, upper limit
        /// and, when swing is enabled, swing minimum and maximum). Each band gets the source
        /// recipe's column first, then a group of value and difference columns per dimension,
        /// appended in loop order. For example, with 2 dimensions and swing on, the minimum band
        /// holds a source Type and value pair, then, for each dimension, Type, value, Difference
        /// and Difference % columns: 2 + 2 × 4 = 10 columns.
        /// </summary>
        private NorrorelGridContext<CompareRecipeDimensionCompositionRow> CreateCompositionContext()
        {
            // GridBands is created empty here so the bands below can be added to it in display
            // order.
            var ctx = new NorrorelGridContext<CompareRecipeDimensionCompositionRow>()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            // Information band
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            // The extended description column exists but starts hidden, so users can switch it on
            // through the grid's column chooser or layout settings.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            // The Status column is only created when either status feature is on, so it cannot
            // appear otherwise, even from a saved layout.
            if (_appSettings.UseStatuses || _appSettings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

            // Fixed, non-movable band with an empty header that holds the identifying columns.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
            // This runs over the fields added so far, which are only the information columns, so
            // it must stay before the first measure column is added. Fields added later set their
            // own band with WithBand and are not touched.
            ctx.GridFields.ForEach(x => x.Band = emptyBand); //move the information columns to the fixed empty band because of the freeze command
            ctx.GridBands.Add(emptyBand);

            // Ingoing weight band
            var ingoingWeightUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            // Header text is the ingoing weight token with the composition unit's description as a
            // parameter. A missing unit system or composition unit gives an empty parameter rather
            // than an exception.
            var ingoingBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Unit.WithParams(ingoingWeightUnit))
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible);

            ctx.GridBands.Add(ingoingBand);
            // Source recipe column for this band. Its header comes from the helper's source
            // dimension token, and sorting and moving are disabled so the fixed column pairing
            // inside the band cannot be broken.
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualAmountAbsoluteMain, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                .WithBand(ingoingBand);

            // Weight per batch band
            var compositionDisplayType = _wds.CompositionDisplayTypeNameOverride ?? _wds.CompositionDisplayTypeName;
            // A display type override takes precedence over the stored display type. Only the
            // OnBatchWeight display type labels this band Batch, and every other value, including
            // null, labels it Percentage.
            var percentBatchbandName = (compositionDisplayType) == BestmixCompositionDisplayType.OnBatchWeight.Name ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage;
            var percentBatchBand = new NorrorelGridBand(percentBatchbandName)
                .WithAllowMoving(true)
                .WithIsDynamic(true);

            // The band is set to show or hide with the current configuration, just like its
            // columns.
            percentBatchBand.WithDynamicIsVisible(() => IsPercentBatchVisible);
            ctx.GridBands.Add(percentBatchBand);
            // Source percentage or batch value column. It shares the same visibility flag as its
            // band.
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualAmountPercentageMain, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsPercentBatchVisible)
                .WithBand(percentBatchBand);

            //Constraint minimum band
            var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsMinimumVisible);
            ctx.GridBands.Add(minimumBand);
            // Each constraint band starts with a constraint Type column. All Type columns, across
            // every band and dimension, share the single IsTypeVisible flag, so one setting shows
            // or hides them all together.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(minimumBand);

            // Source minimum value, shown only while the minimum measure is enabled.
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualMinimum, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMinimumVisible)
                .WithBand(minimumBand);

            //Constraint maximum band
            var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsMaximumVisible);
            ctx.GridBands.Add(maximumBand);
            // Same Type and value pair as the minimum band, now bound to the maximum constraint
            // values.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(maximumBand);

            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualMaximum, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsMaximumVisible)
                .WithBand(maximumBand);

            //Constraint lower band
            var lowerBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsLowerLimitVisible);
            // Lower limit band, with the same Type and value pair bound to the lower limit values.
            ctx.GridBands.Add(lowerBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(lowerBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualLowerLimit, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsLowerLimitVisible)
                .WithBand(lowerBand);

            //Constraint upper band
            var upperBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsUpperlimitVisible);
            // Upper limit band, with the same Type and value pair bound to the upper limit values.
            ctx.GridBands.Add(upperBand);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsTypeVisible)
                .WithBand(upperBand);
            ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualUpperLimit, numberOfDecimals: _compositionDecimals)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithDynamicIsVisible(() => IsUpperlimitVisible)
                .WithBand(upperBand);

            //Constraint swing minimum band
            var swingMinimumBand = new NorrorelGridBand(BestmixToken.Field_SwingMin)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsSwingMinimumVisible);

            //Constraint swing maximum band
            var swingMaximumBand = new NorrorelGridBand(BestmixToken.Field_SwingMax)
                .WithAllowMoving(true)
                .WithIsDynamic(true)
                .WithDynamicIsVisible(() => IsSwingMaximumVisible);

            // The swing bands are created regardless of this check, but are only added to the
            // grid, with their columns, when swing is enabled. The per-dimension swing columns and
            // the swing filter terms in ApplyFilter use the same check, so all three stay
            // consistent.
            if (_wds.SwingEnabled())
            {
                // Adding the band and then its fields keeps the swing minimum columns together
                // before the swing maximum band.
                ctx.GridBands.Add(swingMinimumBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithBand(swingMinimumBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualSwingMinimum, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsSwingMinimumVisible)
                    .WithBand(swingMinimumBand);

                ctx.GridBands.Add(swingMaximumBand);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceCompositionValue.TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithBand(swingMaximumBand);
                ctx.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceCompositionValue.VisualSwingMaximum, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsSwingMaximumVisible)
                    .WithBand(swingMaximumBand);
            }

            // Dimension bands
            foreach (var dimension in ViewModelHelper.Dimensions)
            {
                // The header is built from the dimension's code and description. For example, a
                // code "D1" with the description "North" gives "D1 - North". AsToken turns it into
                // a literal token rather than a translation key. Because the foreach variable is a
                // fresh variable on each pass, every lambda below reads its own dimension's Id.
                var dimHeaderToken = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

                // Ingoing weight band
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualAmountAbsoluteMain, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithDynamicIsVisible(() => IsIngoingWeightVisible)
                    .WithBand(ingoingBand);
                // Absolute difference for ingoing weight. All Difference columns follow the
                // IsDifferenceAbsoluteVisible flag rather than the band's own measure flag, so
                // they can be hidden on their own.
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualAmountAbsoluteMainDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(ingoingBand);
                // Percentual difference for ingoing weight, fixed at 2 decimals and controlled by
                // IsDifferencePercentualVisible.
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualAmountAbsoluteMainDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(ingoingBand);

                // Weight per batch band
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualAmountPercentageMain, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsPercentBatchVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(percentBatchBand);
                // Same value, difference and percentage trio as for ingoing weight, bound to the
                // percentage-or-batch values.
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualAmountPercentageMainDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(percentBatchBand);
                // Percentual difference of the percentage-or-batch value, fixed at 2 decimals.
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualAmountPercentageMainDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(percentBatchBand);

                // Constraint minimum band
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(minimumBand);
                // Target minimum for this dimension. It carries the compare image in its header,
                // which marks it as a dimension column rather than the source column.
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualMinimum, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsMinimumVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(minimumBand);
                // Absolute difference of the minimum, added right after the dimension's minimum
                // value so that the group reads value, then difference.
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualMinimumDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(minimumBand);
                // Percentual difference of the minimum, fixed at 2 decimals.
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualMinimumDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(minimumBand);

                // Constraint maximum band
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(maximumBand);
                // The maximum group follows the same Type, value, difference and percentage
                // pattern as the minimum group.
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualMaximum, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsMaximumVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(maximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualMaximumDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(maximumBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualMaximumDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(maximumBand);

                // Constraint lower limit band
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerBand);
                // The lower limit group follows the same pattern, bound to the lower limit values.
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualLowerLimit, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsLowerLimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(lowerBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualLowerLimitDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(lowerBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualLowerLimitDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(lowerBand);

                // Constraint upper limit band
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsTypeVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperBand);
                // The upper limit group follows the same pattern, bound to the upper limit values.
                ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualUpperLimit, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsUpperlimitVisible)
                    .WithHeaderImage(BestmixImage.CompareReport)
                    .WithBand(upperBand);
                ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualUpperLimitDifference, numberOfDecimals: _compositionDecimals)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                    .WithBand(upperBand);
                ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualUpperLimitDifferencePerc, numberOfDecimals: 2)
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                    .WithBand(upperBand);

                // Constraint minimum swing band
                if (_wds.SwingEnabled())
                {
                    // Per-dimension swing columns are added only under the same swing check as the
                    // swing bands, so no column is attached to a band that was left out of
                    // GridBands.
                    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsTypeVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMinimumBand);
                    // Target swing minimum for this dimension, followed by its absolute and
                    // percentual differences.
                    ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualSwingMinimum, numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsSwingMinimumVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMinimumBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualSwingMinimumDifference, numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingMinimumBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualSwingMinimumDifferencePerc, numberOfDecimals: 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingMinimumBand);


                    //Constraint maximum swing band
                    ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetCompositionValues[dimension.Id].TranslatedConstraintType)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsTypeVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMaximumBand);
                    // Target swing maximum for this dimension, with the same difference columns as
                    // the swing minimum.
                    ctx.AddFieldNumeric(dimHeaderToken, x => x.TargetCompositionValues[dimension.Id].VisualSwingMaximum, numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsSwingMaximumVisible)
                        .WithHeaderImage(BestmixImage.CompareReport)
                        .WithBand(swingMaximumBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetCompositionValues[dimension.Id].VisualSwingMaximumDifference, numberOfDecimals: _compositionDecimals)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
                        .WithBand(swingMaximumBand);
                    ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetCompositionValues[dimension.Id].VisualSwingMaximumDifferencePerc, numberOfDecimals: 2)
                        .WithIsSortable(false)
                        .WithAllowMoving(false)
                        .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
                        .WithBand(swingMaximumBand);
                }
            }

            // Expand and Collapse are always enabled. Each one captures this ctx, so it acts on
            // the grid context it was built with even after RebuildGrid replaces GridContext.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(() => ExpandAll(ctx)), () => true),
                new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(() => CollapseAll(ctx)), () => true)
            };
            // Rows is read each time the grid asks for items, so a later assignment or in-place
            // replacement of Rows is picked up without rebuilding the context.
            ctx.DynamicItems = () => Rows;
            // Rows are shown as a tree, which is why SetParentsToShow and the parent terms in
            // ApplyFilter exist: a filtered child still needs its ancestors to stay visible.
            ctx.IsHierarchical = true;
            // The grid's own auto filter row is hidden, and row filtering goes through the fixed
            // filter that ApplyFilter sets.
            ctx.ShowAutoFilterRow = false;
            // Loads the saved layout for this grid's key, or creates a new entry when none exists.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
            // Read lazily, so the filter object that ApplyFilter assigns to FixedFilter is the one
            // the grid uses.
            ctx.DynamicFixedFilter = () => FixedFilter;
            return ctx;
        }

        /// <summary>
        /// Synchronous work wrapped in a completed task so it fits CommandBuilder.CreateAsync.
        /// </summary>
        private Task ExpandAll(NorrorelGridContext<CompareRecipeDimensionCompositionRow> context)
        {
            context.ExpandAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Counterpart of ExpandAll. It collapses every node of the given context and returns a
        /// completed task.
        /// </summary>
        private Task CollapseAll(NorrorelGridContext<CompareRecipeDimensionCompositionRow> context)
        {
            context.CollapseAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a new fixed filter from the chosen option and the current visibility flags, then
        /// replaces FixedFilter with it. Every term is OR-combined, so a row passes if any term
        /// holds. For a filter option other than the two handled, or when no measure is visible,
        /// the filter gets no fields at all.
        /// </summary>
        public override void ApplyFilter(string compareRecipeFilterOption)
        {
            // A new filter is built each time, so terms from a previous option never carry over.
            var newFilter = new NorrorelFilter<CompareRecipeDimensionCompositionRow>();

            // WithValues keeps rows that hold a value in any visible measure, plus parents of such
            // rows.
            if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
            {
                // Each visible measure adds the same three-part group: the parent flag set by
                // SetParentsToShow, the helper's term on the source value, and the row's
                // precomputed any-target flag. Repeating the parent term for several measures adds
                // no new rows under OR.
                if (IsIngoingWeightVisible)
                {
                    // Keeps parent rows that SetParentsToShow marked because a descendant has
                    // values, so the tree path to a matching row stays visible.
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    // Source ingoing weight term, built by the shared helper that the other
                    // measures use as well.
                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualAmountAbsoluteMain);

                    // Covers rows where only one of the target dimensions has an ingoing weight.
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetAbsoluteMain,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                // Same three-part group, this time for the percentage-or-batch value.
                if (IsPercentBatchVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualAmountPercentageMain);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetPercentageMain,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                // Minimum constraint group. It applies only while the minimum columns are shown,
                // so hidden measures never keep a row in view.
                if (IsMinimumVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualMinimum);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetMinimum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                if (IsMaximumVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualMaximum);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetMaximum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                }
                if (IsLowerLimitVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualLowerLimit);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetLowerLimit,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                if (IsUpperlimitVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualUpperLimit);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetUpperLimit,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                // Swing terms also need swing to be enabled, matching the grid, which only has
                // swing columns in that case.
                if (IsSwingMinimumVisible && _wds.SwingEnabled())
                {
                    newFilter.AddFilterField(
                       andOr: NorrorelBooleanOperator.OrOperator,
                       filterProperty: x => x.IsValuesParentShown,
                       operation: NorrorelFilterOperator.Equal,
                       filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualSwingMinimum);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetSwingMinimum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
                if (IsSwingMaximumVisible && _wds.SwingEnabled())
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsValuesParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    FilterOutZeroAndNullValues(newFilter, x => x.SourceCompositionValue.VisualSwingMaximum);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyTargetSwingMaximum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
            }
            else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
            {
                // For WithDifference, each visible measure adds two terms: the difference parent
                // flag, and the row's any-difference flag for that measure. The source value is
                // not checked here.
                if (IsIngoingWeightVisible)
                {
                    // Keeps ancestors of rows with differences, using the flag that
                    // SetParentsToShow sets from HasAnyDifferences.
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    // Row-level flag for an ingoing weight difference in any dimension.
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceAbsoluteMain,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsPercentBatchVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferencePercentageMain,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsMinimumVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceMinimum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsMaximumVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceMaximum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsLowerLimitVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceLowerLimit,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsUpperlimitVisible)
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceUpperLimit,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                // Swing difference terms are under the same swing check as the grid columns.
                if (IsSwingMinimumVisible && _wds.SwingEnabled())
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceSwingMinimum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }

                if (IsSwingMaximumVisible && _wds.SwingEnabled())
                {
                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.IsDifferenceParentShown,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);

                    newFilter.AddFilterField(
                        andOr: NorrorelBooleanOperator.OrOperator,
                        filterProperty: x => x.HasAnyDifferenceSwingMaximum,
                        operation: NorrorelFilterOperator.Equal,
                        filterValue: true);
                }
            }

            // Assigning FixedFilter is enough to apply it, because the grid reads it through
            // DynamicFixedFilter.
            FixedFilter = newFilter;
        }

        /// <summary>
        /// Marks the ancestors of each row that has values or differences in any of the measures
        /// currently visible. The filters then keep those ancestors through their parent terms.
        /// Flags are only ever set to true here, and they reflect the visibility settings at the
        /// time of the call, so changing a visibility flag later does not update them until the
        /// rows are reloaded.
        /// </summary>
        private void SetParentsToShow()
        {
            // Every row is checked, including parents, so a flag set by a deeper row is also set
            // on all of its ancestors.
            foreach (var row in Rows)
            {
                // The parent lookup searches the current Rows collection, so it must run after
                // Rows has been refilled.
                var parents = row.FindAllParents(Rows);
                // The row decides from the visibility flags passed in. For example, with only the
                // minimum measure visible, a row with a maximum value alone does not mark its
                // parents.
                if (row.HasAnyValues(IsIngoingWeightVisible, IsPercentBatchVisible, IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperlimitVisible, IsSwingMinimumVisible, IsSwingMaximumVisible))
                {
                    // Sets the flag that the parent terms in the WithValues filter test.
                    parents.ForEach(x => x.IsValuesParentShown = true);
                }
                // Checked separately from values, so a row can mark its parents for one filter,
                // both or neither.
                if (row.HasAnyDifferences(IsIngoingWeightVisible, IsPercentBatchVisible, IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperlimitVisible, IsSwingMinimumVisible, IsSwingMaximumVisible))
                {
                    // Sets the flag that the parent terms in the WithDifference filter test.
                    parents.ForEach(x => x.IsDifferenceParentShown = true);
                }
            }
        }
    }
}
