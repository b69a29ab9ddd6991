/*
 * Defines what the consumption tab's main view model must offer: notification hooks a caller
 * invokes after entity refreshes, solution changes, site or dimension filter selections,
 * batch-weight changes and constraint, swing or price edits, plus clearing and constraint-loading
 * calls. Hooks that may reload data return Task so callers can await them. Global constraint edits
 * arrive as an event source name plus a global constraint domain key, while per-material edits
 * arrive as typed event-args objects.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IMultiblendMaterialsConsumptionControlViewModel
    {
        bool IsActive { get; }

        Task OnAfterEntityRefresh();

        Task SolutionAvailabilityChanged(bool available);

        void OnGlobalMaterialConsumptionConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

        void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);
        void OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs);
        void OnMaterialSwingActiveValueChanged(MaterialSwingActiveValueChangedEventArgs eventArgs);

        void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

        void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);

        void OnAfterBatchWeightChanged();

        Task OnAfterSolutionChanged();

        Task OnAfterSiteFilterSelected(int siteId);

        Task OnAfterDimensionFilterSelected(int dimensionId);

        Task OnAfterDimensionChange();

        Task ApplyMaterialPrices();


        void RefreshOnNextActivate();
        void ClearSumExtrema();

        void ClearSensitivity();

        void ClearPreviousSolution();

        /// <summary>
        /// Generic over the constraint type so one method accepts any sequence whose elements are
        /// classes implementing both IHasDomainKey and IHasVisualMinMax.
        /// </summary>
        void LoadConstraints<TMaterialConstraint>(IEnumerable<TMaterialConstraint> formulaProjectMaterialConstraints) where TMaterialConstraint : class, IHasDomainKey, IHasVisualMinMax;

    }
}
