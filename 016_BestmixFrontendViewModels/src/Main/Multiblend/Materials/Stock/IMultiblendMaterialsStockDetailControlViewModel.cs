/*
 * Defines the stock detail pane, keyed by the selected material's NorrorelTypedId. Its members
 * match the contract-stock detail pane one for one, except that the constraint and price handlers
 * are the stock ones rather than the contract-stock ones.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public interface IMultiblendMaterialsStockDetailControlViewModel
    {
        Task SelectedMaterialChanged(NorrorelTypedId materialTypedId);

        Task SolutionAvailabilityChanged(bool available);

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

        void Clear();

        void ClearAllSensitivity();

        void ClearPreviousSolution();
    }
}
