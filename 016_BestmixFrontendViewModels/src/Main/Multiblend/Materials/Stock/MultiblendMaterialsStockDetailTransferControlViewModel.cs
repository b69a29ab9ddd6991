/*
 * Stock transfer detail grid view model that holds its own solution-availability, visibility and
 * header state, and raises property-change notifications only when a value actually changes.
 * Visibility is recomputed whenever solution availability, the site filter or the dimension filter
 * changes, using the same rule as the per-site stock grid. A cell edit becomes a transfer
 * constraint argument keyed by material, site and from/to dimensions, which is sent to the
 * materials controller; the row's sensitivity is then cleared. Global constraint notifications
 * update the first loaded row whose domain key matches.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public class MultiblendMaterialsStockDetailTransferControlViewModel : MultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>, IMultiblendMaterialsStockDetailTransferControlViewModel, IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>, IMultiblendMaterialsDetailTransferViewModelBase<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>
    {
        private readonly IMultiblendMaterialsController _controller;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Backing fields for the change-notifying properties below.
        /// </summary>
        private bool _solutionAvailable;
        private bool _isVisible;
        private NorrorelTranslateToken _materialDetailHeader;

        public MultiblendMaterialsStockDetailTransferControlViewModel(IMultiblendMaterialsController materialsController, RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey materialsDetailGridSettingKey, NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey) :
            base(materialsDetailGridSettingKey, materialsDetailTransferViewFilterSettingKey)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;

            FormulaSiteIdForFilter = -1;
            // The dimension filter starts at -1, a value SetTabVisibility accepts, so the tab can
            // show as soon as a solution is available, before any dimension is chosen.
            DimensionIdForFilter = -1;
            MaterialDetailHeader = NorrorelTranslateToken.NullToken;
        }

        public bool SolutionAvailable
        {
            get { return _solutionAvailable; }
            private set
            {
                // If the value is unchanged, the setter returns early and raises no notification.
                if (_solutionAvailable == value)
                {
                    return;
                }
                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public NorrorelTranslateToken MaterialDetailHeader
        {
            get { return _materialDetailHeader; }
            set
            {
                // The static Equals handles a null current value and otherwise uses the token's
                // own equality.
                if (Equals(_materialDetailHeader, value))
                {
                    return;
                }
                _materialDetailHeader = value;
                OnPropertyChanged(nameof(MaterialDetailHeader));
            }
        }

        public void SetTabVisibility()
        {
            // Shown only when a solution exists and the dimension filter is the helper's first
            // dimension or -1; for example, if no solution is available, the tab stays hidden
            // whatever filter is set.
            IsVisible = SolutionAvailable && (DimensionIdForFilter == _viewModelHelper.FirstDimensionId || DimensionIdForFilter == -1);
        }

        public Task SolutionAvailabilityChanged(bool available)
        {
            // Availability is stored first because SetTabVisibility reads it.
            SolutionAvailable = available;
            SetTabVisibility();
            // The work runs synchronously, so a completed task is returned to fit the async
            // signature.
            return Task.CompletedTask;
        }

        public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
        {
            await base.OnAfterSiteFilterSelected(selectedSiteId);
            // Visibility is recomputed only after the base handler finishes, so any filter state
            // it changes is taken into account.
            SetTabVisibility();
        }

        public override async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            await base.OnAfterDimensionFilterSelected(selectedDimensionId);
            // Same ordering as the site filter: the base handler runs first, then visibility is
            // recomputed.
            SetTabVisibility();
        }

        public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            // Unlike the per-site grid, this checks only IsInitialized, so updates are applied
            // whether or not the grid is active.
            if (IsInitialized)
            {
                if (MaterialsDetailRows.IsNotNullOrEmpty())
                {
                    var globalConstraintRow = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                    if (globalConstraintRow != null)
                    {
                        _controller.UpdateRowWithGlobalStockConstraint(globalConstraintRow, globalConstraintDomainKey);
                    }
                }
            }
        }

        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            // Reports to the controller that the transfer section holds focus.
            _controller.SetStockGridFocus(MaterialsStockTabFocusedScreenSection.DetailTransfer, gridContext);
        }

        protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                var currentRow = arg.CurrentRow;
                // Rows that are not transfer rows are ignored.
                if (currentRow is RecipeMultiblendMaterialStockDetailTransferRow row)
                {
                    // The key carries both FromDimensionId and ToDimensionId, whereas the per-site
                    // argument carries a single dimension.
                    var rowArg = new RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg(row.MaterialTypedId, false, row.SiteId, row.FromDimensionId, row.ToDimensionId, fieldName, arg.CellValue);
                    await _controller.OnGlobalMaterialStockTransferConstraintValueEdited(rowArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.StockTransfer);
                    // Sensitivity is cleared only after the awaited controller call returns; if
                    // that call throws, this step is skipped, but the disabler is still disposed.
                    ClearSensitivity(row);
                }
            }
        }
    }
}
