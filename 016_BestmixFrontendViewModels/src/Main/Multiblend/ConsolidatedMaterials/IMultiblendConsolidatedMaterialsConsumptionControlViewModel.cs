/*
 * Declares what the consolidated materials consumption view reacts to: constraint type, value and
 * market price edits, site and dimension filters, and solution, batch weight and entity refresh
 * changes. It also covers clearing sensitivity and the previous solution, refreshing on next
 * activation and showing the parametrics wizard. Its argument types match the consolidated
 * materials controller's events.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
	public interface IMultiblendConsolidatedMaterialsConsumptionControlViewModel
	{
		void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);
		Task OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs);
		void RefreshOnNextActivate();
		Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper);
		Task OnAfterSiteFilterSelected(int siteId);
		Task OnAfterSolutionChanged();
		void OnAfterBatchWeightChanged();
		Task OnAfterDimensionFilterSelected(int dimensionId);
		Task SolutionAvailabilityChanged(bool available);
		void ClearSensitivity();
		void ClearPreviousSolution();
		void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);
		Task OnAfterEntityRefresh();
		void OnConsolidatedMaterialConstraintValueEdited();

	}
}
