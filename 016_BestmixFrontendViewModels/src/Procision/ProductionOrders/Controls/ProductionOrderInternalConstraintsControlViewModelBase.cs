/*
 * Base view model for the internal-constraints control: derived classes define how the grid layout
 * and its rows are built, and this class decides when those rebuilds run. Change notifications
 * (composition sync, product change) rebuild at once while the view is initialized and active.
 * Otherwise they set a pending flag that OnActivated consumes. A grid rebuild always rebuilds the
 * rows too, so the grid flag takes precedence and clears both flags.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

public abstract class ProductionOrderInternalConstraintsControlViewModelBase : ViewModelBase, IProductionOrderInternalConstraintsControlViewModel
{
	private ProductionOrder _entity;
	private bool _refreshGrid;
	private bool _refreshRows;

	protected ProductionOrderInternalConstraintsControlViewModelBase(ProductionOrder productionOrder, ProductionOrderInternalConstraintsController constraintsController)
	{
		// Starts true so the first activation loads rows even though no change was signalled; the
		// grid flag starts false, so that activation does not call RebuildGridContext.
		_refreshRows = true;
		Entity = productionOrder;
		ConstraintsController = constraintsController;
		// The decimal settings are read once at construction, falling back to 4 for composition
		// and 2 for prices when the user setting has no value.
		CompositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
		PriceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
	}

	public ProductionOrder Entity
	{
		get => _entity;
		set
		{
			if (Equals(_entity, value)) return;
			_entity = value;
			OnPropertyChanged(nameof(Entity));
		}
	}

	protected ProductionOrderInternalConstraintsController ConstraintsController { get; }

	protected int CompositionDecimals { get; }

	protected int PriceValuesDecimals { get; }

	public override async Task OnActivated()
	{
		await base.OnActivated();
		if (_refreshGrid)
		{
			RebuildGridContext();
			await RebuildConstraintRows();
			// Both flags clear because the grid branch has just run RebuildConstraintRows as well.
			_refreshGrid = _refreshRows = false;
		}
		else if (_refreshRows)
		{
			await RebuildConstraintRows();
			_refreshRows = false;
		}
	}

	protected abstract void RebuildGridContext();

	protected abstract Task RebuildConstraintRows();

	protected async Task RefreshRowsInstantlyOrDelayed()
	{
		if (IsInitialized && IsActive)
		{
			await RebuildConstraintRows();
		}
		else
		{
			RefreshRowsOnNextActivate();
		}
	}

	protected async Task RefreshGridInstantlyOrDelayed()
	{
		if (IsInitialized && IsActive)
		{
			RebuildGridContext();
			await RebuildConstraintRows();
		}
		else
		{
			RefreshGridOnNextActivate();
		}
	}

	protected void RefreshRowsOnNextActivate()
	{
		// Nothing is recorded before initialization; in that state only the row flag set by the
		// constructor causes work on activation.
		if (IsInitialized && !IsActive)
		{
			_refreshRows = true;
		}
	}

	protected void RefreshGridOnNextActivate()
	{
		if (IsInitialized && !IsActive)
		{
			_refreshGrid = true;
		}
	}

	public Task OnSyncComposition()
	{
		return RefreshRowsInstantlyOrDelayed();
	}

	public Task OnProductChanged() => RefreshGridInstantlyOrDelayed();
}
