/*
 * Transfer grid of the contract-stock detail area, built on the generic transfer view model with
 * stock transfer rows. Its visibility follows only whether a solution is available. It is
 * recomputed after availability changes and after a site or dimension filter is applied, so the
 * parent reads a current IsVisible when choosing a tab. Constraint edits go to the controller with
 * both the from and to dimensions, tagged as contract-stock transfer. Incoming constraint changes
 * are applied to the row that matches the domain key.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public class MultiblendMaterialsContractStockDetailTransferControlViewModel :
        MultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>,
        IMultiblendMaterialsContractStockDetailTransferControlViewModel
    {
        private readonly IMultiblendMaterialsController _controller;
        /// <summary>
        /// Stored locally because SetTabVisibility derives IsVisible from it.
        /// </summary>
        private bool _solutionAvailable;
        private bool _isVisible;
        private NorrorelTranslateToken _materialDetailHeader;

        /// <summary>
        /// The controller is not passed to the base; it is kept here for the constraint and focus
        /// calls.
        /// </summary>
        public MultiblendMaterialsContractStockDetailTransferControlViewModel(
            IMultiblendMaterialsController materialsController,
            NorrorelUserSettingKey materialsDetailGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey)
            : base(
                materialsDetailGridSettingKey,
                materialsDetailTransferViewFilterSettingKey)
        {
            _controller = materialsController;

            // Filter ids start at -1 and the header starts empty, matching the parent's initial
            // state.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            MaterialDetailHeader = NorrorelTranslateToken.NullToken;
        }

        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                    return;

                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }
        public bool IsVisible
        {
            get => _isVisible;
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
            get => _materialDetailHeader;
            set
            {
                if (Equals(_materialDetailHeader, value))
                    return;

                _materialDetailHeader = value;
                OnPropertyChanged(nameof(MaterialDetailHeader));
            }
        }
        /// <summary>
        /// Visible exactly when a solution is available. Filters do not change the result, but the
        /// filter handlers call this again after the base has applied them.
        /// </summary>
        public void SetTabVisibility()
        {
            IsVisible = SolutionAvailable;
        }
        /// <summary>
        /// Completes synchronously and returns a finished task, so the parent can await both
        /// children the same way.
        /// </summary>
        public Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;
            SetTabVisibility();

            return Task.CompletedTask;
        }
        /// <summary>
        /// Base filtering runs first, and visibility is refreshed afterwards so the parent's
        /// UpdateTabVisibility reads the current value.
        /// </summary>
        public override async Task OnAfterSiteFilterSelected(int selectedSiteId)
        {
            await base.OnAfterSiteFilterSelected(selectedSiteId);
            SetTabVisibility();
        }
        public override async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            await base.OnAfterDimensionFilterSelected(selectedDimensionId);
            SetTabVisibility();
        }
        /// <summary>
        /// Unlike the per-site grid there is no IsActive check: a row is refreshed whenever the
        /// screen is initialized and holds a row with the given DomainKey.
        /// </summary>
        public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized)
            {
                if (MaterialsDetailRows.IsNotNullOrEmpty())
                {
                    var globalConstraintRowForKey = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                    if (globalConstraintRowForKey != null)
                    {
                          _controller.UpdateRowWithGlobalStockConstraint(globalConstraintRowForKey, globalConstraintDomainKey);
                    }
                }
            }
        }

        /// <summary>
        /// Tells the controller that the transfer section of the contract-stock tab has focus,
        /// passing this grid's context.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            _controller.SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection.DetailTransfer, gridContext);
        }
        /// <summary>
        /// Conditional formatting stays disabled through the awaited controller call, and the
        /// disabler is disposed when the using block ends.
        /// </summary>
        protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                if (arg.CurrentRow is RecipeMultiblendMaterialStockDetailTransferRow row)
                {
                    // Transfer rows carry a from and a to dimension instead of a single dimension,
                    // so both are sent along with the site, field name and new cell value.
                    var globalConstraintValueArg = new RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg(
                        row.MaterialTypedId,
                        false,
                        row.SiteId,
                        row.FromDimensionId,
                        row.ToDimensionId,
                        fieldName,
                        arg.CellValue);
                    // The edit is tagged ContractStockTransfer, and the row's sensitivity is
                    // cleared only after the controller returns.
                    await _controller.OnGlobalMaterialContractStockTransferConstraintValueEdited(
                        globalConstraintValueArg,
                        RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractStockTransfer);
                    ClearSensitivity(row);
                }
            }
        }
    }
}
