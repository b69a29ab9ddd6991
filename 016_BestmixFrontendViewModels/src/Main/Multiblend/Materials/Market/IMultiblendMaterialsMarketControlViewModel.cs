namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Market tab. It refreshes on market constraint and price edits, and on solution, filter and
    /// batch weight changes.
    /// </summary>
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

        void RefreshOnNextActivate();

        /// <summary>
        /// Clears sum extrema, as on the consumption tab. The stock and contract stock tabs have no
        /// such member.
        /// </summary>
        void ClearSumExtrema();

        void ClearSensitivity();

        void ClearPreviousSolution();

        /// <summary>
        /// Constraints are matched to rows by domain key, and their visual min/max values are
        /// shown.
        /// </summary>
        void LoadConstraints<TMaterialConstraint>(IEnumerable<TMaterialConstraint> formulaProjectMaterialConstraints) where TMaterialConstraint : class, IHasDomainKey, IHasVisualMinMax;
    }
}
