/*
 * Builds the dimension comparison of an ingredient declaration and the grid that shows it. For
 * each label-definition tree row, the source formula's declaration detail rows are lined up
 * against the matching rows of every target dimension formula. CreateDetailRows does this for the
 * selected row into DeclarationRows, and InitializeForOverview does it for every non-root row into
 * Rows; both merge by domain key and give each row one value entry per target dimension id.
 * CreateDeclarationDetailContext picks column bands by the selected component's QUID rule and
 * reads cells from those entries. ApplyFilter relies on the parent-shown flags set by
 * SetParentsToShow.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Linq;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// View model for the dimension declaration comparison grid; the shared state passed to the base
/// supplies the source formula and the target dimension formulas that all row building reads.
/// </summary>
public class CompareRecipeDimensionDeclarationControlViewModel
    : CompareRecipeDeclarationControlViewModelBase<CompareRecipeDimensionDeclarationRowCollection, CompareRecipeDimensionDeclarationRow>
{
    public CompareRecipeDimensionDeclarationControlViewModel(CompareRecipeViewModelHelper viewModelHelper, CompareRecipeSharedState sharedState)
        : base(viewModelHelper, sharedState)
    {
    }

    /// <summary>
    /// Runs the base initialization first and then makes sure DeclarationRows exists, because the
    /// grid context and CreateDetailRows read it.
    /// </summary>
    public override async Task OnInitialized()
    {
        // ConfigureAwait(true) resumes on the captured context, so the assignment below happens
        // where the base work was started.
        await base.OnInitialized().ConfigureAwait(true);

        // Creates the collection only when the base left it null, so a collection already bound
        // elsewhere is kept.
        DeclarationRows ??= new CompareRecipeDimensionDeclarationRowCollection();
    }

    /// <summary>
    /// Rebuilds DeclarationRows for SelectedTreeViewRow. Source rows come first, by descending
    /// value. Each target dimension formula is then merged in by domain key: a matching target row
    /// becomes a value on the existing row, and an unmatched one becomes a new row appended after.
    /// Example: source B (60) and A (40), and target dimension 7 with A and C, give rows B, A, C. A
    /// holds target 7's value, C is target-only and B gets an empty entry for 7. Each early return
    /// leaves DeclarationRows unchanged.
    /// </summary>
    protected override void CreateDetailRows()
    {
        // Rows without a ParentId sit at the root of the tree and get no detail rows.
        if (SelectedTreeViewRow?.ParentId == null)
        {
            return;
        }

        LabelingListOfIngredientsDetails detailsSelectedRowFromBlob = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, SelectedTreeViewRow);
        // When the source has no detail rows the targets are not looked at, so target-only rows
        // are not shown for this tree row either.
        if (detailsSelectedRowFromBlob?.DetailRows == null || detailsSelectedRowFromBlob.DetailRows.Count == 0)
        {
            return;
        }

        // Because && binds tighter than ||, the alternative set's permission is checked only when
        // an AlternativeSetId is present; the declaration set's permission is always required.
        if (!SelectedTreeViewRow.DeclarationSet.HasReadPermission || SelectedTreeViewRow.AlternativeSetId.HasValue && !SelectedTreeViewRow.AlternativeSet.HasReadPermission)
        {
            return;
        }

        var detailRows = new CompareRecipeDimensionDeclarationRowCollection();
        // OrderByDescending is a stable sort, so rows with equal Value keep their order from the
        // blob.
        List<LabelingListOfIngredientDetailRow> sourceDetailRows = detailsSelectedRowFromBlob.DetailRows
                                                                                             .OrderByDescending(x => x.Value)
                                                                                             .ToList();
        // Union of the priority ids of the source and of every target, so each source row is built
        // with an entry for every id that any column can show.
        HashSet<int> allPriorityIds = GetAllPriorityIds(detailsSelectedRowFromBlob, SelectedTreeViewRow);

        foreach (LabelingListOfIngredientDetailRow sourceDetailRow in sourceDetailRows)
        {
            detailRows.Add(new CompareRecipeDimensionDeclarationRow(sourceDetailRow, SelectedTreeViewRow, allPriorityIds));
        }

        // Each target formula is keyed by its FormulaDimension.DimensionId, which is the key the
        // grid columns use to look up that dimension's values.
        foreach (Bestmix.Domain.DomainObjects.Formulas.Formula targetDimension in _sharedState.TargetDimensionFormulas)
        {
            // A missing target blob falls back to empty details, so the target adds no rows but
            // its empty entries are still filled in at the end of the iteration.
            LabelingListOfIngredientsDetails targetDetailsSelectedRowFromBlob = GetDetailsSelectedRowFromBlob(targetDimension, SelectedTreeViewRow) ?? new LabelingListOfIngredientsDetails();
            // Reassigned to hold only this target's own priority ids; the value objects built in
            // this iteration get that narrower set.
            allPriorityIds = targetDetailsSelectedRowFromBlob
                               ?.DetailRows
                               ?.SelectMany(x => x.Priorities).Select(x => x.Id)
                               .ToHashSet() ?? [];

            var targetDetailRows = targetDetailsSelectedRowFromBlob?.DetailRows
                                                                   ?.OrderByDescending(x => x.Value)
                                                                   .ToList() ?? [];
            foreach (LabelingListOfIngredientDetailRow targetDetailRow in targetDetailRows)
            {
                // Linear search over every row added so far, including target-only rows from
                // earlier target formulas, matched on OriginalDomainKey.
                CompareRecipeDimensionDeclarationRow? existingTargetDeclarationRow = detailRows.FirstOrDefault(x => x.OriginalDomainKey == targetDetailRow.DomainKey);
                if (existingTargetDeclarationRow != null)
                {
                    // The existing row's source value is passed along with the target detail row,
                    // whereas the target-only branch below passes null.
                    existingTargetDeclarationRow.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue(targetDetailRow, allPriorityIds, existingTargetDeclarationRow.SourceDeclarationValue));
                }
                else
                {
                    // The trailing true marks the row as created from a target detail row rather
                    // than from the source.
                    var newTargetDomainRow = new CompareRecipeDimensionDeclarationRow(targetDetailRow, SelectedTreeViewRow, allPriorityIds, true);
                    newTargetDomainRow.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue(targetDetailRow, allPriorityIds, null));
                    detailRows.Add(newTargetDomainRow);
                }
            }

            // Gives every row still lacking an entry for this dimension an empty one. After the
            // loop, each row has a key for every target formula's dimension, which the column
            // lambdas index directly.
            detailRows.Where(x => !x.TargetDeclarationValues.ContainsKey(targetDimension.FormulaDimension.DimensionId)).ForEach(x => { x.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue(null, allPriorityIds)); });
        }

        // ReplaceAll refills the existing collection object, which the grid reads through the
        // DynamicItems delegate.
        DeclarationRows.ReplaceAll(detailRows);
        // Must run after ReplaceAll, because it looks up parents inside the new DeclarationRows.
        SetParentsToShow();
    }

    /// <summary>
    /// Describes the detail grid. A description band is followed by bands for value and target and,
    /// depending on the QUID rule, bands for minimum, maximum, rehydrated, non-water and
    /// priorities. Each band holds one source column and then columns per dimension. The data comes
    /// from DeclarationRows and the filter from FixedFilter, both read through delegates.
    /// </summary>
    protected override NorrorelGridContext<CompareRecipeDimensionDeclarationRow> CreateDeclarationDetailContext()
    {
        var ctx = new NorrorelGridContext<CompareRecipeDimensionDeclarationRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        var bandMaterial = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(true);
        ctx.GridBands.Add(bandMaterial);

        // The description column is bound one way, shown in bold, and highlighted when the row's
        // FullAllergenHighlight is set.
        ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold).WithApplyRichTextStyle(NorrorelTextStyle.Bold).WithIsHighlighted<CompareRecipeDimensionDeclarationRow>(x => x.FullAllergenHighlight).WithIsOneWayBinding(true).WithBand(bandMaterial);

        // The band gets a delegate rather than the current flag value, so the grid can read
        // IsValueVisible whenever it evaluates visibility.
        var bandValue = new NorrorelGridBand(NorrorelTranslateToken.Field_Value).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsValueVisible);
        ctx.GridBands.Add(bandValue);

        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.Value, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithBand(bandValue);

        var bandTarget = new NorrorelGridBand(BestmixToken.Field_Target).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsTargetVisible);
        ctx.GridBands.Add(bandTarget);

        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.Target, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTargetVisible).WithBand(bandTarget);

        // Each dimension adds three columns to a band: its value, the absolute difference and the
        // percentage difference. Percentages use 2 decimals and the others use
        // _compositionDecimals. The difference columns follow the difference flags rather than the
        // band's flag, so they can be hidden on their own.
        foreach (ListDimension dimension in ViewModelHelper.Dimensions)
        {
            // The header is literal text built from the code and the description; for example,
            // code "D1" and description "Winter" give "D1 - Winter".
            NorrorelTranslateToken dimensionDescriptionToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
            // Since C# 5 each foreach iteration has its own dimension variable, so every captured
            // lambda reads its own dimension's Id.
            ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].Value, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandValue);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].ValueDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandValue);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].ValueDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandValue);
            ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].Target, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTargetVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandTarget);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].TargetDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandTarget);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].TargetDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandTarget);
        }

        // Each known QUID rule stores its layout under its own user-setting key, so saved layouts
        // for different column sets stay apart. An unknown rule throws while the grid is being
        // built.
        switch (SelectedLabelingComponent.QuidRule)
        {
            case "IngoingWeightOverTotalWeight":
                {

                    // Minimum and maximum bands exist only under this rule, with one source column
                    // each followed by the per-dimension columns.
                    var bandMinimum = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMinimumVisible);
                    ctx.GridBands.Add(bandMinimum);

                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.Minimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(bandMinimum);

                    var bandMaximum = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMaximumVisible);
                    ctx.GridBands.Add(bandMaximum);

                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.Maximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(bandMaximum);

                    foreach (ListDimension dimension in ViewModelHelper.Dimensions)
                    {
                        NorrorelTranslateToken dimensionDescriptionToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].Minimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].MinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].MinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandMinimum);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].Maximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandMaximum);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].MaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandMaximum);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].MaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandMaximum);
                    }

                    // Under this rule the priority bands are added after the minimum and maximum
                    // bands.
                    AddPriorityColumns(ctx);
                    ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_DimensionDeclaration_DetailGridLayoutWithTotalWeight);
                    break;
                }
            // Builds six bands: rehydrated, non-water, rehydrated minimum and maximum, and
            // non-water value minimum and maximum. Each band has one source column here, and the
            // per-dimension columns are added in the loop below.
            case "RehydratedWeightOverTotalRehydratedWeight":
                {
                    var bandRehydrated = new NorrorelGridBand(BestmixToken.Field_PercentRehydrated).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsValueVisible);
                    ctx.GridBands.Add(bandRehydrated);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.RehydratedValue, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithBand(bandRehydrated);
                    // Called here, so the priority bands come between the rehydrated band and the
                    // non-water band in GridBands order.
                    AddPriorityColumns(ctx);
                    var bandNonWater = new NorrorelGridBand(BestmixToken.Field_PercentNonWater).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsValueVisible);
                    ctx.GridBands.Add(bandNonWater);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.NonWater, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithBand(bandNonWater);

                    var bandRehydratedMinimum = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMinimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMinimumVisible);
                    ctx.GridBands.Add(bandRehydratedMinimum);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.RehydratedMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(bandRehydratedMinimum);
                    var bandRehydratedMaxium = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydratedMaximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMaximumVisible);
                    ctx.GridBands.Add(bandRehydratedMaxium);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.RehydratedMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(bandRehydratedMaxium);

                    var bandNonWaterValueMinimum = new NorrorelGridBand(BestmixToken.Field_PercentNonWaterValue).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsValueVisible);
                    ctx.GridBands.Add(bandNonWaterValueMinimum);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.NonWaterValue, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithBand(bandNonWaterValueMinimum);

                    var bandNonWaterValueMaximum = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMinimum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMinimumVisible);
                    ctx.GridBands.Add(bandNonWaterValueMaximum);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.NonWaterValueMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithBand(bandNonWaterValueMaximum);

                    var bandNonWaterValueMaximumN = new NorrorelGridBand(BestmixToken.Field_NonWaterValueMaximum).WithAllowMoving(true).WithIsDynamic(true).WithDynamicIsVisible(() => IsMaximumVisible);
                    ctx.GridBands.Add(bandNonWaterValueMaximumN);
                    ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.NonWaterValueMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithBand(bandNonWaterValueMaximumN);

                    // For each dimension, adds the value, difference and percentage-difference
                    // columns to each of the six bands created above.
                    foreach (ListDimension dimension in ViewModelHelper.Dimensions)
                    {
                        NorrorelTranslateToken dimensionDescriptionToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].RehydratedValue, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandRehydrated);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].RehydratedValueDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandRehydrated);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].RehydratedValueDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandRehydrated);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].NonWater, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsTargetVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandNonWater);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].NonWaterDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandNonWater);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].NonWaterDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandNonWater);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].RehydratedMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandRehydratedMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].RehydratedMinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandRehydratedMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].RehydratedMinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandRehydratedMinimum);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].RehydratedMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandRehydratedMaxium);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].RehydratedMaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandRehydratedMaxium);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].RehydratedMaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandRehydratedMaxium);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].NonWaterValue, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsValueVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandNonWaterValueMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandNonWaterValueMinimum);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandNonWaterValueMinimum);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMinimum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMinimumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandNonWaterValueMaximum);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMinimumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandNonWaterValueMaximum);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMinimumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandNonWaterValueMaximum);

                        ctx.AddFieldNumeric(dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMaximum, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsMaximumVisible).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandNonWaterValueMaximumN);
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMaximumDifference, false, _compositionDecimals).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible).WithBand(bandNonWaterValueMaximumN);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.TargetDeclarationValues[dimension.Id].NonWaterValueMaximumDifferencePerc, false, 2).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible(() => IsDifferencePercentualVisible).WithBand(bandNonWaterValueMaximumN);
                    }

                    ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_DimensionDeclaration_DetailGridLayoutWithRehydratedWeight);
                    break;
                }
            // This rule adds no bands beyond value and target, and no priority columns; it only
            // selects its own layout key.
            case "IngoingWeightOverEvaporatedWeight":
            {
                ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CompareReport_DimensionDeclaration_DetailGridLayoutWithEvaporatedWeight);
                break;
            }
            default:
                throw new NotImplementedException($"QUID Rule: {SelectedLabelingComponent.QuidRule} does not exist. Did you forget to add the QUID-Rule in the CompareReportDeclarationViewModel?");
        }

        // The grid reads DeclarationRows and FixedFilter through delegates, so later ReplaceAll
        // and ApplyFilter calls take effect without building the context again.
        ctx.DynamicItems = () => DeclarationRows;
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = false;
        // The columns are marked non-sortable, so row order comes from this custom handler and
        // from the order in which rows are built.
        ctx.CustomSortHandler = new BestmixFixedItemsSortHandler();
        ctx.DynamicFixedFilter = () => FixedFilter;

        return ctx;
    }

    /// <summary>
    /// Adds one band per priority id found in the source and targets of SelectedTreeViewRow. Each
    /// band holds a source column and a column per dimension, and the largest id seen is recorded
    /// in _maxPriorityId.
    /// </summary>
    private void AddPriorityColumns(NorrorelGridContext<CompareRecipeDimensionDeclarationRow> ctx)
    {
        // Reset first, so the maximum reflects only the ids found in this build.
        _maxPriorityId = 0;
        LabelingListOfIngredientsDetails? sourceListOfIngredientsDetails = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, SelectedTreeViewRow);
        // If the source details are missing, no priority columns are added even when targets have
        // priorities, and _maxPriorityId stays 0.
        if (sourceListOfIngredientsDetails != null)
        {
            foreach (int priorityId in GetAllPriorityIds(sourceListOfIngredientsDetails, SelectedTreeViewRow))
            {
                // The id is put into the priority header token and translated once; the band uses
                // the resulting fixed text as its header.
                NorrorelTranslateToken token = BestmixToken.Field_PriorityWithId.WithParams(priorityId);

                // The band's visibility follows IsPriorityBandVisible through a delegate.
                NorrorelGridBand bandPriority = new NorrorelGridBand(NorrorelTranslateToken.FromText(token.TokenTranslatedValue)).WithAllowMoving(true).WithIsDynamic(true)
                                                                                                                      .WithDynamicIsVisible(() => IsPriorityBandVisible);
                ctx.GridBands.Add(bandPriority);
                //source value
                ctx.AddFieldVariableType(PriorityColumnNameIdentifier, ViewModelHelper.SourceHeaderToken, x => x.SourceDeclarationValue.Priorities[priorityId].Value, x => x.SourceDeclarationValue.Priorities[priorityId].DataType, listValuesBindingPath: x => x.SourceDeclarationValue.Priorities[priorityId].NumberOfDecimals).WithIsSortable(false).WithAllowMoving(false).WithBand(bandPriority);

                ctx?.ForceGridFieldChange.Invoke();
                //target values
                foreach (ListDimension dimension in ViewModelHelper.Dimensions)
                {
                    NorrorelTranslateToken dimensionDescriptionToken = $"{dimension.Code} - {dimension.DescriptionText}".AsToken();
                    // Variable-type column: each cell takes its data type from the priority's
                    // DataType and its decimals from NumberOfDecimals through
                    // listValuesBindingPath.
                    ctx.AddFieldVariableType(PriorityColumnNameIdentifier, dimensionDescriptionToken, x => x.TargetDeclarationValues[dimension.Id].Priorities[priorityId].Value, x => x.TargetDeclarationValues[dimension.Id].Priorities[priorityId].DataType, listValuesBindingPath: x => x.TargetDeclarationValues[dimension.Id].Priorities[priorityId].NumberOfDecimals).WithIsSortable(false).WithAllowMoving(false).WithHeaderImage(BestmixImage.CompareReport).WithBand(bandPriority);
                    ctx?.ForceGridFieldChange.Invoke();
                }

                // Keeps the largest id; for example, ids 2, 5 and 3 leave _maxPriorityId at 5.
                if (priorityId > _maxPriorityId)
                {
                    _maxPriorityId = priorityId;
                }
            }
        }
    }

    /// <summary>
    /// Collects the priority ids used by the source details and by every target formula's details
    /// for treeViewRow. The set removes duplicates, so ids {1,3} in the source and {3,4} in a
    /// target give {1,3,4}. Null details or rows are skipped.
    /// </summary>
    private HashSet<int> GetAllPriorityIds(LabelingListOfIngredientsDetails? sourceListOfIngredientDetails, ListIngredientsSettingsLabelDefinitionTreeViewRow treeViewRow)
    {
        var res = new HashSet<int>();

        if (sourceListOfIngredientDetails?.DetailRows != null)
        {
            foreach (int priorityId in sourceListOfIngredientDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id))
            {
                res.Add(priorityId);
            }
        }

        // Uses the treeViewRow parameter rather than SelectedTreeViewRow, so the overview can call
        // this for every tree row.
        foreach (Bestmix.Domain.DomainObjects.Formulas.Formula targetDimension in _sharedState.TargetDimensionFormulas)
        {
            List<LabelingListOfIngredientDetailRow>? targetItems = GetDetailsSelectedRowFromBlob(targetDimension, treeViewRow)?.DetailRows;
            if (targetItems != null)
            {
                foreach (int priorityId in targetItems.SelectMany(x => x.Priorities).Select(x => x.Id))
                {
                    res.Add(priorityId);
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Builds comparison rows for every non-root tree row at once, using the same merge as
    /// CreateDetailRows. It also records each tree row's QUID rule from its layout component. The
    /// combined rows go into Rows, after the detail view for the previous selection has been
    /// refreshed.
    /// </summary>
    public override async Task InitializeForOverview()
    {
        await base.InitializeForOverview();

        // Captured before the awaits, so the same tree row is selected again at the end.
        var selectedTreeViewRow = SelectedTreeViewRow;
        var rows = new CompareRecipeDimensionDeclarationRowCollection();

        // The ! is sound because the Where keeps only rows whose LayoutComponentId has a value.
        List<int> layoutComponentIds = TreeViewRows.Where(x => x.LayoutComponentId.HasValue).Select(x => x.LayoutComponentId!.Value).ToList();
        // Loads all needed layout components in a single cache call instead of one per tree row.
        List<LayoutComponent>? layoutComponents = await this.SharedBusinessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentIds, true);

        foreach (ListIngredientsSettingsLabelDefinitionTreeViewRow? treeViewRow in TreeViewRows)
        {
            // Null entries and root rows are skipped, as in CreateDetailRows.
            if (treeViewRow == null)
            {
                continue;
            }

            if (treeViewRow.ParentId == null)
            {
                continue;
            }

            var detailRows = new CompareRecipeDimensionDeclarationRowCollection();
            LabelingListOfIngredientsDetails? detailsSelectedRowFromBlob = GetDetailsSelectedRowFromBlob(_sharedState.SourceFormula, treeViewRow);
            // A tree row with no source details is skipped here, instead of ending the method as
            // in CreateDetailRows.
            if (detailsSelectedRowFromBlob?.DetailRows == null || detailsSelectedRowFromBlob.DetailRows.Count == 0)
            {
                continue;
            }

            // Same permission rule as in CreateDetailRows: the declaration set is always required,
            // and the alternative set only when one is assigned.
            if (!treeViewRow.DeclarationSet.HasReadPermission || treeViewRow.AlternativeSetId.HasValue && !treeViewRow.AlternativeSet.HasReadPermission)
            {
                continue;
            }

            List<LabelingListOfIngredientDetailRow> sourceDetailRows = detailsSelectedRowFromBlob.DetailRows
                                                                                                 .OrderByDescending(x => x.Value)
                                                                                                 .ToList();

            LayoutComponent? layoutComponent = layoutComponents.FirstOrDefault(x => x.Id == treeViewRow.LayoutComponentId);
            // Stores the component's QUID rule on the tree row, so the rule is known for each row
            // outside the selected one.
            treeViewRow.QuidRuleName = layoutComponent.LayoutSettingsComposition.QuidRule;

            HashSet<int> allPriorityIds = GetAllPriorityIds(detailsSelectedRowFromBlob, treeViewRow);
            foreach (LabelingListOfIngredientDetailRow sourceDetailRow in sourceDetailRows)
            {
                detailRows.Add(new CompareRecipeDimensionDeclarationRow(sourceDetailRow, treeViewRow, allPriorityIds));
            }

            // Same merge by domain key as in CreateDetailRows, but against this loop's tree row.
            foreach (Bestmix.Domain.DomainObjects.Formulas.Formula targetDimension in _sharedState.TargetDimensionFormulas)
            {
                LabelingListOfIngredientsDetails targetDetailsSelectedRowFromBlob = GetDetailsSelectedRowFromBlob(targetDimension, treeViewRow) ??
                                                                                    new LabelingListOfIngredientsDetails();
                // Narrowed to this target's own priority ids, as in CreateDetailRows.
                allPriorityIds = targetDetailsSelectedRowFromBlob?.DetailRows
                                                                 ?.SelectMany(x => x.Priorities).Select(x => x.Id)
                                                                 .ToHashSet() ?? [];

                List<LabelingListOfIngredientDetailRow> targetDetailRows = targetDetailsSelectedRowFromBlob?.DetailRows
                                                                                                           ?.OrderByDescending(x => x.Value)
                                                                                                           .ToList() ?? [];
                foreach (LabelingListOfIngredientDetailRow targetDetailRow in targetDetailRows)
                {
                    CompareRecipeDimensionDeclarationRow? existingTargetDeclarationRow = detailRows.FirstOrDefault(x => x.OriginalDomainKey == targetDetailRow.DomainKey);
                    if (existingTargetDeclarationRow != null)
                    {
                        existingTargetDeclarationRow.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue(targetDetailRow, allPriorityIds, existingTargetDeclarationRow.SourceDeclarationValue));
                    }
                    else
                    {
                        var newTargetDomainRow = new CompareRecipeDimensionDeclarationRow(targetDetailRow, treeViewRow, allPriorityIds, true);
                        newTargetDomainRow.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue(targetDetailRow, allPriorityIds, null));
                        detailRows.Add(newTargetDomainRow);
                    }
                }

                // Missing dimension entries here use the parameterless value constructor.
                detailRows.Where(x => !x.TargetDeclarationValues.ContainsKey(targetDimension.FormulaDimension.DimensionId)).ForEach(x => { x.TargetDeclarationValues.Add(targetDimension.FormulaDimension.DimensionId, new CompareRecipeDimensionDeclarationValue()); });
            }

            // Rows from all tree rows are concatenated in TreeViewRows order.
            rows.AddRange(detailRows);
        }

        // force: true reruns the selection handling for the saved row even though the selection
        // has not changed.
        await SelectedHierarchyItemChanged(selectedTreeViewRow, force: true);

        // Rows is created only when absent and then refilled in place.
        Rows ??= new CompareRecipeDimensionDeclarationRowCollection();
        Rows.ReplaceAll(rows);
    }

    /// <summary>
    /// Builds the fixed row filter for the chosen option. All conditions are joined with Or, so a
    /// row passes when any of them holds. Each visible measure adds a parent-shown condition, a
    /// source condition and a condition on the targets. Any option other than the two handled
    /// leaves the filter empty.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var dynamicFilter = new NorrorelFilter<CompareRecipeDimensionDeclarationRow>();
        // The option is compared by name with the predefined "with values" filter.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsValueVisible)
            {
                // The parent-shown condition keeps ancestor rows whose descendants have data, as
                // marked by SetParentsToShow, so matching children stay reachable in the
                // hierarchy.
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);
                // Adds the base class's zero-and-null condition on the source value; the next line
                // covers values in any target dimension.
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceDeclarationValue.Value);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetValue, NorrorelFilterOperator.Equals, true);
            }

            if (IsTargetVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceDeclarationValue.Target);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetTarget, NorrorelFilterOperator.Equals, true);
            }

            if (IsMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceDeclarationValue.Minimum);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMinimum, NorrorelFilterOperator.Equals, true);
            }

            if (IsMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);
                FilterOutZeroAndNullValues(dynamicFilter, x => x.SourceDeclarationValue.Maximum);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyTargetMaximum, NorrorelFilterOperator.Equals, true);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // In difference mode a row passes when any enabled measure, including its rehydrated
            // and non-water variants, has a difference, or when the row is a parent marked by
            // SetParentsToShow.
            if (IsValueVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceValue, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceNonWaterValue, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceRehydratedValue, NorrorelFilterOperator.Equals, true);
            }

            if (IsTargetVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceTarget, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceNonWater, NorrorelFilterOperator.Equals, true);
            }

            if (IsMinimumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMinimum, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceNonWaterValueMinimum, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceRehydratedMinimum, NorrorelFilterOperator.Equals, true);
            }

            if (IsMaximumVisible)
            {
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceMaximum, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceNonWaterValueMaximum, NorrorelFilterOperator.Equals, true);
                dynamicFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAnyDifferenceRehydratedMaximum, NorrorelFilterOperator.Equals, true);
            }
        }

        // The grid picks this up through the DynamicFixedFilter delegate set in
        // CreateDeclarationDetailContext.
        FixedFilter = dynamicFilter;
    }

    /// <summary>
    /// Marks the ancestors of each row that has data or differences in a visible measure, setting
    /// the two flags that ApplyFilter uses to keep those ancestors visible. The flags are only ever
    /// set to true, and they depend on the visibility settings at the moment the rows are built.
    /// </summary>
    private void SetParentsToShow()
    {
        foreach (CompareRecipeDimensionDeclarationRow item in DeclarationRows)
        {
            // Ancestors are looked up within DeclarationRows, so this must run after that
            // collection has been refilled.
            List<CompareRecipeDimensionDeclarationRow> parentRows = item.FindAllParents(DeclarationRows);

            // A row counts as having values when, for a visible measure, the source value is
            // non-null or any target has a value. For example, with only IsMinimumVisible set, a
            // row with a null source minimum but one target minimum still marks its parents.
            if ((IsValueVisible && (item.SourceDeclarationValue.Value != null || item.HasAnyTargetValue)) || (IsTargetVisible && (item.SourceDeclarationValue.Target != null || item.HasAnyTargetTarget)) || (IsMinimumVisible && (item.SourceDeclarationValue.Minimum != null || item.HasAnyTargetMinimum)) || (IsMaximumVisible && (item.SourceDeclarationValue.Maximum != null || item.HasAnyTargetMaximum)))

            {
                parentRows.ForEach(x => x.IsValuesParentShown = true);
            }

            // The same visibility gating applies to differences; the value and minimum/maximum
            // measures also check their non-water and rehydrated variants, while the target
            // measure checks only the plain and non-water differences.
            if ((IsValueVisible && (item.HasAnyDifferenceValue || item.HasAnyDifferenceNonWaterValue || item.HasAnyDifferenceRehydratedValue)) || (IsTargetVisible && (item.HasAnyDifferenceTarget || item.HasAnyDifferenceNonWater)) || (IsMinimumVisible && (item.HasAnyDifferenceMinimum || item.HasAnyDifferenceNonWaterValueMinimum || item.HasAnyDifferenceRehydratedMinimum)) || (IsMaximumVisible && (item.HasAnyDifferenceMaximum || item.HasAnyDifferenceNonWaterValueMaximum || item.HasAnyDifferenceRehydratedMaximum)))

            {
                parentRows.ForEach(x => x.IsDifferenceParentShown = true);
            }
        }
    }
}
