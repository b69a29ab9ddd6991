/*
 * Keeps at most one nutrient-control window per manager. Showing it again activates the window
 * that is already open, and the window's close action clears the stored reference so that the next
 * show builds a new one. The new view model is initialized from the composition view model. It
 * gets getters for the materials filter, analysis, analysis filter and context sequencer, so it
 * reads their current values. The composition, selected lot row and selected context item are
 * passed as they are at call time. Invalidation is forwarded only while a window is open.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;

public sealed class ProductionOrderNutrientControlManager : IProductionOrderNutrientControlManager
{
	private readonly ViewModelBase _viewModelBase;
	private readonly ProductionOrderStateHelper _viewModelStateHelper;
	private ProductionOrderNutrientControlViewModel? _productionOrderNutrientControlViewModel;

	public ProductionOrderNutrientControlManager(
		ProductionOrderStateHelper viewModelStateHelper,
		ProductionOrderEditViewModel productionOrderEditViewModel
		)
	{
		_viewModelBase = productionOrderEditViewModel;
		_viewModelStateHelper = viewModelStateHelper;
	}

	public async Task ShowNutrientControl(
		ProductionOrder entity,
		ProductionOrderCompositionViewModel? compositionViewModel)
	{
		// Without a composition view model there is nothing to initialize from, so no window
		// opens.
		if (compositionViewModel == null)
		{
			return;
		}

		if (_productionOrderNutrientControlViewModel != null)
		{
			ViewModelBase.ActivateChildWindow(_productionOrderNutrientControlViewModel);
			return;
		}

		// The close action clears the stored reference, so a closed window is never reactivated.
		var formulaNutrientControlViewModel = new ProductionOrderNutrientControlViewModel(
			_viewModelStateHelper,
			entity,
			closeAction: () => _productionOrderNutrientControlViewModel = null,
			compositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl.CompositionDecimals);

		await formulaNutrientControlViewModel.Initialize(
			compositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl.Composition,
			() => compositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl.MaterialsFilter,
			compositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl.SelectedLotRow,
			() => compositionViewModel.ProductionOrderAnalysisControl.Analysis,
			() => compositionViewModel.ProductionOrderAnalysisControl.AnalysisFilter,
			() => compositionViewModel.ProductionOrderAnalysisControl.AnalysisContextSequencer,
			compositionViewModel.ProductionOrderAnalysisControl.AnalysisContext.SelectedItem);

		// The edit view model becomes the parent conductor and also owns the window shown below.
		formulaNutrientControlViewModel.SetParentConductor(_viewModelBase);

		// Stored before the window is shown, so later calls activate this instance.
		_productionOrderNutrientControlViewModel = formulaNutrientControlViewModel;

		await _viewModelBase.DialogProvider.ShowWindow(
			formulaNutrientControlViewModel,
			false,
			_viewModelBase
		);
	}


	public async Task InvalidateNutrientControl(ProductionOrder entity, IEnumerable<ProductionOrderLotCompositionRow> lotCompositionRows, bool invalidateProductionOrder)
	{
		// Does nothing when no nutrient-control window is open.
		if (_productionOrderNutrientControlViewModel != null)
		{
			await _productionOrderNutrientControlViewModel.InvalidateNutrientControl(invalidateProductionOrder, entity, lotCompositionRows);
		}
	}
}
