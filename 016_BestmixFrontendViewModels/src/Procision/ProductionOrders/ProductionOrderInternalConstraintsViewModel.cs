/*
 * Hosts the internal-constraints page of a production order as a conductor over child control view
 * models. The constructor builds one controller from the entity, state helper, sync callback and
 * working data set, and passes it to every child. Sum and ratio controls are built only when the
 * main production order allows multilevel, while the combination control is always built.
 * Composition sync, product changes and entity replacement are forwarded to each child that
 * exists, in the order sum, ratio, combination.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public sealed class ProductionOrderInternalConstraintsViewModel : EditViewModelPartBase<ProductionOrder>, ICanHaveMultipleViews
{
	private readonly IProductionOrderStateHelper _viewModelStateHelper;
	private readonly ICanSyncCompositionState _canSyncCompositionState;
	private readonly ProductionOrderInternalConstraintsCombinationControlViewModel _internalMaterialConstraintCombinationControl;
	/// <summary>
	/// Null unless multilevel was allowed at construction. The matching public interface-typed
	/// field is assigned the same instance, and this concrete-typed copy is kept so UpdateEntity
	/// can set Entity.
	/// </summary>
	private readonly ProductionOrderInternalConstraintsSumControlViewModel? _internalMaterialConstraintSumControl;
	private readonly ProductionOrderInternalConstraintsRatioControlViewModel? _internalMaterialConstraintRatioControl;

	/// <summary>
	/// One controller instance is shared by all child controls, so they act on the same constraint
	/// state.
	/// </summary>
	public ProductionOrderInternalConstraintsController InternalConstraintsController;

	public IProductionOrderInternalConstraintsControlViewModel? InternalMaterialConstraintSumControl;
	public IProductionOrderInternalConstraintsControlViewModel? InternalMaterialConstraintRatioControl;
	public IProductionOrderInternalConstraintsControlViewModel InternalMaterialConstraintCombinationControl;

	public ProductionOrderInternalConstraintsViewModel(IProductionOrderStateHelper viewModelStateHelper, ICanSyncCompositionState canSyncCompositionState, WorkingDataSet workingDataSet)
	{
		_viewModelStateHelper = viewModelStateHelper;
		_canSyncCompositionState = canSyncCompositionState;

		// Entity is read during construction, so the controller starts with whatever the base
		// holds then. UpdateEntity later replaces it through ProductionOrder.
		InternalConstraintsController = new ProductionOrderInternalConstraintsController(Entity, _viewModelStateHelper, _canSyncCompositionState, workingDataSet);

		// The flag is read only here, so a later change on the main order never adds or removes
		// the sum and ratio controls.
		var allowMultilevel = _viewModelStateHelper.MainProductionOrder.AllowMultilevel;
		if (allowMultilevel)
		{
			_internalMaterialConstraintSumControl = new ProductionOrderInternalConstraintsSumControlViewModel(Entity, InternalConstraintsController);
			_internalMaterialConstraintRatioControl = new ProductionOrderInternalConstraintsRatioControlViewModel(Entity, InternalConstraintsController);

			Items.Add(_internalMaterialConstraintSumControl);
			Items.Add(_internalMaterialConstraintRatioControl);

			InternalMaterialConstraintSumControl = _internalMaterialConstraintSumControl;
			InternalMaterialConstraintRatioControl = _internalMaterialConstraintRatioControl;
		}

		_internalMaterialConstraintCombinationControl = new ProductionOrderInternalConstraintsCombinationControlViewModel(Entity, InternalConstraintsController);
		Items.Add(_internalMaterialConstraintCombinationControl);
		InternalMaterialConstraintCombinationControl = _internalMaterialConstraintCombinationControl;

		// With multilevel the sum control is shown first. Otherwise the combination control, the
		// only child, is active.
		ActiveItem = allowMultilevel ? _internalMaterialConstraintSumControl : _internalMaterialConstraintCombinationControl;
	}

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_InternalConstraints;

	public async Task OnSyncComposition()
	{
		if (InternalMaterialConstraintSumControl != null)
		{
			await InternalMaterialConstraintSumControl.OnSyncComposition();
		}

		if (InternalMaterialConstraintRatioControl != null)
		{
			await InternalMaterialConstraintRatioControl.OnSyncComposition();
		}

		await InternalMaterialConstraintCombinationControl.OnSyncComposition();
	}

	public async Task OnProductChanged()
	{
		// The controller is notified synchronously before any child control is awaited.
		InternalConstraintsController.OnProductChanged();

		if (InternalMaterialConstraintSumControl != null)
		{
			await InternalMaterialConstraintSumControl.OnProductChanged();
		}

		if (InternalMaterialConstraintRatioControl != null)
		{
			await InternalMaterialConstraintRatioControl.OnProductChanged();
		}

		await InternalMaterialConstraintCombinationControl.OnProductChanged();
	}

	public override void UpdateEntity(IDomainObject entity)
	{
		// The base call runs first so Entity already holds the new object when it is pushed to the
		// controller and the children.
		base.UpdateEntity(entity);

		InternalConstraintsController.ProductionOrder = Entity;

		if (InternalMaterialConstraintSumControl != null)
		{
			// The public field and this private field are assigned together in the constructor, so
			// the non-null check on one covers the other.
			_internalMaterialConstraintSumControl!.Entity = Entity;
		}

		if (InternalMaterialConstraintRatioControl != null)
		{
			_internalMaterialConstraintRatioControl!.Entity = Entity;
		}

		_internalMaterialConstraintCombinationControl.Entity = Entity;
	}

	private string? _currentView;

	public string? CurrentView
	{
		get => _currentView;
		set
		{
			// Ordinal comparison skips PropertyChanged when the same view name is set again, and
			// two nulls count as equal.
			if (string.Equals(_currentView, value, System.StringComparison.Ordinal))
			{
				return;
			}

			_currentView = value;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentView)));
		}
	}

	/// <summary>
	/// Exposes the base class's Views through the interface.
	/// </summary>
	IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
}
