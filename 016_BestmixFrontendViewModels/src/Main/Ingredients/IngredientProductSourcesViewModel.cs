/*
 * Drives the "sources" part of the ingredient edit screen, where the user links products, and in
 * one mode also sites, to the ingredient. On initialization it preloads the list products behind
 * existing sources into the list object cache, loads grid settings, builds up to three lookup
 * forms (site, product master, product version) and then the grid of current sources. Picking a
 * master fetches its linked products and defaults the version. AddProductSourceSelection validates
 * the picks and posts them to the API. The grid's delete menu removes sources the same way. After
 * each add or remove, the add permission is recomputed from the entity's source list.
 */
#nullable enable
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
	public class IngredientProductSourcesViewModel : EditViewModelPartBase<Ingredient>, IIngredientProductSourcesViewModel, 
		IHasVersionLinkedToProduct, IHasIncludedProductionOrders
	{
		#region Private fields
		private INorrorelFormContext? siteSelectionForm;
		private INorrorelFormContext? productMasterSelectionForm;
		private INorrorelFormContext? productVersionSelectionForm;
		/// <summary>
		/// Selection state bound to the three lookup forms; it is reset to null after each
		/// successful add.
		/// </summary>
		private ListSite? selectedSite;
		private ListProductMaster? selectedProductMaster;
		/// <summary>
		/// Only the id is kept; the matching ListProduct is resolved from productsFromMaster by the
		/// Product property.
		/// </summary>
		private int? selectedProductId;
		private List<ListProduct>? productsFromMaster;
		private NorrorelFilter<ListProduct>? productsFilter;
		private ICommand? informationCommand;
		private IControlUserSetting? productSourcesGridUserSettings;
		private INorrorelGridContext? productSourcesGridContext;
		/// <summary>
		/// Starts as true and is recomputed in OnInitialized once the template and the existing
		/// sources are known.
		/// </summary>
		private bool allowAddProductSources = true;
		#endregion

		#region Public properties
		/// <summary>
		/// Null when the parent is not an IngredientEditViewModel, which makes IngredientTemplate
		/// null too; the private methods dereference the template with ! and so need this parent.
		/// </summary>
		public IngredientEditViewModel? IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;
		public IngredientTemplate? IngredientTemplate => IngredientEditViewModel?.IngredientTemplate;

		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Sources;

		public INorrorelFormContext? SiteSelectionForm
		{
			get => siteSelectionForm;
			set
			{
				if (Equals(siteSelectionForm, value)) return;
				siteSelectionForm = value;
				NotifyOfPropertyChange();
			}
		}

		public INorrorelFormContext? ProductMasterSelectionForm
		{
			get => productMasterSelectionForm;
			set
			{
				if (Equals(productMasterSelectionForm, value)) return;
				productMasterSelectionForm = value;
				NotifyOfPropertyChange();
			}
		}

		public INorrorelFormContext? ProductVersionSelectionForm
		{
			get => productVersionSelectionForm;
			set
			{
				if (Equals(productVersionSelectionForm, value)) return;
				productVersionSelectionForm = value;
				NotifyOfPropertyChange();
			}
		}

		public ListSite? SelectedSite
		{
			get => selectedSite;
			set
			{
				if (Equals(selectedSite, value)) return;
				selectedSite = value;
				NotifyOfPropertyChange();
			}
		}

		public ListProductMaster? SelectedProductMaster
		{
			get => selectedProductMaster;
			set
			{
				if (Equals(selectedProductMaster, value)) return;
				selectedProductMaster = value;
				// IsVersionSelectionReadOnly depends on the master, so the binding must be told to
				// re-read it as well.
				NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
				NotifyOfPropertyChange();
			}
		}

		public int? SelectedProductId
		{
			get => selectedProductId;
			set
			{
				if (selectedProductId == value) return;
				selectedProductId = value;
				// Product is derived from this id, so its change is raised along with the id's.
				NotifyOfPropertyChange(nameof(Product));
				NotifyOfPropertyChange();
			}
		}

		public List<ListProduct>? ProductsFromMaster
		{
			get => productsFromMaster;
			set
			{
				if (Equals(productsFromMaster, value)) return;
				productsFromMaster = value;
				// Both Product and IsVersionSelectionReadOnly read this list, so both are
				// re-raised when it is replaced.
				NotifyOfPropertyChange(nameof(Product));
				NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// Resolves the selected id against the master's products. For example, with products of
		/// ids 7 and 9 and SelectedProductId 9, the product with id 9 is returned. A null list or
		/// an id not in the list gives null.
		/// </summary>
		public ListProduct? Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == SelectedProductId);

		public List<ProductionOrder>? IncludedProductionOrders => null;
		/// <summary>
		/// True until a master is chosen and it has at least one linked product; an empty list
		/// after a master pick keeps the version lookup locked.
		/// </summary>
		public bool IsVersionSelectionReadOnly => SelectedProductMaster == null || ProductsFromMaster.IsNullOrEmpty();

		public NorrorelFilter<ListProduct>? ProductsFilter
		{
			get => productsFilter;
			set
			{
				if (Equals(productsFilter, value)) return;
				productsFilter = value;
				NotifyOfPropertyChange();
			}
		}

		public bool AllowAddProductSources
		{
			get => allowAddProductSources;
			set
			{
				if (allowAddProductSources == value) return;
				allowAddProductSources = value;
				NotifyOfPropertyChange();
			}
		}

		public IDisposable? CreateButtonBarDisabler()
		{
			return null;
		}

		public ICommand? InformationCommand
		{
			get => informationCommand;
			set
			{
				if (Equals(informationCommand, value)) return;
				informationCommand = value;
				NotifyOfPropertyChange();
			}
		}

		public IControlUserSetting? ProductSourcesGridUserSettings
		{
			get => productSourcesGridUserSettings;
			set
			{
				if (Equals(productSourcesGridUserSettings, value)) return;
				productSourcesGridUserSettings = value;
				NotifyOfPropertyChange();
			}
		}

		public INorrorelGridContext? ProductSourcesGridContext
		{
			get => productSourcesGridContext;
			// Only set internally, once OnInitialized has built the grid.
			private set
			{
				if (Equals(productSourcesGridContext, value)) return;
				productSourcesGridContext = value;
				NotifyOfPropertyChange();
			}
		}
		#endregion

		#region Interface implementations
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			DetermineAllowAddProductSources();

			// The lookup is skipped when the ingredient has no sources, so no API call is made for
			// an empty id list.
			var productIds = Entity.ProductSources.Select(x => x.ProductId);
			if (productIds.Any())
			{
				var products = (await ExecuteFunction(ApiFunction.GetListProductsById,
					new Product(), new FunctionArgument().WithJsonObject(productIds)))
					.Result.Json.FromJson<List<ListProduct>>();
				// The products are cached before the grid context is created a few lines below.
				await ApiClient.ListObjectCache.AddToCache(products!); 
			}

			// Must be loaded before CreateProductSourcesGridContext, which copies this property
			// into the grid's UserSettings.
			this.ProductSourcesGridUserSettings =
				UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_ProductSourcesGrid);
			await CreateProductSourceSelectionForms();
			ProductSourcesGridContext = CreateProductSourcesGridContext();
		}

		#endregion

		#region Public methods
		/// <summary>
		/// The PerProductPerSite source type allows any number of sources. Any other type allows
		/// adding only while the list is empty. For example, a PerProduct ingredient with one
		/// source gets false.
		/// </summary>
		private void DetermineAllowAddProductSources()
		{
			AllowAddProductSources = this.IngredientTemplate!.ProductSourceTypeName ==
				BestmixProductSourceType.PerProductPerSite.Name ||
				!Entity.ProductSources.Any();
		}

		private async Task CreateProductSourceSelectionForms()
		{
			// The site lookup exists only for PerProductPerSite. For other types SiteSelectionForm
			// stays null, and AddProductSourceSelection then skips the site check.
			if (this.IngredientTemplate!.ProductSourceTypeName == BestmixProductSourceType.PerProductPerSite.Name)
			{
				// Only sites with an Id above 0 are offered, and null input is allowed so the
				// selection can be cleared; SelectedSiteChanged receives each change.
				var siteSelectionForm = (await CommonFormContexts.CreateFormContextForLookupWithSelect(this,
					BestmixToken.UiLabel_SelectSourceSite,
					x => x.SelectedSite, false, false, SelectedSiteChanged, 
					new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.Greater, 0),
					displayWidth: Norrorel.Framework.Enums.DisplayWidth.Normal, allowNullInput: true)
				);
				siteSelectionForm.ShowLabels = false;
				siteSelectionForm.LabelWidth = 0;
				this.SiteSelectionForm = siteSelectionForm;
			}

		   // The master filter is empty when the entity's CustomerId is -1. Otherwise it matches
		   // masters whose CustomerId is -1 or equals the entity's, joined by Or.
		   var productMasterFilter = new NorrorelFilter<ListProductMaster>();
		   if (Entity.CustomerId != -1)
		   {
			   productMasterFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListProductMaster.CustomerId),
				   NorrorelFilterOperator.Equals, -1);
			   productMasterFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListProductMaster.CustomerId),
				   NorrorelFilterOperator.Equals, Entity.CustomerId);
		   }

			var productMasterSelectionForm = new NorrorelFormContext2<IngredientProductSourcesViewModel>(this);
			var productMasterField = await productMasterSelectionForm.AddProductMasterSelectionField<IngredientProductSourcesViewModel, Ingredient>(this, 
				x => x.SelectedProductMaster, 
				OnProductMasterSelected, productMasterFilter);
			productMasterField.ShowFailureIndicator = false;
			productMasterField.AllowNullInput = true;
			// Keeps the lookup's shown item in step with the single row selected in its list.
			productMasterField.GridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem = true;
			productMasterField.GridContext.WatermarkToken = BestmixToken.UiLabel_Select_Product;
			productMasterSelectionForm.ShowLabels = false;
			productMasterSelectionForm.LabelWidth = 0;
			this.ProductMasterSelectionForm = productMasterSelectionForm;

			// ProductsFilter is built here, after the master form and before the version form is
			// created.
			SetProductsFilter();

			var productVersionSelectionForm = new NorrorelFormContext2<IngredientProductSourcesViewModel>(this);
			var productVersionField = productVersionSelectionForm.AddProductVersionSelectionField<IngredientProductSourcesViewModel, Ingredient>(this, OnProductVersionSelected);
			productVersionField.GridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem = true;
			productVersionField.GridContext.WatermarkToken = BestmixToken.UiLabel_Select_Version;
			productVersionField.ShowFailureIndicator = false;

			productVersionSelectionForm.ShowLabels = false;
			productVersionSelectionForm.LabelWidth = 0;
			this.ProductVersionSelectionForm = productVersionSelectionForm;

			this.InformationCommand = FieldInformationDialogViewModel.CreateDialogCommand(
				BestmixImage.Ingredient, 
				BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SaveSource), 
				BestmixToken.UiLabel_IngredientProductSources_Info, this);
		}

		private void SetProductsFilter()
		{
			// Uses the same customer rule as the master filter, then And-joins two more
			// conditions: update permission and membership in the selected master. With no master
			// selected, the master condition compares against null.
			var productsFilter = new NorrorelFilter<ListProduct>();
			if (Entity.CustomerId != -1)
			{
				productsFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListProduct.CustomerId),
					NorrorelFilterOperator.Equals, -1);
				productsFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListProduct.CustomerId),
					NorrorelFilterOperator.Equals, Entity.CustomerId);
			}
			productsFilter.AddFilterField(NorrorelBooleanOperator.And, nameof(ListProduct.HasUpdatePermission), 
				NorrorelFilterOperator.Equals, true);
			productsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ProductMasterId, 
				NorrorelFilterOperator.Equals, SelectedProductMaster?.Id);
			this.ProductsFilter = productsFilter;
		}

		/// <summary>
		/// Only raises property changes; restorePrevious does not affect what happens.
		/// </summary>
		public void NotifyEntityProductMasterUpdated(bool restorePrevious)
		{
			NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
			NotifyOfPropertyChange(nameof(ProductsFilter));
			NotifyOfPropertyChange(nameof(Product));
		}

		public void NotifyEntityProductVersionUpdated()
		{
			NotifyOfPropertyChange(nameof(Product));
		}

		/// <summary>
		/// Stores the picked id, or null when the lookup is cleared. When that id resolves to a
		/// product, the field's required flag and failure message set by a failed add are removed.
		/// </summary>
		private Task OnProductVersionSelected(ListProduct? arg)
		{
			SelectedProductId = arg?.Id;

			NotifyEntityProductVersionUpdated();
			if (ProductVersionSelectionForm != null)
			{
				var productField = ProductVersionSelectionForm.GetField(nameof(Product));
				if (Product != null)
				{
					// Switches validation off for the version form once a valid product is
					// present; AddProductSourceSelection switches it back on when the product is
					// missing.
					ProductVersionSelectionForm.NoValidationRequired = true;
					productField.IsRequired = false;
					productField.SetFailureReason((string)null);
					ProductVersionSelectionForm.CalculateValidity(true);
				}
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// For a non-null master, its linked products are fetched and the first version that is
		/// both active and readable becomes the default. A null master gives an empty list, so
		/// Product resolves to null and the version lookup is locked.
		/// </summary>
		private async Task OnProductMasterSelected(ListProductMaster? arg)
		{
			SelectedProductMaster = arg;

			if (SelectedProductMaster != null)
			{
				var productsFromMaster = (await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster,
						new Product(), new FunctionArgument().WithInt(SelectedProductMaster.Id)))
					.Result.Json.FromJson<List<ListProduct>>();
				this.ProductsFromMaster = productsFromMaster;
				// When no linked product is active, the user is told and the master is cleared.
				// The list stays loaded, but SelectedProductId below comes out null because no
				// product passes the ActiveVersion test.
				if (!ProductsFromMaster.Any(x => x.ActiveVersion))
				{
					DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductMasterNoActiveProduct, 
						BestmixToken.UILabel_NoActiveProduct);
					this.SelectedProductMaster = null;
				}

				SelectedProductId =
					ProductsFromMaster.FirstOrDefault(p => p.ActiveVersion && p.HasReadPermission)?.Id;
			}
			else
			{
				this.ProductsFromMaster = new List<ListProduct>();
			}

			// Rebuilt after every pick so the products filter uses the new master id, or null once
			// the master has been cleared.
			SetProductsFilter();
			NotifyEntityProductMasterUpdated(false);
			// Clears any earlier "required" error on the master field once a master is set; it is
			// not restored when the master is cleared.
			if (ProductMasterSelectionForm != null)
			{
				var productField = ProductMasterSelectionForm.GetField(nameof(SelectedProductMaster));
				if (SelectedProductMaster != null)
				{
					productField.IsRequired = false;
					productField.SetFailureReason((string)null);
					ProductMasterSelectionForm.CalculateValidity(true);
				}
			}

			if (ProductVersionSelectionForm != null)
			{
				var productField = ProductVersionSelectionForm.GetField(nameof(Product));
				if (Product != null)
				{
					ProductVersionSelectionForm.NoValidationRequired = true;
					productField.IsRequired = false;
					productField.SetFailureReason((string)null);
					ProductVersionSelectionForm.CalculateValidity(true);
				}
			}
		}

		/// <summary>
		/// Only the first site of the lookup's selection is used; a null or empty selection clears
		/// SelectedSite.
		/// </summary>
		private Task SelectedSiteChanged(IEnumerable<ListSite>? arg)
		{
			SelectedSite = arg == null 
				? null 
				: arg.FirstOrDefault();

			if (SiteSelectionForm != null)
			{
				var siteField = SiteSelectionForm.GetField(nameof(SelectedSite));
				if (SelectedSite != null)
				{
					siteField.IsRequired = false;
					siteField.SetFailureReason((string)null);
					SiteSelectionForm.CalculateValidity(true);
				}
			}
			return Task.CompletedTask;
		}

		private NorrorelGridContext<IngredientProductSourceValue> CreateProductSourcesGridContext()
		{
			// The column set mirrors the source type: the source site column appears only for
			// PerProductPerSite, and the status column only when statuses are enabled in the
			// application settings.
			NorrorelGridContext<IngredientProductSourceValue> ctx = new();
			var appSettings = new ApplicationSettings(ClientContext);
			if (Entity.IngredientTemplate!.ProductSourceTypeName == BestmixProductSourceType.PerProductPerSite.Name)
			{
				ctx.AddFieldLabel(BestmixToken.Field_SourceSite,
					x => x.SourceSite.DescriptionOrNoDescription!);
			}

			ctx.AddFieldLabel(BestmixToken.Field_ProductCode, x => x.Product.Code);
			ctx.AddFieldLabel(BestmixToken.Field_ProductDescription,
					x => x.Product.DescriptionText);
			ctx.AddFieldLabel(BestmixToken.Field_ExtendedProductDescription,
					x => x.Product.ExtendedDescriptionText)
				.WithIsVisible(false);
			ctx.AddFieldLabel(BestmixToken.Field_ProductSite,
					x => x.Product.SiteDescription);
			ctx.AddFieldLabel(BestmixToken.Field_ProductCustomer,
					x => x.Product.CustomerDescription);
			ctx.AddFieldLabel(BestmixToken.Field_ProductVersion,
					x => x.Product.Version);

			if (appSettings.UseStatuses)
			{
				ctx.AddFieldLabel(BestmixToken.Field_ProductStatus,
						x => x.Product.Status!.DescriptionOrNoDescription)
					.WithIsVisible(false);
			}


			// A delegate rather than a fixed list, so Entity.ProductSources is read again each
			// time the grid evaluates it instead of being captured once.
			ctx.DynamicItems = () => Entity.ProductSources;

			ctx.ContextMenuItems = new NorrorelMenuItemCollection()
			{
				new NorrorelMenuButton(
					BestmixToken.Button_RemoveEntities.WithParamsToLower(
						NorrorelDomainType.GetByType<Product>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
					NorrorelImage.Delete,
					CommandBuilder.CreateAsync(async o => await Remove(ctx.SelectedItems), key: Key.Delete), 
					() => true, false)
				{
					AutomationTokenParams = new List<NorrorelTranslateToken>{NorrorelDomainType.GetByType<Product>().TranslateToken}
				}
			};
			
			ctx.UserSettings = this.ProductSourcesGridUserSettings;

			return ctx;
		}

		/// <summary>
		/// Does nothing for an empty selection. Otherwise the user confirms with Yes/No, and a null
		/// dialog result counts as No.
		/// </summary>
		private async Task Remove(NorrorelObservableCollection<IngredientProductSourceValue> selectedItems)
		{
			if (selectedItems.Any())
			{
				var mr = this.DialogProvider.ShowMessageBox(this,
				   BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(
					   NorrorelDomainType.GetByType<Product>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
				   BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(
					   NorrorelDomainType.GetByType<Product>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
				   Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question);

				if (mr.GetValueOrDefault())
				{
					// Sources are removed by their domain keys through the API, then the add
					// permission is recomputed; removing the only source of a PerProduct
					// ingredient turns adding back on.
					await ExecuteFunction(ApiFunction.IngredientRemoveIdsFromProductSources, Entity,
						new FunctionArgument().WithDomainKeyList(selectedItems.Select(x => x.DomainKey)));
					DetermineAllowAddProductSources();
					ProductSourcesGridContext!.SelectedItems.Clear();
				}
			}
		}

		/// <summary>
		/// Every missing field is flagged first, each with a required-value failure, so the user
		/// sees all the gaps at once before the method bails out on a missing product.
		/// </summary>
		public async Task AddProductSourceSelection()
		{
			if (SiteSelectionForm != null)
			{
				var siteField = SiteSelectionForm.GetField(nameof(SelectedSite));
				if (SelectedSite == null)
				{
					siteField.IsRequired = true;
					siteField.SetFailureReason(NorrorelTranslateToken.RequiredValue);
					SiteSelectionForm.CalculateValidity(true);
				}
			}

			if (ProductMasterSelectionForm != null)
			{
				var productMasterField = ProductMasterSelectionForm.GetField(nameof(SelectedProductMaster));
				if (SelectedProductMaster == null)
				{
					productMasterField.IsRequired = true;
					productMasterField.SetFailureReason(NorrorelTranslateToken.RequiredValue);
					ProductMasterSelectionForm.CalculateValidity(true);
				}
			}

			if (ProductVersionSelectionForm != null)
			{
				var productField = ProductVersionSelectionForm.GetField(nameof(Product));
				if (Product == null)
				{
					ProductVersionSelectionForm.NoValidationRequired = false;
					productField.IsRequired = true;
					productField.SetFailureReason(NorrorelTranslateToken.RequiredValue);
					ProductVersionSelectionForm.CalculateValidity(true);
				}
			}

			// A missing product stops the add here, whatever the site field shows.
			if (Product == null)
				return;

			var productsWithSites = new List<ProductIdWithSiteId>();
			// Cases match on the member names of the source types. PerProductPerSite pairs the
			// product with the chosen site and returns silently when none is chosen. PerProduct
			// pairs it with the product's own SiteId. Any other type throws.
			switch (IngredientTemplate!.ProductSourceTypeName)
			{
				case nameof(BestmixProductSourceType.PerProductPerSite):
					if (SelectedSite == null) return;
					productsWithSites.Add(new ProductIdWithSiteId(Product.Id, SelectedSite.Id));
					break;
				case nameof(BestmixProductSourceType.PerProduct):
					productsWithSites.Add(new ProductIdWithSiteId(Product.Id, Product.SiteId));
					break;
				default:
					throw new NotImplementedException($"{IngredientTemplate.ProductSourceTypeName} is not implemented yet.");
			}

			// One product/site pair is sent per add.
			await ExecuteFunction(ApiFunction.IngredientAddIdsToProductSources, Entity,
				new FunctionArgument().WithJsonObject(productsWithSites));
			DetermineAllowAddProductSources();

			// The selections are cleared after a successful add, ready for the next pick.
			// AllowAddProductSources is recomputed above from the updated source list.
			SelectedSite = null;
			SelectedProductMaster = null;
			SelectedProductId = null;
		}

		#endregion
	}
}
