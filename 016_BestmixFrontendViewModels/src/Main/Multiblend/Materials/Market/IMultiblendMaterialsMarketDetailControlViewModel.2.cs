namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using Norrorel.Framework.Core;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Threading.Tasks;

    /// <summary>
    /// Market detail pane. It follows the selected material by typed id.
    /// </summary>
    public interface IMultiblendMaterialsMarketDetailControlViewModel
    {
        Task SelectedMaterialChanged(NorrorelTypedId materialTypedId);

        Task SolutionAvailabilityChanged(bool available);

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

        /// <summary>
        /// Empties the pane when no material is selected.
        /// </summary>
        void Clear();

        void ClearAllSensitivity();

        void ClearPreviousSolution();
    }
}
