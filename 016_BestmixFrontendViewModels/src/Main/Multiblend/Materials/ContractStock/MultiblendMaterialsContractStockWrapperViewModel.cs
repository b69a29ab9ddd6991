/*
 * Wraps one contract-stock materials control view model. The constructor builds that control from
 * the controller, helper, user-setting keys and display flags, makes it the active item and keeps
 * it in a read-only property. Every other member passes its call and arguments on to that control
 * unchanged, returning the control's Task where there is one. The wrapper keeps no state of its
 * own beyond that one reference.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public class MultiblendMaterialsContractStockWrapperViewModel : ViewModelBase, IMultiblendMaterialsContractStockWrapperViewModel
    {
        /// <summary>
        /// The three bool flags and the six setting keys are not stored here; they go straight to
        /// the control's constructor, so the wrapper has no way to change them later.
        /// </summary>
        public MultiblendMaterialsContractStockWrapperViewModel(IMultiblendMaterialsController materialsController,
            RecipeMultiblendViewModelHelper viewModelHelper,
            NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
            NorrorelUserSettingKey materialsOverviewGridSettingKey,
            NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
            NorrorelUserSettingKey layoutControlUserSettingKey,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns,
            bool isMultiDimension,
            bool isMultiSite,
            bool calculateWithTransfer)
        {
            var materialsControl = new MultiblendMaterialsContractStockControlViewModel(materialsController,
                    viewModelHelper,
                    materialsOverviewViewFilterSettingKey,
                    materialsDetailTransferGridSettingKey,
                    materialsDetailTransferViewFilterSettingKey,
                    materialsOverviewGridSettingKey,
                    materialsDetailPerSiteGridSettingKey,
                    layoutControlUserSettingKey,
                    showCompareWithProductionColumns,
                    showCompareWithPreviousSolutionColumns,
                    isMultiDimension,
                    isMultiSite,
                    calculateWithTransfer);

            // ActiveItem and MaterialsContractStockControl hold the same instance, so the item
            // that is shown is the same object that gets the forwarded calls.
            ActiveItem = materialsControl;

            MaterialsContractStockControl = materialsControl;
        }
        /// <summary>
        /// The ContractStock navigation token supplies this wrapper's display name.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ContractStock;

        /// <summary>
        /// Has only a getter and is set once in the constructor, so the control is fixed for the
        /// wrapper's whole life.
        /// </summary>
        public IMultiblendMaterialsContractStockControlViewModel MaterialsContractStockControl { get; }

        /// <summary>
        /// Returns the control's Task without awaiting it, so the caller awaits the control's own
        /// work and gets any exception it raises.
        /// </summary>
        public Task OnAfterEntityRefresh()
        {
            return MaterialsContractStockControl.OnAfterEntityRefresh();
        }

        public Task SolutionAvailabilityChanged(bool available)
        {
            return MaterialsContractStockControl.SolutionAvailabilityChanged(available);
        }

        public void OnGlobalMaterialContractStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            MaterialsContractStockControl.OnGlobalMaterialContractStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
        }

        public void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
        {
            MaterialsContractStockControl.OnMaterialsContractStockPriceValueChanged(eventArgs);
        }

        /// <summary>
        /// The site id is passed on as is; any checks on its range are left to the control.
        /// </summary>
        public Task OnAfterSiteFilterSelected(int selectedSiteId)
        {
            return MaterialsContractStockControl.OnAfterSiteFilterSelected(selectedSiteId);
        }

        public Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            return MaterialsContractStockControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        public Task OnAfterDimensionChange()
        {
            return MaterialsContractStockControl.OnAfterDimensionChange();
        }

        public void OnAfterBatchWeightChanged()
        {
            MaterialsContractStockControl.OnAfterBatchWeightChanged();
        }

        public Task OnAfterSolutionChanged()
        {
            return MaterialsContractStockControl.OnAfterSolutionChanged();
        }

        /// <summary>
        /// Only forwards the request; the refresh itself is up to the control the next time it is
        /// activated.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            MaterialsContractStockControl.RefreshOnNextActivate();
        }

        public void ClearSensitivity()
        {
            MaterialsContractStockControl.ClearSensitivity();
        }

        public void ClearPreviousSolution()
        {
            MaterialsContractStockControl.ClearPreviousSolution();
        }

        /// <summary>
        /// The constraint collection is handed on without being copied or checked, so a null
        /// argument reaches the control as null.
        /// </summary>
        public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints)
        {
            MaterialsContractStockControl.LoadConstraints(formulaProjectMaterialConstraints);
        }
    }
}
