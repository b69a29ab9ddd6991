/*
 * Per-site grid of the contract-stock detail area, built on the shared per-site stock base class.
 * It sends cell edits of global constraints to the controller, tagged as coming from the per-site
 * grid. It applies changes made elsewhere by locating the affected row: by domain key for
 * constraints, and by material, site and dimension for prices. Incoming updates are applied only
 * while the screen is initialized, active and holding rows. Grid focus is reported to the
 * controller as the per-site section.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public class MultiblendMaterialsContractStockDetailPerSiteControlViewModel : MultiblendMaterialsStockDetailPerSiteControlViewModelBase, IMultiblendMaterialsContractStockDetailPerSiteControlViewModel
    {
        /// <summary>
        /// Same controller instance that is also passed to the base; kept here for the
        /// contract-stock calls below.
        /// </summary>
        private readonly IMultiblendMaterialsController _controller;

        public MultiblendMaterialsContractStockDetailPerSiteControlViewModel(
            IMultiblendMaterialsController materialsController,
            NorrorelUserSettingKey materialsDetailGridSettingKey,
            bool showDimensionColumns,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns) :
            base(
                materialsController,
                materialsDetailGridSettingKey,
                showDimensionColumns,
                showCompareWithProductionColumns,
                showCompareWithPreviousSolutionColumns)
        {
            _controller = materialsController;
        }

        /// <summary>
        /// Refreshes the first row whose DomainKey equals the key. When there is no match, or the
        /// grid is inactive or empty, nothing changes.
        /// </summary>
        public override void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized)
            {
                if (IsActive && MaterialsDetailRows.IsNotNullOrEmpty())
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
        /// Conditional formatting stays disabled through the awaited controller call. The disabler
        /// is disposed at the end of the using block, also when the call throws.
        /// </summary>
        protected override async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsDetailContext))
            {
                // Only per-site stock rows are sent; a row of any other type is ignored.
                if (arg.CurrentRow is RecipeMultiblendMaterialStockDetailPerSiteRow row)
                {
                    var globalConstraintValueArg = new RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg(
                        row.MaterialTypedId,
                        false,
                        row.SiteId,
                        row.DimensionId,
                        fieldName,
                        arg.CellValue);
                    // The source is tagged ContractStockPerSite, a name the parent's router drops,
                    // so the edit is not routed back into this grid. Sensitivity for the row is
                    // cleared only after the controller has finished.
                    await _controller.OnGlobalMaterialContractStockConstraintValueEdited(globalConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractStockPerSite);
                    ClearSensitivity(row);
                }
            }
        }
        public void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
        {
            if (IsInitialized)
            {
                if (IsActive && MaterialsDetailRows.IsNotNullOrEmpty())
                {
                    // SingleOrDefault throws if two rows share a material, site and dimension, so
                    // that combination must be unique within the grid.
                    var materialRow = MaterialsDetailRows.SingleOrDefault(row =>
                        row.MaterialTypedId == eventArgs.MaterialTypedId &&
                        row.SiteId == eventArgs.SiteId &&
                        row.DimensionId == eventArgs.DimensionId);
                    if (materialRow != null)
                    {
                        materialRow.VisualPrice = eventArgs.VisualPrice;
                    }
                }
            }
        }

        public override void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            // Tells the controller that the per-site section of the contract-stock tab has focus,
            // passing this grid's context.
            _controller.SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection.DetailPerSite, gridContext);
        }
    }
}
