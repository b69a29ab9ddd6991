/*
 * Drives the wizard step where a created product is saved as an ingredient.
 * CreatePostProcessingIngredientProperties builds the saved choices (IngredientProperties) and the
 * SaveAsIngredientHelper from the shared wizard state, the product's configuration and user
 * settings. Initialize then builds two forms: one for how the analysis is saved and one for price
 * saving. Every form callback writes the user's choice into both IngredientProperties and the
 * helper, and the form lambdas read visibility and read-only rules back from the helper. The
 * helper must exist before Initialize runs, because building the price form assigns to it
 * directly, and Validate needs both forms to have been built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Bestmix.Domain.NorrorelEnums;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

/// <summary>
/// Meets IHasFieldErrors through FieldErrors and HasError, both of which are refilled by Validate.
/// </summary>
public class ProductIngredientsSettingsViewModel : ViewModelBase, IHasFieldErrors
{
    /// <summary>
    /// The choices saved with the ingredient. CreatePostProcessingIngredientProperties replaces the
    /// whole object, and each form callback updates one member of it. The setter raises a change
    /// only when the new value differs by Equals.
    /// </summary>
    public PostProcessingIngredientProperties IngredientProperties
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the state the form fields bind to, plus the rules for visibility, read-only and
    /// required. It is rebuilt by CreatePostProcessingIngredientProperties with this view model as
    /// its first argument.
    /// </summary>
    public SaveAsIngredientHelper SaveAsIngredientHelper
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Analysis form, built once by Initialize through CreateAnalysisContext.
    /// </summary>
    public NorrorelFormContext<ProductIngredientsSettingsViewModel> IngredientAnalysisFormContext
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Passed to the dropdown as a function rather than as a list, so the dropdown reads the
    /// current list even after SetAnalysisAndPriceModes replaces it.
    /// </summary>
    public List<BestmixIngredientSaveAs> AnalysisModes
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public List<BestmixIngredientSaveAs> PriceModes
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Price form. It is always assigned, even when it holds no fields, so Validate can set flags
    /// on it.
    /// </summary>
    public NorrorelFormContext<ProductIngredientsSettingsViewModel> IngredientPriceFormContext
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set by Validate; a change is raised only when the boolean actually flips.
    /// </summary>
    public bool HasError
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Errors are keyed by paths such as "SaveAsIngredientHelper.SelectedPriceList", the same paths
    /// the form fields bind to.
    /// </summary>
    public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();

    private readonly ICommonCreateProductIngredients _sharedState;
    /// <summary>
    /// Set only after both forms are built, so if an await throws, a later call to Initialize
    /// builds them again.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Read once at construction without throwing. When false, CreatePriceContext leaves out only
    /// the numeric price field.
    /// </summary>
    private readonly bool _hasFunctionShowPrices;
    /// <summary>
    /// Chooses how CreatePostProcessingIngredientProperties picks the save modes and whether only
    /// overlay values may be edited.
    /// </summary>
    private readonly EProcessToIngredient _processToIngredient;
    /// <summary>
    /// Picks this view model's product out of the shared entity's products by DomainKey.
    /// </summary>
    private readonly string _productDomainkey;

    public ProductIngredientsSettingsViewModel(ICommonCreateProductIngredients sharedState, string productDomainkey, EProcessToIngredient processToIngredient)
    {
        _sharedState = sharedState;
        _productDomainkey = productDomainkey;
        _processToIngredient = processToIngredient;
        _hasFunctionShowPrices = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices, throwExceptionIfNoPermission: false);
    }

    /// <summary>
    /// Idempotent: a second call returns at once and leaves the existing forms in place.
    /// </summary>
    public async Task Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        await CreateAnalysisContext();
        // CreatePriceContext assigns SaveAsIngredientHelper.PriceListFieldLookup, so the helper
        // must already exist when ShowPrices is true.
        await CreatePriceContext();

        _isInitialized = true;
    }

    /// <summary>
    /// Rebuilds both dropdown sources from the helper, so the helper must exist. The dropdowns pick
    /// up the new lists through their lambdas.
    /// </summary>
    public void SetAnalysisAndPriceModes(bool onlyEditOverlayValues)
    {
        AnalysisModes = SaveAsIngredientHelper.FillAnalysisModes(onlyEditOverlayValues);
        PriceModes = SaveAsIngredientHelper.FillPriceModes(onlyEditOverlayValues);
    }

    private async Task CreateAnalysisContext()
    {
        var ctx = new NorrorelFormContext<ProductIngredientsSettingsViewModel>();

        // The analysis save-mode dropdown. Selecting a mode goes through SetAnalysisMode, and the
        // dropdown turns read-only when the helper disables it.
        ctx.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientAnalysis,
                x => x.SaveAsIngredientHelper.SelectedAnalysisModeName,
                () => AnalysisModes,
                SetAnalysisMode,
                DisplayWidth.Xts)
            .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.IsAnalysisModeDropdownDisabled);

        // Asks the API only for items the user can read. The same filter is reused for the
        // customer request below.
        var apiFilter = new ApiFilter
        {
            { "HasReadPermission", "True" }
        };

        // Drops entries with Id -1, then keeps only sites allowed by the security rules for
        // IngredientSiteOverlay, matched on SiteId.
        var sites = (await ApiClient.GetListObjects<ListSite>(apiFilter)).Where(site => site.Id != -1).ToList();
        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientSiteOverlay, nameof(Domain.DomainObjectInterfaces.IHasSiteId.SiteId));

        // The site lookup for the analysis overlay. It is shown only when the helper says so and
        // is then required, and each selection is mirrored by OnSiteUpdated.
        ctx.AddFieldForeignKeyLookup(viewmodel: null,
                owner: this,
                label: BestmixToken.Field_Site,
                foreignKeyObjectProperty: x => x.SaveAsIngredientHelper.SiteForAnalysisOverlay,
                lookupItemList: sites,
                additionalOnSelectItemChanged: OnSiteUpdated,
                filter: null)
            .WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsSiteLookupVisible)
            .WithIsRequired();

        var customers = (await ApiClient.GetListObjects<ListCustomer>(apiFilter)).Where(customer => customer.Id != -1).ToList();
        // Filtered by the IngredientCustomerOverlay rules, matched on CustomerId.
        customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientCustomerOverlay, nameof(IHasCustomerId.CustomerId));

        // Applied to the lookup as well, although entries with Id -1 were already removed from the
        // list above.
        var customerFilter = new NorrorelFilter<ListCustomer>(customer => customer.Id, NorrorelFilterOperator.NotEqual, -1);

        ctx.AddFieldForeignKeyLookup(viewmodel: null,
                owner: this,
                label: BestmixToken.Field_Customer,
                foreignKeyObjectProperty: x => x.SaveAsIngredientHelper.CustomerForAnalysisOverlay,
                lookupItemList: customers,
                additionalOnSelectItemChanged: OnCustomerUpdated,
                filter: customerFilter)
            .WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsCustomerLookupVisible)
            .WithIsRequired();

        // A read-only text field that shows the customer instead of the lookup when
        // AnalysisIsCustomerTextVisible is true.
        ctx.AddFieldText(BestmixToken.Field_Customer,
                vm => vm.SaveAsIngredientHelper.AnalysisCustomerForEntity)
            .WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsCustomerTextVisible)
            .WithIsReadOnly();

        // Makes the field lambdas read from and write to this view model.
        ctx.Entity = this;
        IngredientAnalysisFormContext = ctx;
    }

    /// <summary>
    /// Rebuilds the errors from scratch, using the same visibility and required conditions the
    /// forms use. Example: SavePrice is true and SelectedPriceList is null, so one RequiredValue
    /// error is added on the SelectedPriceList path and HasError ends as true.
    /// </summary>
    public void Validate()
    {
        FieldErrors.Clear();
        HasError = false;

        if (SaveAsIngredientHelper.AnalysisIsCustomerLookupVisible && SaveAsIngredientHelper.CustomerForAnalysisOverlay == null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.CustomerForAnalysisOverlay)}", NorrorelTranslateToken.RequiredValue);
        }

        if (SaveAsIngredientHelper.AnalysisIsSiteLookupVisible && SaveAsIngredientHelper.SiteForAnalysisOverlay == null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.SiteForAnalysisOverlay)}", NorrorelTranslateToken.RequiredValue);
        }

        if (SaveAsIngredientHelper.SavePrice && SaveAsIngredientHelper.SelectedPriceList == null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.SelectedPriceList)}", NorrorelTranslateToken.RequiredValue);
        }

        // The price overlay customer and site are only checked when a price is being saved and the
        // matching lookup is visible.
        if (SaveAsIngredientHelper.SavePrice && SaveAsIngredientHelper.PriceIsCustomerLookupVisible && SaveAsIngredientHelper.CustomerForPriceOverlay == null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.CustomerForPriceOverlay)}", NorrorelTranslateToken.RequiredValue);
        }

        if (SaveAsIngredientHelper.SavePrice && SaveAsIngredientHelper.PriceIsSiteLookupVisible && SaveAsIngredientHelper.SiteForPriceOverlay == null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.SiteForPriceOverlay)}", NorrorelTranslateToken.RequiredValue);
        }

        // In General price mode, saving needs update rights on the chosen price list. This error
        // is attached to the SavePrice path with its own message token.
        if (SaveAsIngredientHelper.SelectedPriceModeName == BestmixIngredientSaveAs.General.Name
            && !Permissions.HasDataPermission(SaveAsIngredientHelper.SelectedPriceList, EntityPermission.Update)
            && SaveAsIngredientHelper.SavePrice && SaveAsIngredientHelper.SelectedPriceList != null)
        {
            FieldErrors.AddError(this, $"{nameof(SaveAsIngredientHelper)}.{nameof(SaveAsIngredientHelper.SavePrice)}", BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
        }

        // Both forms are switched into validating mode so they show the errors. Both contexts are
        // dereferenced here, so Initialize must have run. This method only ever sets the flag to
        // false and never back to true.
        if (FieldErrors.Any())
        {
            IngredientAnalysisFormContext.NoValidationRequired = false;
            IngredientPriceFormContext.NoValidationRequired = false;

            HasError = true;
        }
    }

    /// <summary>
    /// Returns a Task to fit the dropdown's callback signature. The mode is recorded in the saved
    /// properties first and then applied to the helper, which updates its dependent visibility
    /// state.
    /// </summary>
    public Task SetAnalysisMode(string analysisModeName)
    {
        IngredientProperties.PostProcessingAnalysisModeName = analysisModeName;
        SaveAsIngredientHelper.SetAnalysisMode(analysisModeName);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors the chosen analysis site into the saved properties and the helper.
    /// </summary>
    public Task OnSiteUpdated(ListSite site)
    {
        IngredientProperties.SiteForAnalysisOverlay = site;
        SaveAsIngredientHelper.OnSiteUpdated(site);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors the chosen analysis customer into the saved properties and the helper.
    /// </summary>
    public Task OnCustomerUpdated(ListCustomer customer)
    {
        IngredientProperties.CustomerForAnalysisOverlay = customer;
        SaveAsIngredientHelper.OnCustomerUpdated(customer);

        return Task.CompletedTask;
    }

    /// <summary>
    /// When ShowPrices is false the context gets no fields, but it is still assigned, together with
    /// Entity.
    /// </summary>
    private async Task CreatePriceContext()
    {
        var ctx = new NorrorelFormContext<ProductIngredientsSettingsViewModel>();

        if (ShowPrices)
        {
            // TriggersOnPropertyChanged is set so toggling the checkbox raises a change, letting
            // the dependent dynamic visibility and required rules refresh.
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_SavePrice,
                    vm => vm.SaveAsIngredientHelper.SavePrice,
                    SavePriceCheckboxChanged)
                .TriggersOnPropertyChanged = true;

            if (_hasFunctionShowPrices)
            {
                Norrorel.Framework.Frontend.Classes.Form.NorrorelFormField<double?> field = ctx.AddFieldNumeric(BestmixToken.Field_Price,
                    vm => vm.SaveAsIngredientHelper.Price,
                    DisplayWidth.Md,
                    PriceChanged);

                // Decimal places for prices come from a user setting. When the setting is missing,
                // 2 is used; otherwise the text is parsed as a JSON int, so "3" gives three
                // decimals.
                string? pricesDecimalsAsString = UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
                var priceDecimals = pricesDecimalsAsString == null ? 2 : pricesDecimalsAsString.FromJson<int>();

                // The field is shown only while the helper shows the price form, and its read-only
                // state follows PriceListIsEditable.
                SetPricePostfixToken(field.WithNumberOfDecimals(priceDecimals)
                    .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                    .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.PriceListIsEditable));
            }

            var apiFilter = new ApiFilter
            {
                { "HasReadPermission", "True" }
            };

            // The price lists are fetched once and captured by the lookup's lambda.
            // PriceListFilter narrows them each time the lookup is evaluated.
            var pricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(apiFilter);
            // The created lookup field is handed to the helper so the helper can refer back to it.
            // Each selection goes through SetIsPriceModeDropdownDisabled.
            SaveAsIngredientHelper.PriceListFieldLookup = ctx.AddFieldForeignKeyLookup(viewmodel: null,
                    owner: this,
                    label: BestmixToken.Field_Pricelist,
                    foreignKeyObjectProperty: x => x.SaveAsIngredientHelper.SelectedPriceList,
                    lookupItemList: () => pricelists,
                    dynamicFilter: () => SaveAsIngredientHelper.PriceListFilter,
                    additionalOnSelectItemChanged: SetIsPriceModeDropdownDisabled)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.PriceListIsEditable)
                .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                .WithDisplayWidth(DisplayWidth.Default);

            // The price save-mode dropdown, shown with the price form and locked when
            // SaveIngredientPriceReadOnly is true.
            ctx.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientPrice,
                    x => x.SaveAsIngredientHelper.SelectedPriceModeName,
                    () => PriceModes,
                    SetPriceMode,
                    DisplayWidth.Xts)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPricesForm)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.SaveIngredientPriceReadOnly);

            var apiFilter2 = new ApiFilter
            {
                { "HasReadPermission", "True" }
            };

            // Filtered by the IngredientPricelistSiteOverlay rules rather than the analysis ones,
            // so this site list can differ from the one in the analysis form.
            var sites = (await ApiClient.GetListObjects<ListSite>(apiFilter2)).Where(site => site.Id != -1).ToList();
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Domain.DomainObjectInterfaces.IHasSiteId.SiteId));

            ctx.AddFieldForeignKeyLookup(viewmodel: null,
                    owner: this,
                    label: BestmixToken.Field_Site,
                    foreignKeyObjectProperty: x => x.SaveAsIngredientHelper.SiteForPriceOverlay,
                    lookupItemList: sites,
                    additionalOnSelectItemChanged: OnPriceSiteUpdated,
                    filter: null)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.PriceListIsEditable)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsSiteLookup)
                .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice);

            // Filtered by the IngredientPricelistCustomerOverlay rules. Unlike the analysis
            // customer lookup, no extra lookup filter is applied here.
            var customers = (await ApiClient.GetListObjects<ListCustomer>(apiFilter2)).Where(customer => customer.Id != -1).ToList();
            customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(IHasCustomerId.CustomerId));

            ctx.AddFieldForeignKeyLookup(viewmodel: null,
                    owner: this,
                    label: BestmixToken.Field_Customer,
                    foreignKeyObjectProperty: x => x.SaveAsIngredientHelper.CustomerForPriceOverlay,
                    lookupItemList: customers,
                    additionalOnSelectItemChanged: OnPriceCustomerUpdated,
                    filter: null)
                .WithDynamicIsReadOnly(() => SaveAsIngredientHelper.PriceListIsEditable)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsCustomerLookup)
                .WithDynamicIsRequired(() => SaveAsIngredientHelper.SavePrice);

            // A read-only customer text that replaces the price customer lookup when
            // ShowPriceIsCustomerText is true.
            ctx.AddFieldText(BestmixToken.Field_Customer,
                    vm => vm.SaveAsIngredientHelper.PriceCustomerForEntity)
                .WithDynamicIsVisible(() => SaveAsIngredientHelper.ShowPriceIsCustomerText)
                .WithIsReadOnly();
        }

        ctx.Entity = this;
        IngredientPriceFormContext = ctx;
    }

    /// <summary>
    /// Builds the unit suffix shown after the price as "currency / weight unit", for example "EUR /
    /// kg". When PriceWeightUnit is null, the interpolation leaves the part after the slash empty.
    /// </summary>
    private void SetPricePostfixToken(NorrorelFormField<double?> field)
    {
        var workingDataSet = new WorkingDataSet(ClientContext);
        string token = $"{workingDataSet.Currency.DescriptionOrNoDescription} / {workingDataSet.PriceWeightUnit?.DescriptionOrNoDescription}"; 
        field.PostfixToken = NorrorelTranslateToken.FromText(token);
    }

    /// <summary>
    /// Records the checkbox in the saved properties and lets the helper update the price fields
    /// that depend on it.
    /// </summary>
    private Task SavePriceCheckboxChanged(bool isSavePriceChecked)
    {
        IngredientProperties.SavePrice = isSavePriceChecked;
        SaveAsIngredientHelper.SavePriceCheckBoxChanged(isSavePriceChecked);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the price mode in the saved properties, then lets the helper apply it.
    /// </summary>
    private Task SetPriceMode(string prideModeName)
    {
        IngredientProperties.PostProcessingPriceModeName = prideModeName;
        SaveAsIngredientHelper.SetPriceMode(prideModeName);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the saved properties are updated here; the helper's Price is written by the field
    /// binding itself.
    /// </summary>
    private Task PriceChanged(double? price)
    {
        IngredientProperties.VisualTotalPriceOnProduct = price;

        return Task.CompletedTask;
    }

    private Task OnPriceSiteUpdated(ListSite site)
    {
        IngredientProperties.SiteForPriceOverlay = site;
        SaveAsIngredientHelper.OnPriceSiteUpdated(site);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Despite its name, this records the chosen price list in both the saved properties and the
    /// helper; the helper then decides the dependent state.
    /// </summary>
    public Task SetIsPriceModeDropdownDisabled(ListIngredientPricelist selectedPriceList)
    {
        IngredientProperties.Pricelist = selectedPriceList;
        SaveAsIngredientHelper.SetSelectedPriceList(selectedPriceList);

        return Task.CompletedTask;
    }

    private Task OnPriceCustomerUpdated(ListCustomer customer)
    {
        IngredientProperties.CustomerForPriceOverlay = customer;
        SaveAsIngredientHelper.OnPriceCustomerUpdated(customer);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Forwards to the helper, which must have been created first.
    /// </summary>
    public Task SetIngredient(Ingredient ingredient)
    {
        SaveAsIngredientHelper.Initialize(ingredient);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maakt de IngredientProperties aan. Deze worden gebruikt als worden opgeslagen als ingredient
    /// </summary>
    public async Task CreatePostProcessingIngredientProperties()
    {
        // Single throws unless exactly one product and exactly one configuration entry match. The
        // configuration value itself may be null, and that case is handled below.
        var product = _sharedState.Entity.Products.Single(x => x.DomainKey == _productDomainkey);
        var configPair = _sharedState.ProductMasterIdsWithConfigurations.Single(x => x.Key == product.ProductMasterId);
        Configuration config = configPair.Value;

        // These stay empty when the product has no configuration.
        string postProcessingAnalysisModeName = "";
        string postProcessingPriceModeName = "";

        var apiFilter = new ApiFilter
        {
            { "HasReadPermission", "True" }
        };

        var sites = (await ApiClient.GetListObjects<ListSite>(apiFilter)).Where(site => site.Id != -1).ToList();
        var sitesWithAnalysisOverlayPermission = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientSiteOverlay, nameof(Domain.DomainObjectInterfaces.IHasSiteId.SiteId));
        var sitesWithPriceOverlayPermission = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Domain.DomainObjectInterfaces.IHasSiteId.SiteId));

        // The product's own site is the default overlay site, but only if the user has the
        // matching overlay permission on it; otherwise the default is null.
        ListSite defaultSiteAnalysis = sitesWithAnalysisOverlayPermission.Contains(product.Site) ? product.Site : null;
        ListSite defaultSitePrice = sitesWithPriceOverlayPermission.Contains(product.Site) ? product.Site : null;

        // CustomerSpecific forces both save modes to General and uses overlay values. New and
        // CustomerSpecific both restrict editing to overlay values.
        var useOverlayValuesForProductType = _processToIngredient == EProcessToIngredient.CustomerSpecific;
        var onlyEditOverlayValues = _processToIngredient == EProcessToIngredient.CustomerSpecific || _processToIngredient == EProcessToIngredient.New;

        if (config != null)
        {
            // Example: with CustomerSpecific and a configuration whose analysis mode is
            // SiteSpecific, the mode becomes General, so the site branch below is skipped and the
            // default site stays as set above.
            postProcessingAnalysisModeName = useOverlayValuesForProductType ? BestmixIngredientSaveAs.General.Name : config.Settings.PostProcessingAnalysisModeName;
            postProcessingPriceModeName = useOverlayValuesForProductType ? BestmixIngredientSaveAs.General.Name : config.Settings.PostProcessingPriceModeName;

            if (postProcessingAnalysisModeName == BestmixIngredientSaveAs.SiteSpecific.Name)
            {
                // The configured site replaces the default only when the user holds overlay
                // permission for it.
                defaultSiteAnalysis = sitesWithAnalysisOverlayPermission.Contains(config.Settings.PostProcessingAnalysisSite) ? config.Settings.PostProcessingAnalysisSite : defaultSiteAnalysis;
            }

            if (postProcessingPriceModeName == BestmixIngredientSaveAs.SiteSpecific.Name)
            {
                defaultSitePrice = sitesWithPriceOverlayPermission.Contains(config.Settings.PostProcessingPriceSite) ? config.Settings.PostProcessingPriceSite : defaultSitePrice;
            }
        }

        // The product's own price list wins; otherwise the recipe's formula price list id is used.
        // When both are null, no price list is set.
        var priceListId = product.IngredientPricelist?.Id ?? product.Recipe.FormulaIngredientPricelistId;

        IngredientProperties = new PostProcessingIngredientProperties
        {
            SavePrice = config?.Settings.PostProcessingSavePrice ?? true,
            Pricelist = priceListId != null ? ApiClient.ListObjectCache.Get<ListIngredientPricelist>(priceListId.Value) : null,
            VisualTotalPriceOnProduct = _sharedState.Entity.Products.Single(x => x.DomainKey == _productDomainkey).VisualTotalPriceOnProduct,
            PostProcessingAnalysisModeName = postProcessingAnalysisModeName,
            PostProcessingPriceModeName = postProcessingPriceModeName,
            SiteForAnalysisOverlay = defaultSiteAnalysis,
            SiteForPriceOverlay = defaultSitePrice
        };

        // The wizard's customer is used for overlays only when the user may update it; otherwise
        // null is passed.
        ListCustomer customerForOverlay = _sharedState.Entity.Customer.HasUpdatePermission ? _sharedState.Entity.Customer : null;
        // A user setting that parses to null is treated as false.
        var analysisSiteSpecific = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>() ?? false;
        var pricesSiteSpecific = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>() ?? false;

        // When the product already has an ingredient, its cocktail enzyme data is refreshed from
        // the product's constraints, composition, evaporation factor and inclusion rate.
        Ingredient ingredient = _sharedState.ProductsWithIngredients.GetValueForKey(product.DomainKey);
        if (ingredient != null)
        {
            SaveAsIngredientCocktailEnzymeHelper.UpdateCocktailEnzyme(product.MaterialConstraints, product.Composition, product.EvaporationFactor, product.InclusionRate, ingredient);
        }

        // Must come after IngredientProperties is assigned, since it is seeded from those values.
        // It replaces any earlier helper, and the form lambdas read whichever helper is current.
        SaveAsIngredientHelper = new SaveAsIngredientHelper(this,
            IngredientProperties.SiteForAnalysisOverlay,
            IngredientProperties.SiteForPriceOverlay,
            customerForOverlay,
            analysisSiteSpecific,
            pricesSiteSpecific,
            IngredientProperties.SavePrice,
            IngredientProperties.VisualTotalPriceOnProduct,
            product,
            product,
            IngredientProperties.Pricelist,
            _sharedState.Entity.SiteId,
            onlyEditOverlayValues,
            useOverlayValuesForProductType,
            _sharedState.Entity.Id,
            IngredientProperties.PostProcessingAnalysisModeName,
            IngredientProperties.PostProcessingPriceModeName);
    }
}
