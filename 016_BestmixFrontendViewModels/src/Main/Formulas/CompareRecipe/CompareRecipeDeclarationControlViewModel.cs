/*
 * Compares ingredient declarations of a source and a target formula in a hierarchical grid, using
 * details fetched by GetDetailsSelectedRowFromBlob from the two formulas held in the shared state.
 * For the selected child node of the tree view, CreateDetailRows pairs each source detail row with
 * the target row that has the same DomainKey, appends rows found only in the target, and then
 * flags parents that should stay visible. CreateDeclarationDetailContext lays out banded
 * source/target/difference columns whose set depends on the selected labeling component's QUID
 * rule, plus a pair of columns per priority id. InitializeForOverview repeats the row pairing for
 * every child node into Rows, and ApplyFilter builds the FixedFilter that the grid context reads
 * through a delegate. The IsValueVisible, IsTargetVisible, IsMinimumVisible and IsMaximumVisible
 * flags decide which column groups are shown and also which values the filter and the parent flags
 * take into account.
 */
using System.Linq.Dynamic.Core;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Concrete declaration compare view model: rows are CompareRecipeDeclarationRow items kept in a
/// CompareRecipeDeclarationRowCollection, both for the detail grid (DeclarationRows) and for the
/// overview (Rows).
/// </summary>
public class CompareRecipeDeclarationControlViewModel : CompareRecipeDeclarationControlViewModelBase<CompareRecipeDeclarationRowCollection, CompareRecipeDeclarationRow>
{
	public CompareRecipeDeclarationControlViewModel(CompareRecipeViewModelHelper viewModelHelper, CompareRecipeSharedState sharedState) : base(viewModelHelper, sharedState)
	{
	}

	public override async Task OnInitialized()
	{
		// The base initialization runs first, so a collection it has already set is kept and only
		// a missing one is replaced below.
		await base.OnInitialized();

		// CreateDetailRows calls ReplaceAll on DeclarationRows and CreateDeclarationDetailContext
		// hands it to the grid, so it must not stay null after initialization.
		if (DeclarationRows == null)
			DeclarationRows = new CompareRecipeDeclarationRowCollection();
	}

	/// <summary>
	/// Rebuilds DeclarationRows for the tree node in SelectedTreeViewRow. Each early return below
	/// leaves the rows from the previous call in place, since nothing is cleared before the checks
	/// pass.
	/// </summary>
	protected override void CreateDetailRows()
	{
		// Check if a child is selected in the treeview
		if (SelectedTreeViewRow is not { ParentId: not null })
			return;

		// Retrieve the details from the blob to create the rows from 
		var sourceDetails = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, SelectedTreeViewRow);
		// A missing target is swapped for an empty details object, so the target lookups below
		// still run and every source row simply gets a null target side.
		var targetDetails = GetDetailsSelectedRowFromBlob(_sharedState.TargetFormula, SelectedTreeViewRow) ?? new LabelingListOfIngredientsDetails();

		// The source side must have at least one detail row; when it is empty, rows present only
		// in the target are not shown either.
		if (sourceDetails is not { DetailRows: not null } || sourceDetails.DetailRows.Count == 0)
			return;

		// Check if the user has access to both the declaration and the alternative set for the details of the selected row.
		if (!SelectedTreeViewRow.DeclarationSet.HasReadPermission || (SelectedTreeViewRow.AlternativeSetId != null && !SelectedTreeViewRow.AlternativeSet.HasReadPermission))
		{
			// Without read permission on the declaration set, or on the alternative set when one
			// is linked, no rows are built.
			return;
		}

		// Create a new collection of declaration rows that will replace the current ones.
		CompareRecipeDeclarationRowCollection declarationRows = new ();

		// The priority ids of both sides are merged so every row receives the same id set,
		// matching the columns added by AddPriorityColumns; for example source ids {1, 3} and
		// target ids {3, 4} give {1, 3, 4}.
		var sourcePriorityIdHashSet = sourceDetails.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();

		var targetPriorityIdHashSet = targetDetails.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();
		var allPriorityIds = sourcePriorityIdHashSet.Concat(targetPriorityIdHashSet).Distinct().ToHashSet();

		// First handle all rows present in source details (as parent rows)
		var sourceDetailRows = sourceDetails.DetailRows.OrderByDescending(x => x.Value).ToList();
		// Source rows come first, ordered by Value from high to low, e.g. values 40, 25 and 10 are
		// added in that order.
		foreach (var row in sourceDetailRows)
		{
			// Only the first target row with an equal DomainKey is paired; a later duplicate in
			// the target is neither paired nor added as target-only, because its key is in the
			// source set. Two null keys count as equal, so a null-key source row pairs with the
			// first null-key target row.
			var targetRow = targetDetails.DetailRows?.Where(x => x.DomainKey == row.DomainKey).FirstOrDefault();
			// Each row gets the source row, its matched target row (or null), the combined
			// priority ids and the tree node it belongs to.
			declarationRows.Add(new CompareRecipeDeclarationRow(row, targetRow, allPriorityIds, SelectedTreeViewRow));
		}

		// Then handle rows present only in target details (as child rows)
		var targetDetailRows = targetDetails.DetailRows.OrderByDescending(x => x.Value).ToList();
		// The key set allows one null entry, so a target row with a null DomainKey is treated as
		// matched whenever any source row also has a null key.
		HashSet<string?> sourceDomainKeys = sourceDetailRows.Select(x => x.DomainKey).ToHashSet();
		foreach (var row in targetDetailRows.Where(x => !sourceDomainKeys.Contains(x.DomainKey)))
		{
			// Target-only rows are built with a null source side and are appended after all source
			// rows, again ordered by Value from high to low.
			declarationRows.Add(new CompareRecipeDeclarationRow(null, row, allPriorityIds, SelectedTreeViewRow));
		}

		// Set the new declaration rows
		DeclarationRows.ReplaceAll(declarationRows);
		// Runs after ReplaceAll so the parent flags are computed over the new rows, not the
		// previous ones.
		SetParentsToShow();
	}


	/// <summary>
	///     Creates the declaration detail grid context.
	/// </summary>
	/// <returns><see cref="NorrorelGridContext{CompareRecipeDeclarationRow}" /></returns>
	protected override NorrorelGridContext<CompareRecipeDeclarationRow> CreateDeclarationDetailContext()
	{
		// Builds the detail grid layout. Columns are added to the context in order and attached to
		// bands; bands are added to GridBands in the order they should appear.
		var ctx = new NorrorelGridContext<CompareRecipeDeclarationRow>
		{
			GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
		};

		// The leading band has a null header token and holds only the Description column.
		var declarationGridBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
			.WithAllowMoving(true);
		ctx.GridBands.Add(declarationGridBand);

		// Description is shown in bold rich text, with a highlighted cell when the row's
		// FullAllergenHighlight is set.
		ctx.AddFieldLabelRichText(
			headerToken: NorrorelTranslateToken.Field_Description,
			fieldBindingPath: x => x.Description,
			richTextStyle: NorrorelTextStyle.Bold
		).WithApplyRichTextStyle(NorrorelTextStyle.Bold)
			.WithIsHighlighted<CompareRecipeDeclarationRow>(x => x.FullAllergenHighlight)
			.WithIsOneWayBinding(true) // Set the one-way binding after applying the highlight, since highlights are actually red background cells (and not a render of richtext value with html)
			.WithBand(declarationGridBand);

		// Each numeric band holds four columns: source, target (with the CompareReport header
		// image), absolute difference and percentage difference. The band follows its own
		// visibility flag, while the difference columns follow IsDifferenceAbsoluteVisible and
		// IsDifferencePercentualVisible, so they can be hidden on their own.
		var valueGridBand = new NorrorelGridBand(NorrorelTranslateToken.Field_Value)
			.WithAllowMoving(true)
			.WithIsDynamic(true)
			.WithDynamicIsVisible(() => IsValueVisible);
		ctx.GridBands.Add(valueGridBand);
		// Composition values use _compositionDecimals; every percentage difference column below is
		// fixed at 2 decimals instead.
		ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceValue, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsValueVisible)
			.WithBand(valueGridBand);
		ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetValue, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsValueVisible)
			.WithHeaderImage(BestmixImage.CompareReport)
			.WithBand(valueGridBand);
		ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.ValueDifference, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
			.WithBand(valueGridBand);
		ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.ValueDifferencePerc, false, numberOfDecimals: 2)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
			.WithBand(valueGridBand);

		// Same four-column pattern for the target values, shown while IsTargetVisible is true.
		var targetGridBand = new NorrorelGridBand(BestmixToken.Field_Target)
			.WithAllowMoving(true)
			.WithIsDynamic(true)
			.WithDynamicIsVisible(() => IsTargetVisible);
		ctx.GridBands.Add(targetGridBand);
		ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceTarget, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsTargetVisible)
			.WithBand(targetGridBand);
		ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetTarget, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsTargetVisible)
			.WithHeaderImage(BestmixImage.CompareReport)
			.WithBand(targetGridBand);
		ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDifference, false, numberOfDecimals: _compositionDecimals)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
			.WithBand(targetGridBand);
		ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDifferencePerc, false, numberOfDecimals: 2)
			.WithIsSortable(false)
			.WithAllowMoving(false)
			.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
			.WithBand(targetGridBand);

		// If the Selected Labeling component's quid rule is different from Ingoing Weight/Total Weight (i.e. Rehydrated Weight/Total Rehydrated Weight), UI needs to be changed. 
		switch (SelectedLabelingComponent.QuidRule)
		{
			// The total weight rule adds Minimum and Maximum bands, then the priority band at the
			// end.
			case "IngoingWeightOverTotalWeight":
				var minimumGridBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMinimumVisible);
				ctx.GridBands.Add(minimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithBand(minimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(minimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.MinimumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(minimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.MinimumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(minimumGridBand);

				var maximumGridBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMaximumVisible);
				ctx.GridBands.Add(maximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithBand(maximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(maximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.MaximumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(maximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.MaximumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(maximumGridBand);

				AddPriorityColumns(ctx);

				// Each QUID rule reads its own user setting key, so a saved column layout is kept
				// apart for each column set.
				ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_Declaration_DetailGridLayoutWithTotalWeight);
				break;
			// The rehydrated rule does not add the plain Minimum and Maximum bands. It adds the
			// rehydrated percentage band, then the priority band, then the non-water, rehydrated
			// minimum/maximum, non-water value and non-water value minimum/maximum bands, in that
			// order.
			case "RehydratedWeightOverTotalRehydratedWeight":
				// The rehydrated, non-water and non-water value bands all follow IsValueVisible;
				// the minimum and maximum bands follow IsMinimumVisible and IsMaximumVisible.
				var percentRehydratedGridBand = new NorrorelGridBand(BestmixToken.Field_PercentRehydrated)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsValueVisible);
				ctx.GridBands.Add(percentRehydratedGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceRehydratedValue, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithBand(percentRehydratedGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetRehydratedValue, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(percentRehydratedGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.RehydratedValueDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(percentRehydratedGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.RehydratedValueDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(percentRehydratedGridBand);
				
				// Here the priority band is placed directly after the rehydrated percentage band,
				// not at the end as in the total weight case.
				AddPriorityColumns(ctx);

				var nonWaterGridBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWater)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsValueVisible);
				ctx.GridBands.Add(nonWaterGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceNonWater, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithBand(nonWaterGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetNonWater, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(nonWaterGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.NonWaterDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(nonWaterGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.NonWaterDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(nonWaterGridBand);

				// Rehydrated minimum band, following IsMinimumVisible, with the same four columns
				// as the other bands.
				var rehydratedMinimumGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMinimum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMinimumVisible);
				ctx.GridBands.Add(rehydratedMinimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceRehydratedMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithBand(rehydratedMinimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetRehydratedMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(rehydratedMinimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.RehydratedMinimumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(rehydratedMinimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.RehydratedMinimumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(rehydratedMinimumGridBand);

				// Rehydrated maximum band, following IsMaximumVisible.
				var rehydratedMaximumGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMaximum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMaximumVisible);
				ctx.GridBands.Add(rehydratedMaximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceRehydratedMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithBand(rehydratedMaximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetRehydratedMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(rehydratedMaximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.RehydratedMaximumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(rehydratedMaximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.RehydratedMaximumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(rehydratedMaximumGridBand);

				var nonWaterValueGridBand = new NorrorelGridBand(BestmixToken.Field_PercentNonWaterValue)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsValueVisible);
				ctx.GridBands.Add(nonWaterValueGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceNonWaterValue, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithBand(nonWaterValueGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetNonWaterValue, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsValueVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(nonWaterValueGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.NonWaterValueDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(nonWaterValueGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.NonWaterValueDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(nonWaterValueGridBand);

				var nonWaterValueMinimumGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMinimum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMinimumVisible);
				ctx.GridBands.Add(nonWaterValueMinimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceNonWaterValueMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithBand(nonWaterValueMinimumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetNonWaterValueMinimum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMinimumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(nonWaterValueMinimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.NonWaterValueMinimumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(nonWaterValueMinimumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.NonWaterValueMinimumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(nonWaterValueMinimumGridBand);

				var nonWaterValueMaximumGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMaximum)
					.WithAllowMoving(true)
					.WithIsDynamic(true)
					.WithDynamicIsVisible(() => IsMaximumVisible);
				ctx.GridBands.Add(nonWaterValueMaximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceNonWaterValueMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithBand(nonWaterValueMaximumGridBand);
				ctx.AddFieldNumeric(ViewModelHelper.TargetHeaderToken, x => x.TargetNonWaterValueMaximum, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsMaximumVisible)
					.WithHeaderImage(BestmixImage.CompareReport)
					.WithBand(nonWaterValueMaximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.NonWaterValueMaximumDifference, false, numberOfDecimals: _compositionDecimals)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
					.WithBand(nonWaterValueMaximumGridBand);
				ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.NonWaterValueMaximumDifferencePerc, false, numberOfDecimals: 2)
					.WithIsSortable(false)
					.WithAllowMoving(false)
					.WithDynamicIsVisible(() => IsDifferencePercentualVisible)
					.WithBand(nonWaterValueMaximumGridBand);

				// Layout key for the column set built in this rehydrated case.
				ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_Declaration_DetailGridLayoutWithRehydratedWeight);
				break;
			// The evaporated weight rule keeps only the Description, Value and Target bands and
			// adds no priority columns.
			case "IngoingWeightOverEvaporatedWeight":
				// No columns added.
				ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_Declaration_DetailGridLayoutWithEvaporatedWeight);
				break;
			default:
				// Any other QuidRule string throws, so creating the context fails; a new rule
				// needs its own case here with its own user setting key.
				throw new NotImplementedException($"QUID Rule: {SelectedLabelingComponent.QuidRule} does not exist. Did you forget to add the QUID-Rule in the CompareReportDeclarationViewModel?");
		}

		// These lambdas read DeclarationRows and FixedFilter each time they are invoked, so later
		// ReplaceAll calls and a new filter from ApplyFilter reach the grid without rebuilding the
		// context.
		ctx.DynamicItems = () => DeclarationRows;
		ctx.IsHierarchical = true;
		ctx.ShowAutoFilterRow = false;
		// Sorting goes through BestmixFixedItemsSortHandler; the numeric columns above are all
		// marked non-sortable.
		ctx.CustomSortHandler = new BestmixFixedItemsSortHandler();

		ctx.DynamicFixedFilter = () => FixedFilter;

		return ctx;
	}

	/// <summary>
	/// Adds the priority band and one source/target column pair per priority id of the selected
	/// row. The band is kept in _priorityGridBand before the loop because CreatePriorityColumn
	/// attaches every column to that field.
	/// </summary>
	private void AddPriorityColumns(NorrorelGridContext<CompareRecipeDeclarationRow> ctx)
	{
		_priorityGridBand = new NorrorelGridBand(BestmixToken.Field_Priority)
			.WithAllowMoving(true)
			.WithIsDynamic(true)
			.WithDynamicIsVisible(() => IsPriorityBandVisible);
		ctx.GridBands.Add(_priorityGridBand);

		// _maxPriorityId ends as the largest id found; it stays 0 when there are no details, no
		// ids, or only ids at or below zero.
		_maxPriorityId = 0;

		var sourceDetails = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, SelectedTreeViewRow);
		// Unlike CreateDetailRows, a missing target is not replaced here, hence the
		// null-conditional access on both sides below.
		var targetDetails = GetDetailsSelectedRowFromBlob(_sharedState.TargetFormula, SelectedTreeViewRow);

		// When both sides are missing, the band is still added but gets no columns.
		if (sourceDetails != null || targetDetails != null)
		{
			var sourcePriorityIdHashSet = sourceDetails?.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();
			var targetPriorityIdHashSet = targetDetails?.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();

			HashSet<int> allPriorityIds = sourcePriorityIdHashSet.Concat(targetPriorityIdHashSet).Distinct().ToHashSet();

			// Columns are created in ascending id order regardless of the order in the details;
			// e.g. ids {4, 1, 3} give columns 1, 3, 4 and leave _maxPriorityId at 4.
			foreach (var priorityId in allPriorityIds.OrderBy(x => x).ToList())
			{
				CreatePriorityColumn(ctx, priorityId);
				if (priorityId > _maxPriorityId)
				{
					_maxPriorityId = priorityId;
				}
			}
		}
	}

	/// <summary>
	/// Adds a source and a target column for one priority id. Both share the name
	/// PriorityColumnNameIdentifier and a header built from the id, and their bindings index
	/// SourcePriorities and TargetPriorities by that id, read from the row on binding. The cell
	/// value, data type and number of decimals are all bound per row, so each row supplies its own
	/// type and precision.
	/// </summary>
	private void CreatePriorityColumn(NorrorelGridContext<CompareRecipeDeclarationRow> ctx, int priorityId)
	{
		var sourcePriorityColumn = ctx.AddFieldVariableType(
			name: PriorityColumnNameIdentifier,
			headerToken: BestmixToken.Field_PriorityWithId.WithParams(priorityId),
			fieldBindingPath: x => x.SourcePriorities[priorityId].Value,
			typeBindingPath: x => x.SourcePriorities[priorityId].DataType,
			listValuesBindingPath: null,
			numberOfDecimalsBindingPath: x => x.SourcePriorities[priorityId].NumberOfDecimals);

		// Explicitly disabling AllowMoving and Sortable due to bug with updates in UI.
		sourcePriorityColumn.IsSortable = false;
		// Both columns stay fixed in place and unsorted inside the priority band.
		sourcePriorityColumn.AllowMoving = false;
		sourcePriorityColumn.Band = _priorityGridBand;

		var targetPriorityColumn = ctx.AddFieldVariableType(
			name: PriorityColumnNameIdentifier,
			headerToken: BestmixToken.Field_PriorityWithId.WithParams(priorityId),
			fieldBindingPath: x => x.TargetPriorities[priorityId].Value,
			typeBindingPath: x => x.TargetPriorities[priorityId].DataType,
			listValuesBindingPath: null,
			numberOfDecimalsBindingPath: x => x.TargetPriorities[priorityId].NumberOfDecimals);

		// Explicitly disabling AllowMoving and Sortable due to bug with updates in UI.
		targetPriorityColumn.IsSortable = false;
		targetPriorityColumn.AllowMoving = false;
		// Only the target column carries the CompareReport header image, like the target columns
		// of the other bands.
		targetPriorityColumn.HeaderImage = BestmixImage.CompareReport;
		targetPriorityColumn.Band = _priorityGridBand;
		
		// Called after both columns are added, so the grid receives one field change per priority
		// id.
		ctx?.ForceGridFieldChange();
	}


	/// <summary>
	/// Builds the overview rows for every child node of the tree, not just the selected one, and
	/// puts them in Rows rather than DeclarationRows. SetParentsToShow is not called for these
	/// rows.
	/// </summary>
	public override async Task InitializeForOverview()
	{
		await base.InitializeForOverview();

		var allDeclarationRows = new CompareRecipeDeclarationRowCollection();

		// Layout component ids of all tree rows are collected first so the layout components are
		// fetched in one cache call rather than once per row.
		List<int> layoutComponentIds = TreeViewRows
			.Where(x => x.LayoutComponentId != null)
			.Select(x => x.LayoutComponentId!.Value)
			.ToList();

		List<LayoutComponent> layoutComponents = await SharedBusinessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentIds, true);

		foreach (var treeViewRow in TreeViewRows)
		{
			// Root nodes (no ParentId) carry no declaration details and are skipped.
			if (treeViewRow is not { ParentId: not null })
				continue;

			var sourceDetails = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, treeViewRow);
			var targetDetails = GetDetailsSelectedRowFromBlob(_sharedState.TargetFormula, treeViewRow) ?? new LabelingListOfIngredientsDetails();

			// As in the detail view, a node without source detail rows adds nothing, even if the
			// target has rows.
			if (sourceDetails is not { DetailRows: not null } || sourceDetails.DetailRows.Count == 0)
				continue;

			// Check if the user has access to both the declaration and the alternative set for the details of the selected row.
			if (!treeViewRow.DeclarationSet.HasReadPermission || (treeViewRow.AlternativeSetId != null && !treeViewRow.AlternativeSet.HasReadPermission))
			{
				continue;
			}

			// First throws when no fetched layout component matches the node's LayoutComponentId,
			// which includes a child node whose LayoutComponentId is null and that has passed the
			// checks above.
			var layoutComponent = layoutComponents.First(x => x.Id == treeViewRow.LayoutComponentId);
			// The node records the QUID rule of its own layout component.
			treeViewRow.QuidRuleName = layoutComponent.LayoutSettingsComposition.QuidRule;

			var sourcePriorityIdHashSet = sourceDetails.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();
			var targetPriorityIdHashSet = targetDetails.DetailRows?.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet() ?? new HashSet<int>();

			var allPriorityIds = sourcePriorityIdHashSet.Concat(targetPriorityIdHashSet).Distinct().ToHashSet();

			// First handle all rows present in source details (as parent rows)
			var sourceDetailRows = sourceDetails.DetailRows.OrderByDescending(x => x.Value).ToList();
			foreach (var row in sourceDetailRows)
			{
				// Same pairing rule as CreateDetailRows: the first target row with an equal
				// DomainKey, null when there is none.
				var targetRow = targetDetails.DetailRows?.Where(x => x.DomainKey == row.DomainKey).FirstOrDefault();
				allDeclarationRows.Add(new CompareRecipeDeclarationRow(row, targetRow, allPriorityIds, treeViewRow));
			}

			// Then handle rows present only in target details (as child rows)
			var targetDetailRows = targetDetails.DetailRows.OrderByDescending(x => x.Value).ToList();
			HashSet<string?> sourceDomainKeys = sourceDetailRows.Select(x => x.DomainKey).ToHashSet();
			foreach (var row in targetDetailRows.Where(x => !sourceDomainKeys.Contains(x.DomainKey)))
			{
				// Target-only rows again get a null source side and point to their own tree node.
				allDeclarationRows.Add(new CompareRecipeDeclarationRow(null, row, allPriorityIds, treeViewRow));
			}
		}

		// Rows is created when missing and then replaced once with the rows gathered for all
		// nodes.
		if (Rows == null)
			Rows = new CompareRecipeDeclarationRowCollection();
		Rows.ReplaceAll(allDeclarationRows);
	}

	/// <summary>
	/// Applies the filter for components inside the overview grid.
	/// </summary>
	/// <param name="compareRecipeFilterOption">The compare recipe filter option.</param>
	public override void ApplyFilter(string compareRecipeFilterOption)
	{
		// Starts each call from an empty filter, so earlier filter fields are dropped. An option
		// that is neither WithValues nor WithDifference leaves the filter empty.
		var newFilter = new NorrorelFilter<CompareRecipeDeclarationRow>();

		// Filter out rows depending on the filter options and which ones are visible in the overview
		if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
		{
			// For each visible group, an OR clause on IsValuesParentShown is added, then
			// FilterOutZeroAndNullValues is called with the source and target selectors of that
			// group. With all four groups visible, the parent clause is added four times.
			// Rehydrated, non-water and priority columns are not part of this filter.
			if (IsValueVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.SourceValue);
				FilterOutZeroAndNullValues(newFilter, x => x.TargetValue);
			}

			if (IsTargetVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.SourceTarget);
				FilterOutZeroAndNullValues(newFilter, x => x.TargetTarget);
			}

			if (IsMinimumVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.SourceMinimum);
				FilterOutZeroAndNullValues(newFilter, x => x.TargetMinimum);
			}

			if (IsMaximumVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.SourceMaximum);
				FilterOutZeroAndNullValues(newFilter, x => x.TargetMaximum);
			}
		}
		else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
		{
			// The difference option checks only the absolute difference of each visible group,
			// together with IsDifferenceParentShown; percentage differences are not filtered.
			if (IsValueVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.ValueDifference);
			}

			if (IsTargetVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.TargetDifference);
			}

			if (IsMinimumVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.MinimumDifference);
			}

			if (IsMaximumVisible)
			{
				// Check if the parents should be shown as well
				newFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.EqualTo, true, NorrorelFilterFieldParenthesisMode.DisableFilterAndParenthesis);
				FilterOutZeroAndNullValues(newFilter, x => x.MaximumDifference);
			}
		}

		// The grid context reads this property through DynamicFixedFilter, so assigning it is all
		// that is needed to switch filters.
		FixedFilter = newFilter;
	}

	/// <summary>
	///     Will set all parents visible if a child has a value or a difference. This is only needed for the detail level.
	/// </summary>
	private void SetParentsToShow()
	{
		// Set parents visible for details if the child has a value or a difference.
		foreach (var row in DeclarationRows)
		{
			// Parents are looked up within DeclarationRows only, so the overview Rows are not
			// touched here.
			var parents = row.FindAllParents(DeclarationRows);
			// A row counts as having a value when any visible group has one; each Has* call
			// receives its group's visibility flag.
			var hasValue = row.HasValue(IsValueVisible) || row.HasTargetValue(IsTargetVisible) || row.HasMinimumValue(IsMinimumVisible) || row.HasMaximumValue(IsMaximumVisible);
			// Differences are judged with _compositionDecimals, the same precision the difference
			// columns display.
			var hasDifference = row.HasAnyDifference(IsValueVisible, IsTargetVisible, IsMinimumVisible, IsMaximumVisible, _compositionDecimals);

			if (hasValue)
			{
				// These flags are only ever set to true here. A parent is shown when at least one
				// of its descendants qualifies, and these are the fields the parent clauses in
				// ApplyFilter test.
				parents.ForEach(x => x.IsValuesParentShown = true);
			}

			if (hasDifference)
			{
				parents.ForEach(x => x.IsDifferenceParentShown = true);
			}
		}
	}
}
