/*
 * Drives the edit screen for a material price list: a header form for customer, currency,
 * save-as-nutrient and which material types get prices, plus four child price-list view models
 * (ingredients, recipes, products, packaging), each shown on its own tab. OnInitialized loads
 * currencies and creates the child view models before the base runs. OnAfterEntityOpened then
 * works out the customer-specific state, picks the visual currency and hands the entity to every
 * child. Changing the material types that get prices can clear stored recipe or product prices
 * after the user confirms. The overlay buttons open site or customer overlay windows for saved
 * general lists, then make every child refresh its prices.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists
{
    /// <summary>
    /// Edit view model for one MaterialPriceList entity; it also reports per-tab bound fields so
    /// tab validation can map errors to tabs.
    /// </summary>
    public class MaterialPriceListEditViewModel : EditViewModelBase<MaterialPriceList>, IHasEntityWithPermissionVersion, IHasTabIndexValidation
    {
        #region Private fields

        /// <summary>
        /// Built from ClientContext in both constructors; only its EnablePackaging flag is read
        /// here, for packaging tab visibility.
        /// </summary>
        private readonly Domain.Helpers.ApplicationSettings _applicationSettings;
        /// <summary>
        /// Currency units, fetched with a filter on the currency unit subtype; used as the currency
        /// lookup options and to resolve VisualCurrency from Entity.UnitId.
        /// </summary>
        private IEnumerable<ListUnit> _allCurrencies;
        /// <summary>
        /// Handed to the product price child when it is created and to every overlay window opened
        /// from the button bar.
        /// </summary>
        private AllProductsCache _allProductsCache;
        private IngredientPriceListViewModel _ingredientPriceListViewModel = null!;
        private RecipePriceListViewModel _recipePriceListViewModel = null!;
        private ProductPriceListViewModel _productPriceListViewModel = null!;
        private PackagingPriceListViewModel _packagingPriceListViewModel = null!;
        /// <summary>
        /// Currency whose Id matches Entity.UnitId, chosen when the entity is opened; its Id is
        /// written back to the user setting before an overlay window opens.
        /// </summary>
        private ListUnit _visualCurrency = null!;
        private bool _isCustomerSpecific;
        private bool _isCustomerEnabled;
        private bool _refreshFilterOnSave;

        /// <summary>
        /// Tab positions; GetFieldsOnTab uses the same numbers 0 to 4 as literals, so renumbering a
        /// tab means changing both places.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexIngredientPrices = 1;
        private const int TabIndexRecipePrices = 2;
        private const int TabIndexProductPrices = 3;
        private const int TabIndexPackagingPrices = 4;

        /// <summary>
        /// Decimal counts read from user settings in OnInitialized, defaulting to 2 when the
        /// setting is absent; they are passed to the overlay windows.
        /// </summary>
        private int _priceValuesDecimals;
        private int _consumptionDecimals;
        /// <summary>
        /// Description of the consumption weight unit from the working data set, or null when that
        /// unit is missing; only the single-site overlay window receives it.
        /// </summary>
        private string _unitDescription;

        #endregion

        #region Properties

        /// <summary>
        /// Builds HTML for the detail line: the bold code and description, followed by the customer
        /// in italics when the list belongs to a customer. For example, code "P1", description
        /// "Base" and no customer give "&lt;b&gt;P1 - Base&lt;/b&gt;"; with customer "C1" the
        /// italic part " (translated Customer label C1)" is appended.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                return string.Join(string.Empty,
                    "<b>",
                    Entity.Code + " - " + Entity.DescriptionOrNoDescription,
                    "</b>",
                    Entity.CustomerId == DomainRowIds.IdNoCustomer 
                        ? string.Empty
                        : string.Join(string.Empty,
                            "<i>",
                            " (" + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Entity.Customer?.DescriptionOrNoDescription + ")",
                            "</i>"));
            }
        }

        /// <summary>
        /// Set this before OnInitialized runs so the value reaches the product price child:
        /// InitializeTabs copies it only when it constructs that child, and later changes here are
        /// not passed on.
        /// </summary>
        public AllProductsCache AllProductsCache
        {
            get => _allProductsCache;
            set
            {
                if (Equals(_allProductsCache, value))
                    return;
                _allProductsCache = value;
                OnPropertyChanged();
            }
        }

        public IngredientPriceListViewModel IngredientPriceListViewModel
        {
            get => _ingredientPriceListViewModel;
            set
            {
                if (Equals(_ingredientPriceListViewModel, value))
                    return;
                _ingredientPriceListViewModel = value;
                OnPropertyChanged();
            }
        }

        public RecipePriceListViewModel RecipePriceListViewModel
        {
            get => _recipePriceListViewModel;
            set
            {
                if (Equals(_recipePriceListViewModel, value))
                    return;
                _recipePriceListViewModel = value;
                OnPropertyChanged();
            }
        }

        public ProductPriceListViewModel ProductPriceListViewModel
        {
            get => _productPriceListViewModel;
            set
            {
                if (Equals(_productPriceListViewModel, value))
                    return;
                _productPriceListViewModel = value;
                OnPropertyChanged();
            }
        }

        public PackagingPriceListViewModel PackagingPriceListViewModel
        {
            get => _packagingPriceListViewModel;
            set
            {
                if (Equals(_packagingPriceListViewModel, value))
                    return;
                _packagingPriceListViewModel = value;
                OnPropertyChanged();
            }
        }

        public ListUnit VisualCurrency
        {
            get => _visualCurrency;
            set
            {
                if (Equals(_visualCurrency, value))
                    return;
                _visualCurrency = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates whether the current material price list is a customer specific overlay list.
        /// </summary>
        public bool IsCustomerSpecific
        {
            // The setter also raises change notifications for PermissionVersionName and the three
            // HasAccess properties, because their fallback permission version depends on this
            // flag.
            get => _isCustomerSpecific;
            private set
            {
                if (_isCustomerSpecific == value) 
                    return;
                _isCustomerSpecific = value;
                OnPropertyChanged(nameof(PermissionVersionName));
                OnPropertyChanged(nameof(HasAccessCreate));
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(HasAccessUpdate));
                OnPropertyChanged(nameof(IsCustomerSpecific));
            }
        }

        /// <summary>
        /// For a general material price list, determines whether an <see cref="Entity"/> can become a customer specific overlay list.
        /// </summary>
        public bool IsCustomerEnabled
        {
            get => _isCustomerEnabled;
            private set
            {
                if (_isCustomerEnabled == value) 
                    return;
                _isCustomerEnabled = value;
                OnPropertyChanged(nameof(IsCustomerEnabled));
            }
        }

        /// <summary>
        /// Set to true when a save happens which requires filter tabs be recreated against potentially new filter settings (e.g. a different customer). Set back to false after first save that does require re-initialization.
        /// </summary>
        public bool RefreshFilterOnSave
        {
            get => _refreshFilterOnSave;
            set
            {
                if (_refreshFilterOnSave == value) 
                    return;
                _refreshFilterOnSave = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates whether the "Ingredient prices" tab can be seen by the current user. A user must have access to this tab and Show hidden rights.
        /// </summary>
        public bool IsIngredientPricesTabVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabIngredientPrices) &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Indicates whether the "Recipe prices" tab can be seen by the current user. A user must have access to this tab and Show hidden rights, and the price list must set prices for recipes.
        /// </summary>
        public bool IsRecipePricesTabVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabRecipePrices) &&
            (Entity?.SetPricesFor == BestmixSetPricesFor.IngredientsAndRecipes ||
             Entity?.SetPricesFor == BestmixSetPricesFor.IngredientRecipesAndProducts) &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Indicates whether the "Product prices" tab can be seen by the current user. A user must have access to this tab and Show hidden rights, and the price list must set prices for products.
        /// </summary>
        public bool IsProductPricesTabVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabProductPrices) &&
            Entity?.SetPricesFor == BestmixSetPricesFor.IngredientRecipesAndProducts &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Indicates whether the "Packaging prices" tab can be seen by the current user. A user must have access to this tab and the packaging option enabled.
        /// </summary>
        public bool IsPackagingPricesTabVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_TabPackagingPrices) &&
            _applicationSettings.EnablePackaging;

        /// <summary>
        /// Indicates whether the "Save result in nutrient" (sic) button can be seen i.e. used by the current user. A user must have button editing rights and Show hidden rights.
        /// </summary>
        public bool ShowSavePriceAsNutrient =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_SavePriceAsNutrient) &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Indicates whether the current user's client permissions allow for multiblend consumption filters. Users with Gold or Silver license can access this feature.
        /// </summary>
        public bool HasRequiredMultiblendOption =>
            Permissions.HasFeature(BestmixFeature.MultiblendSilver) ||
            Permissions.HasFeature(BestmixFeature.MultiblendGold);

        /// <summary>
        /// Determines the permission version used for create/read/update checks. Either points to object's specific 'Customer' or 'General' version.
        /// </summary>
        private string PermissionVersionName => IsCustomerSpecific
            ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            : PermissionVersions.HasCustomerPermissionVersion.General.Name;

        /// <summary>
        /// The entity's own PermissionVersionName comes first; only when it is null (or Entity
        /// itself is null) does the IsCustomerSpecific fallback decide between the Customer and
        /// General versions. Read and Update below follow the same rule.
        /// </summary>
        public override bool HasAccessCreate => Permissions.HasDataPermission(
            domainObject: Entity,
            minimumRequiredPermission: EntityPermission.Create,
            permissionVersionName: Entity?.PermissionVersionName ?? PermissionVersionName);

        public override bool HasAccessRead => Permissions.HasDataPermission(
            domainObject: Entity,
            minimumRequiredPermission: EntityPermission.Read,
            permissionVersionName: Entity?.PermissionVersionName ?? PermissionVersionName);

        public override bool HasAccessUpdate => Permissions.HasDataPermission(
            domainObject: Entity,
            minimumRequiredPermission: EntityPermission.Update,
            permissionVersionName: Entity?.PermissionVersionName ?? PermissionVersionName);

        /// <summary>
        /// Indicates whether the "Site prices" button can be seen by the current user. The material price list must not belong to a customer, and the user must be able to manage sites, have button permission and show hidden right.
        /// </summary>
        public bool ShowSitePricesButton =>
            Entity?.CustomerId == DomainRowIds.IdNoCustomer &&
            Permissions.HasFeature(BestmixFeature.ManageSites) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_SitePrices) &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Indicates whether the "Customer prices" button can be seen by the current user. The material price list must not belong to a customer, and the user must have button permission and show hidden right.
        /// </summary>
        public bool ShowCustomerPricesButton =>
            Entity?.CustomerId == DomainRowIds.IdNoCustomer &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.MaterialPriceList_CustomerPrices) &&
            Permissions.HasFeature(BestmixFeature.ShowHidden);

        /// <summary>
        /// Private backing field for the <see cref="SelectedTabIndex"/> property.
        /// </summary>
        private int _selectedTabIndex;

        /// <summary>
        /// The index of the tab which is currently shown. <see cref="TabIndexGeneral"/> for the general tab etc.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) 
                    return;
                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One boolean for each tab, indicating whether that tab currently has errors.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        #endregion

        /// <summary>
        /// Default constructor: a general list whose customer flags stay false until
        /// OnAfterEntityOpened derives IsCustomerSpecific from a saved entity.
        /// </summary>
        public MaterialPriceListEditViewModel()
        {
            _applicationSettings = new Domain.Helpers.ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// Special constructor used when external logic creates and opens a new material price list, for example when managing customer/site specific prices from the 'materials' tab.
        /// </summary>
        /// <param name="isCustomerSpecific">Indicates whether the material price list is customer specific. See <see cref="IsCustomerSpecific"/> for documentation.</param>
        /// <param name="isCustomerEnabled">Indicates whether a general material price list can be made customer specific. See <see cref="IsCustomerEnabled"/> for documentation.</param>
        public MaterialPriceListEditViewModel(bool isCustomerSpecific, bool isCustomerEnabled)
        {
            // The flags go through the private setters, so the permission-related change
            // notifications fire here too.
            _applicationSettings = new Domain.Helpers.ApplicationSettings(ClientContext);
            IsCustomerSpecific = isCustomerSpecific;
            IsCustomerEnabled = isCustomerEnabled;
        }

        /// <summary>
        /// Order matters: currencies and child view models must exist before the tab choice and
        /// before base initialization, and the tab-visibility checks use the permissions and Entity
        /// that are available at that point.
        /// </summary>
        public override async Task OnInitialized()
        {
            _allCurrencies = (await ApiClient.GetListObjects<ListUnit>(new ApiFilter
            {
                { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
            })).ToList();

            InitializeTabs();

            // A new entity opens on the general tab. Otherwise the first visible price tab wins,
            // in the order ingredient, recipe, product, packaging. For example, a user without
            // ShowHidden but with the packaging permission and packaging enabled lands on tab 4,
            // and with none of these visible on tab 0.
            SelectedTabIndex = IsNewlyCreatedEntity
                ? TabIndexGeneral
                : IsIngredientPricesTabVisible
                    ? TabIndexIngredientPrices
                    : IsRecipePricesTabVisible
                        ? TabIndexRecipePrices
                        : IsProductPricesTabVisible
                            ? TabIndexProductPrices
                            : IsPackagingPricesTabVisible
                                ? TabIndexPackagingPrices
                                : TabIndexGeneral;

            // When the user setting is missing, the null-conditional gives null and the value
            // falls back to 2 decimals.
            _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
            _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 2;
            _unitDescription = new WorkingDataSet(ClientContext).ConsumptionWeightUnit?.DescriptionText;

            await base.OnInitialized();
        }

        /// <summary>
        /// Uses ??= so a child view model already assigned through its public setter is kept and
        /// not replaced. Each new child gets this view model as its parent and the current
        /// IsNewlyCreatedEntity value.
        /// </summary>
        private void InitializeTabs()
        {
            IngredientPriceListViewModel ??= new IngredientPriceListViewModel(this) { IsNewlyCreatedEntity = IsNewlyCreatedEntity };
            RecipePriceListViewModel ??= new RecipePriceListViewModel(this) { IsNewlyCreatedEntity = IsNewlyCreatedEntity };
            ProductPriceListViewModel ??= new ProductPriceListViewModel(this) { IsNewlyCreatedEntity = IsNewlyCreatedEntity, AllProductsCache = AllProductsCache };
            PackagingPriceListViewModel ??= new PackagingPriceListViewModel(this) { IsNewlyCreatedEntity = IsNewlyCreatedEntity };
        }

        /// <summary>
        /// Runs after the base has opened the entity. It fixes the customer-specific state,
        /// prepares folders for new lists, resolves the visual currency and then pushes the entity
        /// into each child before awaiting that child's AfterEntityOpen, one child at a time.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Initializing the 'IsCustomerSpecific' property here replaces the need for injecting on opening of this viewmodel if isCustomerSpecific is true
            if (IsNewlyCreatedEntity == false)
            {
                // For a saved list the customer id alone decides: any customer other than the
                // no-customer row makes it customer-specific. A new list keeps the value given to
                // the constructor.
                IsCustomerSpecific = Entity.CustomerId != DomainRowIds.IdNoCustomer;
            }

            // allow folder selection for new price lists
            if (IsNewlyCreatedEntity)
            {
                await SetAllowedFolders();
                // Makes the first save rebuild the filter controls of every tab (see
                // OnAfterEntitySaved), since the saved values, such as the customer, can change
                // what the filters should offer.
                RefreshFilterOnSave = true;
            }

            // reinitialize before setting VisualCurrency since .First() needs available currencies
            _allCurrencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter
            {
                { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
            });

            // The entity's currency id is stored as the user's visual currency setting, and the
            // matching currency becomes VisualCurrency. First throws InvalidOperationException if
            // no fetched currency has that id.
            var entityUnitId = Entity.UnitId;
            VisualCurrencyUserSetting = entityUnitId;
            VisualCurrency = _allCurrencies.First(x => x.Id == entityUnitId);

            // Each child is null-checked because its public setter can replace it; every child
            // receives the same Entity instance.
            if (IngredientPriceListViewModel != null)
            {
                IngredientPriceListViewModel.UpdateEntity(Entity);
                await IngredientPriceListViewModel.AfterEntityOpen();
            }

            if (RecipePriceListViewModel != null)
            {
                RecipePriceListViewModel.UpdateEntity(Entity);
                await RecipePriceListViewModel.AfterEntityOpen();
            }

            if (ProductPriceListViewModel != null)
            {
                ProductPriceListViewModel.UpdateEntity(Entity);
                await ProductPriceListViewModel.AfterEntityOpen();
            }

            if (PackagingPriceListViewModel != null)
            {
                PackagingPriceListViewModel.UpdateEntity(Entity);
                await PackagingPriceListViewModel.AfterEntityOpen();
            }
        }

        /// <summary>
        /// After a save that was flagged through RefreshFilterOnSave, the filter control of each
        /// existing child is recreated, one after another; the flag is then cleared so later saves
        /// skip this work.
        /// </summary>
        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            if (RefreshFilterOnSave)
            {
                if (IngredientPriceListViewModel != null)
                    await IngredientPriceListViewModel.CreateFilterControl();

                if (RecipePriceListViewModel != null)
                    await RecipePriceListViewModel.CreateFilterControl();

                if (ProductPriceListViewModel != null)
                    await ProductPriceListViewModel.CreateFilterControl();

                if (PackagingPriceListViewModel != null)
                    await PackagingPriceListViewModel.CreateFilterControl();

                RefreshFilterOnSave = false;
            }
        }

        /// <summary>
        /// Adds two dropdown buttons to group 100, one for site overlay prices (priority 63) and
        /// one for customer overlay prices (priority 65). Visibility is checked on the fly through
        /// ShowSitePricesButton and ShowCustomerPricesButton, access through HasAccessRead, and
        /// every sub-command can run only while the list has no customer.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            var norrorelButtonSitesPrices = new NorrorelMenuButton(
                    token: BestmixToken.ShortcutButton_SiteOverlayPrices,
                    image: BestmixImage.SitePrice,
                    command: null,
                    hasAccess: () => HasAccessRead,
                    priority: 63)
                {
                    Type = NorrorelMenuButton.ButtonType.DropdownButton,
                }
                .WithDynamicIsVisible(() => ShowSitePricesButton);
            // The per-site entry's label takes the lower-cased translated site type name as a
            // parameter; AutomationTokenParams carries the same token untranslated.
            norrorelButtonSitesPrices.Add(
                new NorrorelMenuButton(
                    token: BestmixToken.Button_OverlayPerEntity.WithParams(BestmixDomainType.Site.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    image: null,
                    command: CommandBuilder.CreateAsync(
                        ShowOverlaysSingleSite, 
                        () => Entity?.CustomerId == DomainRowIds.IdNoCustomer),
                    hasAccess: () => HasAccessRead)
                {
                    AutomationTokenParams = [BestmixDomainType.Site.TranslateToken],
                },
                new NorrorelMenuButton(
                    token: BestmixToken.Button_OverlayMultipleSites,
                    image: null,
                    command: CommandBuilder.CreateAsync(
                        ShowOverlaysMultipleSites,
                        () => Entity?.CustomerId == DomainRowIds.IdNoCustomer),
                    hasAccess: () => HasAccessRead)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal,
                }
            );

            buttonGroupsCollection.AddToSpecificGroup(
                100,
                norrorelButtonSitesPrices);

            // The customer list is fetched once, when the bar is built. existingCustomers is a
            // captured local, so the per-customer command's can-execute state reflects customers
            // that existed at that moment.
            var customers = await ApiClient.GetListObjects<ListCustomer>();
            var existingCustomers = customers.Any(x => x.Id != DomainRowIds.IdNoCustomer);
            var norrorelButtonCustomerPrices = new NorrorelMenuButton(
                    token: BestmixToken.ShortcutButton_CustomerOverlayPrices,
                    image: BestmixImage.CustomerPrice,
                    command: null,
                    hasAccess: () => HasAccessRead,
                    65)
                {
                    Type = NorrorelMenuButton.ButtonType.DropdownButton,
                }
                .WithDynamicIsVisible(() => ShowCustomerPricesButton);
            // The per-customer entry also needs at least one real customer; the multiple-customer
            // entry checks only that this list has no customer.
            norrorelButtonCustomerPrices.Add(
                new NorrorelMenuButton(
                    token: BestmixToken.Button_OverlayPerEntity.WithParams(BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    image: null,
                    command: CommandBuilder.CreateAsync(
                        ShowOverlaysSingleCustomer,
                        () => Entity?.CustomerId == DomainRowIds.IdNoCustomer && existingCustomers),
                    hasAccess: () => HasAccessRead)
                {
                    AutomationTokenParams = [BestmixDomainType.Customer.TranslateToken],
                },
                new NorrorelMenuButton(
                    token: BestmixToken.Button_OverlayMultipleCustomers,
                    image: null,
                    command: CommandBuilder.CreateAsync(
                        ShowOverlaysMultipleCustomers,
                        () => Entity?.CustomerId == DomainRowIds.IdNoCustomer),
                    hasAccess: () => HasAccessRead)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal,
                }
            );

            buttonGroupsCollection.AddToSpecificGroup(
                100,
                norrorelButtonCustomerPrices);
        }

        /// <summary>
        /// Builds the header form. The customer field is editable only for a new list that is both
        /// customer-specific and customer-enabled; in every other case it is a read-only text shown
        /// only for customer-specific lists. Currency is always present, while the save-as-nutrient
        /// and set-prices-for fields depend on the user's rights.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<MaterialPriceList> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            if (IsCustomerSpecific && IsNewlyCreatedEntity && IsCustomerEnabled)
            {
                // editable only for new entries to which the user wants to set as customer specific
                var customers = await ApiClient.GetListObjects<ListCustomer>();

                // Keeps only customers for which the user may create a price list through the
                // CustomerId security property, checked under the Customer permission version.
                var permittedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(
                    customers,
                    BestmixDomainType.MaterialPriceList,
                    nameof(MaterialPriceList.CustomerId),
                    EntityPermission.Create,
                    new HashSet<string>
                    {
                        PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                    },
                    takePermissionFromList: true);

                formContext.AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_Customer,
                    x => x.Customer,
                    permittedCustomers,
                    null,
                    null,
                    null,
                    false,
                    false,
                    null,
                    false,
                    false,
                    null,
                    true);
            }
            else
            {
                // only one option can be displayed if the entity was already saved OR if the user created a new general material price list where they didn't enable adding customer-specific prices
                formContext.AddFieldText(
                    BestmixToken.Field_Customer,
                    x => x.Customer,
                    DisplayWidth.Wide3)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => IsCustomerSpecific);
            }

            // Currency lookup over the fetched currency units, without a clear option and without
            // null input, so a list always has a currency.
            formContext.AddFieldForeignKeyLookup(this,
                this,
                BestmixToken.Field_Currency, 
                x => x.Unit,
                _allCurrencies)
                .WithHideClear(true)
                .WithAllowNullInput(false);

            if (ShowSavePriceAsNutrient)
            {
                // Offers only nutrients the user can read that are quantitative and measured in a
                // currency unit, since a price is stored into them.
                var nutrients = await ApiClient.GetListObjects<ListNutrient>(new ApiFilter
                {
                    { nameof(ISecurityItem.HasReadPermission), true.ToString() },
                    { nameof(ListNutrient.UnitTypeName), BestmixUnitType.CurrencyUnit.Name },
                    { nameof(ListNutrient.DomainSubTypeName), BestmixNutrientType.QuantitativeNutrient.Name }
                });

                formContext.AddFieldForeignKeyLookup(this, this, 
                    BestmixToken.Field_SavePriceAsNutrient, 
                    x => x.SavePriceAsNutrient, 
                    nutrients);
            }

            // The set-prices-for choice needs the ShowHidden feature, like the recipe and product
            // tabs it controls; changes go through OnSetPricesForChange, not straight into the
            // binding.
            if (Permissions.HasFeature(BestmixFeature.ShowHidden))
            {
                formContext.AddFieldEnumLookup<MaterialPriceList, BestmixSetPricesFor>(BestmixToken.Field_SetPricesFor,
                    x => x.SetPricesForName, BestmixSetPricesFor.GetAll(), OnSetPricesForChange, DisplayWidth.Auto)
                    .WithHideClear(true);
            }
        }

        /// <summary>
        /// Writes the new value first so GetMaterialTypeNamesToClear can compare old with new. If
        /// stored prices would become unreachable, the user is asked; Yes clears them in the
        /// matching children and on the server, while any other answer restores the old value and
        /// returns without touching tab visibility.
        /// </summary>
        private async Task OnSetPricesForChange(string arg)
        {
            var oldValue = Entity.SetPricesForName;
            Entity.SetPricesForName = arg;
            var typesToClear = GetMaterialTypeNamesToClear(oldValue);
            if (typesToClear.Any())
            {
                var bevestig = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AreYouSureYouWantChangePriceSettings,
                    BestmixToken.MsgBox_SetPricesTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

                // Only an explicit true counts as consent; a false or null result takes the
                // restore branch.
                if (bevestig == true)
                {
                    // Local prices are nulled first, so the open tabs already show the cleared
                    // state when the shared function clears the stored values for the same type
                    // names.
                    if (typesToClear.Contains(BestmixDomainType.Recipe.Name))
                        ResetPriceListViewModel(RecipePriceListViewModel);
                    if (typesToClear.Contains(BestmixDomainType.Product.Name))
                        ResetPriceListViewModel(ProductPriceListViewModel);

                    await ExecuteSharedFunction(SharedFunction.ClearMaterialPriceValues, Entity, new FunctionArgument().WithStringList(typesToClear));
                }
                else
                {
                    Entity.SetPricesForName = oldValue;
                    NotifyOfPropertyChange(nameof(Entity.SetPricesForName));
                    return;
                }
            }

            // Recipe and product tab visibility depends on SetPricesFor, so both are re-evaluated
            // after every change that is kept.
            NotifyOfPropertyChange(nameof(IsRecipePricesTabVisible));
            NotifyOfPropertyChange(nameof(IsProductPricesTabVisible));
        }

        /// <summary>
        /// Returns the material type names whose stored prices would be lost by moving from
        /// oldSetPricesForName to the entity's current value, listing a type only if its tab holds
        /// at least one price with a value. For example, going from ingredients, recipes and
        /// products to ingredients only, with one product price and one recipe price set, gives
        /// [Product, Recipe]. Moving to a wider setting, or leaving prices with no values, gives an
        /// empty list.
        /// </summary>
        private List<string> GetMaterialTypeNamesToClear(string oldSetPricesForName)
        {
            if (oldSetPricesForName == BestmixSetPricesFor.IngredientRecipesAndProducts.Name)
            {
                if (Entity.SetPricesForName == BestmixSetPricesFor.IngredientsAndRecipes.Name)
                {
                    if (ProductPriceListViewModel.PriceValues.Any(x => x.Price.HasValue))
                    {
                        return [BestmixDomainType.Product.Name];
                    }
                }

                if (Entity.SetPricesForName == BestmixSetPricesFor.Ingredients.Name)
                {
                    var list = new List<string>();
                    if (ProductPriceListViewModel.PriceValues.Any(x => x.Price.HasValue))
                    {
                        list.Add(BestmixDomainType.Product.Name);
                    }

                    if (RecipePriceListViewModel.PriceValues.Any(x => x.Price.HasValue))
                    {
                        list.Add(BestmixDomainType.Recipe.Name);
                    }

                    return list;
                }
            }

            // Also reached when the old value was the widest setting and the new one is
            // IngredientsAndRecipes with no product prices; that case fails this test and ends
            // with an empty list.
            if (oldSetPricesForName == BestmixSetPricesFor.IngredientsAndRecipes.Name && 
                    Entity.SetPricesForName == BestmixSetPricesFor.Ingredients.Name)
            {
                if (RecipePriceListViewModel.PriceValues.Any(x => x.Price.HasValue))
                    return 
                        [BestmixDomainType.Recipe.Name];
            }

            return [];
        }

        /// <summary>
        /// Sets every filled price in the child to null and then refreshes its filter items so the
        /// displayed rows match the cleared values.
        /// </summary>
        private static void ResetPriceListViewModel<TListObject>(PriceListViewModel<TListObject> viewModel) where TListObject : class, IListObject, IMaterial, IHasCustomer
        {
            foreach (var priceValue in viewModel.PriceValues.Where(x => x.Price.HasValue))
            {
                priceValue.Price = null;
            }

            viewModel.FilterControlViewModel.RefreshFilterItems();
        }

        /// <summary>
        /// Stored in user settings as the Id's string form, for example "5" for Id 5, and read back
        /// through FromJson&lt;int?&gt;. The setter skips the write when the stored value already
        /// matches.
        /// </summary>
        public int? VisualCurrencyUserSetting
        {
            get => UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsMaterialPriceList_VisualCurrencyId.Name).FromJson<int?>();
            set
            {
                if (VisualCurrencyUserSetting == value)
                    return;

                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsMaterialPriceList_VisualCurrencyId.Name, value.ToString());
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forwards the chosen currency to the four children in a fixed order, each awaited in
        /// turn. There is no null check, so the children must already exist, which InitializeTabs
        /// ensures.
        /// </summary>
        public async Task ApplyVisualCurrency(ListUnit currency)
        {
            await IngredientPriceListViewModel.ApplyVisualCurrency(currency);
            await RecipePriceListViewModel.ApplyVisualCurrency(currency);
            await ProductPriceListViewModel.ApplyVisualCurrency(currency);
            await PackagingPriceListViewModel.ApplyVisualCurrency(currency);
        }

        private List<ListFolder> _allowedFolders = null!;
        /// <summary>
        /// Folders offered when choosing a folder for a new list; filled by SetAllowedFolders.
        /// </summary>
        public List<ListFolder> AllowedFolders
        {
            get => _allowedFolders;
            set
            {
                if (Equals(_allowedFolders, value))
                    return;

                _allowedFolders = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fetches all folders and keeps those for material price lists on which the user has
        /// Create permission through the FolderId security property, sorted by display value. If
        /// the entity's current folder is not among them, the folder key is cleared through the
        /// SetForeignKey API function with a null int. isCopyToExisting is not read.
        /// </summary>
        public async Task SetAllowedFolders(bool isCopyToExisting = false)
        {
            var folders = await ApiClient.GetListObjects<ListFolder>();
            folders = folders.Where(x => x.DomainTypeName == BestmixDomainType.MaterialPriceList.Name).ToList();
            // Uses the entity's permission version when it has one, otherwise the
            // customer-specific or general fallback.
            folders = Permissions.FilterForGivenDomainTypeSecurityProperty(
                    folders,
                    BestmixDomainType.MaterialPriceList,
                    nameof(DomainObjectWithCodeDescFolder.FolderId),
                    EntityPermission.Create,
                    new HashSet<string>
                    {
                        Entity.PermissionVersionName ?? PermissionVersionName
                    },
                    takePermissionFromList: true)
                .OrderBy(x => x.DisplayValue)
                .ToList();
            AllowedFolders = folders.ToList();

            var allowedFolderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));
            if (!allowedFolderIds.Contains(Entity.FolderId))
            {
                await Norrorel.Framework.NorrorelEnums.NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(
                    apiFunction: NorrorelApiFunction.SetForeignKey,
                    domainObject: Entity,
                    functionArgument: new FunctionArgument().WithString("FolderId").WithInt((int?)null));
            }
        }

        /// <summary>
        /// Returns the names of fields bound on a tab so validation errors can be assigned to it:
        /// tab 0 uses the header form, and tabs 1 to 4 use the matching child's
        /// VisualCurrencyContext. Any other index gives an empty list.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex switch
            {
                0 => TabValidator.GetBoundFields(
                    HeaderFormContext),
                1 => TabValidator.GetBoundFields(
                    IngredientPriceListViewModel.VisualCurrencyContext),
                2 => TabValidator.GetBoundFields(
                    RecipePriceListViewModel.VisualCurrencyContext),
                3 => TabValidator.GetBoundFields(
                    ProductPriceListViewModel.VisualCurrencyContext),
                4 => TabValidator.GetBoundFields(
                    PackagingPriceListViewModel.VisualCurrencyContext),
                _ => []
            };
        }

        /// <summary>
        /// Site overlay for one site. A new, unsaved list only gets an information box. Pending
        /// edits must first be resolved through HandlePendingChanges, and a false result cancels
        /// the action. The visual currency is then stored so the window starts from it, and once
        /// the awaited ShowWindow returns, every child refreshes its prices.
        /// </summary>
        private async Task ShowOverlaysSingleSite()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(
                        BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue),
                    BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue),
                    MsgBoxButton.OK,
                    MsgBoxImage.Information);
                return;
            }

            if (await HasPendingChanges())
            {
                // The confirm action reloads the data with RefreshData(false) before the window
                // opens.
                if (!await HandlePendingChanges(confirmAction: async () =>
                    {
                        await RefreshData(false);
                    }))
                    return;
            }

            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(
                new ManageSingleSiteOverlayMaterialPricesViewModel(
                    Entity,
                    _priceValuesDecimals,
                    _consumptionDecimals,
                    _unitDescription,
                    HasRequiredMultiblendOption,
                    AllProductsCache),
                true,
                this);
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Same guard sequence as the single-site action, but the window gets only the entity, the
        /// price decimals and the products cache.
        /// </summary>
        private async Task ShowOverlaysMultipleSites()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(
                        BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue),
                    BestmixToken.ShortcutButton_SiteOverlayPrices,
                    MsgBoxButton.OK,
                    MsgBoxImage.Information);
                return;
            }

            if (await HasPendingChanges())
            {
                if (!await HandlePendingChanges(confirmAction: async () =>
                    {
                        await RefreshData(false);
                    }))
                    return;
            }

            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(
                new ManageMultipleSiteOverlayMaterialPricesViewModel(
                    Entity,
                    _priceValuesDecimals,
                    AllProductsCache),
                true,
                this);
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Same guard sequence as the site actions, using the customer overlay button text in the
        /// message; the window gets the entity, the price decimals and the products cache.
        /// </summary>
        private async Task ShowOverlaysSingleCustomer()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(
                        BestmixToken.ShortcutButton_CustomerOverlayPrices.TokenTranslatedValue),
                    BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(BestmixToken.ShortcutButton_CustomerOverlayPrices.TokenTranslatedValue),
                    MsgBoxButton.OK,
                    MsgBoxImage.Information);
                return;
            }

            if (await HasPendingChanges())
            {
                if (!await HandlePendingChanges(confirmAction: async () =>
                    {
                        await RefreshData(false);
                    }))
                    return;
            }

            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(
                new ManageSingleCustomerOverlayMaterialPricesViewModel(
                    Entity,
                    _priceValuesDecimals,
                    AllProductsCache),
                true,
                this);
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Same guard sequence for several customers; the information box uses the button token
        /// itself as its title.
        /// </summary>
        private async Task ShowOverlaysMultipleCustomers()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(
                        BestmixToken.ShortcutButton_CustomerOverlayPrices.TokenTranslatedValue),
                    BestmixToken.ShortcutButton_CustomerOverlayPrices,
                    MsgBoxButton.OK,
                    MsgBoxImage.Information);
                return;
            }

            if (await HasPendingChanges())
            {
                if (!await HandlePendingChanges(confirmAction: async () =>
                    {
                        await RefreshData(false);
                    }))
                    return;
            }

            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(
                new ManageMultipleCustomerOverlayMaterialPricesViewModel(
                    Entity,
                    _priceValuesDecimals,
                    AllProductsCache),
                true,
                this);
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Throws if VisualCurrency has not been set, which OnAfterEntityOpened does on every open.
        /// </summary>
        private void UpdateVisualCurrencyUserSettingToCurrent()
        {
            // prices may have been modified, so set the 'current' visual currency as latest visual currency
            VisualCurrencyUserSetting = VisualCurrency.Id;
        }

        /// <summary>
        /// Awaits each child's refresh in turn, in the same order as the tabs. It is called after
        /// every overlay window returns, so prices changed there show up in these tabs.
        /// </summary>
        public async Task RefreshAndApplyPricesExtraFunctions()
        {
            await IngredientPriceListViewModel.RefreshAndApplyPricesExtraFunctions();
            await RecipePriceListViewModel.RefreshAndApplyPricesExtraFunctions();
            await ProductPriceListViewModel.RefreshAndApplyPricesExtraFunctions();
            await PackagingPriceListViewModel.RefreshAndApplyPricesExtraFunctions();
        }
    }
}
