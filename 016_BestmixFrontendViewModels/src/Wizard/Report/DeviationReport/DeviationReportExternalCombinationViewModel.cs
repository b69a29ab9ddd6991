/*
 * Builds the deviation-report tab that compares the combination-type external constraints of a
 * source formula and a target formula in a grid. Build creates the view model and awaits
 * InitializeGrid, which rebuilds the grid and then fills its rows. Building the grid first reads
 * the ExternalCombinationMinMax setting into IsMinimumMaximumVisible, and the row fetch then
 * passes that flag on for row coloring. Three visibility flags decide the minimum/maximum columns,
 * and the two deviation columns show only when both the min/max flag and their own flag are set.
 * ApplyFilter stores a filter in FixedFilter, which the grid reads through a lambda.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport;
public class DeviationReportExternalCombinationViewModel : DeviationReportExternalConstraintViewModel
{
    public DeviationReportExternalCombinationViewModel(ISharedConfiguration sharedstate,Formula sourceFormula, Formula targetFormula) : base(sharedstate ,sourceFormula, targetFormula)
    {
        
    }
    /// <summary>
    /// Use this factory rather than the constructor: it also awaits InitializeGrid, so the returned
    /// view model already has a grid context and rows.
    /// </summary>
    public static async Task<DeviationReportExternalCombinationViewModel> Build(ISharedConfiguration sharedstate, Formula sourceRecipe, Formula targetRecipe)
    {
        var viewMode = new DeviationReportExternalCombinationViewModel(sharedstate, sourceRecipe, targetRecipe);
         await viewMode.InitializeGrid();
        return viewMode;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ExternalCombination;

    #region Fields
    #region Grid
    /// <summary>
    /// Replaced as a whole on each repopulate; the grid reads it through the DynamicItems lambda.
    /// </summary>
    private DeviationRecipeExternalConstraintRowCollection _externalCombinationRows;
    /// <summary>
    /// Stays null until ApplyFilter first runs; the grid reads it through DynamicFixedFilter.
    /// </summary>
    private NorrorelFilter<DeviationRecipeExternalConstraintRow> _fixedFilter;

    public DeviationRecipeExternalConstraintRowCollection ExternalCombinationRows
    {
        get => _externalCombinationRows;
        private set
        {
            if (Equals(_externalCombinationRows, value))
            {
                return;
            }
            _externalCombinationRows = value;
            OnPropertyChanged(nameof(ExternalCombinationRows));
        }
    }
    public NorrorelFilter<DeviationRecipeExternalConstraintRow> FixedFilter
    {
        get => _fixedFilter;
        private set
        {
            if (Equals(_fixedFilter, value))
            {
                return;
            }
            _fixedFilter = value;
            OnPropertyChanged(nameof(FixedFilter));
        }
    }
    /// <summary>
    /// Set only by SetVisibleColumns from configuration. Both combined deviation flags depend on
    /// it, so the setter also raises change notices for them.
    /// </summary>
    private bool _isMinimumMaximumVisible;
    public bool IsMinimumMaximumVisible
    {
        get => _isMinimumMaximumVisible;
        private set
        {
            if (_isMinimumMaximumVisible == value)
            {
                return;
            }
            _isMinimumMaximumVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsMinimumMaximumVisible));
        }
    }
    /// <summary>
    /// Set through SetDeviationType; it feeds IsAbsoluteDeviationMinMaxVisible, which the setter
    /// also notifies.
    /// </summary>
    private bool _isAbsoluteDeviationVisible;
    public bool IsAbsoluteDeviationVisible
    {
        get => _isAbsoluteDeviationVisible;
        private set
        {
            if (_isAbsoluteDeviationVisible == value)
            {
                return;
            }
            _isAbsoluteDeviationVisible = value;
            OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsAbsoluteDeviationVisible));
        }
    }
    private bool _isPercentualDeviationVisible;
    public bool IsPercentualDeviationVisible
    {
        get => _isPercentualDeviationVisible;
        private set
        {
            if (_isPercentualDeviationVisible == value)
            {
                return;
            }
            _isPercentualDeviationVisible = value;
            OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
            OnPropertyChanged(nameof(IsPercentualDeviationVisible));
        }
    }
    /// <summary>
    /// Both flags must be set. For example, with min/max on but absolute deviation off, the
    /// absolute deviation column stays hidden.
    /// </summary>
    public bool IsAbsoluteDeviationMinMaxVisible
    {
        get => IsMinimumMaximumVisible && IsAbsoluteDeviationVisible;
    }
    public bool IsPercentualDeviationMinMaxVisible
    {
        get => IsMinimumMaximumVisible && IsPercentualDeviationVisible;
    }
    #endregion
    #endregion


    /// <summary>
    /// Called before the first row fetch, because building the context sets
    /// IsMinimumMaximumVisible, which the row fetch uses.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateExternalCombinationContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // Only min/max visibility is passed; lower/upper and swing stay at their false defaults,
        // so only the min/max deviation can affect row colors.
        ExternalCombinationRows = await BuildExternalConstraintRows(SourceFormula, TargetFormula,BestmixExternalMaterialConstraintType.Comb, FormulaTranslatedEnumHelper, IsMinimumMaximumVisible);
    }


    private void SetVisibleColumns()
    {
        IsMinimumMaximumVisible = SharedState.Configuration.Settings.ExternalCombinationMinMax;
    }

    /// <summary>
    /// Label columns go in an unnamed, fixed band, and the numeric min/max and deviation columns go
    /// in a movable band that hides itself with the setting.
    /// </summary>
    private NorrorelGridContext<DeviationRecipeExternalConstraintRow> CreateExternalCombinationContext()
    {
        // Must run first so the visibility lambdas and ApplyFilter see the current configuration
        // value.
        SetVisibleColumns();
        var context = new NorrorelGridContext<DeviationRecipeExternalConstraintRow>
        {
            GridBands = []
        };

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        context.AddFieldNumeric(BestmixToken.Field_IngredientsUsed, x => x.IngredientsUsed, isEditable: false);
        // The in-percent display type picks the Percentage token for the percentual deviation
        // header; any other name, including null, picks Batch.
        var curentCompositionDisplaytype = CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch;
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // Only the four fields added so far exist at this point, so only they get the empty band;
        // the later fields set their band themselves.
        context.GridFields.ForEach(x => x.Band = emptyBand);
        context.GridBands.Add(emptyBand);

        var minMaxBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum)
            .WithAllowMoving(true)
            .WithIsDynamic(true);
        // The lambda is evaluated again whenever visibility is checked, so the band follows later
        // changes to IsMinimumMaximumVisible.
        minMaxBand.WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        context.GridBands.Add(minMaxBand);

        context.AddFieldNumeric(NorrorelTranslateToken.Minimum, x => x.Minimum, isEditable: false)
            .WithIsSortable(true)
            .WithAllowMoving()
            .WithBand(minMaxBand)
            .WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        context.AddFieldNumeric(NorrorelTranslateToken.Maximum, x => x.Maximum, isEditable: false)
            .WithIsSortable(true)
            .WithAllowMoving()
            .WithBand(minMaxBand)
            .WithDynamicIsVisible(() => IsMinimumMaximumVisible);
        // Shown only when both min/max and absolute deviation are on, and rounded to
        // CompositionDecimals.
        context.AddFieldNumeric(BestmixToken.UiLabel_Deviation, x => x.AbsoluteDeviationMinMax, false, CompositionDecimals)
            .WithIsSortable(true)
            .WithAllowMoving()
            .WithBand(minMaxBand)
            .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
        // The header token is given the display-type token picked above.
        context.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(curentCompositionDisplaytype), x => x.PercentualDeviationMinMax, false, CompositionDecimals)
            .WithIsSortable(true)
            .WithAllowMoving()
            .WithBand(minMaxBand)
            .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);

        // A lambda, not the collection itself, so the grid sees the newest collection after each
        // repopulate.
        context.DynamicItems = () => ExternalCombinationRows;
        context.ShowAutoFilterRow = false;
        context.EnableCustomRowColoring = true;
        // Grid layout is saved and restored under this tab's own user-setting key.
        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_ExternalCombination_GridLayout);
        context.DynamicFixedFilter = () => FixedFilter;
        return context;
    }

    /// <summary>
    /// Any option other than the two handled ones, or min/max being hidden, leaves the filter
    /// empty. FixedFilter is replaced in every case.
    /// </summary>
    public override void ApplyFilter(string deviationReportFilterOption)
    {
        var filter = new NorrorelFilter<DeviationRecipeExternalConstraintRow>();
        if (deviationReportFilterOption == BestmixDeviationReportFilter.WithConstraints.Name)
        {
            if (IsMinimumMaximumVisible)
            {
                // Both bounds must have a value, so a row with only a minimum is dropped.
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Minimum, NorrorelFilterOperator.HasValue);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Maximum, NorrorelFilterOperator.HasValue);
            }
        }
        else if (deviationReportFilterOption == BestmixDeviationReportFilter.WithDeviation.Name)
        {
            if (IsMinimumMaximumVisible)
            {
                // Both deviation values must be present, even when just one deviation column is
                // shown.
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.HasValue);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.HasValue);
            }
        }
        FixedFilter = filter;
    }



    /// <summary>
    /// The setters return early when a value is unchanged, so the two explicit notices refresh the
    /// combined flags either way; the method finishes synchronously.
    /// </summary>
    public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
    {
        IsPercentualDeviationVisible = percentualDeviationVisible;
        IsAbsoluteDeviationVisible = absoluteDeviationVisible;
        NotifyOfPropertyChange(nameof(IsAbsoluteDeviationMinMaxVisible));
        NotifyOfPropertyChange(nameof(IsPercentualDeviationMinMaxVisible));
        await Task.CompletedTask;
    }
}
