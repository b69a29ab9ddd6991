/*
 * Per-site stock detail grid view model that applies global constraint and price changes to the
 * rows it has loaded, and passes user edits and grid focus on to the materials controller. A cell
 * edit becomes a stock constraint argument keyed by material, site and dimension. The controller
 * handles that edit, and then the row's sensitivity is cleared. Incoming change notifications are
 * applied only once the view model is both initialized and active, and only to rows that are
 * already loaded.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public class MultiblendMaterialsStockDetailPerSiteControlViewModel : MultiblendMaterialsStockDetailPerSiteControlViewModelBase, IMultiblendMaterialsStockDetailPerSiteControlViewModel, IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialStockDetailPerSiteRow, RecipeMultiblendMaterialStockDetailPerSiteRowCollection>
    {
        private readonly IMultiblendMaterialsController _controller;
        /// <summary>
        /// Supplies FirstDimensionId for the visibility rule in SetTabVisibility.
        /// </summary>
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;

        public MultiblendMaterialsStockDetailPerSiteControlViewModel(IMultiblendMaterialsController materialsController, RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey materialsDetailGridSettingKey, bool showDimensionColumns, bool showCompareWithProductionColumns, bool showCompareWithPreviousSolutionColumns) :
            base(materialsController, materialsDetailGridSettingKey, showDimensionColumns, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;
        }

        public override void SetTabVisibility()
        {
            // Visible only when a solution exists and the dimension filter is either the helper's
            // first dimension or -1; for example, with FirstDimensionId 3, a filter of 5 hides the
            // tab, while 3 or -1 shows it.
            IsVisible = SolutionAvailable && (DimensionIdForFilter == _viewModelHelper.FirstDimensionId || DimensionIdForFilter == -1);
        }

        public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized && IsActive)
            {
                if (MaterialsDetailRows.IsNotNullOrEmpty())
                {
                    // Only the first row with the changed constraint's domain key is updated; if
                    // no row matches, the grid is left as it is.
                    var globalConstraintRow = MaterialsDetailRows.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                    if (globalConstraintRow != null)
                    {
                        _controller.UpdateRowWithGlobalStockConstraint(globalConstraintRow, globalConstraintDomainKey);
                    }
                }
            }
        }

        protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            // The disabler is disposed when the block ends, and this also happens if the awaited
            // controller call throws.
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                var currentRow = arg.CurrentRow;
                // Rows of any other type are ignored, so nothing is sent to the controller for
                // them.
                if (currentRow is RecipeMultiblendMaterialStockDetailPerSiteRow row)
                {
                    var rowArg = new RecipeMultiblendSetGlobalMaterialStockConstraintValueArg(row.MaterialTypedId, false, row.SiteId, row.DimensionId, fieldName, arg.CellValue);
                    await _controller.OnGlobalMaterialStockConstraintValueEdited(rowArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.StockPerSite);
                    // Sensitivity is cleared only after the controller call completes, and is
                    // skipped if that call throws.
                    ClearSensitivity(row);
                }
            }
        }

        public void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
        {
            if (IsInitialized && IsActive)
            {
                if (MaterialsDetailRows.IsNotNullOrEmpty())
                {
                    // SingleOrDefault throws if more than one row shares the same material, site
                    // and dimension, so that combination is expected to be unique in the grid.
                    var row = MaterialsDetailRows.SingleOrDefault(row => row.MaterialTypedId == eventArgs.MaterialTypedId && row.SiteId == eventArgs.SiteId && row.DimensionId == eventArgs.DimensionId);
                    if (row != null)
                    {
                        row.VisualPrice = eventArgs.VisualPrice;
                    }
                }
            }
        }

        public override void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            // Reports to the controller that the per-site section holds focus, and passes along
            // the grid context.
            _controller.SetStockGridFocus(MaterialsStockTabFocusedScreenSection.DetailPerSite, gridContext);
        }
    }
}
