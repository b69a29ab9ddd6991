/*
 * Serves as the view model of the edit screen for an ingredient price list. It shows one grid row
 * per ingredient (IngredientPriceValueDto) and writes cell edits back into the entity's
 * IngredientPriceValues after converting them to base units. The grid's items come from
 * PriceValues, and its fixed filter is the AND of four filters kept apart (folder, working data
 * set customer, price view, site); each filter setter also raises a change for the combined
 * IngredientPricesFilter. A "visual" currency, kept in a user setting, controls the currency
 * prices are shown in. RefreshAndApplyPricesExtraFunctions rebuilds the filter button, the filters
 * and the currency selector and reapplies that currency after the entity opens and after each
 * overlay dialog. The button bar opens site and customer overlay dialogs and queues a backend
 * save-price-as-nutrient job; each of these first needs a saved entity and resolved pending
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.HasIngredientPrices;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelists;
using Bestmix.Domain.FunctionArguments.IngredientPricelist;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.IngredientPricelists
{
    /// <summary>
    /// Edit view model for IngredientPricelist. It exposes a permission version through
    /// IHasEntityWithPermissionVersion and supplies the bound fields of each tab through
    /// GetFieldsOnTab for IHasTabIndexValidation.
    /// </summary>
    public class IngredientPricelistEditViewModel : EditViewModelBase<IngredientPricelist>, IHasEntityWithPermissionVersion, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab 0 holds the header form and tab 1 the price grid with its visual currency selector.
        /// OnInitialized uses these to pick the starting tab, and GetFieldsOnTab uses them to map a
        /// tab to its form contexts.
        /// </summary>
        const int TabIndexGeneral = 0;
        const int TabIndexPrices = 1;

        /// <summary>
        /// One error flag per tab index, sized for ten tabs although this class defines only
        /// indices 0 and 1.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        /// <summary>
        /// Builds the detail header as markup: the bold "code - description", followed by an italic
        /// customer part only when CustomerId is not -1. For example, code P1, description Base and
        /// customer Farm A on CustomerId 5 give "&lt;b&gt;P1 - Base&lt;/b&gt;&lt;i&gt;
        /// (&lt;customer label&gt; Farm A)&lt;/i&gt;", while CustomerId -1 gives only the bold
        /// part.
        /// </summary>
        protected override string DetailLine  
            =>

                string.Join(string.Empty, "<b>", Entity.Code + " - " + Entity.DescriptionOrNoDescription, "</b>",
                  Entity.CustomerId != -1 ? string.Join(string.Empty, "<i>", $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})", "</i>") : string.Empty);

        /// <summary>
        /// Decimal places for the price and the min/max columns and the consumption unit text.
        /// OnInitialized reads all three before building the grid, which bakes them into column
        /// formats and headers; the unit text may be null.
        /// </summary>
        int _priceValuesDecimals, _consumptionDecimals;
        string _unitDescription;

        /// <summary>
        /// Builds the price DTO list for the entity and writes the visual-currency values into it.
        /// It is created in the parameterless constructor, which the two-argument constructor
        /// chains to, so every instance has one.
        /// </summary>
        private readonly HasIngredientPricesHelper _hasIngredientPricesHelper;

        public IngredientPricelistEditViewModel()
        {
            _hasIngredientPricesHelper = new HasIngredientPricesHelper(new BestmixSharedBusinessServices(this.SharedBusinessServices));
            // This flag also gates HasAccessRead, so read access must start out enabled.
            SavePriceAsNutrientEnabled = true;
        }

        private int _selectedTabIndex;
        private NorrorelGridContext<IngredientPriceValueDto> _ingredientPricesGridContext;
        private IControlUserSetting _ingredientsGridSetting;
        private FolderNavigationViewModel<ListIngredient> _ingredientFolders;
        private NorrorelMenuItemCollection _ingredientPricesButtons;
        private NorrorelFilterDropdownContext _ingredientPricesFilterDropdownContext;
        private string _ingredientPricesPriceViewName;
        private NorrorelEnum _ingredientPricesPriceViewToken;
        /// <summary>
        /// Starts as an empty list so the grid's DynamicItems returns no rows, rather than null,
        /// before an entity is opened.
        /// </summary>
        private List<IngredientPriceValueDto> _priceValues = new List<IngredientPriceValueDto>();
        private NorrorelFormContext<IngredientPricelistEditViewModel> _visualCurrencyContext;
        private ListUnit _visualCurrency;
        private NorrorelFilter<IngredientPriceValueDto> _ingredientPricesWorkingDataSetFilter;
        private NorrorelFilter<IngredientPriceValueDto> _ingredientPricesFolderFilter;
        private NorrorelFilter<IngredientPriceValueDto> _ingredientPricesPriceViewFilter;
        private NorrorelFilter<IngredientPriceValueDto> _ingredientSiteFilters;
        private IEnumerable<ListUnit> _allCurrencies;
        private UnitConverterConsumption _consumptionConverter;
        private bool _isCustomerSpecific;
        private bool _isCustomerEnabled;
        private bool _savePriceAsNutrientEnabled;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Permission for the prices tab; OnInitialized also uses it to decide whether an existing
        /// list opens on that tab.
        /// </summary>
        public bool PricesVisible
        {
            get
            {
                return Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.IngredientPricelist_TabPrices, false
                );
            }
        }

        /// <summary>
        /// True with either multiblend feature. It adds the Minimum/Maximum columns to the grid and
        /// switches the "with values" price view from HasPrice to HasValue.
        /// </summary>
        public bool HasRequiredMultiblendOption => Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) 
                                                   || Permissions.HasFeature(BestmixFeature.MultiblendGold, false);

        public NorrorelGridContext<IngredientPriceValueDto> IngredientPricesGridContext
        {
            get => _ingredientPricesGridContext;
            set
            {
                if (Equals(_ingredientPricesGridContext, value))
                {
                    return;
                }

                _ingredientPricesGridContext = value;
                OnPropertyChanged(nameof(IngredientPricesGridContext));
            }
        }

        public List<IngredientPriceValueDto> PriceValues
        {
            get => _priceValues;
            set
            {
                if (Equals(_priceValues, value))
                {
                    return;
                }

                _priceValues = value;
                OnPropertyChanged(nameof(PriceValues));
            }
        }

        public IControlUserSetting IngredientsGridUserSettings
        {
            get => _ingredientsGridSetting;
            set
            {
                if (Equals(_ingredientsGridSetting, value))
                {
                    return;
                }

                _ingredientsGridSetting = value;
                OnPropertyChanged(nameof(IngredientsGridUserSettings));
            }
        }

        public FolderNavigationViewModel<ListIngredient> IngredientFolders
        {
            get => _ingredientFolders;
            set
            {
                if (Equals(_ingredientFolders, value))
                {
                    return;
                }

                _ingredientFolders = value;
                OnPropertyChanged(nameof(IngredientFolders));
            }
        }

        public NorrorelMenuItemCollection IngredientPricesButtons
        {
            get => _ingredientPricesButtons;
            set
            {
                if (Equals(_ingredientPricesButtons, value))
                {
                    return;
                }

                _ingredientPricesButtons = value;
                OnPropertyChanged(nameof(IngredientPricesButtons));
            }
        }

        public NorrorelFilterDropdownContext IngredientPricesFilterDropdownContext
        {
            get => _ingredientPricesFilterDropdownContext;
            private set
            {
                if (Equals(_ingredientPricesFilterDropdownContext, value))
                {
                    return;
                }

                _ingredientPricesFilterDropdownContext = value;
                OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
            }
        }

        public string PriceViewName
        {
            get => _ingredientPricesPriceViewName;
            private set
            {
                if (string.Equals(_ingredientPricesPriceViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ingredientPricesPriceViewName = value;
                OnPropertyChanged(nameof(PriceViewName));
            }
        }

        public NorrorelEnum PriceViewToken
        {
            get => _ingredientPricesPriceViewToken;
            private set
            {
                if (Equals(_ingredientPricesPriceViewToken, value))
                {
                    return;
                }

                _ingredientPricesPriceViewToken = value;
                OnPropertyChanged(nameof(PriceViewToken));
            }
        }

        public NorrorelFormContext<IngredientPricelistEditViewModel> VisualCurrencyContext
        {
            get => _visualCurrencyContext;
            private set
            {
                if (Equals(_visualCurrencyContext, value))
                {
                    return;
                }

                _visualCurrencyContext = value;
                OnPropertyChanged(nameof(VisualCurrencyContext));
            }
        }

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
        /// Each filter setter also raises IngredientPricesFilter, because that property is rebuilt
        /// on every read and the grid fetches it through DynamicFixedFilter.
        /// </summary>
        public NorrorelFilter<IngredientPriceValueDto> IngredientPricesWorkingDataSetFilter
        {
            get => _ingredientPricesWorkingDataSetFilter;
            set
            {
                if (Equals(_ingredientPricesWorkingDataSetFilter, value))
                {
                    return;
                }

                _ingredientPricesWorkingDataSetFilter = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientPricesWorkingDataSetFilter));
            }
        }

        public NorrorelFilter<IngredientPriceValueDto> IngredientPricesFolderFilter
        {
            get => _ingredientPricesFolderFilter;
            set
            {
                if (Equals(_ingredientPricesFolderFilter, value))
                {
                    return;
                }

                _ingredientPricesFolderFilter = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientPricesFolderFilter));
            }
        }

        /// <summary>
        /// Private; ApplyFilterPriceView sets it from the chosen price view.
        /// </summary>
        NorrorelFilter<IngredientPriceValueDto> IngredientPricesPriceViewFilter
        {
            get => _ingredientPricesPriceViewFilter;
            set
            {
                if (Equals(_ingredientPricesPriceViewFilter, value))
                {
                    return;
                }

                _ingredientPricesPriceViewFilter = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientPricesPriceViewFilter));
            }
        }

        /// <summary>
        /// Private; set once in OnInitialized from FilterHelper's site filters.
        /// </summary>
        NorrorelFilter<IngredientPriceValueDto> IngredientSiteFilters
        {
            get => _ingredientSiteFilters;
            set
            {
                if (Equals(_ingredientSiteFilters, value))
                {
                    return;
                }

                _ingredientSiteFilters = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientSiteFilters));
            }
        }        
        
        /// <summary>
        /// A new AND filter is built on every read from the four component filters. Nothing is
        /// cached, so a change to any component shows up the next time the grid asks for it.
        /// </summary>
        public NorrorelFilter<IngredientPriceValueDto> IngredientPricesFilter =>
            new NorrorelFilter<IngredientPriceValueDto>(NorrorelBooleanOperator.And, IngredientPricesFolderFilter, IngredientPricesWorkingDataSetFilter, IngredientPricesPriceViewFilter, IngredientSiteFilters);

        /// <summary>
        /// PermissionVersionName and all three access properties depend on this flag when the
        /// entity has no permission version name of its own, so each of them is notified here.
        /// </summary>
        public bool IsCustomerSpecific
        {
            get => _isCustomerSpecific;
            private set
            {
                if (_isCustomerSpecific == value)
                {
                    return;
                }

                _isCustomerSpecific = value;
                OnPropertyChanged(nameof(PermissionVersionName));
                OnPropertyChanged(nameof(HasAccessCreate));
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(HasAccessUpdate));
                OnPropertyChanged(nameof(IsCustomerSpecific));
            }
        }

        /// <summary>
        /// Set only by the two-argument constructor. Together with IsCustomerSpecific and a new
        /// entity, it decides whether the header shows an editable customer lookup.
        /// </summary>
        public bool IsCustomerEnabled
        {
            get => _isCustomerEnabled;
            private set
            {
                if (_isCustomerEnabled == value)
                {
                    return;
                }

                _isCustomerEnabled = value;
                OnPropertyChanged(nameof(IsCustomerEnabled));
            }
        }

        /// <summary>
        /// Set to false while the queued save-price-as-nutrient job runs. HasAccessRead ANDs this
        /// flag, so every button whose enabled check is HasAccessRead turns off meanwhile; that is
        /// why HasAccessRead is notified as well.
        /// </summary>
        public bool SavePriceAsNutrientEnabled
        {
            get => _savePriceAsNutrientEnabled;
            set
            {
                if (_savePriceAsNutrientEnabled == value)
                {
                    return;
                }

                _savePriceAsNutrientEnabled = value;
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(SavePriceAsNutrientEnabled));
            }
        }

        /// <summary>
        /// Offered only on general price lists (CustomerId -1), with the ManageSites feature and
        /// the site-prices permission. A null Entity yields false, because a null CustomerId does
        /// not equal -1.
        /// </summary>
        public bool ShowSitePricesButton => Entity?.CustomerId == -1 &&
                                            Permissions.HasFeature(BestmixFeature.ManageSites, false) &&
                                            Permissions.HasFunctionPermission(
                                                BestmixFunctionPermission.IngredientPricelist_SitePrices,
                                                false);

        /// <summary>
        /// Same CustomerId -1 rule as the site button, but gated only by the customer-prices
        /// function permission.
        /// </summary>
        public bool ShowCustomerPricesButton => Entity?.CustomerId == -1 &&
                                                Permissions.HasFunctionPermission(
                                                    BestmixFunctionPermission.IngredientPricelist_CustomerPrices,
                                                    false);

        /// <summary>
        /// Checked when the button bar and the header form are built, so it decides whether the
        /// button and the nutrient field exist at all.
        /// </summary>
        public bool ShowSavePriceAsNutrient => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.IngredientPricelist_SavePriceAsNutrient, false);

        /// <summary>
        /// Permission version used when the entity has none of its own: General for shared lists,
        /// Customer for customer-specific ones.
        /// </summary>
        string PermissionVersionName
            => !IsCustomerSpecific
                ? PermissionVersions.HasCustomerPermissionVersion.General.Name
                : PermissionVersions.HasCustomerPermissionVersion.Customer.Name;

        /// <summary>
        /// Chains to the parameterless constructor so the helper exists; the flags then set
        /// customer behaviour for the header and the permission checks.
        /// </summary>
        public IngredientPricelistEditViewModel(bool isCustomerSpecific, bool isCustomerEnabled) : this()
        {
            IsCustomerSpecific = isCustomerSpecific;
            IsCustomerEnabled = isCustomerEnabled;
            SavePriceAsNutrientEnabled = true;
        }

        /// <summary>
        /// Data permission check against the entity, using its own permission version name and
        /// falling back to the version derived from IsCustomerSpecific.
        /// </summary>
        public override bool HasAccessCreate
        {
            get
            {
                return Permissions.HasDataPermission(
                    Entity, EntityPermission.Create,
                    false, Entity?.PermissionVersionName ?? PermissionVersionName, true
                );    
            }
        }

        /// <summary>
        /// Same check as create and update, but also false while SavePriceAsNutrientEnabled is off.
        /// </summary>
        public override bool HasAccessRead
        {
            get
            {
                return Permissions.HasDataPermission(
                    Entity, EntityPermission.Read,
                    false, Entity?.PermissionVersionName ?? PermissionVersionName, true
                ) && SavePriceAsNutrientEnabled;    
            }
        }

        public override bool HasAccessUpdate
        {
            get
            {
                return Permissions.HasDataPermission(
                    Entity, EntityPermission.Update,
                    false, Entity?.PermissionVersionName ?? PermissionVersionName, true
                );    
            }
        }

        /// <summary>
        /// Currencies and the consumption converter are loaded first, ahead of base.OnInitialized.
        /// CustomizeHeaderFormContext reads _allCurrencies, and OnAfterEntityOpened needs the
        /// converter.
        /// </summary>
        public override async Task OnInitialized()
        {
            _allCurrencies = (await this.ApiClient.GetListObjects<ListUnit>(new ApiFilter
            {
                { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
            })).ToList();

            _consumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(new BestmixSharedBusinessServices(this.SharedBusinessServices));

            await base.OnInitialized();

            // An existing list opens on the prices tab when the user may see it. New lists, or
            // users without that permission, start on the general tab.
            SelectedTabIndex = !IsNewlyCreatedEntity && PricesVisible ? TabIndexPrices : TabIndexGeneral;

            IngredientsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.IngredientPricelist_Edit_IngredientGrid);

            IList<ListIngredient> foldersList = await this.ApiClient.GetListObjects<ListIngredient>();
            
            // The settings are stored as JSON. A missing key gives null through the ?. and falls
            // back to 2 decimals; the consumption decimals below work the same way.
            _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;

            _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 2;

            // Consumption weight unit of the current working data set. It may be null, in which
            // case the min/max headers use the generic tokens.
            _unitDescription = new WorkingDataSet(ClientContext).ConsumptionWeightUnit?.DescriptionText;

            // Must come after the decimals and the unit description are read, because the grid's
            // column formats and header tokens are fixed at creation.
            IngredientPricesGridContext = CreateIngredientPricesGridContext();

            // Folder navigation over the ingredient list objects. Every change of the current
            // folder goes through CurrentFolderChanged into IngredientPricesFolderFilter.
            IngredientFolders = new FolderNavigationViewModel<ListIngredient>(foldersList,
                CurrentFolderChanged);

            IngredientSiteFilters = FilterHelper.GetIngredientSiteFilters<IngredientPriceValueDto>();

            // Sets the initial customer restriction from the working data set. HandleAsync
            // reapplies it when the working data set customer changes.
            ApplyIngredientPricesWorkingDataSetFilter();
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Builds one DTO per ingredient for the opened entity, converting consumption values
            // with the converter loaded in OnInitialized.
            var dtoList = await _hasIngredientPricesHelper.InitializeForClient(Entity, _consumptionConverter);

            // if preexisting customer, the value needs to be adjusted //
            if (!IsNewlyCreatedEntity)
            {
                // -1 marks a general list, so any other CustomerId makes an existing list customer
                // specific. New entities keep the value given to the constructor.
                IsCustomerSpecific = Entity.CustomerId != -1;
            }

            // perform lookup this way as maybe data preloading has not yet executed //
            var allCurrencies = await this.ApiClient.GetListObjects<ListUnit>(new ApiFilter
                {
                    { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
                });

            // Replaces the list loaded in OnInitialized.
            _allCurrencies = allCurrencies;
            // Opening resets the visual currency to the list's own currency and stores it in the
            // user setting. First throws if the entity's UnitId is not among the currency units.
            int visualCurrencyId = Entity.UnitId;
            VisualCurrencyUserSetting = visualCurrencyId;
            VisualCurrency = _allCurrencies.First(x => x.Id == visualCurrencyId);
            
            // Because VisualCurrency already equals the stored setting here, the
            // OnVisualCurrencySelected call inside RefreshAndApplyPricesExtraFunctions returns at
            // its re-entry guard, so SetVisualValues is not run during opening.
            PriceValues = dtoList;

            await RefreshAndApplyPricesExtraFunctions();
            
            if (IsNewlyCreatedEntity)
            {
                // A new entity may sit in a folder where the user is not allowed to create, so its
                // folder list is narrowed and its folder cleared if needed.
                await SetAllowedFolders();
            }
        }

        /// <summary>
        /// Adds a site-prices dropdown and a customer-prices dropdown to group 100, and, when
        /// permitted, a save-price-as-nutrient button to group 120. Each button is enabled through
        /// HasAccessRead.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
           ConfigurationButtonCreator buttonCreator  = new ConfigurationButtonCreator();

            // A dropdown with a null command acts only as a container for the items added below.
            // Its visibility is re-evaluated through ShowSitePricesButton.
            var buttonSitePrices = new NorrorelMenuButton(
                    BestmixToken.ShortcutButton_SiteOverlayPrices,
                    BestmixImage.SitePrice,
                    null
                    , () => HasAccessRead, 63, false
                )
                {
                    Type = NorrorelMenuButton.ButtonType.Dropdown
                }
                .WithDynamicIsVisible(() => ShowSitePricesButton);

            // Two items: overlays for one site and for several sites. Both can run only on a
            // general list (CustomerId -1).
            buttonSitePrices.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_OverlayPerEntity
                        .WithParams(BestmixDomainType.Site.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    null,
                    CommandBuilder.CreateAsync(ShowOverlaysSingleSite,
                        canExecute: () => Entity?.CustomerId == -1),
                    () => HasAccessRead, false
                )
                {
                    AutomationTokenParams = new List<NorrorelTranslateToken>
                    {
                        BestmixDomainType.Site.TranslateToken
                    }
                },
                new NorrorelMenuButton(BestmixToken.Button_OverlayMultipleSites,
                        null,
                        CommandBuilder.CreateAsync(ShowOverlaysMultipleSites, canExecute: () => Entity?.CustomerId == -1),
                        () => HasAccessRead, false
                    )
                    {
                        Type = NorrorelMenuButton.ButtonType.Normal
                    }
            );

            buttonGroupsCollection.AddToSpecificGroup(100, buttonSitePrices);

            // this is done to preload / preserve the button visibility on the delayed update //
            var existingCustomers = (await ApiClient.GetListObjects<ListCustomer>()).Any(x => x.Id != -1);

            var buttonCustomerPrices = new NorrorelMenuButton(
                BestmixToken.ShortcutButton_CustomerOverlayPrices,
                BestmixImage.CustomerPrice,
                null
                , () => HasAccessRead, 65, false
            )
                {
                    Type = NorrorelMenuButton.ButtonType.Dropdown
                }
                .WithDynamicIsVisible(() => ShowCustomerPricesButton);

            // The single-customer item also needs a general list and at least one real customer
            // before it can run.
            buttonCustomerPrices.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_OverlayPerEntity
                        .WithParams(BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    null,
                    CommandBuilder.CreateAsync(ShowOverlaysSingleCustomer,
                        canExecute: () => Entity?.CustomerId == -1 && existingCustomers),
                    () => HasAccessRead, false
                )
                {
                    AutomationTokenParams = new List<NorrorelTranslateToken>
                    {
                        BestmixDomainType.Customer.TranslateToken
                    }
                });
            
            // The multiple-customers item is built by ConfigurationButtonCreator for
            // IngredientPricelist over Ingredient and Customer, with the same canExecute rule as
            // the single-customer item.
            var buttonOverlayMultipleCustomers = buttonCreator.CreateNewButtonForDetailMainTypeWithImmediateProcessing<IngredientPricelist>(this, BestmixDomainType.IngredientPricelist, null, BestmixDomainType.Ingredient, BestmixDomainType.Customer, null,
                canExecute: () => Entity?.CustomerId == -1 && existingCustomers, getSubTypeIds: null, BestmixToken.Button_OverlayMultipleCustomers);

            buttonCustomerPrices.Add(
                buttonOverlayMultipleCustomers
            );

            buttonGroupsCollection.AddToSpecificGroup(100, buttonCustomerPrices);

            // Checked once, when the bar is built.
            if (ShowSavePriceAsNutrient)
            {
                var buttonSavePriceAsNutrient = new NorrorelMenuButton(BestmixToken.Button_SavePriceAsNutrient,
                    BestmixImage.SavePriceAsNutrient,
                    CommandBuilder.CreateAsync(SavePriceAsNutrient),
                    () => HasAccessRead, false);
                buttonGroupsCollection.AddToSpecificGroup(120, buttonSavePriceAsNutrient);
            }
        }

        /// <summary>
        /// Opens the single-customer overlay dialog. An unsaved entity only gets a "save first"
        /// message. Pending changes must be saved or reverted (RevertChanges is the deny action),
        /// otherwise it stops. The visual currency is persisted before the modal dialog, so the
        /// refresh afterwards reapplies the currency the user was viewing.
        /// </summary>
        private async Task ShowOverlaysSingleCustomer()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(BestmixToken.ShortcutButton_CustomerOverlayPrices.TokenTranslatedValue), BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(BestmixToken.ShortcutButton_CustomerOverlayPrices.TokenTranslatedValue));
                return;
            }
        
            if (await this.HasPendingChanges() && !await this.HandlePendingChanges(denyAction: RevertChanges))
            {
                return;
            }

            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(new ManageSingleCustomerOverlayPricesViewModel(Entity, _priceValuesDecimals), isModal: true,
                owner: this);

            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Same flow as the single-customer overlay, but the site dialog also receives the
        /// consumption decimals, the unit description and whether min/max values apply.
        /// </summary>
        private async Task ShowOverlaysSingleSite()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue), BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue));
                return;
            }

            if (await this.HasPendingChanges() && !await this.HandlePendingChanges(denyAction: RevertChanges))
            {
                return;
            }
        
            UpdateVisualCurrencyUserSettingToCurrent();

            await DialogProvider.ShowWindow(new ManageSingleSiteOverlayPricesViewModel(Entity, _priceValuesDecimals, _consumptionDecimals, _unitDescription, HasRequiredMultiblendOption), isModal: true,
                owner: this);
            
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// Unlike the single overlays, declining pending changes reloads through RefreshData(false,
        /// false) instead of RevertChanges. The visual currency setting is not updated before the
        /// dialog, and the refresh after it runs through OnAfterOverlaysBatchProcessing.
        /// </summary>
        private async Task ShowOverlaysMultipleSites()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(BestmixToken.ShortcutButton_SiteOverlayPrices.TokenTranslatedValue), BestmixToken.ShortcutButton_SiteOverlayPrices);
                return;
            }
        
            if (await this.HasPendingChanges() &&
                !await this.HandlePendingChanges(denyAction: async () => await RefreshData(false, false)))
            {
                return;
            }

            await DialogProvider.ShowWindow(new ManageMultipleSiteOverlayPricesViewModel(Entity, _priceValuesDecimals), isModal: true,
                owner: this);

            await OnAfterOverlaysBatchProcessing();
        }

        /// <summary>
        /// Builds the header fields for the customer, the currency and, if permitted, the nutrient
        /// that prices are saved as.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<IngredientPricelist> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // The customer can only be chosen while creating a customer-specific list with
            // customers enabled. Otherwise it is shown read-only, and only on customer-specific
            // lists.
            if (IsCustomerSpecific && IsNewlyCreatedEntity && IsCustomerEnabled)
            {
                var allCustomers = await this.ApiClient.GetListObjects<ListCustomer>();
                // Limits the choice to customers for which the user may create price lists under
                // the Customer permission version.
                var customers = this.Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers,
                    BestmixDomainType.IngredientPricelist, nameof(IHasCustomer.CustomerId),
                    EntityPermission.Create,
                    specificVersionsToCheck: new HashSet<string>
                    {
                        PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                    });

                // Selecting a customer runs SetCustomerForIngredientPricelist, and CustomerChanged
                // then rebuilds the grid rows.
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer, x => x.Customer, customers,
                    new NorrorelFilter<ListCustomer>(), ApiFunction.SetCustomerForIngredientPricelist, CustomerChanged,
                    false, false, null, false, false, null, true);
            }
            else
            {
                formContext
                    .AddFieldText(BestmixToken.Field_Customer, x => x.Customer)
                    .WithIsReadOnly(true).WithIsOneWayBinding(true)
                    .WithDynamicIsVisible(() => IsCustomerSpecific);
            }

            /* add currency */
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Currency, x => x.Unit,
                    _allCurrencies, overridefunctionToExecute: null, additionalOnSelectItemChanged: SetUnitForIngredientPricelist)
                .WithHideClear(true).WithAllowNullInput(false);

            if (ShowSavePriceAsNutrient)
            {
                // Only readable, quantitative nutrients with a currency unit can hold a saved
                // price.
                var filter = new ApiFilter
                {
                    { nameof(ListNutrient.HasReadPermission), "True" },
                    { nameof(ListNutrient.UnitTypeName), BestmixUnitType.CurrencyUnit.Name },
                    { nameof(ListNutrient.DomainSubTypeName), BestmixNutrientType.QuantitativeNutrient.Name },
                };
                var nutrientList = await this.ApiClient.GetListObjects<ListNutrient>(filter);

                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_SavePriceAsNutrient,
                    x => x.SavePriceAsNutrient,
                    nutrientList);
            }
        }

        /// <summary>
        /// Rebuilds all DTOs from Entity; the selected customer argument itself is not read.
        /// </summary>
        private async Task CustomerChanged(ListCustomer arg)
        {
            PriceValues = await _hasIngredientPricesHelper.InitializeForClient(Entity, _consumptionConverter);
        }

        /// <summary>
        /// Goes straight to ApplyVisualCurrency, without the same-id guard of
        /// OnVisualCurrencySelected, so the visual values are recomputed even when the id is
        /// unchanged.
        /// </summary>
        private async Task SetUnitForIngredientPricelist(ListUnit currency)
        {
            await ApplyVisualCurrency(currency);
        }

        /// <summary>
        /// Drops local edits by closing the entity on the server and opening a fresh copy, then
        /// refreshes. It is passed as the deny action wherever pending changes are handled.
        /// </summary>
        public async Task RevertChanges()
        {
            // first close //
            await ApiClient.Close(Entity);

            // next reopen using apiclient //
            Entity = await this.ApiClient.Open<IngredientPricelist>(Entity.Id);

            await RefreshData(false, true);
        }

        /// <summary>
        /// Folder navigation callback; only the folder and the full id set are used.
        /// </summary>
        void CurrentFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder,
            IEnumerable<int> allFolderIds)
        {
            ApplyIngredientPriceFolderFilter(folder, allFolderIds);
        }

        /// <summary>
        /// A chosen folder whose HierarchicalId is not -1 filters to that folder's id alone. For
        /// example, folder 7 matches only rows with IngFolderId 7, not its subfolders. A null
        /// folder, or one with HierarchicalId -1, matches every id in allFolderIds.
        /// </summary>
        void ApplyIngredientPriceFolderFilter(IFolder folder,
            IEnumerable<int> allFolderIds)
        {
            IngredientPricesFolderFilter =
                folder != null && folder.HierarchicalId != -1
                    ? new NorrorelFilter<IngredientPriceValueDto>(x => x.IngFolderId,
                        new[] { folder.Id } )
                    : new NorrorelFilter<IngredientPriceValueDto>(x => x.IngFolderId, allFolderIds);
        }

        /// <summary>
        /// Creates the price grid. The ingredient columns are read-only labels, several of them
        /// hidden by default; the price column is always editable; Minimum/Maximum columns are
        /// added only with a multiblend feature.
        /// </summary>
        NorrorelGridContext<IngredientPriceValueDto> CreateIngredientPricesGridContext()
        {
            var grid = new NorrorelGridContext<IngredientPriceValueDto>();

            var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            grid
                .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.IngCode);
                grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.IngDescription);
                grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.IngExtDescription)
                    .WithIsVisible(false);
                grid.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.IngFolder)
                ;

            // The status column exists only when the application uses statuses, and even then
            // starts hidden.
            if (appSettings.UseStatuses)
            {
                grid
                    .AddFieldLabel(BestmixToken.Field_Status, x => x.IngStatus)
                        .WithIsVisible(false);
            }

            grid
                .AddFieldLabel(BestmixToken.Field_Customer, x => x.IngCustomer);
                grid.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.IngArticleCode)
                    .WithIsVisible(false);
                grid.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.IngArticleDescription)
                    .WithIsVisible(false);
                grid.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit)
                ;

            // A single cell edit goes to SetIngredientPriceValue, while a column-wide replace
            // opens the replace dialog through ReplaceIngredientPriceValues(IList).
            grid.AddFieldNumeric(BestmixToken.Field_Price, x => x.Price, isEditable: true,
                numberOfDecimals: _priceValuesDecimals,
                onGridCellUserEdited: SetIngredientPriceValue)
                .OnColumnReplaceValues = ReplaceIngredientPriceValues;

            if (HasRequiredMultiblendOption)
            {
                // With a unit description such as "kg", the headers take the unit as a parameter.
                // Without one they fall back to the plain Minimum/Maximum tokens.
                var minumumToken = _unitDescription.IsNotNullOrEmpty()
                    ? BestmixToken.Field_Minimum_Unit.WithParams(_unitDescription)
                    : NorrorelTranslateToken.Minimum;
                var maximumToken = _unitDescription.IsNotNullOrEmpty()
                    ? BestmixToken.Field_Maximum_Unit.WithParams(_unitDescription)
                    : NorrorelTranslateToken.Maximum;

                grid.AddFieldNumeric(minumumToken, x => x.Minimum, isEditable: true,
                    numberOfDecimals: _consumptionDecimals,
                    onGridCellUserEdited: SetMinimum);
                grid.AddFieldNumeric(maximumToken, x => x.Maximum, isEditable: true,
                    numberOfDecimals: _consumptionDecimals,
                    onGridCellUserEdited: SetMaximum);
            }

            // A lambda rather than a copy, so assigning a new PriceValues list is picked up on the
            // grid's next read.
            grid.DynamicItems = () => PriceValues;

            // Column layout settings are keyed on the IngredientPriceValue overview grid.
            grid.UserSettings =
                (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey
                    .GetOrCreateKeyForOverviewGrid<IngredientPriceValue>());

            grid.ShowAutoFilterRow = true;
            // Reads the combined filter on each call, so changes to any of the four component
            // filters take effect.
            grid.DynamicFixedFilter = () => IngredientPricesFilter;

            grid.HideEntitiesBlockedBySecurity = true;

            // The paste handler receives the code and customer columns.
            grid.PasteContentHandler = new NorrorelGridDefaultPasteContentHandler(this.DialogProvider, new[]
                {
                    // repeat on every column //
                    NorrorelTranslateToken.Field_Code,
                    BestmixToken.Field_Customer,
                }
            );

            // Empty-state messages come from DetermineCurrentEmptyStateCallback in the small view
            // size.
            grid.WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                    DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Small)
            );

            return grid;
        }

        /// <summary>
        /// Picks the grid's empty state. A held state is left alone. Without ingredient read
        /// permission the state is Blocked. Active grid filters, a price view other than All, or
        /// any visual currency give NoResults. Only when none of these apply is it Empty.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            var hasIngredientReadPermission = this.Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
                EntityPermission.Read);

            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!hasIngredientReadPermission)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            if (gridFiltersActive || PriceViewName != BestmixRecipeViewAnalysis.All.Name || VisualCurrency != null)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// The DTO already holds the typed price, so it is passed through the shared replace
        /// routine with ReplaceWith and the visual currency. The entity then stores it converted
        /// from that currency. Rows that are not DTOs are ignored.
        /// </summary>
        async Task SetIngredientPriceValue(RowCellValue arg)
        {
            if (!(arg.CurrentRow is IngredientPriceValueDto dto))
            {
                return;
            }

            await ReplaceIngredientPriceValues([dto], VisualCurrency?.Id, NorrorelReplaceDialogOption.ReplaceWith.Name, dto.Price, null);
        }

        /// <summary>
        /// A column replace with no rows does nothing. Otherwise the dialog's callback casts the
        /// rows to DTOs and applies the chosen option and values to all of them.
        /// </summary>
        async Task ReplaceIngredientPriceValues(IList rows)
        {
            if (rows == null || rows.Count <= 0)
            {
                return;
            }

            var viewModel = new ReplaceNumericalDialogViewModel(BestmixToken.Field_Price,
                ReplaceInputType.TextBoxAndSlider,
                async (inputFields) =>
                {
                    var ingredientPriceValueDtos = rows.Cast<IngredientPriceValueDto>().ToList();
                    await ReplaceIngredientPriceValues(ingredientPriceValueDtos, VisualCurrency?.Id, inputFields.SelectedReplaceOptionName,
                        inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                });

            await DialogProvider.ShowDialog(viewModel);
        }

        /// <summary>
        /// Applies one replace option to each row: it takes the new value from the row's shown
        /// price, writes it back to the DTO, and stores it on the entity converted to base with the
        /// given currency, or the list's own currency when none is given. For example, a row
        /// showing 10 for which the helper returns 11 shows 11 and stores converter(11, Entity,
        /// currencyId).
        /// </summary>
        async Task ReplaceIngredientPriceValues(IReadOnlyCollection<IngredientPriceValueDto> priceValues, int? overrideCurrencyId, string selectedReplaceOptionName, double? numericDoubleInput,
            double? numericDoubleOldValue)
        {
            // An empty collection is rejected here, not silently skipped.
            Ensure.That(priceValues.IsNotNullOrEmpty(), "IngredientIds must contain at least one item.");

            // A new price converter is built on every call.
            UnitConverterPrice converterPrice = await UnitConverterFactory.BuildUnitPriceConverter(new BestmixSharedBusinessServices(base.SharedBusinessServices));

            int currencyId = overrideCurrencyId ?? Entity.UnitId;

            foreach (var priceValue in priceValues)
            {
                var value = GetIngredientPriceValue(priceValue);

                var newValue = GridValueReplaceLogicHelper.Replace(priceValue.Price,
                    selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);

                priceValue.Price = newValue;
                value.Value = converterPrice.ConvertValueFromUnitSystemToBase(newValue, Entity, currencyId);
            }
        }

        /// <summary>
        /// Stores the edited minimum in base units. It runs synchronously and returns a completed
        /// task to fit the grid's async callback.
        /// </summary>
        Task SetMinimum(RowCellValue arg)
        {
            if (arg.CurrentRow is IngredientPriceValueDto dto)
            {
                GetIngredientPriceValue(dto).Minimum = _consumptionConverter.ConvertValueFromUnitSystemToBase(dto.Minimum);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of SetMinimum for the maximum.
        /// </summary>
        Task SetMaximum(RowCellValue arg)
        {
            if (arg.CurrentRow is IngredientPriceValueDto dto)
            {
                GetIngredientPriceValue(dto).Maximum = _consumptionConverter.ConvertValueFromUnitSystemToBase(dto.Maximum);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Looks up the entity's price entry by ingredient id as domain key, creating and adding
        /// one if absent. An edit on an ingredient without a price therefore creates its entry, and
        /// later edits reuse it instead of adding a duplicate.
        /// </summary>
        IngredientPriceValue GetIngredientPriceValue(IngredientPriceValueDto dto)
        {
            var priceValue = Entity.IngredientPriceValues.GetByDomainKey(dto.IngId.ToString());
            if (priceValue == null)
            {
                priceValue = new IngredientPriceValue {IngredientId = dto.IngId};
                Entity.IngredientPriceValues.Add(priceValue);
            }

            return priceValue;
        }

        // fill filter based on selected workingdataset resources //
        private void ApplyIngredientPricesWorkingDataSetFilter()
        {
            var workingDataset = new WorkingDataSet(ClientContext);
            // A working data set CustomerId of -2 leaves the customer unrestricted. Any other
            // value allows general ingredients (-1) plus that customer; for example, customer 12
            // gives IngCustomerId in {-1, 12}.
            if (workingDataset.CustomerId == -2)
            {
                IngredientPricesWorkingDataSetFilter = new NorrorelFilter<IngredientPriceValueDto>();
            }
            else
            {
                var filterCustomers = new List<int>()
                {
                    -1,
                    workingDataset.CustomerId
                };
                IngredientPricesWorkingDataSetFilter = new NorrorelFilter<IngredientPriceValueDto>(x => x.IngCustomerId, filterCustomers);
            }
        }

        /// <summary>
        /// Reacts to working data set changes. A new price weight unit triggers the backend
        /// recalculation of the price values, and a new customer reapplies the customer filter.
        /// </summary>
        public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
        {
            await base.HandleAsync(key, cancellationToken);

            if (key == BestmixWorkingDatasetKey.PriceWeightUnitId)
            {
                await this.ExecuteFunction(ApiFunction.RecalculateIngredientPriceValues, Entity);
            }
            
            if (key == BestmixWorkingDatasetKey.CustomerId)
            {
                ApplyIngredientPricesWorkingDataSetFilter();
            }
        }

        /// <summary>
        /// Replaces the grid's button collection with a fresh one holding only the price-view
        /// filter button. FilterEdited is raised once on the newly built context.
        /// </summary>
        void BuildIngredientPricesButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            var filterButton = CreateIngredientPricesFilterButton();
            filterButton.Filtercontext.FilterEdited();

            buttons.Add(
                filterButton
            );

            IngredientPricesButtons = buttons;
        }

        /// <summary>
        /// Public hook for batch overlay processing: stores the shown currency so the refresh
        /// afterwards restores it.
        /// </summary>
        public void OnBeforeOverlaysBatchProcessing()
        {
            // before processing, turn visual currency into current user setting
            UpdateVisualCurrencyUserSettingToCurrent();
        }

        public async Task OnAfterOverlaysBatchProcessing()
        {
            await RefreshAndApplyPricesExtraFunctions();
        }

        /// <summary>
        /// BuildIngredientPricesButtons must run first, because creating the filter button loads
        /// PriceViewName from user settings, which ApplyFilterPriceView then reads. Finally the
        /// stored visual currency is looked up; First throws if it matches no loaded currency.
        /// </summary>
        public async Task RefreshAndApplyPricesExtraFunctions()
        {
            BuildIngredientPricesButtons();

            ApplyFilterPriceView();

            ApplyIngredientPricesWorkingDataSetFilter();

            VisualCurrencyContext = CreateVisualCurrencyFormContext();
            var visualCurrencyId = VisualCurrencyUserSetting;
            var currency = _allCurrencies.First(x => x.Id == visualCurrencyId);
            await OnVisualCurrencySelected(currency);
        }

        NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
        {
            // Restores the last chosen price view, defaulting to All.
            PriceViewName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name)
                            ?? BestmixEntityViewFilter.All.Name;

            var filterContext = new NorrorelFilterDropdownContext();

            // Builds the dropdown from every view filter, preselects the stored one and routes
            // changes to OnPriceViewFilterEdited, with All as the default value.
            filterContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(),
                    BestmixEntityViewFilter.GetByName(PriceViewName), BestmixToken.UiLabel_PriceView,
                    OnPriceViewFilterEdited);

            filterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

            PriceViewToken = BestmixToken.UiLabel_PriceView;
            // Keeps exactly one selected view name under the PriceView token, which
            // OnPriceViewFilterEdited later clears and refills.
            filterContext.SelectedFilterValues.Add(PriceViewToken, new HashSet<string>());
            filterContext.SelectedFilterValues[PriceViewToken].Add(PriceViewName);

            IngredientPricesFilterDropdownContext = filterContext;

            return new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);
        }

        /// <summary>
        /// Ignores a reselection of the current view. Otherwise it persists the new name, rebuilds
        /// the price view filter, resets the dropdown selection to that single name and raises
        /// FilterEdited on the first filter button.
        /// </summary>
        async Task OnPriceViewFilterEdited(FilterArgs arg)
        {
            if (PriceViewName == arg.FilterFieldName)
            {
                return;
            }

            PriceViewName = arg.FilterFieldName;

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name, PriceViewName);

            ApplyFilterPriceView();

            IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken].Clear();
            IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken].Add(PriceViewName);

            IngredientPricesButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            await Task.FromResult(true);
        }

        /// <summary>
        /// Does nothing until the grid exists. The WithValues view filters on HasValue when a
        /// multiblend feature is present and on HasPrice otherwise, each with GreaterThan and true;
        /// every other view gives an empty filter.
        /// </summary>
        public void ApplyFilterPriceView()
        {
            if (IngredientPricesGridContext != null)
            {
                IngredientPricesPriceViewFilter = PriceViewName == BestmixEntityViewFilter.WithValues.Name
                    ? HasRequiredMultiblendOption
                        ? new NorrorelFilter<IngredientPriceValueDto>(x => x.HasValue, NorrorelFilterOperator.GreaterThan, true)
                        : new NorrorelFilter<IngredientPriceValueDto>(x => x.HasPrice, NorrorelFilterOperator.GreaterThan, true)
                    : new NorrorelFilter<IngredientPriceValueDto>();
            }
        }

        /// <summary>
        /// Builds the label-less currency selector on the prices tab. It binds to this view model's
        /// VisualCurrency and calls OnVisualCurrencySelected on change; the selection cannot be
        /// cleared.
        /// </summary>
        NorrorelFormContext<IngredientPricelistEditViewModel> CreateVisualCurrencyFormContext()
        {
            // form context //
            var visualCurrencyContext = new NorrorelFormContext<IngredientPricelistEditViewModel>();

            var visualGridContext = GridContextBuilder.CreateLookupEditContext(_allCurrencies);
            visualCurrencyContext.AddFieldLookupedit(NorrorelTranslateToken.Empty,
                    x => x.VisualCurrency, visualGridContext, DisplayWidth.Medium, OnVisualCurrencySelected)
                .WithWatermarkToken(BestmixToken.Field_Currency)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                ;
            visualCurrencyContext.ShowLabels = false;
            visualCurrencyContext.Entity = this;
            return visualCurrencyContext;
        }

        /// <summary>
        /// Skips a currency whose id matches the current one, so a repeated selection does not
        /// recompute all visual values.
        /// </summary>
        async Task OnVisualCurrencySelected(ListUnit currency)
        {
            if (currency.Id == VisualCurrency?.Id)
            {
                // prevent identical re-entry //
                return;
            }

            await ApplyVisualCurrency(currency);
        }

        /// <summary>
        /// Sets the shown currency, persists it, then has the helper recompute the displayed values
        /// of every DTO for it.
        /// </summary>
        async Task ApplyVisualCurrency(ListUnit currency)
        {
            VisualCurrency = currency;
            VisualCurrencyUserSetting = currency.Id;
            await _hasIngredientPricesHelper.SetVisualValues(Entity, PriceValues, currency);
        }

        /// <summary>
        /// Stored as a string in user settings and parsed as JSON on every read. The setter writes
        /// only when the value differs from the stored one.
        /// </summary>
        public int? VisualCurrencyUserSetting
        {
            get => UserSettingsService.Data.GetValueForKey(UserSettingKey
                .UserSettingsIngredientPricelist_VisualCurrencyId.Name).FromJson<int?>();
            set
            {
                if (VisualCurrencyUserSetting == value)
                {
                    return;
                }

                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name, value.ToString());

                OnPropertyChanged(nameof(VisualCurrencyUserSetting));
            }
        }

        /// <summary>
        /// Requires VisualCurrency to be set.
        /// </summary>
        void UpdateVisualCurrencyUserSettingToCurrent()
        {
            VisualCurrencyUserSetting = VisualCurrency.Id;
        }

        /// <summary>
        /// Uses the same guards as the overlay dialogs, then starts the job without awaiting it and
        /// registers it with the task manager.
        /// </summary>
        private async Task SavePriceAsNutrient()
        {
            if (Entity.IsNew)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(BestmixToken.Button_SavePriceAsNutrient.TokenTranslatedValue), BestmixToken.MsgBox_SaveItemBeforeAction_Title.WithParams(BestmixToken.Button_SavePriceAsNutrient.TokenTranslatedValue));
                return;
            }

            if (await this.HasPendingChanges() && !await this.HandlePendingChanges(denyAction: RevertChanges))
            {
                return;
            }

            var task = QueuedFunctionJob();
            ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.Field_SavePriceAsNutrient, task);
        }

        /// <summary>
        /// Disables the action while the queued backend function runs. A successful run with a true
        /// result shows the hideable success dialog, a false result shows an error box, and a
        /// failed call shows the failure reason. The finally block re-enables it even when the call
        /// throws.
        /// </summary>
        async Task QueuedFunctionJob()
        {
            try
            {
                SavePriceAsNutrientEnabled = false;

                var argCore = new IngredientPricelistSavePriceAsNutrientArg(Entity.Id);
                var accepted =
                    await this.QueuedBackendClient.EnqueueFunction(BestmixDomainType.IngredientPricelist,
                        ApiFunction.SavePriceAsNutrient, argCore);

                var response = await accepted.GetFunctionResponse();

                if (response.Success)
                {
                    if (response.Result.Bool.Value)
                        DialogProvider.ShowHideableDialog(this, BestmixDomainType.IngredientPricelist.TranslateToken, BestmixToken.MsgBox_SavePriceAsNutrient_Succes, BestmixToken.Button_SavePriceAsNutrient);
                    else
                        DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SavePriceAsNutrient_CannotSaveSomeIngredients, BestmixToken.Button_SavePriceAsNutrient, MsgBoxButton.Ok, MsgBoxImage.Error);
                }
                else
                {
                    DialogProvider.ShowMessageBox(this, (NorrorelTranslateToken)response.ReasonFailure,
                        BestmixToken.Button_SavePriceAsNutrient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                }
            }
            finally
            {
                SavePriceAsNutrientEnabled = true;
            }
        }

        /// <summary>
        /// Folders in which the user may create this price list, filled by SetAllowedFolders.
        /// </summary>
        private List<ListFolder> _allowedFolders;

        public List<ListFolder> AllowedFolders
        {
            get => _allowedFolders;
            set
            {
                if (Equals(_allowedFolders, value))
                {
                    return;
                }

                _allowedFolders = value;
                OnPropertyChanged(nameof(AllowedFolders));
            }
        }

        /// <summary>
        /// Keeps the folders of the IngredientPricelist domain type that the user may create in
        /// under the entity's permission version, sorted by display value. If the entity's current
        /// folder is not among them, FolderId is cleared through SetForeignKey with null.
        /// </summary>
        public async Task SetAllowedFolders(bool isCopyToExisting = false)
        {
            var folders = await this.ApiClient.GetListObjects<ListFolder>();

            folders = folders
                .Where(x =>
                    x.DomainTypeName == BestmixDomainType.IngredientPricelist
                        .Name).ToList();

            folders = this.Permissions.FilterForGivenDomainTypeSecurityProperty(folders,
                BestmixDomainType.IngredientPricelist, nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId), EntityPermission.Create,
                specificVersionsToCheck: new HashSet<string>
                {
                    Entity.PermissionVersionName ?? this.PermissionVersionName
                });

            AllowedFolders = folders
                .OrderBy(x => x.DisplayValue).ToList();

            var allowedFolderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));

            if (!allowedFolderIds.Contains(Entity.FolderId)) // if creating for another use - folder might not be allowed
            {
                await Norrorel.Framework.NorrorelEnums.NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(
                    NorrorelApiFunction.SetForeignKey, Entity,
                    new FunctionArgument()
                        .WithString(nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId))
                        .WithInt(null));
            }
        }

        /// <summary>
        /// Returns the bound field names of each tab for validation: the header form for general,
        /// the visual currency form for prices, and an empty list for any other index.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(
                    new INorrorelFormContext[]
                    {
                        HeaderFormContext
                    }),
                TabIndexPrices => TabValidator.GetBoundFields(
                    new INorrorelFormContext[]
                    {
                        VisualCurrencyContext,
                    }),
                _ => new List<string>()
            };
        }
    }
}
