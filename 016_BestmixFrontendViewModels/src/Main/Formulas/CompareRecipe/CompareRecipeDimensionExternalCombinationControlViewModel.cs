/*
 * Shows a recipe comparison's external combination constraints as a grid, with one row per
 * constraint. Each row puts the source dimension's ingredients used, minimum and maximum beside
 * every target dimension's values and their absolute and percentage differences.
 * RepopulateRowsForGrid fetches the rows as JSON and fills Rows. RebuildGrid builds a grid context
 * that reads Rows and FixedFilter through delegates. ApplyFilter swaps FixedFilter, and the three
 * Configuration settings decide which bands show and which checks the filter adds.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeDimensionExternalCombinationControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow>
{
	/// <summary>
	/// Passed to UserSettingsService when the grid is built, so the grid's saved layout is stored
	/// under this key.
	/// </summary>
	private readonly NorrorelUserSettingKey _gridUserSettingKey;
	public CompareRecipeDimensionExternalCombinationControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
	{
		_gridUserSettingKey = gridUserSettingKey;
	}

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalCombination;

	protected override void RebuildGrid()
	{
GridContext = CreateExternalCombinationContext();
	}

	protected override async Task RepopulateRowsForGrid()
	{
		// The string argument selects which external constraint type the shared function returns
		// rows for; the Comb name asks for combination constraints only.
		var json = (await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareFormulaDimensionGetRowsForExternalConstraintTabs, new Norrorel.Framework.Core.FunctionArgument().WithString(BestmixExternalMaterialConstraintType.Comb.Name))).Result.Json;
		// The grid reads Rows through its DynamicItems delegate, so it sees the new contents
		// without being rebuilt.
		Rows.ReplaceAll(json.FromJson<CompareRecipeDimensionExternalConstraintRowCollection>());
	}

	/// <summary>
	/// Each of these settings is read lazily by the band and column visibility delegates, and it
	/// also decides which conditions ApplyFilter adds.
	/// </summary>
	public bool IsIngredientsUsedVisible => Configuration.Settings.ExternalCombinationIngredientsUsed;
	public bool IsMinimumVisible => Configuration.Settings.ExternalCombinationMinimum;
	public bool IsMaximumVisible => Configuration.Settings.ExternalCombinationMaximum;

	public override async Task OnInitialized()
	{
await base.OnInitialized();
// Creates Rows only if the base initialisation left it null, so ReplaceAll and the grid's
// DynamicItems delegate always have a collection to work on.
Rows ??= new CompareRecipeDimensionExternalConstraintRowCollection();
	}

	private NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow> CreateExternalCombinationContext()
	{
		var result = new NorrorelGridContext<CompareRecipeDimensionExternalConstraintRow>
		{
			GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
		};

		result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
		result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

		// At this point the grid holds only Code, Description and ExtendedDescription, so ForEach
		// pins just these three into the fixed, unmovable leading band.
		var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
		result.GridFields.ForEach(x => x.Band = emptyBand);
		result.GridBands.Add(emptyBand);
		// The band itself can be moved, but its columns cannot. The band's visibility is
		// re-evaluated from the setting rather than fixed when the grid is built.
		var ingredientsUsedBand = new NorrorelGridBand(BestmixToken.Field_IngredientsUsed).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsIngredientsUsedVisible);
		result.GridBands.Add(ingredientsUsedBand);
		// The source dimension column is added before the loop, so it comes first in its band,
		// ahead of every target dimension.
		result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.IngredientsUsed)
.WithIsSortable(false)
.WithAllowMoving(false)
.WithDynamicIsVisible(() => IsIngredientsUsedVisible)
.WithBand(ingredientsUsedBand);

		var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMinimumVisible);
		result.GridBands.Add(minimumBand);
		result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMinimum)
.WithIsSortable(false)
.WithAllowMoving(false)
.WithDynamicIsVisible(() => IsMinimumVisible)
.WithBand(minimumBand);

		var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMaximumVisible);
		result.GridBands.Add(maximumBand);
		result.AddFieldNumeric(ViewModelHelper.SourceDimensionHeaderToken, x => x.SourceExternalConstraintValue.VisualMaximum)
.WithIsSortable(false)
.WithAllowMoving(false)
.WithDynamicIsVisible(() => IsMaximumVisible)
.WithBand(maximumBand);

		// Adds nine columns per target dimension: a value, an absolute difference and a percentage
		// difference in each of the three bands. With 2 dimensions the grid has 3 label fields, 3
		// source fields and 18 target fields, 24 in all. The columns are added dimension by
		// dimension, so within each band they are grouped per dimension.
		foreach (var dimension in ViewModelHelper.Dimensions)
		{
// A dimension with code D1 and description Summer gets the header "D1 - Summer".
var dimensionTitle = (dimension.Code + " - " + dimension.DescriptionText).AsToken();

// A C# foreach gives each pass its own dimension variable, so every column's lambda reads the
// TargetExternalConstraintValues entry for its own dimension Id.
result.AddFieldNumeric(dimensionTitle, x => x.TargetExternalConstraintValues[dimension.Id].IngredientsUsed)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithHeaderImage(BestmixImage.CompareReport)
		.WithDynamicIsVisible(() => IsIngredientsUsedVisible)
		.WithBand(ingredientsUsedBand);

// Difference columns follow the inherited absolute and percentage toggles instead of the band
// setting. They also sit inside the band, so they are only seen when the band is visible.
result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].IngredientsUsedDifference)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
		.WithBand(ingredientsUsedBand);

// Percentage differences show two decimals, while the other numeric columns use the default
// formatting.
result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].IngredientsUsedDifferencePerc, numberOfDecimals: 2)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
		.WithBand(ingredientsUsedBand);

result.AddFieldNumeric(dimensionTitle, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimum)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsMinimumVisible)
		.WithHeaderImage(BestmixImage.CompareReport)
		.WithBand(minimumBand);

result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifference)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
		.WithBand(minimumBand);

result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualMinimumDifferencePerc, numberOfDecimals: 2)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
		.WithBand(minimumBand);

result.AddFieldNumeric(dimensionTitle, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximum)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsMaximumVisible)
		.WithHeaderImage(BestmixImage.CompareReport)
		.WithBand(maximumBand);

result.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifference)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
		.WithBand(maximumBand);

result.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetExternalConstraintValues[dimension.Id].VisualMaximumDifferencePerc, numberOfDecimals: 2)
		.WithIsSortable(false)
		.WithAllowMoving(false)
		.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
		.WithBand(maximumBand);
		}

		// These delegates are evaluated by the grid on demand, so replacing Rows' contents or
		// assigning FixedFilter takes effect without calling RebuildGrid.
		result.DynamicItems = () => Rows;
		result.ShowAutoFilterRow = false;
		result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
		result.DynamicFixedFilter = () => FixedFilter;
		return result;
	}

	public override void ApplyFilter(string compareRecipeFilterOption)
	{
// The filter starts empty. Any option other than WithValues or WithDifference leaves it empty,
// which clears the earlier filter.
NorrorelFilter<CompareRecipeDimensionExternalConstraintRow> newFilter = new NorrorelFilter<CompareRecipeDimensionExternalConstraintRow>();

// For each visible band, rows are checked on the source value and on whether any target dimension
// has a value, with the target check joined by Or.
if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
{
if (IsIngredientsUsedVisible)
{
FilterOutZeroAndNullValues(newFilter, x => x.SourceExternalConstraintValue.IngredientsUsed);
// The conditions use Or with no parentheses, so a row that qualifies in any visible band is kept.
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetIngredientsUsed, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
if (IsMinimumVisible)
{
FilterOutZeroAndNullValues(newFilter, x => x.SourceExternalConstraintValue.VisualMinimum);
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMinimum, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
if (IsMaximumVisible)
{
FilterOutZeroAndNullValues(newFilter, x => x.SourceExternalConstraintValue.VisualMaximum);
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMaximum, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
}
else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
{
// Keeps a row when any visible band shows a difference for any target dimension. If all three
// bands are hidden, no condition is added and the filter stays empty.
if (IsIngredientsUsedVisible)
{
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceIngredientsUsed, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
if (IsMinimumVisible)
{
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
if (IsMaximumVisible)
{
newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, NorrorelFilterOperator.EqualsValue, true, NorrorelFilterFieldParenthesisMode.None);
}
}

// The grid picks up the new filter through its DynamicFixedFilter delegate.
FixedFilter = newFilter;
	}
}
