/*
 * Defines the stock tab's main view model contract. It has awaitable hooks for entity refresh,
 * solution availability and change, site and dimension filters and dimension changes, synchronous
 * stock constraint, price and batch-weight handlers, and reset calls. Constraint edits arrive as
 * an event source name plus a global constraint domain key; price edits arrive as
 * GlobalMaterialStockPriceValueEditedEventArgs.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Collections.Generic;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Bestmix.Domain.Blobs;
    using System.Threading.Tasks;

    public interface IMultiblendMaterialsStockControlViewModel
    {
        bool IsActive { get; }

        Task OnAfterEntityRefresh();

        Task SolutionAvailabilityChanged(bool available);

        void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
        void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

        void OnAfterBatchWeightChanged();

        Task OnAfterSolutionChanged();

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        Task OnAfterDimensionChange();

        void RefreshOnNextActivate();

        void ClearSensitivity();

        void ClearPreviousSolution();

        /// <summary>
        /// Shares FormulaProjectMaterialStockConstraintCollection with the contract-stock tab's
        /// loader.
        /// </summary>
        void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints);

    }
}
