/*
 * Abstract view-model base for editing overlay prices on a material price list, split into
 * ingredient, recipe and product tabs. The constructor stores the price list and a product cache.
 * OnInitialized then loads the items for each visible tab and wraps them in folder navigation
 * models whose folder-change callbacks are abstract, so derived classes decide what a folder
 * choice does to the price rows. Whether a tab is visible depends on a function permission and,
 * for recipes and products, on the price list's SetPricesFor value. Save calls the abstract
 * SaveChanges only when changes are pending. CreateButtonBar is protected, so derived classes
 * choose when Buttons gets filled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists
{
    /// <summary>
    /// Shared base for the overlay-price editors; the save, close, button-bar and window-setting
    /// interfaces are met by the members below, while the price logic is left to derived classes.
    /// </summary>
    public abstract class ManageOverlayMaterialPricesViewModelBase : ViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID, IHasWindowUserSetting
    {
        private NorrorelMenuItemCollection _buttons;
        private WindowUserSetting _windowUserSetting;

        /// <summary>
        /// AllProductsCache is assigned through its property setter, so a change notification is
        /// raised during construction. ApplicationSettings is built once here from the client
        /// context and is never replaced.
        /// </summary>
        protected ManageOverlayMaterialPricesViewModelBase(MaterialPriceList entity, AllProductsCache allProductsCache)
        {
            Entity = entity;
            AllProductsCache = allProductsCache;
            ApplicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        }

        /// <summary>
        /// These three members feed the button bar. CanExecuteResetOverlays gates the reset
        /// command, and HasFunctionResetOverlays sets the reset button's visibility.
        /// </summary>
        public abstract bool CanSave { get; }
        public abstract bool CanExecuteResetOverlays { get; }
        public abstract bool HasFunctionResetOverlays { get; }

        protected MaterialPriceList Entity { get; }
        protected ApplicationSettings ApplicationSettings { get; }

        protected WorkingDataSet _workingDataSet;

        /// <summary>
        /// The automation ID comes from the Navigation_Details token, so it depends on that token
        /// and not on this view model's type.
        /// </summary>
        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                // Returning early when the value is equal avoids a redundant PropertyChanged
                // event; the other setters in this class use the same guard.
                if (Equals(_buttons, value))
                {
                    return;
                }

                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value))
                {
                    return;
                }

                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        /// <summary>
        /// Every path that completes returns true, so when nothing is pending the save is skipped
        /// but still reported as a success. If SaveChanges throws, the exception propagates and
        /// nothing is returned.
        /// </summary>
        public async Task<bool> Save()
        {
            if (!await HasPendingChanges())
            {
                return true;
            }

            await SaveChanges();
            return true;
        }

        /// <summary>
        /// Closing happens only after Save finishes without throwing. Because Save returns true on
        /// every completed path, a successful save always leads to TryCloseAsync.
        /// </summary>
        public async Task SaveAndClose()
        {
            if (await Save())
            {
                await TryCloseAsync();
            }
        }

        protected abstract Task SaveChanges();
        protected abstract void ResetOverlays();

        /// <summary>
        /// Backing field for the currency used to display prices; it is kept apart from the
        /// persisted id in VisualCurrencyUserSetting.
        /// </summary>
        private ListUnit _visualCurrency;

        public ListUnit VisualCurrency
        {
            get => _visualCurrency;
            set
            {
                if (Equals(_visualCurrency, value))
                {
                    return;
                }

                _visualCurrency = value;
                OnPropertyChanged(nameof(VisualCurrency));
            }
        }

        /// <summary>
        /// The currency id is persisted in the user settings store under the material price list
        /// key. Reading parses the stored text as JSON into an int. Writing stores
        /// value.ToString(), which is JSON-compatible for an int, so for example 7 is saved as "7"
        /// and reads back as 7.
        /// </summary>
        public int VisualCurrencyUserSetting
        {
            get => UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsMaterialPriceList_VisualCurrencyId.Name).FromJson<int>();
            set
            {
                // Comparing against the getter means an unchanged id is neither rewritten to the
                // settings store nor announced.
                if (VisualCurrencyUserSetting == value)
                {
                    return;
                }

                UserSettingsService.Data.SetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsMaterialPriceList_VisualCurrencyId.Name, value.ToString());
                OnPropertyChanged(nameof(VisualCurrencyUserSetting));
            }
        }

        private NorrorelFilterDropdownContext _pricesFilterDropdownContext;

        public NorrorelFilterDropdownContext PricesFilterDropdownContext
        {
            get => _pricesFilterDropdownContext;
            // The setter is protected, so only derived classes can swap the filter context; the
            // same holds for PriceViewName and PriceViewToken.
            protected set
            {
                if (Equals(_pricesFilterDropdownContext, value))
                {
                    return;
                }

                _pricesFilterDropdownContext = value;
                OnPropertyChanged(nameof(PricesFilterDropdownContext));
            }
        }

        private string _priceViewName;

        public string PriceViewName
        {
            get => _priceViewName;
            protected set
            {
                // string.Equals compares ordinally, and two null values count as equal, so setting
                // null over null raises no event.
                if (string.Equals(_priceViewName, value))
                {
                    return;
                }

                _priceViewName = value;
                OnPropertyChanged(nameof(PriceViewName));
            }
        }

        private NorrorelEnum _priceViewToken;

        public NorrorelEnum PriceViewToken
        {
            get => _priceViewToken;
            protected set
            {
                if (Equals(_priceViewToken, value))
                {
                    return;
                }

                _priceViewToken = value;
                OnPropertyChanged(nameof(PriceViewToken));
            }
        }

        /// <summary>
        /// The tabs load one after another, and each loads only when its visibility rule holds. A
        /// hidden tab keeps the empty list from its field initializer and a null folder navigation.
        /// Each folder navigation gets this class's abstract folder-changed method as its callback.
        /// </summary>
        public override async Task OnInitialized()
        {
            if (IsIngredientPricesTabVisible)
            {
                // Only ingredients the user can read are kept. The same filter is applied to
                // recipes, while products come from AllProductsCache with no such filter here.
                CachedListIngredients = (await ApiClient.GetListObjects<ListIngredient>()).Where(x => x.HasReadPermission).ToList();
                IngredientFolderNavigation = new FolderNavigationViewModel<ListIngredient>(CachedListIngredients, IngredientFolderChanged);
            }

            if (IsRecipePricesTabVisible)
            {
                CachedListRecipes = (await ApiClient.GetListObjects<ListRecipe>()).Where(x => x.HasReadPermission).ToList();
                RecipeFolderNavigation = new FolderNavigationViewModel<ListRecipe>(CachedListRecipes, RecipeFolderChanged);
            }

            if (IsProductPricesTabVisible)
            {
                CachedListProducts = await AllProductsCache.GetProductsForFolder();
                ProductFolderNavigation = new FolderNavigationViewModel<ListProduct>(CachedListProducts, ProductFolderChanged);
            }
        }

        /// <summary>
        /// A new collection is built on every call and assigned to Buttons as a whole, so the view
        /// receives one change notification. Save, save-and-close and close are always enabled
        /// through their () =&gt; true predicates.
        /// </summary>
        protected void CreateButtonBar()
        {
            NorrorelMenuItemCollection collection = new NorrorelMenuItemCollection();

            NorrorelMenuButton buttonSaveAndClose = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
            NorrorelMenuButton buttonSave = ButtonBuilder.CreateSaveButton(this, () => true, 20);
            NorrorelMenuButton buttonClose = ButtonBuilder.CreateCloseButton(this, () => true, 50);

            collection.Add(buttonSaveAndClose);
            collection.Add(buttonSave);
            collection.Add(buttonClose);

            // The reset command runs ResetOverlays and is gated by CanExecuteResetOverlays.
            // WithIsVisible receives the bool value of HasFunctionResetOverlays at build time, so
            // later changes to that property have no effect until CreateButtonBar runs again.
            collection.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.Create(ResetOverlays, () => CanExecuteResetOverlays), () => true, false).WithIsVisible(HasFunctionResetOverlays));

            Buttons = collection;
        }

        /// <summary>
        /// The ingredient tab depends only on its function permission, unlike the recipe and
        /// product tabs, which also check the entity's SetPricesFor.
        /// </summary>
        public bool IsIngredientPricesTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabIngredientPrices);

        /// <summary>
        /// Readable by derived classes, but only this class can replace the list, which happens in
        /// OnInitialized.
        /// </summary>
        protected List<ListIngredient> CachedListIngredients
        {
            get => _cachedListIngredients;
            private set
            {
                if (Equals(_cachedListIngredients, value))
                {
                    return;
                }

                _cachedListIngredients = value;
                OnPropertyChanged(nameof(CachedListIngredients));
            }
        }

        private FolderNavigationViewModel<ListIngredient> _ingredientFolderNavigation;
        private IFilterControlViewModel _ingredientFilterControlViewModel;
        private List<ListIngredient> _cachedListIngredients = new List<ListIngredient>();
        
        public FolderNavigationViewModel<ListIngredient> IngredientFolderNavigation
        {
            get => _ingredientFolderNavigation;
            set
            {
                if (Equals(_ingredientFolderNavigation, value))
                {
                    return;
                }

                _ingredientFolderNavigation = value;
                OnPropertyChanged(nameof(IngredientFolderNavigation));
            }
        }

        protected abstract void OnIngredientFilterControlQueryResultChanged();
        /// <summary>
        /// Passed to IngredientFolderNavigation as its folder-change callback. It receives the
        /// token, the selected folder and the ids supplied by the navigation.
        /// </summary>
        protected abstract void IngredientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds);

        public IFilterControlViewModel IngredientFilterControlViewModel
        {
            get => _ingredientFilterControlViewModel;
            set
            {
                if (Equals(_ingredientFilterControlViewModel, value))
                {
                    return;
                }

                _ingredientFilterControlViewModel = value;
                OnPropertyChanged(nameof(IngredientFilterControlViewModel));
            }
        }

        /// <summary>
        /// The recipe tab needs the permission and a SetPricesFor value of either
        /// IngredientsAndRecipes or IngredientRecipesAndProducts. Entity is read through a
        /// null-conditional access.
        /// </summary>
        public bool IsRecipePricesTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabRecipePrices) && (Entity?.SetPricesFor == BestmixSetPricesFor.IngredientsAndRecipes || Entity?.SetPricesFor == BestmixSetPricesFor.IngredientRecipesAndProducts);

        private List<ListRecipe> _cachedListRecipes = new List<ListRecipe>();

        public List<ListRecipe> CachedListRecipes
        {
            get => _cachedListRecipes;
            set
            {
                if (Equals(_cachedListRecipes, value))
                {
                    return;
                }

                _cachedListRecipes = value;
                OnPropertyChanged(nameof(CachedListRecipes));
            }
        }

        private FolderNavigationViewModel<ListRecipe> _recipeFolderNavigation;

        public FolderNavigationViewModel<ListRecipe> RecipeFolderNavigation
        {
            get => _recipeFolderNavigation;
            set
            {
                if (Equals(_recipeFolderNavigation, value))
                {
                    return;
                }

                _recipeFolderNavigation = value;
                OnPropertyChanged(nameof(RecipeFolderNavigation));
            }
        }

        private IFilterControlViewModel _recipeFilterControlViewModel;

        public IFilterControlViewModel RecipeFilterControlViewModel
        {
            get => _recipeFilterControlViewModel;
            set
            {
                if (Equals(_recipeFilterControlViewModel, value))
                {
                    return;
                }

                _recipeFilterControlViewModel = value;
                OnPropertyChanged(nameof(RecipeFilterControlViewModel));
            }
        }

        protected abstract void OnRecipeFilterControlQueryResultChanged();
        protected abstract void RecipeFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds);

        /// <summary>
        /// The product tab accepts only IngredientRecipesAndProducts, so any price list that shows
        /// products also meets the SetPricesFor condition of the recipe tab.
        /// </summary>
        public bool IsProductPricesTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabProductPrices) && Entity?.SetPricesFor == BestmixSetPricesFor.IngredientRecipesAndProducts;

        private AllProductsCache _allProductsCache;

        /// <summary>
        /// The cache supplies the product list in OnInitialized through GetProductsForFolder; it is
        /// set in the constructor and derived classes may also use it.
        /// </summary>
        protected AllProductsCache AllProductsCache
        {
            get => _allProductsCache;
            set
            {
                if (Equals(_allProductsCache, value))
                {
                    return;
                }

                _allProductsCache = value;
                OnPropertyChanged(nameof(AllProductsCache));
            }
        }

        /// <summary>
        /// Starts as an empty list, so bindings see no products rather than null when the product
        /// tab is hidden.
        /// </summary>
        private List<ListProduct> _cachedListProducts = new List<ListProduct>();

        public List<ListProduct> CachedListProducts
        {
            get => _cachedListProducts;
            set
            {
                if (Equals(_cachedListProducts, value))
                {
                    return;
                }

                _cachedListProducts = value;
                OnPropertyChanged(nameof(CachedListProducts));
            }
        }

        private FolderNavigationViewModel<ListProduct> _productFolderNavigation;

        public FolderNavigationViewModel<ListProduct> ProductFolderNavigation
        {
            get => _productFolderNavigation;
            set
            {
                if (Equals(_productFolderNavigation, value))
                {
                    return;
                }

                _productFolderNavigation = value;
                OnPropertyChanged(nameof(ProductFolderNavigation));
            }
        }

        private IFilterControlViewModel _productFilterControlViewModel;

        public IFilterControlViewModel ProductFilterControlViewModel
        {
            get => _productFilterControlViewModel;
            set
            {
                if (Equals(_productFilterControlViewModel, value))
                {
                    return;
                }

                _productFilterControlViewModel = value;
                OnPropertyChanged(nameof(ProductFilterControlViewModel));
            }
        }

        protected abstract void OnProductFilterControlQueryResultChanged();
        /// <summary>
        /// Passed to ProductFolderNavigation in OnInitialized. It is called only when the product
        /// tab was visible at initialization.
        /// </summary>
        protected abstract void ProductFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds);
    }
}
