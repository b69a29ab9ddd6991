/*
 * Shows a compare-recipe tab that lists external ratio constraints side by side for the source and
 * target recipe in a banded grid. Rows come from a shared function called with the ratio
 * constraint type name, and they replace the contents of Rows. The grid context reads Rows and
 * FixedFilter through delegates, so later row reloads and filter changes reach the grid without
 * rebuilding it. Band and column visibility come from configuration flags, which are read again
 * each time a visibility delegate runs. ApplyFilter turns the chosen filter option into conditions
 * on the visible bands only.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
  /// <summary>
  /// Binds the generic tab base to the external constraint row collection and row types and
  /// overrides its grid-building and row-loading hooks for ratio constraints.
  /// </summary>
  public class CompareRecipeExternalRatioControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow>
  {
    /// <summary>
    /// Key used in CreateExternalRatioContext to fetch, or create, the control user setting
    /// attached to the grid.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places for every absolute value and absolute difference column; percentage
    /// difference columns are fixed at 2 decimals instead.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly WorkingDataSet _wds;


    public CompareRecipeExternalRatioControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
      _gridUserSettingKey = gridUserSettingKey;
      // If no stored value exists, GetValueForKey yields null, the ?. chain stays null and the
      // default of 4 applies. The value is read once here, so a later change to the setting does
      // not affect this instance.
      _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
      _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// Translation token used as the caption of this tab.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalRatio;

    /// <summary>
    /// Replaces the whole grid context rather than patching it, so every band, field and delegate
    /// is built fresh from CreateExternalRatioContext.
    /// </summary>
    protected override void RebuildGrid()
    {
      GridContext = CreateExternalRatioContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
      // The ratio constraint type name is the only extra argument and selects which external
      // constraint rows the shared function returns.
      var result = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaGetRowsForExternalConstraintTabs, new FunctionArgument().WithString(BestmixExternalMaterialConstraintType.Ratio.Name));
      // Deserializes the JSON result into a row collection and swaps its items into the existing
      // Rows, which the grid reads through its DynamicItems delegate.
      Rows.ReplaceAll(result.Result.Json.FromJson<CompareRecipeExternalConstraintRowCollection>());
    }

    /// <summary>
    /// These flags are not cached: each read goes to Configuration.Settings, so both the grid's
    /// visibility delegates and ApplyFilter see the current settings.
    /// </summary>
    public bool IsIngoingWeightVisible => Configuration.Settings.ExternalRatioIngoingWeight;
    public bool IsTypeVisible => Configuration.Settings.ExternalRatioConstraintType;
    public bool IsMinimumVisible => Configuration.Settings.ExternalRatioMinimum;
    public bool IsMaximumVisible => Configuration.Settings.ExternalRatioMaximum;
    public bool IsLowerLimitVisible => Configuration.Settings.ExternalRatioLower;
    public bool IsUpperlimitVisible => Configuration.Settings.ExternalRatioUpper;

    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      // Makes sure Rows is non-null after initialization, so the grid's DynamicItems delegate and
      // ReplaceAll have a collection to work with; an existing collection from the base is kept.
      Rows ??= new CompareRecipeExternalConstraintRowCollection();
    }

    public override async Task OnActivated()
    {
      await base.OnActivated();
    }

    private NorrorelGridContext<CompareRecipeExternalConstraintRow> CreateExternalRatioContext()
    {
      // The first three fields are plain label columns; the extended description starts hidden.
      var context = new NorrorelGridContext<CompareRecipeExternalConstraintRow>();
      context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
      context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

      var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
      // Runs before any other field is added, so only the code, description and extended
      // description fields land in the fixed, unmovable band with an empty caption.
      context.GridFields.ForEach(x => x.Band = emptyBand);
      context.GridBands.Add(emptyBand);

      // Each value band after this follows the same layout: source value, target value, absolute
      // difference and percentage difference, all unsortable and fixed in position within the
      // band.
      var ingoingBand = new NorrorelGridBand(BestmixToken.Field_IngoingWeight_Ratio).WithAllowMoving(true).WithIsDynamic(true);
      ingoingBand.WithDynamicIsVisible(() => IsIngoingWeightVisible);
      context.GridBands.Add(ingoingBand);
      // The source and target header texts come from the helper, so the captions follow whatever
      // the helper supplies for the two recipes being compared.
      context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualAmountAbsoluteMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithBand(ingoingBand);
      context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualAmountAbsoluteMain, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsIngoingWeightVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(ingoingBand);
      // Difference columns use the base class flags for absolute and percentage differences, not
      // this band's flag; the band's own delegate controls whether the band as a whole shows.
      context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualAmountAbsoluteMainDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(ingoingBand);
      context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualAmountAbsoluteMainDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(ingoingBand);

      var constraintMinimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true);
      constraintMinimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
      context.GridBands.Add(constraintMinimumBand);
      // Constraint bands also carry type columns for source and target, shown only when
      // IsTypeVisible is true; the ingoing weight band has no type columns.
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(constraintMinimumBand);
      context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(constraintMinimumBand);
      // Target-side columns carry the compare report header image, which marks them apart from the
      // source columns in the same band.
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintMinimumBand);
      context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintMinimumBand);
      context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(constraintMinimumBand);
      context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(constraintMinimumBand);

      // Same layout as the minimum band, bound to the maximum values and differences and shown
      // through IsMaximumVisible.
      var constraintMaximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true);
      constraintMaximumBand.WithDynamicIsVisible(() => IsMaximumVisible);
      context.GridBands.Add(constraintMaximumBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(constraintMaximumBand);
      context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(constraintMaximumBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintMaximumBand);
      context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintMaximumBand);
      context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(constraintMaximumBand);
      context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(constraintMaximumBand);

      // Same layout, bound to the lower limit values and shown through IsLowerLimitVisible.
      var constraintLowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
      constraintLowerLimitBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
      context.GridBands.Add(constraintLowerLimitBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(constraintLowerLimitBand);
      context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithBand(constraintLowerLimitBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintLowerLimitBand);
      context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualLowerLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsLowerLimitVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintLowerLimitBand);
      context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(constraintLowerLimitBand);
      context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(constraintLowerLimitBand);

      // Same layout, bound to the upper limit values and shown through IsUpperlimitVisible.
      var constraintUpperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
      constraintUpperLimitBand.WithDynamicIsVisible(() => IsUpperlimitVisible);
      context.GridBands.Add(constraintUpperLimitBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithBand(constraintUpperLimitBand);
      context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithBand(constraintUpperLimitBand);
      context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.TargetTranslatedConstraintType).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTypeVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintUpperLimitBand);
      context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualUpperLimit, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsUpperlimitVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(constraintUpperLimitBand);
      context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(constraintUpperLimitBand);
      context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(constraintUpperLimitBand);

      // Both delegates read the properties when the grid calls them, so ReplaceAll in
      // RepopulateRowsForGrid and assignments in ApplyFilter show up without a new context.
      context.DynamicItems = () => Rows;
      // The built-in filter row is hidden; row filtering comes only from FixedFilter.
      context.ShowAutoFilterRow = false;
      context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
      context.DynamicFixedFilter = () => FixedFilter;
      return context;
    }

    /// <summary>
    /// Builds a new filter on every call. An option that matches neither name leaves the filter
    /// without conditions, which clears any earlier filtering once it is assigned. Only bands that
    /// are currently visible add conditions, so hidden values never remove rows.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
      var filter = new NorrorelFilter<CompareRecipeExternalConstraintRow>();

      // Options are compared by their Name strings. For example, with only the minimum band
      // visible, WithValues adds zero-and-null conditions on SourceVisualMinimum and
      // TargetVisualMinimum and nothing else.
      if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
      {
        if (IsIngoingWeightVisible)
        {
          // Source and target are checked separately; how the resulting conditions combine is
          // decided by FilterOutZeroAndNullValues and the filter type, not here.
          FilterOutZeroAndNullValues(filter, x => x.SourceVisualAmountAbsoluteMain);
          FilterOutZeroAndNullValues(filter, x => x.TargetVisualAmountAbsoluteMain);
        }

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
        // The difference option uses only the absolute difference field of each visible band;
        // percentage differences are never filtered on.
        if (IsIngoingWeightVisible)
        {
          FilterOutZeroAndNullValues(filter, x => x.VisualAmountAbsoluteMainDifference);
        }

        if (IsMinimumVisible)
        {
          FilterOutZeroAndNullValues(filter, x => x.VisualMinimumDifference);
        }

        if (IsMaximumVisible)
        {
          FilterOutZeroAndNullValues(filter, x => x.VisualMaximumDifference);
        }

        if (IsLowerLimitVisible)
        {
          FilterOutZeroAndNullValues(filter, x => x.VisualLowerLimitDifference);
        }

        if (IsUpperlimitVisible)
        {
          FilterOutZeroAndNullValues(filter, x => x.VisualUpperLimitDifference);
        }
      }

      // Replaces the previous filter outright; the grid reads it through its DynamicFixedFilter
      // delegate.
      FixedFilter = filter;
    }
  }
}
