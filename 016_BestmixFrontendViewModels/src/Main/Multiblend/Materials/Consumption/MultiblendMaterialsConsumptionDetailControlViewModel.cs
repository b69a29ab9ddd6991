/*
 * Shows the detail area for one selected material as a set of tabs: a per-recipe tab that is
 * always present, a per-site tab for multi-site or multi-dimension setups, and a transfer tab when
 * transfers are calculated. The child view models are built once in the constructor, and their
 * presence is fixed by HasPerSite and HasTransfer. When the material changes, every child is
 * cleared and only the rows for the visible tab are built through the controller. The other tabs
 * are loaded lazily when the user selects them. Filter changes and solution availability are
 * passed down to the children, and then the tab selection is recomputed from each child's
 * visibility.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;

public class MultiblendMaterialsConsumptionDetailControlViewModel : ViewModelBase,
	IMultiblendMaterialsConsumptionDetailControlViewModel,
	ICanHaveMultipleViews
{
	#region View defines
	/// <summary>
	/// Tab indices must match the order of the tabs in the view. -1 means no tab is selected.
	/// Without a per-site tab, the transfer tab sits at index TabPerSite.
	/// </summary>
	const int TabPerRecipe = 0;
	/// <summary>
	/// Every switch on the tab index below maps index 1 to TabTransfer when HasPerSite is false,
	/// and UpdateTabVisibility writes TabPerSite back when it selects the transfer tab in that
	/// layout.
	/// </summary>
	const int TabPerSite = 1;
	const int TabTransfer = 2;
	#endregion
	private readonly IMultiblendMaterialsController _controller;

	public MultiblendMaterialsConsumptionDetailControlViewModel(IMultiblendMaterialsController materialsController,
		NorrorelUserSettingKey materialsDetailPerRecipeGridSettingKey,
		NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
		NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
		NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
		bool showCompareWithProductionColumns,
		bool showCompareWithPreviousSolutionColumns,
		bool showSwingActiveColumn,
		bool calculateWithSwingConstraints,
		bool isMultiSite,
		bool isMultiDimension,
		bool isShowingMarketValues,
		bool calculateWithTransfer,
		bool showRootMinMaxColumns,
		bool rootMinMaxEditable)
	{
		_controller = materialsController;
		// Both flags are get-only, so the set of tabs cannot change after construction.
		HasPerSite = isMultiSite || isMultiDimension;
		HasTransfer = calculateWithTransfer;
		CurrentView = MultiblendMaterialsConsumptionDetailView.TabControl.Name;
		// Both filters start at -1. DimensionIdForFilter is read only when the material header is
		// built in SelectedMaterialChanged.
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;

		MultiblendMaterialsConsumptionDetailPerRecipeControlViewModel materialsDetailPerRecipeControl =
			new (materialsController,
				materialsDetailPerRecipeGridSettingKey,
				showCompareWithProductionColumns,
				showCompareWithPreviousSolutionColumns,
				calculateWithSwingConstraints,
				showSwingActiveColumn,
				showRootMinMaxColumns,
				rootMinMaxEditable);
		// The per-recipe child is always created and added first. The per-site and transfer
		// children stay null when their flag is false, so every later use of them is guarded by
		// HasPerSite, HasTransfer or a null-conditional.
		base.Items.Add(materialsDetailPerRecipeControl); 
		MaterialsDetailPerRecipeControl = materialsDetailPerRecipeControl;

		if (HasPerSite)
		{
			MultiblendMaterialsConsumptionDetailPerSiteControlViewModel materialsDetailPerSiteControl =
				new (materialsController, 
					materialsDetailPerSiteGridSettingKey,
					isMultiDimension,
					isShowingMarketValues,
					showCompareWithProductionColumns,
					showCompareWithPreviousSolutionColumns);
			base.Items.Add(materialsDetailPerSiteControl); 
			MaterialsDetailPerSiteControl = materialsDetailPerSiteControl;
		}

		if (HasTransfer)
		{
			MultiblendMaterialsConsumptionDetailTransferControlViewModel materialsDetailTransferControl =
				new (materialsController,
					materialsDetailTransferGridSettingKey,
					materialsDetailTransferViewFilterSettingKey);
			base.Items.Add(materialsDetailTransferControl); 
			MaterialsDetailTransferControl = materialsDetailTransferControl;
		}
		// The per-recipe child is made active whichever optional children exist.
		base.ActiveItem = materialsDetailPerRecipeControl;
		
	}

	#region Frontend Bindings

	#region Filter settings

	bool solutionAvailable;
	/// <summary>
	/// Only SolutionAvailabilityChanged sets this. While it is false, no rows are built for any
	/// tab. Like the other setters here, it raises PropertyChanged only when the value actually
	/// changes.
	/// </summary>
	public bool SolutionAvailable
	{
		get => solutionAvailable;
		private set
		{
			if (solutionAvailable == value)
				return;
			solutionAvailable = value;
			OnPropertyChanged(nameof(SolutionAvailable));
		}
	}

	public bool HasPerSite { get; }
	/// <summary>
	/// This is false when only the per-recipe child exists. In that case the filter methods skip
	/// all tab handling and UpdateTabVisibility does nothing.
	/// </summary>
	public bool HasTabControl => HasPerSite || HasTransfer;
	public bool HasTransfer { get; }


	#endregion

	#region Detail Header



	private NorrorelTypedId selectedMaterialTypedId;

	/// <summary>
	/// This is null when no material is selected. SelectedTabChanged builds rows only when it is
	/// non-null.
	/// </summary>
	public NorrorelTypedId SelectedMaterialTypedId
	{
		get => selectedMaterialTypedId;
		private set
		{
			if (selectedMaterialTypedId == value)
				return;
			selectedMaterialTypedId = value;
			OnPropertyChanged(nameof(SelectedMaterialTypedId));
		}
	}


	private global::Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken materialDetailHeader =
		global::Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.NullToken;

	public global::Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader
	{
		get => materialDetailHeader;
		private set
		{
			if (Equals(materialDetailHeader, value))
				return;
			materialDetailHeader = value;
			OnPropertyChanged(nameof(MaterialDetailHeader));
		}
	}

	private int _formulaSiteIdForFilter;
	public int FormulaSiteIdForFilter
	{
		get => _formulaSiteIdForFilter;
		set
		{
			if (_formulaSiteIdForFilter == value)
				return;
			_formulaSiteIdForFilter = value;
			OnPropertyChanged(nameof(FormulaSiteIdForFilter));
		}
	}

	private int _dimensionIdForFilter;
	/// <summary>
	/// Changing this does not rebuild the header by itself. The new value takes effect on the next
	/// SelectedMaterialChanged.
	/// </summary>
	public int DimensionIdForFilter
	{
		get => _dimensionIdForFilter;
		set
		{
			if (_dimensionIdForFilter == value)
				return;
			_dimensionIdForFilter = value;
			OnPropertyChanged(nameof(DimensionIdForFilter));
		}
	}
	#endregion

#region Per Recipe Controls
public IMultiblendMaterialsConsumptionDetailPerRecipeControlViewModel MaterialsDetailPerRecipeControl { get; }

	private RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection _formulaMultiblendMaterialsDetailPerRecipeRowCollection;
	/// <summary>
	/// Holds the rows last built for this tab. Each load replaces the instance, and the same rows
	/// are then handed to the child's InitializeDetail.
	/// </summary>
	public RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection FormulaMultiblendMaterialsDetailPerRecipeRowCollection
	{
		get => _formulaMultiblendMaterialsDetailPerRecipeRowCollection;
		private set
		{
			if (Equals(_formulaMultiblendMaterialsDetailPerRecipeRowCollection, value))
				return;
			_formulaMultiblendMaterialsDetailPerRecipeRowCollection = value;
			OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailPerRecipeRowCollection));
		}
	}
    #endregion

		#region Per Site Controls
	public IMultiblendMaterialsConsumptionDetailPerSiteControlViewModel MaterialsDetailPerSiteControl { get; }

	private RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection _formulaMultiblendMaterialsDetailPerSiteRowCollection;

	public RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection FormulaMultiblendMaterialsDetailPerSiteRowCollection
	{
		get => _formulaMultiblendMaterialsDetailPerSiteRowCollection;
		private set
		{
			if (Equals(_formulaMultiblendMaterialsDetailPerSiteRowCollection, value))
				return;
			_formulaMultiblendMaterialsDetailPerSiteRowCollection = value;
			OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailPerSiteRowCollection));
		}
	}
	#endregion

		#region Transfer Controls
	public IMultiblendMaterialsConsumptionDetailTransferControlViewModel MaterialsDetailTransferControl { get; }

	private RecipeMultiblendMaterialConsumptionDetailTransferRowCollection _formulaMultiblendMaterialsDetailTransferRowCollection;

	public RecipeMultiblendMaterialConsumptionDetailTransferRowCollection FormulaMultiblendMaterialsDetailTransferRowCollection
	{
		get => _formulaMultiblendMaterialsDetailTransferRowCollection;
		private set
		{
			if (Equals(_formulaMultiblendMaterialsDetailTransferRowCollection, value))
				return;
			_formulaMultiblendMaterialsDetailTransferRowCollection = value;
			OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailTransferRowCollection));
		}
	}

	#endregion


	private int selectedDetailTab;

	/// <summary>
	/// Bound to the view's tab index. -1 means that no tab is selected.
	/// </summary>
	public int SelectedDetailTab
	{
		get => selectedDetailTab;
		set
		{
			if (selectedDetailTab == value)
				return;
			selectedDetailTab = value;
			OnPropertyChanged(nameof(SelectedDetailTab));
		}
	}

	private int lastSelectedDetailTab;

	/// <summary>
	/// Keeps the last real tab index so UpdateTabVisibility can restore a tab after the selection
	/// passed through -1. It starts at 0, the per-recipe tab.
	/// </summary>
	public int LastSelectedDetailTab
	{
		get => lastSelectedDetailTab;
		set
		{
			if (lastSelectedDetailTab == value)
				return;
			lastSelectedDetailTab = value;
			OnPropertyChanged(nameof(LastSelectedDetailTab));
		}
	}

	#endregion

	/// <summary>
	/// Loads a tab's rows only when a solution exists, a material is selected and the target child
	/// reports that it is not initialized, so returning to a tab that is already filled does
	/// nothing. For example, with HasPerSite false and HasTransfer true, index 1 is treated as
	/// TabTransfer. An index with no case throws NotImplementedException.
	/// </summary>
	public async Task SelectedTabChanged()
	{
		if (!SolutionAvailable)
			return;
		switch (!HasPerSite && SelectedDetailTab == TabPerSite ? TabTransfer : SelectedDetailTab)
		{
			case -1:
				break;
			case TabPerRecipe:
				if (!MaterialsDetailPerRecipeControl.Initialized && SelectedMaterialTypedId is not null)
				{
					FormulaMultiblendMaterialsDetailPerRecipeRowCollection =
						await _controller.BuildMaterialDetailPerRecipeRows(SelectedMaterialTypedId);
					await MaterialsDetailPerRecipeControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerRecipeRowCollection);
				}

				break;
			case TabPerSite:
				if (!MaterialsDetailPerSiteControl.Initialized && SelectedMaterialTypedId is not null)
				{
					FormulaMultiblendMaterialsDetailPerSiteRowCollection = 
						await _controller.BuildMaterialDetailPerSiteRows(SelectedMaterialTypedId);
					await MaterialsDetailPerSiteControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);
				}

				break;
			case TabTransfer:
				if (!MaterialsDetailTransferControl.Initialized && SelectedMaterialTypedId is not null)
				{
					FormulaMultiblendMaterialsDetailTransferRowCollection = 
						await _controller.BuildMaterialDetailTransferRows(SelectedMaterialTypedId);
					await MaterialsDetailTransferControl.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);
				}

				break;
			default:
				throw new NotImplementedException(nameof(SelectedDetailTab));
		}
	}

	public async Task SelectedMaterialChanged(RecipeMultiblendMaterialConsumptionOverviewRow row)
	{
		// The busy indicator covers the per-recipe and per-site grid contexts. The per-site
		// context is null when that tab is absent, and the transfer grid is not included.
		using (new BusyIndicator(this, MaterialsDetailPerRecipeControl.MaterialsDetailContext,
			       MaterialsDetailPerSiteControl?.MaterialsDetailContext))
		{
			// Clearing every child first keeps rows of the previous material from remaining
			// visible while the new ones load.
			Clear();
			// The header is reset even when row is null, so deselecting a material leaves an empty
			// header. SelectedMaterialTypedId is cleared in that case.
			MaterialDetailHeader = NorrorelTranslateToken.NullToken;
			SelectedMaterialTypedId = row?.MaterialTypedId;
			if (row is not null)
			{
				if (SolutionAvailable)
				{
					MaterialDetailHeader =
						_controller.GetProjectMaterialHeader(SelectedMaterialTypedId, false, DimensionIdForFilter);
					// Only the tab on screen is built here, whatever its Initialized state. Other
					// tabs are left to SelectedTabChanged when they are selected.
					switch (!HasPerSite && SelectedDetailTab == TabPerSite ? TabTransfer : SelectedDetailTab)
					{
						case -1:
							break;
						case TabPerRecipe:
							FormulaMultiblendMaterialsDetailPerRecipeRowCollection =
								await _controller.BuildMaterialDetailPerRecipeRows(SelectedMaterialTypedId);
							await MaterialsDetailPerRecipeControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerRecipeRowCollection);

							break;
						case TabPerSite:
							FormulaMultiblendMaterialsDetailPerSiteRowCollection = 
								await _controller.BuildMaterialDetailPerSiteRows(SelectedMaterialTypedId);
							await MaterialsDetailPerSiteControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerSiteRowCollection);

							break;
						case TabTransfer:
							FormulaMultiblendMaterialsDetailTransferRowCollection = 
								await _controller.BuildMaterialDetailTransferRows(SelectedMaterialTypedId);
							await MaterialsDetailTransferControl.InitializeDetail(FormulaMultiblendMaterialsDetailTransferRowCollection);

							break;
						default:
							throw new NotImplementedException(nameof(SelectedDetailTab));
					}
				}
			}
		}
	}
	/// <summary>
	/// The per-recipe tab is selected before UpdateTabVisibility runs, so LastSelectedDetailTab
	/// becomes 0 and the fallback search starts from the per-recipe tab.
	/// </summary>
	public void SolutionAvailabilityChanged(bool available)
	{
		SolutionAvailable = available;
		SelectedDetailTab = TabPerRecipe;
		UpdateTabVisibility();
	}

	#region Calls from enclosing ViewModel
	/// <summary>
	/// The children are awaited one after another, per-recipe first. Visibility is recomputed
	/// afterwards because the filter can change which child tabs are visible.
	/// </summary>
	public async Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		await MaterialsDetailPerRecipeControl.OnAfterSiteFilterSelected(selectedSiteId);
		if (HasTabControl)
		{
			if (HasPerSite)
			{
				await MaterialsDetailPerSiteControl.OnAfterSiteFilterSelected(selectedSiteId);
			}
			if (HasTransfer)
			{
				await MaterialsDetailTransferControl.OnAfterSiteFilterSelected(selectedSiteId);
			}

			UpdateTabVisibility();
		}
	}
	public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
	{
		await MaterialsDetailPerRecipeControl.OnAfterDimensionFilterSelected(selectedDimensionId);
		if (HasTabControl)
		{
			if (HasPerSite)
			{
				await MaterialsDetailPerSiteControl.OnAfterDimensionFilterSelected(selectedDimensionId);
			}
			if (HasTransfer)
			{
				await MaterialsDetailTransferControl.OnAfterDimensionFilterSelected(selectedDimensionId);
			}

			UpdateTabVisibility();
		}
	}

	/// <summary>
	/// Re-reads each child's visibility and then keeps the remembered tab if it is still visible;
	/// otherwise it falls back in the order listed in that case. For example, with no per-site tab
	/// and the transfer tab remembered at index 1: if the transfer child is visible,
	/// SelectedDetailTab becomes TabPerSite (1), which is where that tab sits. If no tab is
	/// visible, the remembered index is kept, and an index with no case leaves the selection
	/// unchanged.
	/// </summary>
	public void UpdateTabVisibility()
	{
		if (HasTabControl)
		{
			// A -1 selection is not recorded, so a temporary deselection does not overwrite the
			// tab to restore.
			if (SelectedDetailTab != -1)
				LastSelectedDetailTab = SelectedDetailTab;

			var previousDetailSite = LastSelectedDetailTab;
			MaterialsDetailPerRecipeControl.SetTabVisibility();
			if (HasPerSite)
			{
				MaterialsDetailPerSiteControl.SetTabVisibility();
			}

			if (HasTransfer)
			{
				MaterialsDetailTransferControl.SetTabVisibility();
			}
			switch (!HasPerSite && previousDetailSite == TabPerSite ? TabTransfer : previousDetailSite)
			{ 
				case TabPerRecipe:
					if (MaterialsDetailPerRecipeControl.IsVisible)
						SelectedDetailTab = TabPerRecipe;
					else if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
						SelectedDetailTab = TabPerSite;
					else if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
						SelectedDetailTab = HasPerSite ? TabTransfer : TabPerSite;
					else
						SelectedDetailTab = previousDetailSite;
					return;
				case TabPerSite:
					if (MaterialsDetailPerSiteControl.IsVisible)
						SelectedDetailTab = TabPerSite;
					else if (MaterialsDetailPerRecipeControl.IsVisible)
						SelectedDetailTab = TabPerRecipe;
					else if (HasTransfer && MaterialsDetailTransferControl.IsVisible)
						SelectedDetailTab = TabTransfer;
					else
						SelectedDetailTab = previousDetailSite;
					return;
				case TabTransfer:
					if (MaterialsDetailTransferControl.IsVisible)
						SelectedDetailTab = HasPerSite ? TabTransfer : TabPerSite;
					else if (MaterialsDetailPerRecipeControl.IsVisible)
						SelectedDetailTab = TabPerRecipe;
					else if (HasPerSite && MaterialsDetailPerSiteControl.IsVisible)
						SelectedDetailTab = TabPerSite;
					else
						SelectedDetailTab = previousDetailSite;
					return;
			}
		}
	}
	/// <summary>
	/// Only the per-recipe child handles constraint type changes. Before initialization, the event
	/// is dropped.
	/// </summary>
	public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
	{
		if (IsInitialized)
		{
			MaterialsDetailPerRecipeControl.OnMaterialConstraintTypeChanged(eventArgs);
		}
	}

	/// <summary>
	/// The event is routed by the name of its source, and the whole method does nothing when
	/// HasPerSite is false. "Overview" and "ConsumptionPerSite" are deliberately not forwarded. Any
	/// other unknown name throws NotImplementedException.
	/// </summary>
	public void OnGlobalMaterialConsumptionConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
	{
		if (IsInitialized)
		{
			if (HasPerSite)
			{
				switch (eventSourceName)
				{
					case "Overview":
					case "ConsumptionPerSite":
						break;
					case "ConsumptionOverview":
						MaterialsDetailPerSiteControl.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
						break;
					case "MarketTransfer":
					case "StockTransfer":
					case "ContractStockTransfer":
						MaterialsDetailTransferControl.OnGlobalMaterialConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
						break;
					default:
						throw new NotImplementedException("RecipeMultiblendGlobalMaterialConstraintChangedEventSource " + eventSourceName);
				}
			}
		}
	}
	/// <summary>
	/// Each present child is cleared, and nothing happens before initialization.
	/// SelectedMaterialChanged relies on this before it loads new rows.
	/// </summary>
	public void Clear()
	{
		if (IsInitialized)
		{
			MaterialsDetailPerRecipeControl.Clear();
			if (HasPerSite)
			{
				MaterialsDetailPerSiteControl.Clear();
			}
			if (HasTransfer)
			{
				MaterialsDetailTransferControl.Clear();
			}

		}
	}

	/// <summary>
	/// The transfer child is not asked to clear sensitivity, only the per-recipe and per-site
	/// children.
	/// </summary>
	public void ClearAllSensitivity()
	{
		if (IsInitialized)
		{ 
			MaterialsDetailPerRecipeControl.ClearAllSensitivity();
			if (HasPerSite)
			{
				MaterialsDetailPerSiteControl.ClearAllSensitivity();
			}
		}
	}

	/// <summary>
	/// As with sensitivity, only the per-recipe and per-site children clear previous-solution data.
	/// </summary>
	public void ClearPreviousSolution()
	{
		if (IsInitialized)
		{ 
			MaterialsDetailPerRecipeControl.ClearPreviousSolution();
			if (HasPerSite)
			{
				MaterialsDetailPerSiteControl.ClearPreviousSolution();
			}
		}
	}

	/// <summary>
	/// This forwards to the per-recipe child even before initialization, unlike the other calls in
	/// this region.
	/// </summary>
	public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
	{
		MaterialsDetailPerRecipeControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
	}
	#endregion

	private string currentView;
	/// <summary>
	/// Strings are compared ordinally. Together with the Views mapping onto base.Views, this
	/// property implements ICanHaveMultipleViews.
	/// </summary>
	public string CurrentView
	{
		get => currentView;
		set
		{
			if (string.Equals(currentView, value, StringComparison.Ordinal))
				return;
			currentView = value;
			OnPropertyChanged(nameof(CurrentView));
		}
	} IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;
}
