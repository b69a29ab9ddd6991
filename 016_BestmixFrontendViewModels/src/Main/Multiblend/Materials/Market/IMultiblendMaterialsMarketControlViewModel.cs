/*
 * Defines the market tab's main view model contract. It has awaitable hooks for entity refresh,
 * solution availability and change, site and dimension filters and dimension changes. It also has
 * synchronous handlers for market constraint, market price and batch-weight edits, plus reset and
 * loading calls.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Norrorel.Framework.DynamicQueries;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

    public interface IMultiblendMaterialsMarketControlViewModel
    {
        bool IsActive { get; }

        Task OnAfterEntityRefresh();

        Task SolutionAvailabilityChanged(bool available);

        void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

        void OnAfterBatchWeightChanged();

        Task OnAfterSolutionChanged();

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        Task OnAfterDimensionChange();

        /// <summary>
        /// Targets one material at one site. mappedDimensionId is nullable, so a caller can pass
        /// null instead of a dimension.
        /// </summary>
        Task OnAfterMaterialMarketPriceValueChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId);

        void RefreshOnNextActivate();

        void ClearSensitivity();

        void ClearPreviousSolution();

        /// <summary>
        /// Takes the concrete market constraint collection rather than the generic sequence the
        /// consumption tab's loader accepts.
        /// </summary>
        void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints);
    }
}
