/*
 * Coordinates the composition area of a production order screen: a materials grid and a lots grid,
 * both driven by one composition controller built from the state helper. The constructor applies
 * the template's composition view. InitializeComposition then creates the two children once, hosts
 * them together in an all-active conductor, and feeds them the order and row collections, lots
 * before materials. Picking a material sets the selection and lot header, after which
 * SetLotsFilter rebuilds the lots grid's fixed filter. Switching view records the new view and,
 * once initialized, notifies both children's toggle controls and reapplies the lots filter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
	public class ProductionOrderCompositionControlViewModel : ViewModelBase, IProductionOrderCompositionControl, ICanHaveMultipleViews
	{
		// injected properties
		private readonly Bestmix.Domain.DomainObjects.ProductionOrderTemplate _template;
		public bool IsSingleLevel { get; }
		public bool IsViewMode { get; }

		// local properties
		private NorrorelTypedId _selectedMaterialTypedId;
		/// <summary>
		/// Written only by OnSelectedMaterialChanged. In the single-level product case it holds a
		/// ProductMaster typed id rather than the product that was picked.
		/// </summary>
		public NorrorelTypedId SelectedMaterialTypedId
		{
			get => _selectedMaterialTypedId;
			private set
			{
				if (_selectedMaterialTypedId == value)
				{
					return;
				}

				_selectedMaterialTypedId = value;
				OnPropertyChanged(() => SelectedMaterialTypedId);
			}
		}
		/// <summary>
		/// One instance, created in the constructor and passed to both child grids so they work on
		/// the same composition state.
		/// </summary>
		public IProductionOrderCompositionController ProductionOrderCompositionController { get; }

		public ProductionOrderCompositionControlViewModel(
			IProductionOrderStateHelper stateHelper,
			ITabManager tabManager,
			ProductionOrderEditViewModel shellViewModel,
			bool isSingleLevel,
			bool isViewMode)
		{
			// The template is required: it supplies the starting composition view, the grid
			// settings and the id that makes every user-setting key template-specific.
			_template = stateHelper.Template ?? throw new ArgumentNullException(nameof(stateHelper.Template));
			TabManager = tabManager ?? throw new ArgumentNullException(nameof(tabManager));
			Shell = shellViewModel ?? throw new ArgumentNullException(nameof(shellViewModel));

			IsSingleLevel = isSingleLevel;
			IsViewMode = isViewMode;

			ProductionOrderCompositionController = new ProductionOrderCompositionController(stateHelper);

			// Initialized is still false here, so this only sets CompositionView and CurrentView.
			// The child controls do not exist yet, so no toggle notification or lots filter is
			// applied.
			SwitchCompositionView(_template.CompositionView);
		}

		/// <summary>
		/// All work is synchronous and a completed task is returned. Later calls reuse the existing
		/// children but re-initialize both with the new order and rows.
		/// </summary>
		public Task InitializeComposition(
			ProductionOrder mainProductionOrder,
			ProductionOrderMaterialCompositionRowCollection compositionMaterialRows,
			ProductionOrderLotCompositionRowCollection compositionLotRows)
		{
			using (var stopWatchTimer = new StopWatchTimer("ProductionOrderCompositionControlViewModel InitializeComposition Finished"))
			{
				stopWatchTimer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Starting");

				// Guards child creation so repeated initialization does not replace controls that
				// are already bound and hosted.
				if (!Initialized)
				{
					// Materials grid (delegated to MaterialsControl)
					CompositionMaterialsControl = new ProductionOrderCompositionMaterialsControlViewModel(
						this,
						ProductionOrderCompositionController,
						ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Composition_Materials_Grid, _template.Id),
						ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsProductionOrder_CompositionMaterialView, _template.Id),
						TemplateSettingsHelper.GetCompositionGridSettings<ProductionOrderMaterialCompositionGridFieldKey>(_template.TemplateSettings.CompositionMaterialGridSettings),
						IsViewMode,
						allowEditingIncludes: true);
	
					// Lots grid (delegated to LotsControl)
					CompositionLotsControl = new ProductionOrderCompositionLotsControlViewModel(
						this,
						ProductionOrderCompositionController,
						ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Composition_Lots_Grid, _template.Id),
						ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsProductionOrder_CompositionLotView, _template.Id),
						TemplateSettingsHelper.GetCompositionGridSettings<ProductionOrderLotCompositionGridFieldKey>(_template.TemplateSettings.CompositionLotGridSettings),
						_template,
						IsViewMode,
						usedFromProjects: false);

					// The layout setting is stored per template. For example, key name "X" with
					// template id 7 is saved under "X_7", as built by GetControlUserSetting.
					CompositionLayoutControlUserSetting = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_MaterialsView_LayoutControl);

					// An AllActive conductor keeps both children active at the same time, so both
					// grids stay live side by side. It then becomes this view model's ActiveItem.
					var collection = new Conductor<global::Caliburn.Micro.IScreen>.Collection.AllActive();

					// Add the materials control
					collection.Items.Add(CompositionMaterialsControl);

					// Add the lots control
					collection.Items.Add(CompositionLotsControl);

					ActiveItem = collection;
				}
				stopWatchTimer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition ActiveItems created");

				// Lots first, so the lots toggle view control exists.
				CompositionLotsControl.InitializeLotsComposition(
					mainProductionOrder,
					mainProductionOrder,
					compositionLotRows);

				stopWatchTimer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Lots initialized");

				// Then material. Can now refer to CompositionLotsControl as it's initialized.
				CompositionMaterialsControl.InitializeMaterialsComposition(mainProductionOrder, compositionMaterialRows);

				stopWatchTimer.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeComposition Materials initialized");

				// Set only after both children are initialized. SwitchCompositionView and
				// SetCurrentView check this flag before touching the children or their toggle
				// controls.
				Initialized = true;

			}

			return Task.CompletedTask;
		}

		// local properties
		private bool _initialized;
		public bool Initialized
		{
			get => _initialized;
			private set
			{
				if (_initialized == value)
				{
					return;
				}

				_initialized = value;
				OnPropertyChanged(() => Initialized);
			}
		}

		public IProductionOrderShellViewModel Shell { get; }

		private ProductionOrderCompositionMaterialsControlViewModel _compositionMaterialsControl;
		public ProductionOrderCompositionMaterialsControlViewModel CompositionMaterialsControl
		{
			get => _compositionMaterialsControl;
			private set
			{
				if (Equals(_compositionMaterialsControl, value))
				{
					return;
				}

				_compositionMaterialsControl = value;
				OnPropertyChanged(() => CompositionMaterialsControl);
			}
		}

		private ProductionOrderCompositionLotsControlViewModel _compositionLotsControl;
		public ProductionOrderCompositionLotsControlViewModel CompositionLotsControl
		{
			get => _compositionLotsControl;
			private set
			{
				if (Equals(_compositionLotsControl, value))
				{
					return;
				}

				_compositionLotsControl = value;
				OnPropertyChanged(() => CompositionLotsControl);
			}
		}

		// Overarching layout settings for the composition control.
		private IControlUserSetting _compositionLayoutControlUserSetting;
		public IControlUserSetting CompositionLayoutControlUserSetting
		{
			get => _compositionLayoutControlUserSetting;
			set
			{
				if (Equals(_compositionLayoutControlUserSetting, value))
				{
					return;
				}

				_compositionLayoutControlUserSetting = value;
				OnPropertyChanged(() => CompositionLayoutControlUserSetting);
			}
		}

		/// <summary>
		/// Places the key in the ProductionOrder category and appends the template id to the key
		/// name, so each template keeps its own control layout.
		/// </summary>
		private IControlUserSetting GetControlUserSetting(NorrorelUserSettingKey settingKey)
		{
			var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(
				BestmixUserSettingCategory.ProductionOrder,
				$"{settingKey.Name}_{_template.Id}");

			return UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
		}

		#region Grids
		private BestmixProductionOrderCompositionView _compositionView;
		public BestmixProductionOrderCompositionView CompositionView
		{
			get => _compositionView;
			private set
			{
				if (Equals(_compositionView, value))
				{
					return;
				}

				_compositionView = value;
				OnPropertyChanged(() => CompositionView);
			}
		}

		public void SwitchCompositionView(BestmixProductionOrderCompositionView compositionView)
		{
			// Compares by reference, so passing the current view instance again does nothing.
			if (!ReferenceEquals(CompositionView, compositionView))
			{
				CompositionView = compositionView;
				// Toggle notifications go out after CompositionView changes but before CurrentView
				// is updated and the lots filter is rebuilt in SetCurrentView.
				if (Initialized)
				{
					CompositionLotsControl.ToggleViewControl.NotifyCompositionViewChanged();
					CompositionMaterialsControl.ToggleViewControl.NotifyCompositionViewChanged();
				}
				SetCurrentView(compositionView);
			}
		}

		/// <summary>
		/// Maps the picked typed id to a selection and a lots header. Ingredients are kept as
		/// picked, and the header names the ingredient from the list object cache. Products in
		/// single-level mode become a ProductMaster selection. Products in multi-level mode keep
		/// the product id and get the generic header. Any other domain type throws before any
		/// filter is applied.
		/// </summary>
		public Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId)
		{
			if (materialTypedId == NorrorelTypedId.None)
			{
				// None should actually never occur, but just in case.
				SelectedMaterialTypedId = materialTypedId;
				// With None, SetLotsFilter later empties the lots grid when the view is
				// PerMaterial.
				CompositionLotsControl.LotHeader = BestmixToken.Navigation_Lots;
			}
			else if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
			{
				SelectedMaterialTypedId = materialTypedId;
				var listObjectMaterial = ApiClient.ListObjectCache.Get<ListIngredient>(materialTypedId.Id, true);
				CompositionLotsControl.LotHeader = BestmixToken.Navigation_LotsForMaterial.WithParams(listObjectMaterial.DisplayToken);
			}
			else if (materialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
			{
				if (IsSingleLevel)
				{
					// Example: product id 12 with productMasterId 5 gives a selection of
					// ProductMaster 5, while the header uses the display token of product 12.
					SelectedMaterialTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, productMasterId);
					var listObjectMaterial = ApiClient.ListObjectCache.Get<ListProduct>(materialTypedId.Id, true);
					CompositionLotsControl.LotHeader = BestmixToken.Navigation_LotsForMaterial.WithParams(listObjectMaterial.DisplayToken);
				}
				else
				{
					SelectedMaterialTypedId = materialTypedId;
					CompositionLotsControl.LotHeader = BestmixToken.Navigation_Lots;
				}
			}
			else
			{
				throw new NotImplementedException("BestmixDomainType " + materialTypedId.DomainTypeName);
			}

			// Runs for every accepted domain type, using the possibly converted selection rather
			// than the raw argument.
			SetLotsFilter(SelectedMaterialTypedId);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Adds lot conditions only in the PerMaterial view with a non-null selection. In any other
		/// case the lots filter keeps no conditions and IsIncludeSelected is false. The combined
		/// fixed filter is rebuilt on every call.
		/// </summary>
		public void SetLotsFilter(NorrorelTypedId selectedMaterialTypedId)
		{
			var linkedLotsFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>();

			var isIncludeSelected = false;
			// CurrentView holds the view's Name, as set in SetCurrentView, so this string
			// comparison decides whether material-based filtering applies.
			if (CurrentView == nameof(BestmixProductionOrderCompositionView.PerMaterial) && selectedMaterialTypedId != null)
			{
				if (selectedMaterialTypedId == NorrorelTypedId.None)
				{
					// None should actually never occur, but just in case.
					EnsureEmptyGrid(linkedLotsFilter);
				}
				else if (selectedMaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
				{
					// Both the domain type name and the id must match, so a lot linked to a
					// different type with the same numeric id is excluded.
					linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name, NorrorelFilterFieldParenthesisMode.None);
					linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.Id, NorrorelFilterOperator.Equal, selectedMaterialTypedId.Id, NorrorelFilterFieldParenthesisMode.None);

				}
				else if (IsSingleLevel && selectedMaterialTypedId.DomainTypeName == BestmixDomainType.ProductMaster.Name)
				{
					// The selection was converted to a ProductMaster id earlier, so this matches
					// lots linked to any Product whose LinkedProductMasterId equals that master
					// id.
					linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.Product.Name, NorrorelFilterFieldParenthesisMode.None);
					linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedProductMasterId, NorrorelFilterOperator.Equal, selectedMaterialTypedId.Id, NorrorelFilterFieldParenthesisMode.None);

				}
				else if (!IsSingleLevel && selectedMaterialTypedId.DomainTypeName == BestmixDomainType.Product.Name)
				{
					// In multi-level mode a selected product shows no linked lots. Instead the
					// grid is emptied and the lots control's IsIncludeSelected flag is raised.
					isIncludeSelected = true;
					EnsureEmptyGrid(linkedLotsFilter);

				}
				else
				{
					// Reached for combinations the branches above do not cover, such as a
					// ProductMaster selection in multi-level mode or a Product selection in
					// single-level mode.
					throw new NotImplementedException("BestmixDomainType " + selectedMaterialTypedId.DomainTypeName);
				}
			}

			CompositionLotsControl.IsIncludeSelected = isIncludeSelected;
			CompositionLotsControl.LotsFilter = linkedLotsFilter;

			// ANDs the lots control's MaterialsFilter with the LotsFilter just assigned, so both
			// restrictions apply to the lots grid's fixed filter.
			var compositionFilter = new NorrorelFilter<ProductionOrderLotCompositionRow>(NorrorelBooleanOperator.And, CompositionLotsControl.MaterialsFilter, CompositionLotsControl.LotsFilter);
			CompositionLotsControl.CompositionContext.FixedFilter = compositionFilter;
		}

		/// <summary>
		/// Adds conditions that match only lot rows linked to NorrorelTypedId.None. This leaves the
		/// grid empty without removing it.
		/// </summary>
		private static void EnsureEmptyGrid(NorrorelFilter<ProductionOrderLotCompositionRow> linkedLotsFilter)
		{
			linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.DomainTypeName, NorrorelFilterOperator.Equal, NorrorelTypedId.None.DomainTypeName, NorrorelFilterFieldParenthesisMode.None);
			linkedLotsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LinkedMaterialTypedId.Id, NorrorelFilterOperator.Equal, NorrorelTypedId.None.Id, NorrorelFilterFieldParenthesisMode.None);
		}

		#endregion // Grids

		#region ICanHaveMultipleViews
		private string _currentView;
		public string CurrentView
		{
			get => _currentView;
			set
			{
				if (string.Equals(_currentView, value, StringComparison.Ordinal))
				{
					return;
				}

				_currentView = value;
				OnPropertyChanged(() => CurrentView);
			}
		}
		/// <summary>
		/// Exposes the base class's Views dictionary through the explicit interface member.
		/// </summary>
		IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

		private void SetCurrentView(BestmixProductionOrderCompositionView compositionView)
		{
			// The PerMaterial test in SetLotsFilter compares this string against
			// nameof(BestmixProductionOrderCompositionView.PerMaterial).
			CurrentView = compositionView.Name;
			// Before initialization the lots control does not exist, so only the view name is
			// recorded. Afterwards the filter is rebuilt for the current selection.
			if (Initialized)
			{
				SetLotsFilter(SelectedMaterialTypedId);
			}
		}
		#endregion // ICanHaveMultipleViews
	}
}
