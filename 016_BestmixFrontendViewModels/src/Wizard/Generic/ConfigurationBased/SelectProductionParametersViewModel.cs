/*
 * Shows the configuration's custom values as a checklist of production parameters, bound straight
 * to each value's Value so ticks change the configuration with no copying. Single and header ticks
 * raise the shared pending-changes flag, activation attaches the collection to the grid, and
 * evaluation requires at least one ticked value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

internal class SelectProductionParametersViewModel : WizardPageViewModelBase, IHasSelection
{
    /// <summary>
    /// Shared wizard state whose custom value collection is both the grid's rows and the store of
    /// selections.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;

    #region Constructor and Properties

    public ConfigurationObjectIndex ObjectIndex => ConfigurationObjectIndex.Custom;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ProductionParameters;

    public SelectProductionParametersViewModel(ISharedConfiguration sharedState)
    {
        if (sharedState == null) throw new ArgumentNullException();
        _sharedState = sharedState;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
    }

    private INorrorelGridContext _gridContext;

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    #endregion

    #region Events Overrides

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        GridContext = CreateGridContext();
    }

    #endregion

    #region Methods

    private NorrorelGridContext<ConfigurationCustomValue> CreateGridContext()
    {
        var result = new NorrorelGridContext<ConfigurationCustomValue>();

        // Bound directly to ConfigurationCustomValue.Value, so the grid edits the selection itself
        // and the row handler only flags pending changes.
        result.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Value, true, OnEntityIsSelectedUpdated, false)
            .WithShowHeaderCheckBox(true)
            .WithHeaderCheckboxChanged(SetSelectProductionParameters)
            ;

        // The column shows each TokenName translated by looking up the token of that name.
        result.AddFieldCalculated(BestmixConfigurationCustomType.ProductionProperties.DisplayToken, x => x.TokenName,
            o => NorrorelTranslateToken.GetByName((string)o).TokenTranslatedValue);

        // Column layout is kept in a per-user setting under a fixed key for this grid.
        result.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingProductionPropertyGrid);

        return result;
    }

    private void SetSelectProductionParameters(bool selected)
    {
        // Only visible rows are changed; if there is no visible-items delegate or it returns null,
        // nothing happens and the flag stays unset.
        var functionClasses = GridContext.VisibleItems?.Invoke();
        if (functionClasses == null) return;
        // Values are matched against the visible rows with Contains; those rows come from this
        // same collection through DynamicItems.
        _sharedState.Configuration.Selections.CustomValueCollection.Where(v => functionClasses.Contains(v))
            .ToList()
            .ForEach(v => v.Value = selected);
        _sharedState.HasPendingChanges = true;
    }

    private Task OnEntityIsSelectedUpdated(RowCellValue arg)
    {
        // Any boolean cell value flags pending changes; other values are ignored.
        if (arg.CellValue is bool)
            _sharedState.HasPendingChanges = true;
        return Task.CompletedTask;
    }

    public override Task OnActivated()
    {
        if (HasPendingChanges)
        {
            // Rebinding happens only when the page's pending-changes flag is set; the delegate
            // returns the collection when invoked, not a snapshot.
            GridContext.DynamicItems = () => _sharedState.Configuration.Selections.CustomValueCollection;
            HasPendingChanges = false;
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Evaluation

    // This page must have to check each time the user goes next to re-do the required checks
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // If you don't set at least 1 feature
        var canContinue = _sharedState.Configuration.Selections.CustomValueCollection.Any(x => x.Value);
        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeast1ProductionParameter);
        }

        await Task.CompletedTask;
        return canContinue;
    }

    #endregion
}
