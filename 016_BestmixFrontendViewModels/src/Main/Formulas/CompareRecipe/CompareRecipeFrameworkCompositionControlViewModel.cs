/*
 * Fills a hierarchical grid that compares a recipe's composition constraints with a framework's.
 * It covers four bands (minimum, maximum, lower limit, upper limit), and each band shows a source
 * value, a framework value, and their absolute and percentage difference. OnInitialized runs the
 * base setup, builds the grid context and makes sure Rows exists. RepopulateRowsForGrid loads rows
 * as JSON through a shared function, replaces Rows, and flags the ancestors of rows that have
 * values or differences. ApplyFilter relies on those flags to keep parent nodes visible when it
 * filters the tree. The grid reads Rows, FixedFilter and every visibility flag through delegates,
 * so later changes take effect without rebuilding the grid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Composition tab of the recipe comparison, typed to the framework composition row collection and
/// its row type.
/// </summary>
public class CompareRecipeFrameworkCompositionControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeFrameworkCompositionRowCollection, CompareRecipeFrameworkCompositionRow>
{
    /// <summary>
    /// Key under which the grid's layout user setting is fetched or created when the context is
    /// built.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Decimal places used for every value and absolute-difference column, and also passed to
    /// HasAnyDifferences; the percentage columns always use 2.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Consulted only while building columns, to decide whether the Status column is added at all.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    public CompareRecipeFrameworkCompositionControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey)
        : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // The stored setting is JSON text, or null when the user never set it.
        var userSettingsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);

        // Falls back to 4 decimals when nothing is stored, so a stored "2" gives 2 and a missing
        // value gives 4. The value is read once per instance, so changing the setting later does
        // not alter an already built grid.
        _compositionDecimals = userSettingsValue == null ? 4 : userSettingsValue.FromJson<int>();

        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    #region Public Properties

    /// <summary>
    /// Token used as the tab's caption.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    /// <summary>
    /// The visibility properties below read the configuration on every access, so the grid's
    /// dynamic visibility delegates, ApplyFilter and SetParentsToShow all see the current settings.
    /// </summary>
    public bool IsTypeVisible => Configuration.Settings.CompositionType;

    public bool IsMinimumVisible => Configuration.Settings.CompositionMinimum;

    public bool IsMaximumVisible => Configuration.Settings.CompositionMaximum;

    public bool IsLowerLimitVisible => Configuration.Settings.CompositionLower;

    public bool IsUpperlimitVisible => Configuration.Settings.CompositionUpper;

    public bool IsFrameworkVisible => Configuration.Settings.CompositionFramework;

    #endregion Public Properties

    #region Protected Methods

    /// <summary>
    /// Replaces the whole grid context, including columns, bands, menu and delegates, with a
    /// freshly built one.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateCompositionContext();
    }

    /// <summary>
    /// Loads the rows using the helper's shared comparison state and then recomputes the parent
    /// flags.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        var result = await ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.CompareRecipeFrameworkGetRowsForCompositionTab);

        // The function result carries the rows as a JSON string, which is deserialized into the
        // typed collection.
        var json = result.Result.Json;

        var rows = json.FromJson<CompareRecipeFrameworkCompositionRowCollection>();

        // Rows is swapped wholesale; the grid picks up the new rows through its DynamicItems
        // delegate rather than holding a copy.
        Rows.ReplaceAll(rows);

        // Must run after the replacement, because the flags it sets on the new row objects are
        // what ApplyFilter's parent conditions test.
        SetParentsToShow();
    }

    /// <summary>
    /// The base initialization runs first, then the grid is built. Rows is only defaulted when
    /// still null, so rows already loaded are kept.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        RebuildGrid();

        // Gives the grid an empty collection to read when no rows have been loaded yet.
        Rows ??= new CompareRecipeFrameworkCompositionRowCollection();
    }

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Builds the grid: fixed identifying columns first, then four movable bands with six columns
    /// each, then the menu and the live delegates.
    /// </summary>
    private NorrorelGridContext<CompareRecipeFrameworkCompositionRow> CreateCompositionContext()
    {
        var ctx = new NorrorelGridContext<CompareRecipeFrameworkCompositionRow>
        {
            GridBands = []
        };

        // The code column also shows the row's image next to the code.
        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // Present in the grid but hidden by default, so the user can show it through the grid.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        // The Status column exists only when recipe statuses or general statuses are enabled, and
        // even then starts hidden.
        if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
                .WithIsVisible(false);
        }

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        // Shown or hidden live according to the framework visibility setting.
        ctx.AddFieldLabel(BestmixToken.Navigation_Framework, x => x.FrameworkDisplayValue)
            .WithDynamicIsVisible(() => IsFrameworkVisible);

        // Band with an empty caption that holds the identifying columns; fixed and not movable, so
        // it stays in place while the value bands can be reordered.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
                                .WithAllowMoving(false)
                                .WithIsFixed(true);
        // Assigns every field added so far to the fixed band. This must happen before the value
        // columns are added, because those get their own band through WithBand.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        // Minimum band: its visibility follows the minimum setting, and the maximum, lower-limit
        // and upper-limit bands below repeat the same six-column layout for their own values.
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum)
                                .WithAllowMoving(true)
                                .WithIsDynamic(true);
        minimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
        ctx.GridBands.Add(minimumBand);
        // The source and framework type columns share the Type caption; the framework one is told
        // apart only by its header image.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(minimumBand);

        // The source column's caption comes from the helper's SourceHeaderToken rather than a
        // fixed token.
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(minimumBand);

        // Framework type column: it also depends on the Type setting and carries the framework
        // header image.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(minimumBand);

        // Framework minimum value, shown with the same decimals as the source value so the two
        // line up.
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMinimum, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(minimumBand);

        // The absolute difference uses the composition decimals; its visibility comes from
        // IsDifferenceAbsoluteVisible.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(minimumBand);

        // The percentage difference is always shown with 2 decimals, whatever the composition
        // decimals setting is.
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, numberOfDecimals: 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(minimumBand);

        // Maximum band, same structure as the minimum band, bound to the maximum properties.
        var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum)
                                .WithAllowMoving(true)
                                .WithIsDynamic(true);
        maximumBand.WithDynamicIsVisible(() => IsMaximumVisible);
        ctx.GridBands.Add(maximumBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(maximumBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(maximumBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithAllowMoving(false)
            .WithIsSortable(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(maximumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMaximum, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(maximumBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(maximumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, numberOfDecimals: 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(maximumBand);

        // Lower-limit band, bound to the lower-limit properties.
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit)
                                .WithAllowMoving(true)
                                .WithIsDynamic(true);
        lowerLimitBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
        ctx.GridBands.Add(lowerLimitBand);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(lowerLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualLowerLimit, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(lowerLimitBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, numberOfDecimals: 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(lowerLimitBand);

        // Upper-limit band, bound to the upper-limit properties.
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit)
                                .WithAllowMoving(true)
                                .WithIsDynamic(true);
        upperLimitBand.WithDynamicIsVisible(() => IsUpperlimitVisible);
        ctx.GridBands.Add(upperLimitBand);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithBand(upperLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualUpperLimit, numberOfDecimals: _compositionDecimals)
            .WithDynamicIsVisible(() => IsUpperlimitVisible)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(upperLimitBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, numberOfDecimals: _compositionDecimals)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, numberOfDecimals: 2)
            .WithIsSortable(false)
            .WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(upperLimitBand);
        // Expand and Collapse menu entries act on this context and are always enabled.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
                new NorrorelMenuButton(BestmixToken.Button_Expand,BestmixImage.ExpandAll,CommandBuilder.CreateAsync(()=> ExpandAll(ctx)),()=>true),
                new NorrorelMenuButton(BestmixToken.Button_Collapse,BestmixImage.CollapseAll,CommandBuilder.CreateAsync(()=> CollapseAll(ctx)),()=>true)
        };

        // Rows are read through a delegate, so replacing Rows later needs no rebuild.
        ctx.DynamicItems = () => Rows;

        // The rows are shown as a tree, which is why FindAllParents and the parent flags matter
        // for filtering.
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = false;
        // Loads the persisted grid layout for this tab's key, creating one if none exists yet.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        // The filter is also read through a delegate, so assigning FixedFilter in ApplyFilter
        // updates the grid.
        ctx.DynamicFixedFilter = () => FixedFilter;

        return ctx;
    }

    /// <summary>
    /// The synchronous expand is wrapped in a completed Task to fit the async command builder.
    /// </summary>
    private Task ExpandAll(NorrorelGridContext<CompareRecipeFrameworkCompositionRow> context)
    {
        context.ExpandAllNodes();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same wrapping for collapse.
    /// </summary>
    private Task CollapseAll(NorrorelGridContext<CompareRecipeFrameworkCompositionRow> context)
    {
        context.CollapseAllNodes();
        return Task.CompletedTask;
    }

    #endregion Private Methods

    #region Public Methods

    /// <summary>
    /// Builds a fresh filter from the chosen option. For an option other than WithValues or
    /// WithDifference, the filter gets no fields at all.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        var filter = new NorrorelFilter<CompareRecipeFrameworkCompositionRow>();
        // WithValues keeps rows whose source or framework values are present in any visible band.
        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            if (IsMinimumVisible)
            {
                // The Or on IsValuesParentShown keeps ancestors of matching rows, so matching
                // children are not cut off from the tree. It is added again for each visible band.
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.SourceVisualMinimum);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualMinimum);
            }
            if (IsMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.SourceVisualMaximum);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualMaximum);
            }
            if (IsLowerLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.SourceVisualLowerLimit);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualLowerLimit);
            }
            if (IsUpperlimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.SourceVisualUpperLimit);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualUpperLimit);
            }
        }
        else if(compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            if (IsMinimumVisible)
            {
                // IsDifferenceParentShown plays the same role for ancestors of rows that have
                // differences.
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.VisualMinimumDifference);
            }
            if (IsMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.VisualMaximumDifference);
            }
            if (IsLowerLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.VisualLowerLimitDifference);
            }
            if (IsUpperlimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.Equals, true);

                FilterOutZeroAndNullValues(filter, x => x.VisualUpperLimitDifference);
            }
        }

        // Takes effect in the grid through the DynamicFixedFilter delegate set when the context
        // was built.
        FixedFilter = filter;
    }

    /// <summary>
    /// Marks the ancestors of rows that have data, so the Or conditions in ApplyFilter can keep
    /// those ancestors visible.
    /// </summary>
    private void SetParentsToShow()
    {
        foreach (var row in Rows)
        {
            // Looks up all ancestors of the row within the loaded Rows. For a chain A > B > C, the
            // parents of C are B and A.
            var parents = row.FindAllParents(Rows);
            // The check takes only the bands whose settings are currently visible. If C has a
            // value there, both B and A get IsValuesParentShown.
            if (row.HasAnyValues(IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperlimitVisible))
            {
                parents.ForEach(x => x.IsValuesParentShown = true);
            }
            // Differences are checked with the composition decimals passed in, alongside the same
            // band visibility flags.
            if (row.HasAnyDifferences(IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperlimitVisible, _compositionDecimals))
            {
                parents.ForEach(x => x.IsDifferenceParentShown = true);
            }
        }
    }
    #endregion Public Methods
}
