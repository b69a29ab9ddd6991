/*
 * Coordinates a contract-stock materials screen built from an overview child view model and, when
 * the setup is multi-site, multi-dimension or calculates with transfer, a detail child view model.
 * The constructor creates the children, places them in an all-active Caliburn conductor and makes
 * that conductor the active item. Incoming notifications, such as solution availability, filter
 * selection, constraint and price edits, and sensitivity or previous-solution clears, are
 * forwarded to the overview and, where HasDetail is true, to the detail child. Many of these
 * handlers do nothing until IsInitialized is true. When a detail child exists, OnInitialized links
 * overview selection changes to the detail child and OnCleanup removes that link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;

public class MultiblendMaterialsContractStockControlViewModel : ViewModelBase, IMultiblendMaterialsContractStockControlViewModel, ICanHaveMultipleViews
{
	private readonly IMultiblendMaterialsController _controller;
	private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

	private bool _solutionAvailable;
	private NorrorelTypedId _selectedMaterialTypedId;
	private int _formulaSiteIdForFilter;
	private int _dimensionIdForFilter;
	public bool HasDetail { get; }
	public bool IsVisible { get; }
	private IControlUserSetting _layoutControlUserSetting;
	private string _currentView;

	public MultiblendMaterialsContractStockControlViewModel(IMultiblendMaterialsController materialsController, RecipeMultiblendViewModelHelper viewModelHelper,
		NorrorelUserSettingKey materialsOverviewViewFilterSettingKey,
		NorrorelUserSettingKey materialsOverviewGridSettingKey,
		NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
		NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
		NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
		NorrorelUserSettingKey layoutControlUserSettingKey,
		bool showCompareWithProductionColumns,
		bool showCompareWithPreviousSolutionColumns,
		bool isMultiDimension, bool isMultiSite, bool calculateWithTransfer)
	{
		_controller = materialsController;
		_layoutControlUserSettingKey = layoutControlUserSettingKey;
		
		// Both filters start at -1 and change only when OnAfterSiteFilterSelected or
		// OnAfterDimensionFilterSelected store a chosen id.
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;

		// Any single flag is enough to create the detail pane. For example, a single-site,
		// single-dimension setup with calculateWithTransfer true still gets HasDetail true and the
		// OverviewAndDetail view.
		HasDetail = isMultiSite | isMultiDimension | calculateWithTransfer;
		CurrentView = HasDetail
			? MultiblendMaterialsStockView.OverviewAndDetail.Name
			: MultiblendMaterialsStockView.Overview.Name;

		// An AllActive conductor keeps every added item active at the same time, so the overview
		// and detail children are both live rather than swapped in and out.
		Conductor<IScreen>.Collection.AllActive conductor = new();

		MultiblendMaterialsContractStockOverviewControlViewModel overviewViewModel =
			new(_controller, viewModelHelper, materialsOverviewViewFilterSettingKey, materialsOverviewGridSettingKey, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns);

		conductor.Items.Add(overviewViewModel);
		this.MaterialsOverviewControl = overviewViewModel;

		// MaterialsDetailControl stays null when HasDetail is false, which is why every member
		// that uses it checks HasDetail first.
		if (HasDetail)
		{
			MultiblendMaterialsContractStockDetailControlViewModel detailViewModel = new(_controller,
				materialsDetailPerSiteGridSettingKey, materialsDetailTransferGridSettingKey,
				materialsDetailTransferViewFilterSettingKey, showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, isMultiSite, isMultiDimension, calculateWithTransfer);
			conductor.Items.Add(detailViewModel);
			this.MaterialsDetailControl = detailViewModel;
		}

		ActiveItem = conductor;
	}

	public bool SolutionAvailable
	{
		get => _solutionAvailable;
		private set
		{
			if (SetField(ref _solutionAvailable, value, nameof(SolutionAvailable)) == false) { return; }
		}
	}

	public NorrorelTypedId SelectedMaterialTypedId
	{
		get => _selectedMaterialTypedId;
		private set
		{
			if (SetField(ref _selectedMaterialTypedId, value, nameof(SelectedMaterialTypedId)) == false) { return; }
		}
	}

	public int FormulaSiteIdForFilter
	{
		get => _formulaSiteIdForFilter;
		set
		{
			if (SetField(ref _formulaSiteIdForFilter, value, nameof(FormulaSiteIdForFilter)) == false) { return; }
		}
	}

	public int DimensionIdForFilter
	{
		get => _dimensionIdForFilter;
		set
		{
			if (SetField(ref _dimensionIdForFilter, value, nameof(DimensionIdForFilter)) == false) { return; }
		}
	}

	public IMultiblendMaterialsContractStockOverviewControlViewModel MaterialsOverviewControl { get; }
	public IMultiblendMaterialsContractStockDetailControlViewModel MaterialsDetailControl { get; }

	public IControlUserSetting LayoutControlUserSetting
	{
		get => _layoutControlUserSetting;
		set
		{
			if (SetField(ref _layoutControlUserSetting, value, nameof(LayoutControlUserSetting)) == false) { return; }
		}
	}

	/// <summary>
	/// The layout setting and the selection subscription are created only when a detail pane
	/// exists. Without one, LayoutControlUserSetting stays null.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		if (HasDetail)
		{
			LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);

			// The subscription is made after base initialisation, and OnCleanup removes it under
			// the same HasDetail guard, so subscribe and unsubscribe stay paired.
			MaterialsOverviewControl.OnSelectedMaterialChanged += OnSelectedMaterialChanged;
		}
	}

	protected override async Task OnCleanup()
	{
		await base.OnCleanup().ConfigureAwait(true);

		if (HasDetail)
		{
			MaterialsOverviewControl.OnSelectedMaterialChanged -= OnSelectedMaterialChanged;
		}
	}

	public async Task OnAfterEntityRefresh()
	{
		if (IsInitialized)
		{
			await this.MaterialsOverviewControl.OnAfterEntityRefresh();
		}
	}

	/// <summary>
	/// Because this event handler is async void, the overview's raise of the event does not wait
	/// for the detail update to finish.
	/// </summary>
	private async void OnSelectedMaterialChanged(object sender, SelectedMaterialChangedEventArgs e)
	{
		if (HasDetail)
		{
			await this.MaterialsDetailControl.SelectedMaterialChanged(e.MaterialTypedId);
		}
	}

	/// <summary>
	/// The flag is stored before the children are notified, so the constraint routing below, which
	/// checks SolutionAvailable, already sees the new value. The overview is then awaited before
	/// the detail child.
	/// </summary>
	public async Task SolutionAvailabilityChanged(bool available)
	{
		this.SolutionAvailable = available;

		await MaterialsOverviewControl.SolutionAvailabilityChanged(available);

		if (HasDetail)
		{
			await MaterialsDetailControl.SolutionAvailabilityChanged(available);
		}
	}

	/// <summary>
	/// Routing works by source name. "Overview" marks the overview for refresh, per-site edits are
	/// pushed to the overview, and overview or transfer edits reach the detail child only when it
	/// exists and a solution is available. An unknown name throws, but only after initialisation;
	/// before that, every name is ignored.
	/// </summary>
	public void OnGlobalMaterialContractStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
	{
		if (IsInitialized)
		{
			switch (eventSourceName)
			{
				case "Overview":
					this.RefreshOnNextActivate();
					break;
				case "ContractStockPerSite":
					this.MaterialsOverviewControl.OnGlobalMaterialContractStockConstraintValueChangedFromDetailScreen(
						eventSourceName,
						globalConstraintDomainKey);
					break;
				case "ContractStockOverview":
					if (HasDetail && SolutionAvailable)
					{
						this.MaterialsDetailControl.OnGlobalMaterialContractStockConstraintValueChanged(eventSourceName,
							globalConstraintDomainKey);
					}

					break;
				
				case "ConsumptionTransfer":
					if (HasDetail && SolutionAvailable)
					{
						this.MaterialsDetailControl.OnGlobalMaterialContractStockConstraintValueChanged(eventSourceName,
							globalConstraintDomainKey);
					}

					break;
				
				default:
					throw new NotImplementedException("RecipeMultiblendGlobalMaterialConstraintChangedEventSource " +
						eventSourceName +  " for Stock");
			}
		}
	}

	public void OnMaterialsContractStockPriceValueChanged(
		GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
	{
		if (IsInitialized)
		{
			MaterialsOverviewControl.OnMaterialsContractStockPriceValueChanged(eventArgs);

			if (HasDetail)
			{
				MaterialsDetailControl.OnMaterialsContractStockPriceValueChanged(eventArgs);
			}
		}
	}

	/// <summary>
	/// Unlike most handlers here, the filter id is stored and forwarded even before initialisation,
	/// first to the overview and then to the detail child.
	/// </summary>
	public async Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		FormulaSiteIdForFilter = selectedSiteId;
		await MaterialsOverviewControl.OnAfterSiteFilterSelected(selectedSiteId);

		if (HasDetail)
		{
			await MaterialsDetailControl.OnAfterSiteFilterSelected(selectedSiteId);
		}
	}

	public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
	{
		DimensionIdForFilter = selectedDimensionId;
		await MaterialsOverviewControl.OnAfterDimensionFilterSelected(selectedDimensionId);

		if (HasDetail)
		{
			await MaterialsDetailControl.OnAfterDimensionFilterSelected(selectedDimensionId);
		}
	}

	/// <summary>
	/// Dimension changes, batch weight changes and solution changes are sent to the overview only,
	/// never to the detail child.
	/// </summary>
	public async Task OnAfterDimensionChange()
	{
		if (IsInitialized)
		{
			await MaterialsOverviewControl.OnAfterDimensionChange();
		}
	}

	public void OnAfterBatchWeightChanged()
	{
		if (IsInitialized)
		{
			MaterialsOverviewControl.OnAfterBatchWeightChanged();
		}
	}

	public async Task OnAfterSolutionChanged()
	{
		if (IsInitialized)
		{
			await MaterialsOverviewControl.OnAfterSolutionChanged();
		}
	}


	public void RefreshOnNextActivate()
	{
		if (IsInitialized)
		{
			this.MaterialsOverviewControl.RefreshOnNextActivate();
		}
	}
	
	public void ClearSensitivity()
	{
		if (IsInitialized)
		{
			this.MaterialsOverviewControl.ClearSensitivity();

			if (HasDetail)
			{
				this.MaterialsDetailControl.ClearAllSensitivity();
			}
		}
	}
	
	public void ClearPreviousSolution()
	{
		if (IsInitialized)
		{
			this.MaterialsOverviewControl.ClearPreviousSolution();

			if (HasDetail)
			{
				this.MaterialsDetailControl.ClearPreviousSolution();
			}
		}
	}

	/// <summary>
	/// This method has no IsInitialized guard, so constraints reach the overview whatever its
	/// state.
	/// </summary>
	public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints)
	{
		this.MaterialsOverviewControl.LoadConstraints(formulaProjectMaterialConstraints);
	}

	public string CurrentView
	{
		get => _currentView;
		set
		{
			if (SetField(ref _currentView, value, nameof(CurrentView)) == false)
				return;
		}
	}

	/// <summary>
	/// This explicit interface member exposes the base Views dictionary through
	/// ICanHaveMultipleViews.
	/// </summary>
	IDictionary<object, object> ICanHaveMultipleViews.Views => Views;
}
