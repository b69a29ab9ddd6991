/*
 * Provides the shared base for screens that edit per-site overlay prices of a material price list,
 * with separate ingredient, recipe and product tabs. On initialization it builds a filter control
 * for each visible tab. All of those controls share one FilterContext, which asks the subclass for
 * the selected sites through GetSelectedSitesIds. Each tab's grid filter is the AND of a folder
 * filter and a query filter. Setting either part raises change notification for the combined
 * filter. Changing the display currency rewrites the currency and conversion factor on every row
 * and overlay value. Saving passes all three row lists with the price list id to the overlay
 * helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

public abstract class ManageSiteOverlayMaterialPricesViewModelBase : ManageOverlayMaterialPricesViewModelBase
{
	/// <summary>
	/// Built in the constructor from the base's SharedBusinessServices. It performs both saving and
	/// conversion-factor calculation, so those two paths share one helper instance.
	/// </summary>
	protected MaterialPriceListSiteOverlayPricesHelper _overlayPricesHelper;
	protected bool _hasRequiredMultiblendOption;

	protected ManageSiteOverlayMaterialPricesViewModelBase(MaterialPriceList entity, AllProductsCache allProductsCache) : base(entity, allProductsCache)
	{
		_overlayPricesHelper = new MaterialPriceListSiteOverlayPricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
	}

	/// <summary>
	/// The method group itself, not its result, is stored in the FilterContext below, so filter
	/// controls read the site selection whenever they call it rather than once at initialization.
	/// </summary>
	protected abstract List<int> GetSelectedSitesIds();

	public override bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_PerSite_ResetOverlays, false);

	public override async Task OnInitialized()
	{
		// Base initialization completes before any filter control is created here.
		await base.OnInitialized();

		// A single context instance is shared by every tab's filter control, tying each one to
		// this price list's id and to the site-overlay domain type.
		FilterContext filterContext = new()
		{
			ParentEntityId = Entity.Id,
			ForDomainTypeName = BestmixDomainType.MaterialPriceListSiteOverlay.Name,
			GetSelectedSitesIds = GetSelectedSitesIds
		};

		// Filter controls are created only for visible tabs, and the others are not assigned here.
		// This is why each query-result handler below returns early when its control is null.
		if (IsIngredientPricesTabVisible)
		{
			IngredientFilterControlViewModel = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Ingredient, OnIngredientFilterControlQueryResultChanged, true, "MaterialPriceList", true, filterContext);
		}

		if (IsRecipePricesTabVisible)
		{
			RecipeFilterControlViewModel = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Recipe, OnRecipeFilterControlQueryResultChanged, true, "MaterialPriceList", true, filterContext);
		}

		if (IsProductPricesTabVisible)
		{
			ProductFilterControlViewModel = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Product, OnProductFilterControlQueryResultChanged, true, "MaterialPriceList", true, filterContext);
		}
	}

	public override Task<bool> HasPendingChanges()
	{
		// When saving is not allowed, unsaved row edits are never reported. Otherwise, one changed
		// product row is enough to return true even if every ingredient and recipe row is
		// unchanged.
		if (!CanSave) return Task.FromResult(false);
		return Task.FromResult(IngredientRows.Any(x => x.HasChanges) || RecipeRows.Any(x => x.HasChanges) || ProductRows.Any(x => x.HasChanges));
	}

	protected override async Task SaveChanges()
	{
		using BusyIndicator busy = new(this, this);
		// All three lists are passed even when a tab is hidden. The busy indicator is disposed
		// only after the awaited save finishes, because the using declaration lasts to the end of
		// the method.
		await _overlayPricesHelper.SaveChanges(new SitePriceData { IngredientRows = IngredientRows, RecipeRows = RecipeRows, ProductRows = ProductRows }, Entity.Id);
	}

	protected Task OnVisualCurrencySelected(ListUnit currency)
	{
		// Reselecting the currency that is already shown does nothing, which avoids recomputing
		// factors and rewriting every row.
		if (currency.Id == VisualCurrency?.Id) return Task.CompletedTask;
		using (WaitCursor.CreateWaitCursor(false))
		{
			using BusyIndicator _ = new(this);
			// VisualCurrency must be assigned before CalculateConversionFactor runs, because that
			// method reads VisualCurrency?.Id. The user setting stores only the id.
			VisualCurrency = currency;
			VisualCurrencyUserSetting = currency.Id;
			// The factor is computed once and the same value is assigned to every overlay value in
			// all three tabs, so no site gets a different factor.
			double? conversionFactor = CalculateConversionFactor();
			// Each row takes the new currency id, and each of its per-site overlay values, keyed
			// by site id, takes the shared factor. The recipe and product loops repeat this
			// exactly.
			foreach (SitePriceOverlayMaterialRow<ListIngredient> row in IngredientRows)
			{
				row.CurrencyId = VisualCurrency.Id;
				foreach (SitePriceOverlayValue value in row.OverlaysBySiteId.Values) value.ConversionFactor = conversionFactor;
			}

			foreach (SitePriceOverlayMaterialRow<ListRecipe> row in RecipeRows)
			{
				row.CurrencyId = VisualCurrency.Id;
				foreach (SitePriceOverlayValue value in row.OverlaysBySiteId.Values) value.ConversionFactor = conversionFactor;
			}

			foreach (SitePriceOverlayMaterialRow<ListProduct> row in ProductRows)
			{
				row.CurrencyId = VisualCurrency.Id;
				foreach (SitePriceOverlayValue value in row.OverlaysBySiteId.Values) value.ConversionFactor = conversionFactor;
			}
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Passes the whole price list and the current display currency id, which is null when no
	/// currency is set.
	/// </summary>
	double? CalculateConversionFactor() => _overlayPricesHelper.CalculateConversionFactor(Entity, VisualCurrency?.Id);

	// ── Ingredient Prices Data ──

	List<SitePriceOverlayMaterialRow<ListIngredient>> _ingredientRows = new();
	/// <summary>
	/// List&lt;T&gt; does not override Equals, so the setter notifies only when a different list
	/// instance is assigned. Adding or removing items in the existing list raises nothing.
	/// </summary>
	public List<SitePriceOverlayMaterialRow<ListIngredient>> IngredientRows
	{
		get => _ingredientRows;
		set
		{
			if (Equals(_ingredientRows, value)) return;
			_ingredientRows = value;
			OnPropertyChanged(nameof(IngredientRows));
		}
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>> _ingredientPricesFolderFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>> IngredientPricesFolderFilter
	{
		get => _ingredientPricesFolderFilter;
		// The combined IngredientPricesFilter is computed, so it must be announced too. Otherwise
		// a grid bound to it would keep the old folder restriction.
		set { if (Equals(_ingredientPricesFolderFilter, value)) return; _ingredientPricesFolderFilter = value; OnPropertyChanged(nameof(IngredientPricesFilter)); OnPropertyChanged(nameof(IngredientPricesFolderFilter)); }
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>> _ingredientQueryFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>> IngredientQueryFilter
	{
		get => _ingredientQueryFilter;
		set { if (Equals(_ingredientQueryFilter, value)) return; _ingredientQueryFilter = value; OnPropertyChanged(nameof(IngredientPricesFilter)); OnPropertyChanged(nameof(IngredientQueryFilter)); }
	}

	/// <summary>
	/// A new filter object is built on every read, ANDing the current folder and query parts.
	/// Either part may still be null if it has never been set.
	/// </summary>
	public NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>> IngredientPricesFilter => new(NorrorelBooleanOperator.And, IngredientPricesFolderFilter, IngredientQueryFilter);

	NorrorelGridContext<SitePriceOverlayMaterialRow<ListIngredient>> _ingredientGridContext;
	public NorrorelGridContext<SitePriceOverlayMaterialRow<ListIngredient>> IngredientGridContext
	{
		get => _ingredientGridContext;
		set { if (Equals(_ingredientGridContext, value)) return; _ingredientGridContext = value; OnPropertyChanged(nameof(IngredientGridContext)); }
	}

	/// <summary>
	/// Turns the filter control's query result into a row filter on MaterialId. For example, a
	/// result of 3, 5, 5 becomes the set {3, 5}, so only rows for materials 3 and 5 pass. A null
	/// result produces an empty filter instead.
	/// </summary>
	protected override void OnIngredientFilterControlQueryResultChanged()
	{
		if (IngredientFilterControlViewModel == null) return;

		HashSet<int>? materialIds = IngredientFilterControlViewModel.QueryResult?.ToHashSet();
		IngredientQueryFilter = materialIds != null
			? new NorrorelFilter<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.MaterialId, materialIds, true)
			: new();
	}

	protected override void IngredientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
	{
		// A null folder, or one whose HierarchicalId is -1, switches the filter from that single
		// folder id to the whole allFoldersIds collection.
		IngredientPricesFolderFilter = folder != null && folder.HierarchicalId != -1
			? new(x => x.Material.FolderId, folder.Id)
			: new(x => x.Material.FolderId, allFoldersIds, false);
	}

	// ── Recipe Prices Data ──

	List<SitePriceOverlayMaterialRow<ListRecipe>> _recipeRows = new();
	/// <summary>
	/// Holds the recipe tab rows with the same reference-based change check as IngredientRows.
	/// Replacing the list, not editing it, is what refreshes bindings.
	/// </summary>
	public List<SitePriceOverlayMaterialRow<ListRecipe>> RecipeRows
	{
		get => _recipeRows;
		set
		{
			if (Equals(_recipeRows, value)) return;
			_recipeRows = value;
			OnPropertyChanged(nameof(RecipeRows));
		}
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>> _recipePricesFolderFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>> RecipePricesFolderFilter
	{
		get => _recipePricesFolderFilter;
		// Raising RecipePricesFilter before the part's own name matches the ingredient setters, so
		// the combined recipe filter is re-read after either part changes.
		set { if (Equals(_recipePricesFolderFilter, value)) return; _recipePricesFolderFilter = value; OnPropertyChanged(nameof(RecipePricesFilter)); OnPropertyChanged(nameof(RecipePricesFolderFilter)); }
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>> _recipeQueryFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>> RecipeQueryFilter
	{
		get => _recipeQueryFilter;
		set { if (Equals(_recipeQueryFilter, value)) return; _recipeQueryFilter = value; OnPropertyChanged(nameof(RecipePricesFilter)); OnPropertyChanged(nameof(RecipeQueryFilter)); }
	}

	public NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>> RecipePricesFilter => new(NorrorelBooleanOperator.And, RecipePricesFolderFilter, RecipeQueryFilter);

	NorrorelGridContext<SitePriceOverlayMaterialRow<ListRecipe>> _recipeGridContext;
	public NorrorelGridContext<SitePriceOverlayMaterialRow<ListRecipe>> RecipeGridContext
	{
		get => _recipeGridContext;
		set { if (Equals(_recipeGridContext, value)) return; _recipeGridContext = value; OnPropertyChanged(nameof(RecipeGridContext)); }
	}

	/// <summary>
	/// Works like the ingredient handler, but reads the recipe control's result. The ids are still
	/// matched against each row's MaterialId.
	/// </summary>
	protected override void OnRecipeFilterControlQueryResultChanged()
	{
		if (RecipeFilterControlViewModel == null) return;

		HashSet<int>? materialIds = RecipeFilterControlViewModel.QueryResult?.ToHashSet();
		RecipeQueryFilter = materialIds != null
			? new NorrorelFilter<SitePriceOverlayMaterialRow<ListRecipe>>(x => x.MaterialId, materialIds, true)
			: new();
	}

	/// <summary>
	/// Uses the same rule as the ingredient tab: a specific folder narrows rows to that folder's
	/// id, otherwise rows in any of allFoldersIds are kept.
	/// </summary>
	protected override void RecipeFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
	{
		RecipePricesFolderFilter = folder != null && folder.HierarchicalId != -1
			? new(x => x.Material.FolderId, folder.Id)
			: new(x => x.Material.FolderId, allFoldersIds, false);
	}

	// ── Product Prices Data ──

	List<SitePriceOverlayMaterialRow<ListProduct>> _productRows = new();
	/// <summary>
	/// Product rows follow the same replace-to-notify rule. HasPendingChanges and SaveChanges read
	/// whatever list is current when they run.
	/// </summary>
	public List<SitePriceOverlayMaterialRow<ListProduct>> ProductRows
	{
		get => _productRows;
		set
		{
			if (Equals(_productRows, value)) return;
			_productRows = value;
			OnPropertyChanged(nameof(ProductRows));
		}
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>> _productPricesFolderFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>> ProductPricesFolderFilter
	{
		get => _productPricesFolderFilter;
		set { if (Equals(_productPricesFolderFilter, value)) return; _productPricesFolderFilter = value; OnPropertyChanged(nameof(ProductPricesFilter)); OnPropertyChanged(nameof(ProductPricesFolderFilter)); }
	}

	NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>> _productQueryFilter;
	protected NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>> ProductQueryFilter
	{
		get => _productQueryFilter;
		set { if (Equals(_productQueryFilter, value)) return; _productQueryFilter = value; OnPropertyChanged(nameof(ProductPricesFilter)); OnPropertyChanged(nameof(ProductQueryFilter)); }
	}

	/// <summary>
	/// Like the other tabs, each read returns a fresh AND of the product folder and query filters.
	/// </summary>
	public NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>> ProductPricesFilter => new(NorrorelBooleanOperator.And, ProductPricesFolderFilter, ProductQueryFilter);

	NorrorelGridContext<SitePriceOverlayMaterialRow<ListProduct>> _productGridContext;
	public NorrorelGridContext<SitePriceOverlayMaterialRow<ListProduct>> ProductGridContext
	{
		get => _productGridContext;
		set { if (Equals(_productGridContext, value)) return; _productGridContext = value; OnPropertyChanged(nameof(ProductGridContext)); }
	}

	/// <summary>
	/// Mirrors the ingredient and recipe handlers. When the product control does not exist because
	/// the tab is hidden, ProductQueryFilter stays unchanged.
	/// </summary>
	protected override void OnProductFilterControlQueryResultChanged()
	{
		if (ProductFilterControlViewModel == null) return;

		HashSet<int>? materialIds = ProductFilterControlViewModel.QueryResult?.ToHashSet();
		ProductQueryFilter = materialIds != null
			? new NorrorelFilter<SitePriceOverlayMaterialRow<ListProduct>>(x => x.MaterialId, materialIds, true)
			: new();
	}

	protected override void ProductFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
	{
		// The -1 HierarchicalId check is the same one used for ingredients and recipes, so all
		// three tabs treat that folder the same way.
		ProductPricesFolderFilter = folder != null && folder.HierarchicalId != -1
			? new(x => x.Material.FolderId, folder.Id)
			: new(x => x.Material.FolderId, allFoldersIds, false);
	}
}
