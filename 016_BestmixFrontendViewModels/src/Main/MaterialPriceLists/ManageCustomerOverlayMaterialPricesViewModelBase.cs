/*
 * Loads, filters, converts and saves customer-specific price overlays for the ingredients, recipes
 * and products of a material price list. OnInitialized creates one filter control per visible tab.
 * All of them share a filter context that carries the entity id and the subclass's
 * customer-selection callback. Query results and folder changes each replace one of two filters
 * per material kind, and the setters re-announce the combined filter the grid reads. Picking a
 * display currency stamps the currency id and one conversion factor onto every row and overlay.
 * SaveChanges hands all three row lists to the helper in a single call.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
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
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;
/// <summary>
/// Base voor recht-op-klant prijslijst overlays.
/// </summary>
public abstract class ManageCustomerOverlayMaterialPricesViewModelBase : ManageOverlayMaterialPricesViewModelBase
{
	/// <summary>
	/// Serves both the currency conversion factor and saving; it is created once per view model in
	/// the constructor.
	/// </summary>
	protected readonly MaterialPriceListCustomerOverlayPricesHelper _overlayPricesHelper;

	protected ManageCustomerOverlayMaterialPricesViewModelBase(MaterialPriceList entity, AllProductsCache allProductsCache) : base(entity, allProductsCache)
	{
		// Runs after the base constructor, so it wraps the SharedBusinessServices exposed by the
		// base class.
		_overlayPricesHelper = new MaterialPriceListCustomerOverlayPricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
	}

	/// <summary>
	/// De geselecteerde klanten, bepaald door de concrete subclass.
	/// </summary>
	protected abstract List<int> GetSelectedCustomersIds();

	public override bool HasFunctionResetOverlays
	{
		get => Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.MaterialPriceList_PerCustomer_ResetOverlays, false);
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		// GetSelectedCustomersIds is passed as a delegate rather than called here, so the controls
		// read the customer selection at the moment they invoke it, not a list fixed at
		// initialization.
		var filterContext = new FilterContext { ParentEntityId = Entity.Id, ForDomainTypeName = BestmixDomainType.MaterialPriceListCustomerOverlay.Name, GetSelectedCustomersIds = GetSelectedCustomersIds };

		if (IsIngredientPricesTabVisible)
		{
			// All three controls save to and restore from the same user-setting name. A tab that
			// is not visible leaves its filter control null, and the matching query-result handler
			// checks for that.
			var ingredientFilterControl = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Ingredient, OnIngredientFilterControlQueryResultChanged, updateUserSettings: true, userSettingName: "MaterialPriceList", restoreFromUserSettings: true, filterContext: filterContext);
			IngredientFilterControlViewModel = ingredientFilterControl;
		}

		if (IsRecipePricesTabVisible)
		{
			var recipeFilterControl = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Recipe, OnRecipeFilterControlQueryResultChanged, updateUserSettings: true, userSettingName: "MaterialPriceList", restoreFromUserSettings: true, filterContext: filterContext);
			RecipeFilterControlViewModel = recipeFilterControl;
		}

		if (IsProductPricesTabVisible)
		{
			var productFilterControl = await new FilterControlViewModelFactory().CreateFilterControl(BestmixDomainType.Product, OnProductFilterControlQueryResultChanged, updateUserSettings: true, userSettingName: "MaterialPriceList", restoreFromUserSettings: true, filterContext: filterContext);
			ProductFilterControlViewModel = productFilterControl;
		}
	}

	/// <summary>
	/// Ja als er minstens 1 cel-edit is terwijl er opgeslagen kan worden.
	/// </summary>
	public override Task<bool> HasPendingChanges()
	{
		// While saving is not allowed, pending edits are never reported, even if rows carry
		// HasChanges.
		if (!CanSave)
		{
			return Task.FromResult(false);
		}

		// Any stops at the first changed row; three empty lists give false.
		return Task.FromResult(IngredientRows.Any(x => x.HasChanges) || RecipeRows.Any(x => x.HasChanges) || ProductRows.Any(x => x.HasChanges));
	}

	protected override async Task SaveChanges()
	{
		// The busy indicator is disposed when the save finishes or throws.
		using (new BusyIndicator(this, this))
		{
			// The lists are passed whole, unchanged rows included.
			var data = new CustomerPriceData
			{
				IngredientRows = IngredientRows,
				RecipeRows = RecipeRows,
				ProductRows = ProductRows
			};

			await _overlayPricesHelper.SaveChanges(data, Entity.Id);
		}
	}

	protected Task OnVisualCurrencySelected(ListUnit currency)
	{
		// Picking the same currency again does nothing. While VisualCurrency is null the
		// comparison is false, so the first pick always proceeds.
		if (currency.Id == VisualCurrency?.Id)
		{
			return Task.CompletedTask;
		}

		using (WaitCursor.CreateWaitCursor(false))
		using (new BusyIndicator(this))
		{
			// VisualCurrency must be assigned before the factor is calculated, because
			// CalculateConversionFactor reads it.
			VisualCurrency = currency;
			VisualCurrencyUserSetting = currency.Id;
			// The factor is computed once and the same nullable value is written to every overlay
			// of all three row kinds.
			var factor = CalculateConversionFactor();
			foreach (var ingredientRow in IngredientRows)
			{
				ingredientRow.CurrencyId = VisualCurrency.Id;
				foreach (var overlay in ingredientRow.OverlaysByCustomerId.Values)
				{
					overlay.ConversionFactor = factor;
				}
			}

			foreach (var recipeRow in RecipeRows)
			{
				recipeRow.CurrencyId = VisualCurrency.Id;
				foreach (var overlay in recipeRow.OverlaysByCustomerId.Values)
				{
					overlay.ConversionFactor = factor;
				}
			}

			foreach (var productRow in ProductRows)
			{
				productRow.CurrencyId = VisualCurrency.Id;
				foreach (var overlay in productRow.OverlaysByCustomerId.Values)
				{
					overlay.ConversionFactor = factor;
				}
			}
		}

		return Task.CompletedTask;
	}

	private double? CalculateConversionFactor()
	{
		// Passes a null currency id when no display currency has been picked yet.
		return _overlayPricesHelper.CalculateConversionFactor(Entity, VisualCurrency?.Id);
	}

	#region IngredientRows

	/// <summary>
	/// Starts as an empty list, so HasPendingChanges and the currency loops work before any rows
	/// are loaded.
	/// </summary>
	public List<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientRows
	{
		get;
		set => Set(ref field, value);
	} = new();

	/// <summary>
	/// Has no initializer, so it stays null until the first folder change.
	/// </summary>
	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientPricesFolderFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			// IngredientPricesFilter is computed and has no setter, so its change must be raised
			// here for the grid to re-read it.
			OnPropertyChanged(nameof(IngredientPricesFilter));
			OnPropertyChanged(nameof(IngredientPricesFolderFilter));
		}
	}

	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientQueryFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(IngredientPricesFilter));
			OnPropertyChanged(nameof(IngredientQueryFilter));
		}
	}

	/// <summary>
	/// Rebuilt on every read by joining the folder part and the query part with And.
	/// </summary>
	public NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientPricesFilter => new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>>(NorrorelBooleanOperator.And, IngredientPricesFolderFilter, IngredientQueryFilter);

	public NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientGridContext
	{
		get;
		set => Set(ref field, value);
	}

	protected override void OnIngredientFilterControlQueryResultChanged()
	{
		if (IngredientFilterControlViewModel is null)
		{
			return;
		}

		// A null query result makes ids null, which leads to a new default filter instead of an id
		// filter. For example, a result of 3, 7 and 7 becomes the set {3, 7}, which is then
		// matched against MaterialId.
		var ids = IngredientFilterControlViewModel.QueryResult?.ToHashSet();
		IngredientQueryFilter = ids is not null ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => x.MaterialId, ids, true) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>>();
	}

	protected override void IngredientFolderChanged(NorrorelTranslateToken token, Norrorel.Framework.DomainObjects.Common.IFolder folder, IEnumerable<int> allFoldersIds)
	{
		// The first branch is taken for a non-null folder whose HierarchicalId is not -1, and it
		// matches rows whose Material.FolderId equals folder.Id. Otherwise the rows are matched
		// against allFoldersIds, with false as the third argument.
		IngredientPricesFolderFilter = folder is not null && folder.HierarchicalId != -1 ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => x.Material.FolderId, folder.Id) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => x.Material.FolderId, allFoldersIds, false);
	}

	#endregion
	#region RecipeRows

	/// <summary>
	/// Mirrors IngredientRows for recipes and is also included in HasPendingChanges, the currency
	/// update and SaveChanges.
	/// </summary>
	public List<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipeRows
	{
		get;
		set => Set(ref field, value);
	} = new();

	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipePricesFolderFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			// Raises the combined RecipePricesFilter first, then the property itself, which
			// matches the order used for ingredients.
			OnPropertyChanged(nameof(RecipePricesFilter));
			OnPropertyChanged(nameof(RecipePricesFolderFilter));
		}
	}

	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipeQueryFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(RecipePricesFilter));
			OnPropertyChanged(nameof(RecipeQueryFilter));
		}
	}

	/// <summary>
	/// Like the ingredient filter, it yields a new instance on each access, so subscribers see a
	/// fresh object after every notification.
	/// </summary>
	public NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipePricesFilter => new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>>(NorrorelBooleanOperator.And, RecipePricesFolderFilter, RecipeQueryFilter);

	public NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipeGridContext
	{
		get;
		set => Set(ref field, value);
	}

	protected override void OnRecipeFilterControlQueryResultChanged()
	{
		if (RecipeFilterControlViewModel is null)
		{
			return;
		}

		// Reads the recipe control's current QueryResult, which means the same callback both sets
		// and clears the id part of the recipe filter.
		var ids = RecipeFilterControlViewModel.QueryResult?.ToHashSet();
		RecipeQueryFilter = ids is not null ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => x.MaterialId, ids, true) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>>();
	}

	protected override void RecipeFolderChanged(NorrorelTranslateToken token, Norrorel.Framework.DomainObjects.Common.IFolder folder, IEnumerable<int> allFoldersIds)
	{
		// A null folder falls through to the allFoldersIds branch without reading HierarchicalId.
		RecipePricesFolderFilter = folder is not null && folder.HierarchicalId != -1 ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => x.Material.FolderId, folder.Id) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => x.Material.FolderId, allFoldersIds, false);
	}

	#endregion
	#region ProductRows

	/// <summary>
	/// Holds the product rows; Set is expected to notify bindings when the whole list is replaced.
	/// </summary>
	public List<CustomerPriceOverlayMaterialRow<ListProduct>> ProductRows
	{
		get;
		set => Set(ref field, value);
	} = new();

	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>> ProductPricesFolderFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			// The equality check in this setter suppresses notifications when the same filter
			// instance is assigned again.
			OnPropertyChanged(nameof(ProductPricesFilter));
			OnPropertyChanged(nameof(ProductPricesFolderFilter));
		}
	}

	protected NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>> ProductQueryFilter
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(ProductPricesFilter));
			OnPropertyChanged(nameof(ProductQueryFilter));
		}
	}

	/// <summary>
	/// Combines ProductPricesFolderFilter and ProductQueryFilter with And; neither part has an
	/// initializer.
	/// </summary>
	public NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>> ProductPricesFilter => new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>>(NorrorelBooleanOperator.And, ProductPricesFolderFilter, ProductQueryFilter);

	public NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListProduct>> ProductGridContext
	{
		get;
		set => Set(ref field, value);
	}

	protected override void OnProductFilterControlQueryResultChanged()
	{
		if (ProductFilterControlViewModel is null)
		{
			return;
		}

		// ToHashSet removes duplicate ids before the product query filter is built.
		var ids = ProductFilterControlViewModel.QueryResult?.ToHashSet();
		ProductQueryFilter = ids is not null ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>>(x => x.MaterialId, ids, true) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>>();
	}

	protected override void ProductFolderChanged(NorrorelTranslateToken token, Norrorel.Framework.DomainObjects.Common.IFolder folder, IEnumerable<int> allFoldersIds)
	{
		// Products follow the same folder rule as ingredients and recipes: a specific folder
		// matches on equality, and anything else falls back to the full folder id list.
		ProductPricesFolderFilter = folder is not null && folder.HierarchicalId != -1 ? new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>>(x => x.Material.FolderId, folder.Id) : new NorrorelFilter<CustomerPriceOverlayMaterialRow<ListProduct>>(x => x.Material.FolderId, allFoldersIds, false);
	}

	#endregion
}
