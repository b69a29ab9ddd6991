/*
 * Backs the market detail-transfer grid of the multiblend materials view and keeps its tab
 * visibility tied to whether a solution is available. Availability arrives through
 * SolutionAvailabilityChanged, and the tab's visibility is recomputed from it after that call and
 * after each site or dimension filter change. Cell edits to global constraints become a request
 * sent to the shared materials controller. Constraint changes coming back are applied by the
 * controller to the matching row.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public class MultiblendMaterialsMarketDetailTransferControlViewModel : MultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialMarketDetailTransferRow, RecipeMultiblendMaterialMarketDetailTransferRowCollection>, IMultiblendMaterialsMarketDetailTransferControlViewModel
{
    /// <summary>
    /// Shared materials controller that receives constraint edits, global-constraint row updates
    /// and grid focus changes.
    /// </summary>
    private readonly IMultiblendMaterialsController _controller;

    private bool _solutionAvailable;
    private bool _isVisible;
    private NorrorelTranslateToken _materialDetailHeader;

    #region ctor
     
    public MultiblendMaterialsMarketDetailTransferControlViewModel(IMultiblendMaterialsController materialsController, NorrorelUserSettingKey materialsDetailGridSettingKey, NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey) : base(materialsDetailGridSettingKey, materialsDetailTransferViewFilterSettingKey)
    {
        _controller = materialsController;

        // Both filter ids start at -1 rather than at an id taken from data.
        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;

        MaterialDetailHeader = NorrorelTranslateToken.NullToken;
    }

    #endregion

    #region properties

    public bool SolutionAvailable
    {
        get
        {
            return _solutionAvailable;
        }
        private set
        {
            // Equal values return early, so rebinding the same availability raises no
            // PropertyChanged.
            if (_solutionAvailable == value)
                return;

            _solutionAvailable = value;
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }

    public bool IsVisible
    {
        get
        {
            return _isVisible;
        }
        private set
        {
            if (_isVisible == value)
                return;

            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public NorrorelTranslateToken MaterialDetailHeader
    {
        get
        {
            return _materialDetailHeader;
        }
        set
        {
            if (Equals(_materialDetailHeader, value))
                return;
            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
        }
    }

    #endregion

    /// <summary>
    /// Visibility only copies SolutionAvailable, so with no solution the tab stays hidden whatever
    /// filters are chosen.
    /// </summary>
    public void SetTabVisibility()
    {
        IsVisible = SolutionAvailable;
    }

    public Task SolutionAvailabilityChanged(bool available)
    {
        // Availability must be stored first because SetTabVisibility reads it.
        SolutionAvailable = available;

        SetTabVisibility();
        return Task.CompletedTask;
    }

    public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        // The base filter handling is awaited before visibility is recomputed.
        await base.OnAfterSiteFilterSelected(selectedSiteId);
        SetTabVisibility();
    }

    public override async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        await base.OnAfterDimensionFilterSelected(selectedDimensionId);
        SetTabVisibility();
    }

    public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
    {
        // Nothing happens before initialization or while the grid has no rows.
        if (IsInitialized && MaterialsDetailRows.IsNotNullOrEmpty())
        {
            // Only the first row with this domain key is updated, and an unmatched key leaves the
            // grid unchanged.
            var row = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);

            if (row is not null)
                _controller.UpdateRowWithGlobalMarketConstraint(row, globalConstraintDomainKey);
        }
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        _controller.SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection.DetailTransfer, gridContext);
    }

    protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        // The using block disposes the disabler even if the controller call throws.
        using (new ConditionalFormattingDisabler(MaterialsDetailContext))
        {
            // Edits on rows of any other type are ignored.
            if (arg.CurrentRow is RecipeMultiblendMaterialMarketDetailTransferRow row)
            {
                var request = new RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg(row.MaterialTypedId, false, row.SiteId, row.FromDimensionId, row.ToDimensionId, fieldName, arg.CellValue);

                await _controller.OnGlobalMaterialMarketTransferConstraintValueEdited(request, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketTransfer);

                // Sensitivity for the row is cleared only after the controller has finished
                // handling the edit.
                ClearSensitivity(row);
            }
        }
    }
}
