/*
 * Defines the contract-stock detail pane, which identifies the selected material by
 * NorrorelTypedId instead of an overview row. Selection, availability and filter hooks return
 * Task. Constraint and price edit handlers, Clear, ClearAllSensitivity and ClearPreviousSolution
 * are synchronous.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public interface IMultiblendMaterialsContractStockDetailControlViewModel
    {
        Task SelectedMaterialChanged(NorrorelTypedId materialTypedId);

        Task SolutionAvailabilityChanged(bool available);

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        void OnGlobalMaterialContractStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs);

        void Clear();

        void ClearAllSensitivity();

        void ClearPreviousSolution();
    }
}
