/*
 * Builds the overview tab of a recipe comparison dialog. It merges the rows of the framework
 * composition tab and the framework analysis tab into one hierarchical grid. CreateOverviewContext
 * first calls SetVisibleColumns, which derives the visibility flags from the source formula's
 * constraints and the tab configuration. It then lays out a fixed band followed by minimum,
 * maximum, lower-limit and upper-limit bands. BuildOverviewRows reads those same flags to decide
 * which sibling tabs to pull rows from, marks ancestors of rows that carry data, and applies the
 * dialog's current filter. The grid reads Rows and FixedFilter through lambdas, so later
 * replacements of either are picked up without rebuilding the context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public class CompareRecipeFrameworkOverviewControlViewModel
    : CompareRecipeTabViewModelBase<CompareRecipeFrameworkOverviewRowCollection, CompareRecipeFrameworkOverviewRow>
{
    /// <summary>
    /// Key under which the grid's persisted column layout is fetched or created when the context is
    /// built.
    /// </summary>
    private readonly NorrorelUserSettingKey _gridUserSettingKey;

    /// <summary>
    /// Decimal count for composition values, read once at construction; used for every absolute
    /// difference column and passed into each converted composition row.
    /// </summary>
    private readonly int _compositionDecimals;

    /// <summary>
    /// Dialog that owns this tab; it supplies the composition and analysis tab view models whose
    /// rows are merged here and the name of the active filter.
    /// </summary>
    private readonly CompareRecipeDialogViewModel _parentViewModel;

    private ApplicationSettings _appSettings;

    /// <summary>
    /// Holds the source formula whose material and nutrient constraints decide whether the
    /// composition and analysis parts are shown at all.
    /// </summary>
    protected readonly CompareRecipeSharedState _sharedState;

    public CompareRecipeFrameworkOverviewControlViewModel(
        CompareRecipeDialogViewModel parentViewModel,
        CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey, CompareRecipeSharedState sharedState) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // If the user setting is absent, the null-conditional chain yields null and the value
        // falls back to 4; a stored JSON value of 2 gives 2 decimals.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _parentViewModel = parentViewModel;
        _appSettings = new ApplicationSettings(ClientContext);
        _sharedState = sharedState;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Overview;

    /// <summary>
    /// Like the other visibility flags below, it is written only by SetVisibleColumns; the setter
    /// skips equal values so bound columns get a change notification only on a real flip.
    /// </summary>
    public bool IsCompositionVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsCompositionVisible));
        }
    }

    public bool IsAnalysisVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsAnalysisVisible));
        }
    }

    public bool IsMinimumVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsMinimumVisible));
        }
    }

    public bool IsMaximumVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsMaximumVisible));
        }
    }

    public bool IsLowerLimitVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsLowerLimitVisible));
        }
    }

    public bool IsUpperLimitVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsUpperLimitVisible));
        }
    }

    public bool IsFrameworkVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsFrameworkVisible));
        }
    }

    public bool IsTypeVisible
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(IsTypeVisible));
        }
    }

    /// <summary>
    /// Replaces the whole grid context; building it recomputes every visibility flag before any
    /// field is added.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateOverviewContext();
    }

    /// <summary>
    /// Clears first so the grid does not show stale rows while the sibling tabs are being
    /// initialized.
    /// </summary>
    protected override async Task RepopulateRowsForGrid()
    {
        Rows.Clear();
        await BuildOverviewRows();
    }

    /// <summary>
    /// Rows is created only after base initialization and must exist before the grid's DynamicItems
    /// lambda or BuildOverviewRows touches it.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        Rows = new CompareRecipeFrameworkOverviewRowCollection();
    }

    /// <summary>
    /// A constraint counts only if it carries a min/max or a limits command id; constraints with
    /// neither are ignored. Example: Composition enabled in the configuration, but no material
    /// constraint has either id, so hasComp is false and every composition-driven column stays
    /// hidden.
    /// </summary>
    private void SetVisibleColumns()
    {
        bool hasComp = _sharedState.SourceFormula.MaterialConstraints.Any(x => x.MinMaxCommandId.HasValue || x.LimitsCommandId.HasValue);
        bool hasNut = _sharedState.SourceFormula.NutrientConstraints.Any(x => x.MinMaxCommandId.HasValue || x.LimitsCommandId.HasValue);

        IsCompositionVisible = Configuration.Settings.Composition && hasComp;
        IsAnalysisVisible = Configuration.Settings.Analysis && hasNut;
        // The type columns belong to composition only, so analysis alone never makes them visible.
        IsTypeVisible = IsCompositionVisible && Configuration.Settings.CompositionType;
        // A band is visible if either part wants it: with composition hidden, analysis shown and
        // AnalysisMinimum on, the minimum band shows even if CompositionMinimum is off.
        IsMinimumVisible = (IsCompositionVisible && Configuration.Settings.CompositionMinimum) || (IsAnalysisVisible && Configuration.Settings.AnalysisMinimum);
        IsMaximumVisible = (IsCompositionVisible && Configuration.Settings.CompositionMaximum) || (IsAnalysisVisible && Configuration.Settings.AnalysisMaximum);
        IsLowerLimitVisible = (IsCompositionVisible && Configuration.Settings.CompositionLower) || (IsAnalysisVisible && Configuration.Settings.AnalysisLower);
        IsUpperLimitVisible = (IsCompositionVisible && Configuration.Settings.CompositionUpper) || (IsAnalysisVisible && Configuration.Settings.AnalysisUpper);
        IsFrameworkVisible = (IsCompositionVisible && Configuration.Settings.CompositionFramework) || (IsAnalysisVisible && Configuration.Settings.AnalysisFramework);
    }

    /// <summary>
    /// Composition and analysis columns are added only if their flags are true at this moment, so
    /// changing them requires a rebuild; band and column visibility set through dynamic lambdas is
    /// re-evaluated from the flags instead.
    /// </summary>
    private NorrorelGridContext<CompareRecipeFrameworkOverviewRow> CreateOverviewContext()
    {
        SetVisibleColumns();

        var ctx = new NorrorelGridContext<CompareRecipeFrameworkOverviewRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        // Identifying columns present in every layout, whichever parts are visible.
        ctx.AddFieldLabel(BestmixToken.Field_SourceTab, x => x.SourceTab.TranslateToken.TokenTranslatedValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription);

        if (IsCompositionVisible)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

            // The status column is added only when either status setting is on, and even then
            // starts hidden so the user must show it explicitly.
            if (_appSettings.UseStatuses || _appSettings.UseRecipeStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
                   .WithIsVisible(false);
            }

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        }

        // Analysis-only columns; numeric values use each row's own NumberOfDecimals.
        if (IsAnalysisVisible)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_TypeAnalysis, x => x.ConstraintTypeDisplayValue);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.SourceValue, false, x => x.NumberOfDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_ProductValue, x => x.SourceProductValue, false, x => x.NumberOfDecimals);
        }

        // The framework column is always added but is shown or hidden through IsFrameworkVisible
        // when the grid evaluates it.
        ctx.AddFieldLabel(BestmixToken.Navigation_Framework, x => x.FrameworkDisplayValue)
           .WithDynamicIsVisible(() => IsFrameworkVisible);

        // Every field added up to here is moved into this fixed, unmovable, unlabelled band. This
        // must run before the banded fields are added: ForEach touches only fields that already
        // exist, and the later fields set their own band.
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
            .WithAllowMoving(false).WithIsFixed(true);

        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        // Each of the four value bands gets the same six columns: source type, source value,
        // framework type, framework value, absolute difference and percentage difference. The band
        // itself is hidden when its flag is false.
        var minimumBand = new NorrorelGridBand(BestmixToken.Field_Minimum).WithAllowMoving(true).WithIsDynamic(true);
        minimumBand.WithDynamicIsVisible(() => IsMinimumVisible);
        ctx.GridBands.Add(minimumBand);

        // Source and framework type columns share the same header token; the framework ones are
        // told apart only by the framework header image.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(minimumBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMinimum, false, x => x.NumberOfDecimals)
           .WithDynamicIsVisible(() => IsMinimumVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(minimumBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(minimumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMinimum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMinimumVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(minimumBand);

        // Absolute differences are formatted with the fixed composition decimals instead of the
        // row's own decimals. Percentage differences always use 2 decimals.
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMinimumDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(minimumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMinimumDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(minimumBand);

        // Same six-column layout as the minimum band, bound to the maximum values.
        var maximumBand = new NorrorelGridBand(BestmixToken.Field_Maximum).WithAllowMoving(true).WithIsDynamic(true);
        maximumBand.WithDynamicIsVisible(() => IsMaximumVisible);
        ctx.GridBands.Add(maximumBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(maximumBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualMaximum, false, x => x.NumberOfDecimals)
           .WithDynamicIsVisible(() => IsMaximumVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(maximumBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(maximumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualMaximum, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsMaximumVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(maximumBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualMaximumDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(maximumBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualMaximumDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(maximumBand);

        // Same layout again, bound to the lower-limit values.
        var lowerLimitBand = new NorrorelGridBand(BestmixToken.Field_LowerLimit).WithAllowMoving(true).WithIsDynamic(true);
        lowerLimitBand.WithDynamicIsVisible(() => IsLowerLimitVisible);
        ctx.GridBands.Add(lowerLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualLowerLimit, false, x => x.NumberOfDecimals)
           .WithDynamicIsVisible(() => IsLowerLimitVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(lowerLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualLowerLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsLowerLimitVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(lowerLimitBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualLowerLimitDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(lowerLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualLowerLimitDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(lowerLimitBand);

        // Same layout again, bound to the upper-limit values.
        var upperLimitBand = new NorrorelGridBand(BestmixToken.Field_UpperLimit).WithAllowMoving(true).WithIsDynamic(true);
        upperLimitBand.WithDynamicIsVisible(() => IsUpperLimitVisible);
        ctx.GridBands.Add(upperLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.SourceTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(ViewModelHelper.SourceHeaderToken, x => x.SourceVisualUpperLimit, false, x => x.NumberOfDecimals)
           .WithDynamicIsVisible(() => IsUpperLimitVisible)
           .WithIsSortable(false).WithAllowMoving(false)
           .WithBand(upperLimitBand);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.FrameworkTranslatedConstraintType)
            .WithDynamicIsVisible(() => IsTypeVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_FrameworkValue, x => x.FrameworkVisualUpperLimit, false, x => x.NumberOfDecimals)
            .WithDynamicIsVisible(() => IsUpperLimitVisible)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithHeaderImage(BestmixImage.FrameworkValue)
            .WithBand(upperLimitBand);

        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualUpperLimitDifference, false, _compositionDecimals)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferenceAbsoluteVisible)
            .WithBand(upperLimitBand);
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualUpperLimitDifferencePerc, false, 2)
            .WithIsSortable(false).WithAllowMoving(false)
            .WithDynamicIsVisible(() => IsDifferencePercentualVisible)
            .WithBand(upperLimitBand);

        // Expand and collapse act on this context instance, which the lambdas capture; their
        // can-execute predicates always return true.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Expand,
                BestmixImage.ExpandAll,
                CommandBuilder.CreateAsync(
                    () => ExpandAll(ctx)),
                () => true),
            new NorrorelMenuButton(BestmixToken.Button_Collapse,
                BestmixImage.CollapseAll,
                CommandBuilder.CreateAsync(
                    () => CollapseAll(ctx)),
                () => true)
        };

        // Rows and FixedFilter are read through lambdas, so BuildOverviewRows and ApplyFilter take
        // effect without building a new context.
        ctx.DynamicItems = () => this.Rows;
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = false;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        ctx.DynamicFixedFilter = () => this.FixedFilter;

        return ctx;
    }

    /// <summary>
    /// The node expansion is synchronous; it is wrapped in a completed task only to fit the async
    /// command created for the menu.
    /// </summary>
    private Task ExpandAll(NorrorelGridContext<CompareRecipeFrameworkOverviewRow> context)
    {
        context.ExpandAllNodes();
        return Task.CompletedTask;
    }

    private Task CollapseAll(NorrorelGridContext<CompareRecipeFrameworkOverviewRow> context)
    {
        context.CollapseAllNodes();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds all rows into a separate collection and swaps them into Rows in one step, so the grid
    /// never sees a half-built hierarchy.
    /// </summary>
    private async Task BuildOverviewRows()
    {
        var overviewRowCollection = new CompareRecipeFrameworkOverviewRowCollection();

        if (IsCompositionVisible)
        {
            var compositionViewModel = _parentViewModel.FrameworkCompositionControlViewModel;
            // The composition tab is initialized for overview before its Rows are read, because
            // its rows are what get converted here.
            await compositionViewModel.InitializeForOverview();
            // Composition rows are converted with the composition decimals; analysis rows below
            // use the constructor without them.
            overviewRowCollection.AddRange(compositionViewModel.Rows.Cast<CompareRecipeFrameworkCompositionRow>()
                .Select(row => new CompareRecipeFrameworkOverviewRow(row, _compositionDecimals)));

            // Children point at their parent by NodeId, but the grid hierarchy uses
            // HierarchicalKey, so each child copies its parent's key. A child with no matching
            // NodeId keeps its key unset. Only composition rows are in the collection at this
            // point, so analysis rows are never linked.
            foreach (CompareRecipeFrameworkOverviewRow row in overviewRowCollection.Where(x => x.ParentId.HasValue))
            {
                CompareRecipeFrameworkOverviewRow? rowDefinition = overviewRowCollection
                    .Where(x => x.NodeId == row.ParentId)
                    .FirstOrDefault();

                if (rowDefinition is not null)
                    row.ParentHierarchicalKey = rowDefinition.HierarchicalKey;
            }
        }

        if (IsAnalysisVisible)
        {
            var analysisViewModel = _parentViewModel.FrameworkAnalysisControlViewModel;
            await analysisViewModel.InitializeForOverview();
            overviewRowCollection.AddRange(analysisViewModel.Rows.Cast<CompareRecipeFrameworkAnalysisRow>()
                .Select(row => new CompareRecipeFrameworkOverviewRow(row)));
        }

        // SetParentsToShow must run before ApplyFilter, because the filter reads the
        // IsValuesParentShown and IsDifferenceParentShown flags that it sets.
        Rows.ReplaceAll(overviewRowCollection);
        SetParentsToShow();
        ApplyFilter(_parentViewModel.FilterViewName);

        // Raised explicitly so bindings on Rows refresh even though the collection instance is
        // unchanged.
        NotifyOfPropertyChange(nameof(Rows));
    }

    /// <summary>
    /// With WithValues, each visible band adds an OR clause that keeps rows flagged as values
    /// parents, plus the zero/null exclusions for its source and framework values. WithDifference
    /// does the same per band using the difference flag and the absolute difference value. Any
    /// other option name leaves the filter empty.
    /// </summary>
    public override void ApplyFilter(string compareRecipeFilterOption)
    {
        NorrorelFilter<CompareRecipeFrameworkOverviewRow> filter = new();

        if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithValues.Name)
        {
            // The analysis clause is added whenever analysis is visible, independent of which
            // value bands are shown.
            if (IsAnalysisVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceValue);
                FilterOutZeroAndNullValues(filter, x => x.SourceProductValue);
            }

            if (IsMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceVisualMinimum);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualMinimum);
            }

            if (IsMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceVisualMaximum);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualMaximum);
            }

            if (IsLowerLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceVisualLowerLimit);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualLowerLimit);
            }

            if (IsUpperLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsValuesParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.SourceVisualUpperLimit);
                FilterOutZeroAndNullValues(filter, x => x.FrameworkVisualUpperLimit);
            }
        }
        else if (compareRecipeFilterOption == BestmixCompareRecipeFilter.WithDifference.Name)
        {
            // Only absolute differences are considered here; percentage differences play no part
            // in this filter.
            if (IsMinimumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.VisualMinimumDifference);
            }

            if (IsMaximumVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.VisualMaximumDifference);
            }

            if (IsLowerLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.VisualLowerLimitDifference);
            }

            if (IsUpperLimitVisible)
            {
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsDifferenceParentShown, NorrorelFilterOperator.IsEqualTo, true);
                FilterOutZeroAndNullValues(filter, x => x.VisualUpperLimitDifference);
            }
        }

        // The grid picks this up through DynamicFixedFilter, which was wired in
        // CreateOverviewContext.
        FixedFilter = filter;
    }

    /// <summary>
    /// Walks from each hierarchical row up through its ancestors. If the row has values or
    /// differences in the visible columns, it sets the matching flag on every ancestor, so
    /// filtering cannot hide a parent whose descendants remain. Flags are only ever set to true
    /// here; fresh rows come from BuildOverviewRows on each rebuild.
    /// </summary>
    private void SetParentsToShow()
    {
        List<CompareRecipeFrameworkOverviewRow> allHierarchicalData = [..Rows.Where(x => x.IsHierarchical)];

        foreach (CompareRecipeFrameworkOverviewRow row in allHierarchicalData)
        {
            List<CompareRecipeFrameworkOverviewRow> parents = [];

            // The walk starts from the first row with the same NodeId. Example: C has parent B, B
            // has parent A, A has none; parents becomes [B, A], and the loop ends when A's
            // ParentId is null.
            var currentNode = allHierarchicalData.FirstOrDefault(r => (r.NodeId == row.NodeId));
            while (currentNode is not null && currentNode.ParentId is not null)
            {
                var parent = allHierarchicalData.FirstOrDefault(r => r.NodeId == currentNode.ParentId);
                // A ParentId with no matching row ends the walk, so ancestors collected so far
                // still get flagged.
                if (parent is null)
                    break;

                parents.Add(parent);
                currentNode = parent;
            }

            // The current visibility flags are passed along so the values check follows the bands
            // actually shown; analysis visibility matters for values but not for differences.
            if (row.HasAnyValues(IsAnalysisVisible, IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperLimitVisible))
                parents.ForEach(x => x.IsValuesParentShown = true);

            if (row.HasAnyDifferences(IsMinimumVisible, IsMaximumVisible, IsLowerLimitVisible, IsUpperLimitVisible))
                parents.ForEach(x => x.IsDifferenceParentShown = true);
        }
    }
}
