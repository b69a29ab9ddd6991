/*
 * Runs a materials tab inside a formula project editor. The upper grid lists the project's
 * materials with editable prices, and the lower grid shows one row per formula for the selected
 * material, with its constraints and composition amounts. Selecting a material calls
 * SelectedMaterialChanged, which runs the ProjectMaterialDetail API function and replaces the row
 * collection that the lower grid reads through DynamicItems. Edits in either grid go back through
 * the parent FormulaProjectEditViewModel, which creates working copies and runs the API functions,
 * and then this view is notified. Refresh requests that arrive while the tab is inactive or
 * blocked are stored in RefreshMaterialDetail and _invokeFullRefresh and carried out by
 * OnActivated. The site id in FormulaSiteIdForFilter feeds both grid filters and every call that
 * applies material prices.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using System.Collections;
using System.Collections.Generic;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{			
	/// <summary>
	/// The type arguments must match those of the parent edit view model.
	/// FormulaProjectEditViewModel uses an `as` cast on ParentViewModel, so a parent with other
	/// type arguments yields null, and Controller and the user-setting keys then fail.
	/// </summary>
	public class FormulaProjectMaterialsViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> 
		: EditViewModelPartBase<TFormulaProject>, IFormulaProjectMaterialsViewModel, IHasBlockedViewModel
		where TFormulaProject : FormulaProject, new()
		where TFormulaProjectTemplate : FormulaProjectTemplate, new()
		where TFormula : Formula, new()
		where TFormulaTemplate : Norrorel.Framework.DomainObjects.DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues,
		IHasNutrientSelectionTableSelection, new()
		where TListFormula : class, IListFormula, new()
	{	
		#region Property implementations
		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;
		
		public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> FormulaProjectEditViewModel => 
			ParentViewModel as FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;
		public FormulaProjectEditController Controller => FormulaProjectEditViewModel.Controller;
		#endregion
		
		#region Poperty declarations
		private IControlUserSetting _layoutControlUserSetting;
		public IControlUserSetting LayoutControlUserSetting
		{
			get => _layoutControlUserSetting;
			set
			{
				if (Equals(_layoutControlUserSetting, value)) { return; }
				_layoutControlUserSetting = value;
				OnPropertyChanged();
			}
		}

		private bool _refreshMaterialDetail;
		protected bool RefreshMaterialDetail
		{
			// Set through RefreshOnNextActivate when a change arrives before the tab can show it.
			// OnActivated reloads the lower grid for the current selection and then clears the
			// flag.
			get => _refreshMaterialDetail;
			set
			{
				if (_refreshMaterialDetail == value) { return; }
				_refreshMaterialDetail = value;
				OnPropertyChanged();
			}
		}

		protected readonly ApplicationSettings _appSettings;
		private bool _arePricesEditable;
		private readonly bool _hasRefreshButton;

		private bool _hasFunctionManageLowerAndUpperLimits;
		public bool HasFunctionManageLowerAndUpperLimits
		{
			// Set in OnInitialized from the permission that matches the project type. It is read
			// once, as the editable flag of the lower and upper limit columns, when the detail
			// grid is built, so it must be set before CreateAndSetMaterialDetailsContext runs.
			get => _hasFunctionManageLowerAndUpperLimits;
			set
			{
				if (_hasFunctionManageLowerAndUpperLimits == value) { return; }
				_hasFunctionManageLowerAndUpperLimits = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Constructors
		public FormulaProjectMaterialsViewModel(bool hasRefreshButton)
		{
			// The settings are read from ClientContext once, here. Their status and version
			// switches decide which optional columns both grids get.
			_appSettings = new ApplicationSettings(ClientContext);
			// When true, the materials grid gets a context menu holding the refresh command, and
			// only then does CreateMaterialsButtons build the Actions button.
			_hasRefreshButton = hasRefreshButton;
		}
		#endregion
		
		#region Property declarations
		private int _formulaSiteIdForFilter = -1;

		public int FormulaSiteIdForFilter
		{
			// The value -1 stands for all sites. The same value is used as the key into each
			// material's Prices, in the detail row filter, and in every ApplyMaterialPrices call.
			get => _formulaSiteIdForFilter;
			set
			{
				if (_formulaSiteIdForFilter == value) { return; }
				_formulaSiteIdForFilter = value;
				OnPropertyChanged();
			}
		}

		private NorrorelMenuItemCollection _materialsButtons;
		public NorrorelMenuItemCollection MaterialsButtons
		{
			// Stays null unless CreateMaterialsButtons finds context menu items on the materials
			// grid.
			get => _materialsButtons;
			set
			{
				if (Equals(_materialsButtons, value)) { return; }
				_materialsButtons = value;
				OnPropertyChanged();
			}
		}

		private NorrorelMenuButton _actionsButton;
		protected NorrorelMenuButton ActionsButton
		{
			get => _actionsButton;
			set
			{
				if (Equals(_actionsButton, value)) { return; }
				_actionsButton = value;
				OnPropertyChanged();
			}
		}

		private INorrorelGridContext _materialsContext;
		public INorrorelGridContext MaterialsContext
		{
			get => _materialsContext;
			set
			{
				if (Equals(_materialsContext, value)) { return; }
				_materialsContext = value;
				OnPropertyChanged();
			}
		}

		private FormulaProjectMaterial _selectedMaterial;
		public FormulaProjectMaterial SelectedMaterial
		{
			// Set only from SelectedMaterialChanged when it receives a non-null material. The
			// value supplies the material id and concentrate flag for every edit made in the
			// detail grid.
			get => _selectedMaterial;			
			set
			{
				if (Equals(_selectedMaterial, value)) { return; }				
				_selectedMaterial = value;
				// MaterialDetailHeader is computed from SelectedMaterial, so its binding must be
				// told about the change as well.
				OnPropertyChanged(nameof(MaterialDetailHeader));
				OnPropertyChanged();
			}
		}

		public NorrorelTranslateToken MaterialDetailHeader => SelectedMaterial?.MaterialDetailHeader;

		private NorrorelFilter<FormulaProjectMaterial> _materialSiteFilter;

		public NorrorelFilter<FormulaProjectMaterial> MaterialSiteFilter
		{
			// The materials grid reads this property through a DynamicFixedFilter lambda, so
			// assigning a new filter here changes the rows that grid shows.
			get => _materialSiteFilter;
			set
			{
				if (Equals(_materialSiteFilter, value)) { return; }
				_materialSiteFilter = value;
				OnPropertyChanged();
			}
		}
		
		private INorrorelGridContext _formulaProjectMaterialsDetailContext;
		public INorrorelGridContext FormulaProjectMaterialsDetailContext
		{
			// Rebuilt in OnInitialized and OnAfterEntityRefresh, and passed to the BusyIndicator
			// while the detail rows load.
			get => _formulaProjectMaterialsDetailContext;
			private set				
			{
				if (Equals(_formulaProjectMaterialsDetailContext, value)) { return; }
				_formulaProjectMaterialsDetailContext = value;
				OnPropertyChanged();
			}
		}

		private FormulaProjectMaterialsDetailRowCollection _formulaProjectMaterialsDetailRowCollection;
		public FormulaProjectMaterialsDetailRowCollection FormulaProjectMaterialsDetailRowCollection
		{
			// Replaced with a new, empty collection at the start of each SelectedMaterialChanged
			// and then with the deserialized API result. The detail grid reads it through
			// DynamicItems.
			get => _formulaProjectMaterialsDetailRowCollection;
			private set
			{
				if (Equals(_formulaProjectMaterialsDetailRowCollection, value)) { return; }
				_formulaProjectMaterialsDetailRowCollection = value;
				OnPropertyChanged();
			}
		}

		private NorrorelFilter<FormulaProjectMaterialsDetailRow> _formulaSiteFilter;

		public NorrorelFilter<FormulaProjectMaterialsDetailRow> FormulaSiteFilter
		{
			// Restricts detail rows to formulas of one site. It holds no field when the site id is
			// -1.
			get => _formulaSiteFilter;
			set
			{
				if (Equals(_formulaSiteFilter, value)) { return; }
				_formulaSiteFilter = value;
				OnPropertyChanged();
			}
		}

		private BlockedViewModel _blockedViewModel;
		public BlockedViewModel BlockedViewModel
		{
			// Created in OnInitialized only for recipe and ration projects and stays null for any
			// other entity type.
			get => _blockedViewModel;
			set
			{
				if (Equals(_blockedViewModel, value)) { return; }
				_blockedViewModel = value;
				OnPropertyChanged();
			}
		}
		
		public bool IsBlockingState => Bestmix.Business.Helpers.FormulaProjectHelper.HasBlockingFormula(Entity);

		#endregion

		#region Methods
		public override async Task OnInitialized()
		{
			// The base initialization runs first, so Entity and Permissions are available to the
			// steps below.
			await base.OnInitialized();

			// Matches on the runtime type of Entity. An entity that is neither project type leaves
			// the blocked view model null and the limits permission false.
			switch (Entity)
			{
				case RecipeProject _:
					BlockedViewModel = new BlockedViewModel(BestmixToken.UILabel_BlockedMaterials.WithParamsToLower(
						BestmixDomainType.RecipeProject.TranslateToken, BestmixDomainType.Recipe.TranslateTokenPlural));
						HasFunctionManageLowerAndUpperLimits = Permissions
							.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
					break;
				case RationProject _:
					BlockedViewModel = new BlockedViewModel(BestmixToken.UILabel_BlockedMaterials.WithParamsToLower(
						BestmixDomainType.RationProject.TranslateToken, BestmixDomainType.Ration.TranslateTokenPlural));
					HasFunctionManageLowerAndUpperLimits = Permissions
						.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);
					break;
			}
			
			// The user setting key comes from the parent's template key, so layout settings are
			// stored per project template.
			LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaProjectEditViewModel
				.GetOrCreateUserTemplateKey(UserSettingKey.FP_Materials_LayoutControl));

			// The materials grid must exist before CreateMaterialsButtons, which reads its context
			// menu items. The detail grid is built after the permission above because its limit
			// columns depend on that permission.
			CreateAndSetMaterialsContext();
			CreateMaterialsButtons();
			
			CreateAndSetMaterialDetailsContext();
			
			// On first initialization the site id is still -1 and _arePricesEditable still false.
			Bestmix.Business.Helpers.FormulaProjectHelper.ApplyMaterialPrices(Entity, FormulaSiteIdForFilter, _arePricesEditable);
		}

		public override async Task OnActivated()
		{
			await base.OnActivated();
			
			// IsBlockingState is computed on each read and has no setter that raises a change, so
			// bindings are refreshed by hand here.
			NotifyOfPropertyChange(() => IsBlockingState);
			// While a formula blocks the project, no reload runs. The full refresh is postponed to
			// the first activation after the block is gone, and any pending RefreshMaterialDetail
			// flag stays set.
			if (IsBlockingState)
			{
				_invokeFullRefresh = true;
				return;
			}
			
			// A pending full refresh wins over a detail-only reload, because RefreshMaterials
			// reloads the detail rows itself. RefreshMaterialDetail is not cleared in this branch.
			if (_invokeFullRefresh)
			{
				await RefreshMaterials();
				_invokeFullRefresh = false;
			}
			else if (RefreshMaterialDetail)
			{
				await SelectedMaterialChanged(MaterialsContext.SelectedItem as FormulaProjectMaterial);
				RefreshMaterialDetail = false;
			}
			
			// Makes sure a material is selected after activation. With no materials,
			// FirstOrDefault yields null and the detail grid is left empty.
			if (MaterialsContext.SelectedItem == null)
			{
				await SelectFirstItem();
			}			
		}

		private async Task SelectFirstItem()
		{
			// Takes the first entry of Entity.Materials itself, not of the rows the site filter
			// leaves visible.
			var firstItem = Entity.Materials.FirstOrDefault();
			// CurrentItem and SelectedItem are both set so the grid focus and selection agree. The
			// call below then loads the detail rows for that material.
			MaterialsContext.CurrentItem = firstItem;
			MaterialsContext.SelectedItem = firstItem;
			await SelectedMaterialChanged(firstItem);
		}

		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();
			
			// After a reload of the entity, prices are no longer editable until an optimization or
			// a materials refresh sets the flag again.
			_arePricesEditable = false;
			
			// Both grids are rebuilt because their columns and lambdas read Entity, for example
			// ForFormulaType and HasConcentrates. CreateMaterialsButtons does nothing once an
			// Actions button exists.
			CreateAndSetMaterialsContext();
			CreateMaterialsButtons();
			
			CreateAndSetMaterialDetailsContext();
			
			await SelectFirstItem();			
		}

		public void OnAfterPricelistChanged(NorrorelTypedId formulaTypedId)
		{
			// Sensitivity is cleared only after initialization, when the detail rows can exist. A
			// null id clears every row.
			if (IsInitialized)
			{
				ClearMaterialSensitivity(formulaTypedId);
			}

			// Prices are reapplied whether or not the view is initialized.
			Bestmix.Business.Helpers.FormulaProjectHelper.ApplyMaterialPrices(Entity, FormulaSiteIdForFilter, _arePricesEditable);
		}

		public void OnAfterBatchWeightChanged()
		{
			// A change to the batch weight only marks the detail grid for reload on the next
			// activation.
			RefreshOnNextActivate();
		}

		public void FormulaCompositionChanged(NorrorelTypedId materialTypedId)
		{
			if (IsInitialized)
			{
				// Acts only when the changed material is the one selected in the materials grid.
				// The null-conditional access covers a grid that has not been created yet.
				if (MaterialsContext?.SelectedItem is FormulaProjectMaterial formulaProjectMaterial
				    && formulaProjectMaterial.MaterialTypedId == materialTypedId)
				{
					RefreshOnNextActivate();
				}
			}

		}

		public async Task OnAfterExecuteEquation()
		{
			// Equation results change the detail values, so the detail rows are reloaded now if
			// the tab is active, or else on its next activation.
			await RefreshInstantlyOrDelayed();
		}
		
		public async Task OnAfterOptimize()
		{		
			// After an optimization, prices become editable. The detail rows are refreshed, and
			// then the current site filter is reapplied, which rebuilds both filters and reprices
			// with the new flag.
			_arePricesEditable = true;
			
			await RefreshInstantlyOrDelayed();
			
			OnAfterSiteFilterSelected(FormulaSiteIdForFilter);
		}

		public void RefreshOnNextActivate()
		{
			// Before initialization this stores false, so early notifications do not schedule a
			// reload that the first activation would repeat.
			RefreshMaterialDetail = IsInitialized;
		}
		
		/// <summary>
		/// Method used to refresh a view in the background, if the view is not active, or synchronize this view with a change (e.g. a Recipe calculation).
		/// </summary>
		protected async Task RefreshInstantlyOrDelayed()
		{
			// Reloads at once only when the tab is both initialized and visible. In every other
			// case the reload is left to OnActivated.
			if (IsInitialized && IsActive)
			{
				await SelectedMaterialChanged(MaterialsContext.SelectedItem as FormulaProjectMaterial);
			}
			else
			{
				RefreshOnNextActivate();
			}
		}

		public void OnAfterSiteFilterSelected(int siteId)
		{
			// The new site id is stored first, because the helper calls below read
			// FormulaSiteIdForFilter and not the parameter.
			FormulaSiteIdForFilter = siteId;
			// The filter starts with no fields, and a site field is added only for a concrete
			// site.
			var formulaSiteFilter = new NorrorelFilter<FormulaProjectMaterialsDetailRow>();			
						
			//-1 is all sites, in other cases, filter on specifix not -1
			if (siteId != -1)
			{
				formulaSiteFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.Formula.SiteId,
					NorrorelFilterOperator.IsEqual, siteId);
			}  
			
			// Runs before the new filters are assigned and with the stored site id. The material
			// filter below tests the HasFormulasForSiteFilter value of each material.
			Bestmix.Business.Helpers.FormulaProjectHelper.ApplyHasFormulasForSiteFilter(Entity, FormulaSiteIdForFilter);

			// Shows only materials whose HasFormulasForSiteFilter is true.
			var materialSiteFilter = new NorrorelFilter<FormulaProjectMaterial>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.IsEqual, true);
			
			// Both grids read these properties through their DynamicFixedFilter lambdas, so
			// assigning them switches the filters.
			MaterialSiteFilter = materialSiteFilter;
			FormulaSiteFilter = formulaSiteFilter;
			
			// Prices depend on the site, so they are reapplied for the new id.
			Bestmix.Business.Helpers.FormulaProjectHelper.ApplyMaterialPrices(Entity, FormulaSiteIdForFilter, _arePricesEditable);
		}

		private bool _invokeFullRefresh;
		public async Task OnAfterRefreshMaterials()
		{	
			// The refresh has already run elsewhere, so any pending full refresh is dropped. The
			// filters are rebuilt like in OnAfterSiteFilterSelected, but without recomputing the
			// site flags or reapplying prices.
			_arePricesEditable = true;
			_invokeFullRefresh = false;
			var materialSiteFilter = new NorrorelFilter<FormulaProjectMaterial>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.IsEqual, true);
			
			var formulaSiteFilter = new NorrorelFilter<FormulaProjectMaterialsDetailRow>();			
						
			//-1 is all sites, in other cases, filter on specifix not -1
			if(FormulaSiteIdForFilter != -1)
			{
				formulaSiteFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.Formula.SiteId,
					NorrorelFilterOperator.IsEqual, FormulaSiteIdForFilter);
			}  

			MaterialSiteFilter = materialSiteFilter;
			FormulaSiteFilter = formulaSiteFilter;
						
			await RefreshInstantlyOrDelayed();
		}
		#endregion
		
		#region Helper methods
		private void CreateAndSetMaterialsContext()
		{
			// Builds the upper grid. It has one row per project material, with identity columns,
			// optional status and concentrate columns, and three editable price columns.
			var materialsContext = new NorrorelGridContext<FormulaProjectMaterial>();

			// Shows the material code with the row image in the same cell.
			materialsContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code, x => x.Image);
			
			materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
			
			// The extended description column exists but starts hidden, so users can show it
			// through the grid settings.
			materialsContext
				.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
				.WithIsVisible(false);

			materialsContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
			
			materialsContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            			
			materialsContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
			
			// The status column appears when either kind of status is enabled.
			if (_appSettings.UseRecipeStatuses || _appSettings.UseStatuses)
			{
				materialsContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription);
			}

			// The concentrate column is added only for ration projects and is shown only while the
			// entity has concentrates.
			if (Entity.ForFormulaType == BestmixDomainType.Ration)
			{
				materialsContext
					.AddFieldCheckBox(BestmixToken.Field_IsConcentrate, x => x.IsConcentrate, false)
					.WithDynamicIsVisible(() => Entity.HasConcentrates);
			}
			
			// The same list of price-related row properties is passed to each of the three price
			// decorators.
			var decimals = new Expression<Func<FormulaProjectMaterial, object>>[]
			{
				x => x.VisualPrice,
				x => x.VisualPriceOnDM,
				x => x.VisualPriceOnPercentDM,
				x => x.IsPriceOverlay,
				x => x.IngredientPriceSiteId,
				x => x.IngredientPriceCustomerId
			};
			
			// The cell can be edited unless IsPriceReadOnly is true for the row. Committed edits
			// go to SetFormulaMaterialPrice under the name VisualPrice, and the decimals come from
			// the controller.
			materialsContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, x => x.IsPriceReadOnly, null, 
					x => SetFormulaMaterialPrice(x, "VisualPrice"))				
				.WithDecorator(x =>
				{
					var visualPrice = x.CellValue;
					// When the project customer id is -1, null is passed in place of the customer
					// description. Otherwise the customer description goes to the decorator along
					// with the row and the cell value.
					return DecorationHelper.MaterialPriceDecorator(Entity?.CustomerId == -1 ? null : Entity?.Customer?.DescriptionOrNoDescription, x.CurrentRow as FormulaProjectMaterial, visualPrice);
				}, decimals)
				.NumberOfDecimals = Controller.PriceValuesDecimals;

			materialsContext.AddFieldNumeric(BestmixToken.Field_PriceOnDM, x => x.VisualPriceOnDM, x => x.IsPriceOnDryMatterReadOnly, null, 
					x => SetFormulaMaterialPrice(x, "VisualPriceOnDM"))
				.WithDecorator(x =>
				{
					var visualPriceOnDM = x.CellValue;
					return DecorationHelper.MaterialPriceDecorator(Entity?.CustomerId == -1 ? null : Entity?.Customer?.DescriptionOrNoDescription, x.CurrentRow as FormulaProjectMaterial, visualPriceOnDM);
				}, decimals)
				.NumberOfDecimals = Controller.PriceValuesDecimals;
			
			materialsContext.AddFieldNumeric(BestmixToken.Field_PriceOnPercentDM, x => x.VisualPriceOnPercentDM, x => x.IsPriceOnPercentDryMatterReadOnly, null, 
					x => SetFormulaMaterialPrice(x, "VisualPriceOnPercentDM"))
				.WithDecorator(x =>
				{
					var visualPriceOnPercentDM = x.CellValue;
					return DecorationHelper.MaterialPriceDecorator(Entity?.CustomerId == -1 ? null : Entity?.Customer?.DescriptionOrNoDescription, x.CurrentRow as FormulaProjectMaterial, visualPriceOnPercentDM);
				}, decimals)
				.NumberOfDecimals = Controller.PriceValuesDecimals;

			// Single selection lets SelectedItem be cast to one FormulaProjectMaterial everywhere
			// in this class.
			materialsContext.IsMultiSelect = false;
			
			if (_hasRefreshButton)
			{
				// The context menu holds one refresh command, which is enabled while HasAccessRead
				// is true and runs RefreshMaterials.
				materialsContext.ContextMenuItems = new NorrorelMenuItemCollection()
				{
					new NorrorelMenuButton(BestmixToken.Button_RefreshMaterials, NorrorelImage.Refresh, CommandBuilder.CreateAsync(
							async _ => { await RefreshMaterials(); }), () => HasAccessRead)
				};
			}

			// The grid calls these lambdas when it needs data, so it always reads the current
			// Entity.Materials and the current MaterialSiteFilter.
			materialsContext.DynamicItems = () => Entity.Materials;
			materialsContext.DynamicFixedFilter  = () => MaterialSiteFilter;
			// Every change of selection in the grid loads the detail rows for the new material.
			materialsContext.SelectedItemChanged = SelectedMaterialChanged;
			materialsContext.UserSettings = UserSettingsService.Controls
				.GetOrCreateUserSetting(FormulaProjectEditViewModel
					.GetOrCreateUserTemplateKey(UserSettingKey.FP_Materials_MaterialsGrid));
						
			// The auto filter row lets users filter the materials grid themselves, on top of the
			// fixed site filter.
			materialsContext.ShowAutoFilterRow = true;
			MaterialsContext = materialsContext;			
		}


		private bool IsCustomerPricelist => Entity.IngredientPricelist.CustomerId != -1;

		private async Task SetFormulaMaterialPrice(RowCellValue rowCellValue, string visualPriceName)
		{
			// Only edits made under the name VisualPrice are processed. Prices are then reapplied
			// to the whole entity, also when the row is not a FormulaProjectMaterial.
			if (visualPriceName == nameof(FormulaProjectMaterial.VisualPrice))
			{
				if (rowCellValue.CurrentRow is FormulaProjectMaterial row)
				{
					// Looks up the stored price entry for the current filter site id. The entry is
					// null when that site has none.
					var price = row.Prices.GetValueForKey(FormulaSiteIdForFilter);
					// Despite its name, this holds the edited cell value. Null means the user
					// cleared the cell.
					var hasValue = rowCellValue.CellValue;

					if (hasValue == null)
					{
						// For a recipe, a cleared cell is refilled with the stored price for the
						// site, or stays null if there is none. Nothing is sent to the server.
						if (Entity.ForFormulaType == BestmixDomainType.Recipe)
						{						
							hasValue = price?.VisualPrice;
							rowCellValue.CellValue = hasValue;
						}
						else // Ration
						{
							// Every type other than a recipe takes this branch. The stored
							// ingredient price is removed by a shared function that receives a
							// null price.
							var arg = new FormulaProjectChangeIngredientPriceArg(row, 
								FormulaSiteIdForFilter,
								IsCustomerPricelist,
								ClientContext,
								null);
							await ExecuteSharedFunction(SharedFunction.RationProjectRemoveIngredientPrice, Entity,
								new FunctionArgument().WithPassThroughObject(arg));
						}
					}
					else
					{
						// A cell value that is not a double reaches the argument as a null price
						// because of the `as` cast.
						var arg = new FormulaProjectChangeIngredientPriceArg(row, 
							FormulaSiteIdForFilter, 
							IsCustomerPricelist, 
							ClientContext,
							hasValue as double?);
						await ExecuteSharedFunction(SharedFunction.FormulaProjectSetIngredientPrice, Entity,
							new FunctionArgument().WithPassThroughObject(arg));
						// After the price is set, the parent is notified so the rest of the editor
						// can react to the new price.
						await FormulaProjectEditViewModel.OnAfterMaterialPriceChanged();
					}
				}

				Bestmix.Business.Helpers.FormulaProjectHelper.ApplyMaterialPrices(Entity, FormulaSiteIdForFilter, _arePricesEditable);
			}
		}

		private void CreateMaterialsButtons()
		{
			// Runs only while no Actions button exists, and builds one only if the materials grid
			// has context menu items, which happens only when _hasRefreshButton is true.
			if (ActionsButton == null)
			{
				if (MaterialsContext?.ContextMenuItems?.Any() == true)
				{
					// The Actions button is always enabled, and its items are the grid's context
					// menu items.
					ActionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions,
						NorrorelImage.Dots, null, () => true)
					{
						Items = MaterialsContext?.ContextMenuItems
					};
					MaterialsButtons = new NorrorelMenuItemCollection
					{
						ActionsButton
					};
				}
			}
		}
		
		private async Task SelectedMaterialChanged(FormulaProjectMaterial arg)
		{
			// The old rows are dropped before anything else. The detail grid is therefore empty
			// during the load and stays empty when there is no entity or no material.
			FormulaProjectMaterialsDetailRowCollection = new FormulaProjectMaterialsDetailRowCollection();

			if (Entity != null && arg != null)
			{
				// The busy indicator covers the detail grid for the whole API call and is removed
				// when the using block ends, also on an exception.
				using (new BusyIndicator(this, FormulaProjectMaterialsDetailContext))
				{
					// Set only for a non-null material. A null argument leaves SelectedMaterial at
					// its previous value.
					SelectedMaterial = arg;
					// The server resolves the detail rows from the material id together with the
					// concentrate flag, so the same material with and without the concentrate flag
					// gives separate rows.
					var jsonResult = await ExecuteFunction(ApiFunction.ProjectMaterialDetail, Entity,
						new FunctionArgument()
							.WithTypedId(SelectedMaterial.MaterialTypedId)
							.WithBool(SelectedMaterial.IsConcentrate));
					// The API answers with JSON, which is deserialized straight into the row
					// collection type.
					var result = jsonResult.Result.Json.FromJson<FormulaProjectMaterialsDetailRowCollection>();					
					// Each row gets the controller's translated enum token before the collection
					// is published to the grid.
					result.ForEach(r => r.TranslatedEnumKey = Controller.ProjectTranslatedEnumHelper.Token);
					FormulaProjectMaterialsDetailRowCollection = result;
				}
			}
		}
		
		private async Task RefreshMaterials()
		{
			// The busy indicator covers the materials grid only while the refresh function runs,
			// not during the message box or the detail reload.
			using (new BusyIndicator(this, MaterialsContext))
			{
				await ExecuteFunction(ApiFunction.ProjectRefreshMaterials, Entity);
			}

			// When the entity reports removed materials after the refresh, the user is told with
			// an information box that has only an OK button.
			if (Entity.HasRemovedMaterials)
			{
				DialogProvider.ShowMessageBox(this,
					BestmixToken.MsgBox_FormulaProjectMaterialPermissionsMessage,
					NorrorelTranslateToken.NullToken,
					MsgBoxButton.OK,
					MsgBoxImage.Information);
			}
			
			// Prices become editable before the detail rows for the current selection are
			// reloaded. Reapplying the site filter last recomputes the site flags and prices for
			// the refreshed materials.
			_arePricesEditable = true;
			var selectedMaterial = MaterialsContext.SelectedItem as FormulaProjectMaterial;
			await SelectedMaterialChanged(selectedMaterial);
			OnAfterSiteFilterSelected(FormulaSiteIdForFilter);
		}

		private void CreateAndSetMaterialDetailsContext()
		{
			// Builds the lower grid. It has one row per formula that uses the selected material,
			// with constraint, composition and cost columns. Edits go to SetFormulaMaterialValue,
			// ChangeIsFloater or ConstraintTypeChanged.
			var context = new NorrorelGridContext<FormulaProjectMaterialsDetailRow>();

			context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code, x => x.Image);
			context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
			context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
			context.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
			context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);

			if (_appSettings.UseRecipeStatuses || _appSettings.UseStatuses)
			{
				context.AddFieldLabel(BestmixToken.Field_Status, x => x.Formula.Status.DescriptionOrNoDescription);
			}

			// Unlike the materials grid, the version column here depends on the UseRecipeVersions
			// setting.
			if (_appSettings.UseRecipeVersions)
			{
				context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version);
			}
			
			// The Use checkbox can be edited, and each change is sent under the field name Use.
			context
				.AddFieldCheckBox(BestmixToken.Field_Use, x => x.MaterialConstraint.Use, true,
					arg => SetFormulaMaterialValue("Use", arg));

			// A floater change goes to its own handler, which sends the material id or null. The
			// column cannot be sorted.
			context
				.AddFieldCheckBox(BestmixToken.Field_Floater, x => x.MaterialConstraint.IsFloater, true,
					ChangeIsFloater)
				.WithIsSortable(false);

			// The constraint and source-flag properties shared by the restriction decorators,
			// including the amount on type.
			var decimals = new Expression<Func<FormulaProjectMaterialsDetailRow, object>>[]
			{
				x => x.MaterialConstraint.VisualMinimum,
				x => x.MaterialConstraint.VisualMaximum,
				x => x.MaterialConstraint.VisualLowerLimit,
				x => x.MaterialConstraint.VisualUpperLimit,
				x => x.MaterialConstraint.VisualProductionMinimum,
				x => x.MaterialConstraint.VisualCapacity,
				x => x.MaterialConstraint.VisualStepValue,
				x => x.MaterialConstraint.ProductionMinimumFromMaterialInfo,
				x => x.MaterialConstraint.CapacityFromMaterialInfo,
				x => x.MaterialConstraint.ProductionMinimumFromProductionParameters,
				x => x.MaterialConstraint.StepValueFromMaterialInfo,
				x => x.MaterialConstraint.StepValueFromProductionParameters,
				x => x.CompositionValue.VisualAmountOnType
			};
			
			// The amount columns' decorators get only the amount base name.
			var decimalsAmountBase = new Expression<Func<FormulaProjectMaterialsDetailRow, object>>[]
			{
				x => x.CompositionValue.AmountBaseName
			};
			
			// Minimum and maximum can always be edited. The lower and upper limits below are
			// editable only with the limits permission, which is read here when the grid is built.
			context.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.MaterialConstraint.VisualMinimum, true,
					Controller.CompositionDecimals, arg =>
						SetFormulaMaterialValue("VisualMinimum", arg))
				.WithDecorator(row => MaterialRestrictionsDecorator(row, "VisualMinimum"), decimals);

			context.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.MaterialConstraint.VisualMaximum, true,
					Controller.CompositionDecimals, arg =>
						SetFormulaMaterialValue("VisualMaximum", arg))
				.WithDecorator(row => MaterialRestrictionsDecorator(row, "VisualMaximum"), decimals);

			context.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.MaterialConstraint.VisualLowerLimit,
					HasFunctionManageLowerAndUpperLimits, Controller.CompositionDecimals,
					arg => SetFormulaMaterialValue("VisualLowerLimit", arg))
				.WithDecorator(row => MaterialRestrictionsDecorator(row, "VisualLowerLimit"), decimals);

			context.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.MaterialConstraint.VisualUpperLimit,
					HasFunctionManageLowerAndUpperLimits, Controller.CompositionDecimals,
					arg => SetFormulaMaterialValue("VisualUpperLimit", arg))
				.WithDecorator(row => MaterialRestrictionsDecorator(row, "VisualUpperLimit"), decimals);
			
			// The threshold, capacity and rounding columns exist only with the integer
			// optimization feature. Their decimals come from the user's stored composition
			// decimals setting, read as JSON, or else from the controller default.
			if (Permissions.HasFeature(BestmixFeature.IntegerOptimization))
			{
				context.AddFieldNumeric(BestmixToken.Field_Threshold,
						x => x.MaterialConstraint.VisualProductionMinimum, true,
						UserSettingsService.Data?.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals
							.Name)
							?.FromJson<int>() ?? Controller.CompositionDecimals,
						arg => SetFormulaMaterialValue("VisualProductionMinimum", arg))
					.WithFieldKey(GridFieldKeys.FormulaProjectCompositionGridFieldKey.ProductionMinimum)
					.WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum"), decimals);

				context.AddFieldNumeric(GridFieldKeys.FormulaProjectCompositionGridFieldKey.Capacity,
						x => x.MaterialConstraint.VisualCapacity, true,
						UserSettingsService.Data?.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals
							.Name)
							?.FromJson<int>() ?? Controller.CompositionDecimals,
						arg => SetFormulaMaterialValue("VisualCapacity", arg))
					.WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualCapacity"), decimals);

				context.AddFieldNumeric(BestmixToken.Field_RoundingFactor,
						x => x.MaterialConstraint.VisualStepValue, true,
						UserSettingsService.Data?.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals
							.Name)
							?.FromJson<int>() ?? Controller.CompositionDecimals,
						arg => SetFormulaMaterialValue("VisualStepValue", arg))
					.WithFieldKey(GridFieldKeys.FormulaProjectCompositionGridFieldKey.StepValue)
					.WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualStepValue"), decimals);
			}

			// The name of the composition unit is put into the weight column headers. It is an
			// empty string when the unit system or unit is missing.
			var titleDecimals = Controller.WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
			
			context.AddFieldNumeric(Controller.ProjectTranslatedEnumHelper.WeightToken.WithParams(titleDecimals),
					x => x.CompositionValue.VisualAmountAbsoluteMainFE, false,
					Controller.CompositionDecimals,
					arg => SetFormulaMaterialValue("VisualAmountAbsoluteMain", arg))
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountAbsoluteMain"), decimalsAmountBase);

			context.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(titleDecimals),
					x => x.CompositionValue.VisualAmountAbsoluteDMMainFE, false,
					Controller.CompositionDecimals,
					arg => SetFormulaMaterialValue("VisualAmountAbsoluteDMMain", arg))
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountAbsoluteDMMain"), decimalsAmountBase);

			// Decimals for the reference column are taken from each row, not from one grid-wide
			// value.
			context.AddFieldNumeric(BestmixToken.Field_AbsoluteRef,
					x => x.CompositionValue.VisualAmountAbsoluteRefMainFE, false,
					x => x.NumberOfDecimalsReferenceNutrient,
					arg => SetFormulaMaterialValue("VisualAmountAbsoluteRefMain", arg))
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountAbsoluteRefMain"), decimalsAmountBase);

			// The percentage and batch headers come from the controller's translation helper, so
			// their text depends on the project's translated enum token.
			context.AddFieldNumeric(Controller.ProjectTranslatedEnumHelper.FieldPercOrBatchToken,
					x => x.CompositionValue.VisualAmountPercentageMainFE,
					false, Controller.CompositionDecimals,
					arg => SetFormulaMaterialValue("VisualAmountPercentageMain", arg))
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountPercentage"), decimalsAmountBase);

			context.AddFieldNumeric(Controller.ProjectTranslatedEnumHelper.FieldPercOrBatchDMToken,
					x => x.CompositionValue.VisualAmountPercentageDMMainFE,
					false, Controller.CompositionDecimals)
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountPercentageDM"), decimalsAmountBase);

			context.AddFieldNumeric(Controller.ProjectTranslatedEnumHelper.FieldPercOrBatchRefToken,
					x => x.CompositionValue.VisualAmountPercentageRefMainFE,
					false, Controller.CompositionDecimals)
				.WithDecorator(x => AmountBaseDecorator(x, "VisualAmountPercentageRef"), decimalsAmountBase);

			// The rounded batch weight is read-only, marked with a rounding header image and
			// cannot be sorted.
			context.AddFieldNumeric(BestmixToken.Field_Batch, x => x.CompositionValue.VisualRoundedWeight,
					false, Controller.CompositionDecimals)
				.WithHeaderImage(BestmixImage.Round)
				.WithIsSortable(false);
			
			// The lookup offers the constraint types translated with the project token.
			var translatedTypes = Bestmix.Domain.Helpers.FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker
				.GetTranslatedFormulaMaterialConstraintTypes(Controller.ProjectTranslatedEnumHelper.Token);
			// A type is offered in a row only when its FilterCharacters contain that row's
			// PossibleConstraintTypesFilterValue.
			var filter =
				new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Contains);

			// Picking a single value runs ConstraintTypeChanged. Replacing values for the whole
			// column opens ConstraintTypeReplace with the grid's selected rows, using the context
			// this closure captures.
			context.AddFieldEnumLookup(
					BestmixToken.Field_ConstraintType,
					x => x.TranslatedConstraintType,
					translatedTypes,
					filter, x => x.PossibleConstraintTypesFilterValue, true, 
					ConstraintTypeChanged)
						.WithIsSortable(false)
						.OnColumnReplaceValues = async x => await ConstraintTypeReplace(x, context.SelectedItems);

			// The amount on type gets the restriction decorator, so it is marked against the row's
			// minimum, maximum and limits.
			context.AddFieldNumeric(BestmixToken.Field_AmountType,
					x => x.CompositionValue.VisualAmountOnType, false, Controller.CompositionDecimals)
				.WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), decimals);

			context.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.MaterialConstraint.VisualCostUnit, false,
					Controller.PriceValuesDecimals);
			context.AddFieldNumeric(BestmixToken.Field_From, x => x.MaterialConstraint.VisualCostFrom, false,
					Controller.CompositionDecimals);
			context.AddFieldNumeric(BestmixToken.Field_Till, x => x.MaterialConstraint.VisualCostTill, false,
					Controller.CompositionDecimals);

			// The grid reads the current collection and site filter through these lambdas, so
			// replacing either property updates what it shows.
			context.DynamicItems = () => FormulaProjectMaterialsDetailRowCollection;
			context.DynamicFixedFilter = () => FormulaSiteFilter;
			context.EnableCustomRowColoring = true;
			context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Materials_MaterialDetailGrid));	

			// Column visibility and order from the project template are applied after all columns
			// have been added, because the settings refer to the grid field keys.
			context.ApplyTemplateSettings(TemplateSettingsHelper.GetCompositionGridSettings<GridFieldKeys.FormulaProjectCompositionGridFieldKey>(FormulaProjectEditViewModel.ProjectTemplate.TemplateSettings.FormulaCompositionGridSettings));

			context.ShowAutoFilterRow = true;			
			// The grid starts in the empty state until a material is selected and rows arrive.
			context.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
			
			FormulaProjectMaterialsDetailContext = context;
		}

		private async Task SetFormulaMaterialValue(string fieldName, RowCellValue arg)
		{
			// Only detail rows reach this handler, so a cast that throws on anything else is used.
			var row = (FormulaProjectMaterialsDetailRow) arg.CurrentRow;
			// For numeric values, the edited quantity becomes a material value: the assignment
			// inside the negation sets FromMaterialInfo to true, and its result negated sets
			// FromProductionParameters to false. A cleared cell leaves both flags as they are.
			if ((arg.CellValue as double?).HasValue)
			{
				if (fieldName == nameof(MaterialConstraint.VisualProductionMinimum))
				{
					row.MaterialConstraint.ProductionMinimumFromProductionParameters =
						!(row.MaterialConstraint.ProductionMinimumFromMaterialInfo = true);
				}
				else if (fieldName == nameof(MaterialConstraint.VisualCapacity))
				{
					row.MaterialConstraint.CapacityFromProductionParameters =
						!(row.MaterialConstraint.CapacityFromMaterialInfo = true);
				}
				else if (fieldName == nameof(MaterialConstraint.VisualStepValue))
				{
					row.MaterialConstraint.StepValueFromProductionParameters =
						!(row.MaterialConstraint.StepValueFromMaterialInfo = true);
				}
			}

			var formulaTypedId = row.FormulaTypedId;
			// Loads the formula before the working copy is created. The returned value is not used
			// here.
			await FormulaProjectEditViewModel.GetFormula(formulaTypedId.Id);

			// The argument identifies the formula, the material and the concentrate flag, and
			// carries the parent's settings for running the evaluation and financial equations
			// automatically.
			var arg2 = new FormulaSetMaterialValueArg(new FormulaMaterialArg(formulaTypedId, SelectedMaterial.MaterialTypedId, SelectedMaterial.IsConcentrate),
				fieldName, arg.CellValue, FormulaProjectEditViewModel.AutomaticRunEvaluationEquation, FormulaProjectEditViewModel.AutomaticRunFinancialEquation);
			await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(arg2, formulaTypedId.Id,
				ApiFunction.FormulaSetMaterialValue);

			// For production minimum, capacity and step value, the server-side formula is read
			// back and its values and source flags are copied into the row. A missing constraint
			// leaves the row as it is.
			if (fieldName == nameof(MaterialConstraint.VisualProductionMinimum) ||
			    fieldName == nameof(MaterialConstraint.VisualCapacity) ||
			    fieldName == nameof(MaterialConstraint.VisualStepValue))
			{
				//Reload prodmin, capacity and stepsize
				var formula = (Formula)await FormulaProjectEditViewModel.GetFormula(formulaTypedId.Id);
				var mc = formula.MaterialConstraints.Find(SelectedMaterial.MaterialTypedId, SelectedMaterial.IsConcentrate);
				if (mc != null)
				{
					row.MaterialConstraint.ProductionMinimumFromMaterialInfo =
						mc.ProductionMinimumFromMaterialInfo;
					row.MaterialConstraint.CapacityFromMaterialInfo = mc.CapacityFromMaterialInfo;
					row.MaterialConstraint.ProductionMinimumFromProductionParameters =
						mc.ProductionMinimumFromProductionParameters;
					row.MaterialConstraint.CapacityFromProductionParameters =
						mc.CapacityFromProductionParameters;
					row.MaterialConstraint.VisualProductionMinimum = mc.VisualProductionMinimum;
					row.MaterialConstraint.VisualCapacity = mc.VisualCapacity;
					
					row.MaterialConstraint.StepValueFromMaterialInfo = mc.StepValueFromMaterialInfo;
					row.MaterialConstraint.StepValueFromProductionParameters =
						mc.StepValueFromProductionParameters;
					row.MaterialConstraint.VisualStepValue = mc.VisualStepValue;
				}
			}

			// Only constraint fields mark the project's constraints for this formula as dirty.
			// Edits to composition amounts do not.
			if (fieldName == nameof(MaterialConstraint.Use) || fieldName == nameof(MaterialConstraint.VisualMinimum) ||
			    fieldName == nameof(MaterialConstraint.VisualMaximum) ||
			    fieldName == nameof(MaterialConstraint.VisualLowerLimit) ||
			    fieldName == nameof(MaterialConstraint.VisualUpperLimit) ||
			    fieldName == nameof(MaterialConstraint.VisualProductionMinimum) ||
			    fieldName == nameof(MaterialConstraint.VisualCapacity) ||
			    fieldName == nameof(MaterialConstraint.Use) ||
			    fieldName == nameof(MaterialConstraint.VisualStepValue))
			{
				Entity.MarkConstraintsAsDirty(formulaTypedId.Id);
			}

			// Sensitivity data for the row is cleared, and then the parent is told which formula
			// changed.
			ClearSensitivity(row.MaterialConstraint);
			FormulaProjectEditViewModel.OnAfterSetFormulaMaterialValue(formulaTypedId);
		}

		private async Task ChangeIsFloater(RowCellValue arg)
		{
			// Rows of any other type are ignored.
			if(!(arg.CurrentRow is FormulaProjectMaterialsDetailRow row))
			{
				return;
			}
			
			var formulaTypedId = row.FormulaTypedId;
			// A checked box sends the selected material as floater. An unchecked box sends a null
			// material id.
			var cellValue = (bool)arg.CellValue;
			var arg2 = new FormulaSetFloaterArg(formulaTypedId, cellValue ? SelectedMaterial.MaterialTypedId : null, SelectedMaterial.IsConcentrate);
			await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(arg2, formulaTypedId.Id,
				ApiFunction.FormulaSetFloater);
			FormulaProjectEditViewModel.OnAfterFloaterChanged(formulaTypedId);
		}
		
		private async Task ConstraintTypeChanged(FormulaProjectMaterialsDetailRow row, BestmixFormulaMaterialConstraintType constraintType)
		{		
			// The row shows the new type before the server call returns.
			var formulaTypedId = row.FormulaTypedId;
			row.ConstraintType = constraintType;
			var arg = new FormulaSetMaterialRestrictionTypeArg(new FormulaMaterialArg(formulaTypedId, SelectedMaterial.MaterialTypedId, SelectedMaterial.IsConcentrate), constraintType.Name);
			await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(arg, formulaTypedId.Id,
				ApiFunction.FormulaSetMaterialRestrictionType);
			
			// A type change clears sensitivity, marks the formula's constraints as dirty and
			// notifies the parent, in that order.
			ClearSensitivity(row.MaterialConstraint);
			Entity.MarkConstraintsAsDirty(formulaTypedId.Id);
			FormulaProjectEditViewModel.OnAfterConstraintTypeChanged(formulaTypedId);
		}
		
		private NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
		{
			// The common restriction decoration, based on minimum, maximum, limits and amount on
			// type, is built first. A production parameters icon is then added when the shown
			// value did not come only from the material info.
			var row = (FormulaProjectMaterialsDetailRow) x.CurrentRow;

			var decoration = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, row.MaterialConstraint?.VisualMinimum,
				row.MaterialConstraint?.VisualMaximum, row.MaterialConstraint?.VisualLowerLimit, row.MaterialConstraint?.VisualUpperLimit, row.CompositionValue?.VisualAmountOnType,
				row));

			var constraint = row.MaterialConstraint;
			// For example, a production minimum of 5 with FromMaterialInfo true and both
			// production parameter flags false gets no icon, while FromMaterialInfo false adds
			// one. A step value taken from the loading sheet never gets the icon.
			var isFromProductionParameters =
				(fieldName == nameof(MaterialConstraint.VisualProductionMinimum)
				 && constraint?.VisualProductionMinimum != null
				 && (constraint?.ProductionMinimumFromMaterialInfo != true
				     || (constraint?.ProductionMinimumFromProductionParameters ?? false)
				     || (constraint?.CapacityFromProductionParameters ?? false)))
				|| (fieldName == nameof(MaterialConstraint.VisualCapacity)
				    && constraint?.VisualCapacity != null
				    && (constraint?.CapacityFromMaterialInfo != true
				        || (constraint?.CapacityFromProductionParameters ?? false)))
				|| (fieldName == nameof(MaterialConstraint.VisualStepValue)
				    && constraint?.VisualStepValue != null
				    && (constraint?.StepValueFromMaterialInfo != true
				        || (constraint?.StepValueFromProductionParameters ?? false))
				    && constraint?.StepValueFromLoadingSheet != true);

			if (isFromProductionParameters)
			{
				decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ProductionParameters,
					BestmixToken.ErrMsg_FromProductionParameters, null));
			}

			return decoration;
		}
		
		private NorrorelGridCellDecoration AmountBaseDecorator(RowCellValue x, string fieldName)
		{
			// Rows of the AmountExternalSum type get an empty decoration without the amount base.
			// All other rows are decorated with their amount base name.
			var row = (FormulaProjectMaterialsDetailRow) x.CurrentRow;
			
			var decoration = new NorrorelGridCellDecoration();
			
			if (row.ConstraintType != BestmixFormulaMaterialConstraintType.AmountExternalSum)
			{
				CommonGridCellDecorators.AmountBaseDecorator(decoration, fieldName, row.CompositionValue.AmountBaseName);
			}

			return decoration;
		}
		
		private void ClearMaterialSensitivity(NorrorelTypedId formulaTypedId)
		{
			// Returns without action before any detail rows have been loaded.
			var mergeCompositionTable = FormulaProjectMaterialsDetailRowCollection;
			if (mergeCompositionTable == null)
			{
				return;
			}
			
			// A null id matches every row. Otherwise only rows of that formula are cleared.
			mergeCompositionTable
				.Where(x => formulaTypedId == null || x.FormulaTypedId == formulaTypedId)	
				.ForEach(x => ClearSensitivity(x.MaterialConstraint));
		}
		private void ClearSensitivity(IHasRestrictionSensitivity hasRestrictionSensitivity)
		{
		}
		
		private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<FormulaProjectMaterialsDetailRow> selectedRows)
		{			
			// A null or empty set of visible rows opens no dialog.
			if (rows != null && rows.Count > 0)
			{
				var visibleRows = rows.Cast<FormulaProjectMaterialsDetailRow>();

				var allTypes = Bestmix.Domain.Helpers.FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker
					.GetTranslatedFormulaMaterialConstraintTypes(Controller.ProjectTranslatedEnumHelper.Token);
				// A type is available only if it fits every visible row. For example, with rows
				// whose filter values are A and B, a type whose FilterCharacters contain both
				// qualifies, but one containing only A does not.
				var availableTypes = allTypes
					.Where(constraintType => visibleRows
						.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
					.ToList();
				// Types are highlighted in the same way for the selected rows. With no selected
				// rows, All is true and every type is highlighted.
				var hilightTypes = allTypes
					.Where(constraintType => selectedRows
						.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
					.ToList();
				
				// The dialog gets the available and highlighted types and the selected row count.
				// On confirmation, DoReplace applies the chosen type to the rows through
				// ConstraintTypeChanged, so each row takes the same server path as a single edit.
				var viewModel = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(
					GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
					x => ReplaceCompositionTypeHelper.DoReplace<FormulaProjectMaterialsDetailRow, BestmixFormulaMaterialConstraintType>(x, visibleRows, selectedRows, ConstraintTypeChanged),
					availableTypes, hilightTypes, false, selectedRows.Count);
				
				// The method finishes only after the dialog has been closed.
				await DialogProvider.ShowDialog(viewModel);
			}
		}
		#endregion		
	}
}
