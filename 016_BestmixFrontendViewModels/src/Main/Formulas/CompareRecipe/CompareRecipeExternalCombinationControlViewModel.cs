/*
 * Supplies the external combination tab of the recipe comparison. RepopulateRowsForGrid passes the
 * Comb constraint type name to a shared function and deserializes the JSON rows into Rows.
 * CreateExternalRatioContext builds a grid with a fixed band holding code and description labels.
 * It then adds three movable bands for ingredients used, minimum and maximum, each with source,
 * target, difference and percentage columns. Band visibility comes from configuration settings
 * that are read live. ApplyFilter builds its conditions only for the bands that are visible when
 * it runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeExternalCombinationControlViewModel : CompareRecipeTabViewModelBase<
    CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow>
{
    #region Fields

    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _compositionDecimals;
    private readonly WorkingDataSet _wds;

    #endregion Fields

    #region Constructor

    public CompareRecipeExternalCombinationControlViewModel(CompareRecipeViewModelHelper viewModelHelper,
        NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;

        // Falls back to four decimals when the setting is absent or null.
        _compositionDecimals = UserSettingsService.Data
                                   .GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
                                   ?.FromJson<int>() ?? 4;

        _wds = new WorkingDataSet(ClientContext);
    }

    #endregion Constructor

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalCombination;

    #endregion Properties

    #region Methods

    protected override void RebuildGrid()
    {
        GridContext = CreateExternalRatioContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // The shared function receives the constraint type only as its Name string, wrapped in a
        // FunctionArgument.
        var type = BestmixExternalMaterialConstraintType.Comb;

        var result =
            await ViewModelHelper
                .ExecuteFunctionPassingSharedState(
                    SharedFunction.CompareFormulaGetRowsForExternalConstraintTabs,
                    new FunctionArgument().WithString(type.Name));

        var orderLines = result.Result.Json.FromJson<CompareRecipeExternalConstraintRowCollection>();

        Rows.ReplaceAll(orderLines);
    }
    
    /// <summary>
    /// These flags read Configuration.Settings on every access. Band and column visibility
    /// delegates and ApplyFilter all depend on them.
    /// </summary>
    public bool IsIngredientsUsedVisible => Configuration.Settings.ExternalCombinationIngredientsUsed;
    public bool IsMinimumVisible => Configuration.Settings.ExternalCombinationMinimum;
    public bool IsMaximumVisible => Configuration.Settings.ExternalCombinationMaximum;

    #endregion Methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        Rows ??= new CompareRecipeExternalConstraintRowCollection();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    #region Grid Code

    private NorrorelGridContext<CompareRecipeExternalConstraintRow> CreateExternalRatioContext()
	{
		var context = new NorrorelGridContext<CompareRecipeExternalConstraintRow>();

		context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
		context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
			.WithIsVisible(false);

		// The empty band is fixed and cannot be moved, which keeps the identifying label columns
		// in place while the value bands can be rearranged.
		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);

		// At this point GridFields holds only the three label fields, so only they join the empty
		// band. Moving this line below the numeric fields would pull those fields into the fixed
		// band too.
		context.GridFields.ForEach(x => x.Band = emptyBand);
		context.GridBands.Add(emptyBand);

		// The band carries a visibility delegate, and each of its columns repeats the same flag,
		// so the band and its columns hide together.
		var ingredientsUsedBand = new NorrorelGridBand(BestmixToken.Field_IngredientsUsed).WithAllowMoving(true).WithIsDynamic(true);
		ingredientsUsedBand.WithDynamicIsVisible(() => IsIngredientsUsedVisible);
		context.GridBands.Add(ingredientsUsedBand);

		// Unlike the percentage columns, which pass 2, the source, target and difference columns
		// pass no decimals argument.
		context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceIngredientsUsed, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsIngredientsUsedVisible)
			.WithBand(ingredientsUsedBand);

		context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetIngredientsUsed, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsIngredientsUsedVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(ingredientsUsedBand);

		// The difference column depends on the base's IsDifferenceAbsoluteVisible as well as on
		// the band being visible.
		context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.IngredientsUsedDifference, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
			.WithBand(ingredientsUsedBand);

		context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.IngredientsUsedDifferencePerc, false, 2)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
			.WithBand(ingredientsUsedBand);

		// Same layout as the ingredients used band, with the visual minimum values and their own
		// configuration flag.
		var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true);
		minimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
		context.GridBands.Add(minimumBand);

		context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsMinimumVisible)
			.WithBand(minimumBand);

		context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMinimum, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsMinimumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(minimumBand);

		context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
			.WithBand(minimumBand);

		context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
			.WithBand(minimumBand);

		// Same layout again for the visual maximum values, driven by IsMaximumVisible.
		var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true);
		maximumBand.WithDynamicIsVisible(() => IsMaximumVisible);
		context.GridBands.Add(maximumBand);

		context.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsMaximumVisible)
			.WithBand(maximumBand);

		context.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetVisualMaximum, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsMaximumVisible)
            .WithHeaderImage(BestmixImage.CompareReport)
            .WithBand(maximumBand);

		context.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
			.WithBand(maximumBand);

		context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
			.WithBand(maximumBand);

		context.DynamicItems = () => Rows;
		context.ShowAutoFilterRow = false;
		// The grid's layout settings are stored under the key passed to the constructor, so each
		// instance built with a different key keeps its own layout.
		context.UserSettings =
			(IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
		context.DynamicFixedFilter = () => FixedFilter;

		return context;
	}

    #endregion Grid Code

    /// <summary>
    /// FixedFilter is a snapshot built from the visibility flags at call time. If a configuration
    /// flag changes later, ApplyFilter must run again for the filter to match. With WithValues and
    /// only Minimum visible, the filter gets two conditions, on SourceVisualMinimum and
    /// TargetVisualMinimum.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
	{
		var filter = new NorrorelFilter<CompareRecipeExternalConstraintRow>();

		if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
		{
			if (IsIngredientsUsedVisible)
			{
				FilterOutZeroAndNullValues(filter, x => x.SourceIngredientsUsed);
				FilterOutZeroAndNullValues(filter, x => x.TargetIngredientsUsed);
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
		}
		else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
		{
			// WithDifference checks only the difference value of each visible band, one call per
			// band, unlike WithValues, which checks both source and target.
			if (IsIngredientsUsedVisible)
			{
				FilterOutZeroAndNullValues(filter, x => x.IngredientsUsedDifference);
			}

			if (IsMinimumVisible)
			{
				FilterOutZeroAndNullValues(filter, x => x.VisualMinimumDifference);
			}

			if (IsMaximumVisible)
			{
				FilterOutZeroAndNullValues(filter, x => x.VisualMaximumDifference);
			}
		}

		// Any option other than the two handled ones assigns a filter with no fields, replacing
		// any earlier one.
		FixedFilter = filter;
	}
}
