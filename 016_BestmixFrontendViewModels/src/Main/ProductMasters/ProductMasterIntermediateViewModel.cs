/*
 * Prepares the intermediate edit screen for a product master: it loads the product's template,
 * works out which folders, sites and animal types the current user may assign, and builds the
 * form, parameter grid and validator from them. Initialize must run before the screen is used,
 * because the form context, grid and validator all read ProductMasterTemplate and the allowed
 * lists it fills in. Each allowed-list step also clears the entity's matching foreign key when its
 * current value is not in the permitted list. The permission version used for filtering comes from
 * the entity, or else from whether the screen is customer-specific.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using DomainTypes = Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

/// <summary>
/// The entity is exposed both typed and through the non-generic IDomainObject interface, so
/// framework code can reach it without knowing ProductMaster.
/// </summary>
public class ProductMasterIntermediateViewModel :
    ViewModelBase,
    Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<ProductMaster>,
    IHasEntityWithPermissionVersion
{
    /// <summary>
    /// Built in the constructor from ClientContext; its DataLanguageId is passed to the validator
    /// in Initialize.
    /// </summary>
    private readonly WorkingDataSet _wds;
    private readonly bool _isCustomerSpecific;
    private readonly bool _isCustomerSelectedInFilter;
    private bool isNewlyCreatedEntity;
    private List<ListFolder>? allowedFolders;
    private List<ListSite>? allowedSites;
    private List<ListAnimalType>? allowedAnimalTypes;
    private ProductMasterTemplate productMasterTemplate;
    private ProductMasterValidator validator;
    private NorrorelFormContext<ProductMaster>? formContext;
    
    public ProductMaster Entity { get; }
    IDomainObject Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity.Entity => Entity;

    private NorrorelFilter<@ListCustomer> CustomerFilter { get; }

    /// <summary>
    /// Fallback permission version, used only when Entity.PermissionVersionName is null: "Customer"
    /// for customer-specific screens, otherwise "General".
    /// </summary>
    private string PermissionVersionName =>
        _isCustomerSpecific
            ? HasCustomerPermissionVersion.Customer.Name
            : HasCustomerPermissionVersion.General.Name;
    
    /// <summary>
    /// Seeded from Entity.IsNew in the constructor; like the other properties, it raises change
    /// notification only when the value actually differs.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => this.isNewlyCreatedEntity;
        set
        {
            if (this.isNewlyCreatedEntity == value)
            {
                return;
            }

            this.isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    public List<ListFolder>? AllowedFolders
    {
        get => this.allowedFolders;
        set
        {
            // List<T> does not override Equals, so this is a reference comparison: assigning a new
            // list with the same contents still raises change notification.
            if (Equals(this.allowedFolders, value))
            {
                return;
            }

            this.allowedFolders = value;
            OnPropertyChanged(nameof(AllowedFolders));
        }
    }

    public List<ListSite>? AllowedSites
    {
        get => this.allowedSites;
        set
        {
            if (Equals(this.allowedSites, value))
            {
                return;
            }

            this.allowedSites = value;
            OnPropertyChanged(nameof(AllowedSites));
        }
    }
    
    public List<ListAnimalType>? AllowedAnimalTypes
    {
        get => this.allowedAnimalTypes;
        set
        {
            if (Equals(this.allowedAnimalTypes, value))
            {
                return;
            }

            this.allowedAnimalTypes = value;
            OnPropertyChanged(nameof(AllowedAnimalTypes));
        }
    }

    /// <summary>
    /// Private setter; only LoadTemplate assigns it, and every later Initialize step depends on it
    /// being set.
    /// </summary>
    public ProductMasterTemplate ProductMasterTemplate
    {
        get => this.productMasterTemplate;
        private set
        {
            if (Equals(productMasterTemplate, value))
            {
                return;
            }

            productMasterTemplate = value;
            OnPropertyChanged(nameof(ProductMasterTemplate));
        }
    }

    public ProductMasterValidator Validator
    {
        get => this.validator;
        private set
        {
            if (Equals(this.validator, value))
            {
                return;
            }

            this.validator = value;
            OnPropertyChanged(nameof(Validator));
        }
    }

    public NorrorelFormContext<ProductMaster>? FormContext
    {
        get => this.formContext;
        set
        {
            if (Equals(this.formContext, value))
            {
                return;
            }

            this.formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    private NorrorelFilter<IngredientPricelist>? customerPricelistFilter;
    public NorrorelFilter<IngredientPricelist>? CustomerPricelistFilter
    {
        get => this.customerPricelistFilter;
        set
        {
            if (Equals(this.customerPricelistFilter, value))
            {
                return;
            }

            this.customerPricelistFilter = value;
            OnPropertyChanged(nameof(CustomerPricelistFilter));
        }
    }
    
    private bool customerIsReadOnly;
    public bool CustomerIsReadOnly
    {
        get => this.customerIsReadOnly;
        set
        {
            if (this.customerIsReadOnly == value)
            {
                return;
            }

            this.customerIsReadOnly = value;
            OnPropertyChanged(nameof(CustomerIsReadOnly));
        }
    }

    private IntermediateParameterGridViewModel<ProductMaster>? intermediateParameterGridViewModel;
    public IntermediateParameterGridViewModel<ProductMaster>? IntermediateParameterGridViewModel
    {
        get => this.intermediateParameterGridViewModel;
        set
        {
            if (Equals(this.intermediateParameterGridViewModel, value))
            {
                return;
            }

            this.intermediateParameterGridViewModel = value;
            OnPropertyChanged(nameof(IntermediateParameterGridViewModel));
        }
    }

    public ProductMasterIntermediateViewModel(
        ProductMaster entity,
        NorrorelFilter<ListCustomer> customerFilter,
        bool isCustomerSpecific,
        bool isCustomerSelectedInFilter)
    {
        Entity = entity;
        IsNewlyCreatedEntity = this.Entity.IsNew;
        CustomerFilter = customerFilter;
        _isCustomerSpecific = isCustomerSpecific;
        _isCustomerSelectedInFilter = isCustomerSelectedInFilter;
        _wds = new(ClientContext);
    }

    /// <summary>
    /// The order matters: the template is loaded first because the form, grid and validator need
    /// it. The allowed lists are filled before the form context is created, since
    /// AllowedAnimalTypes is handed over as the current list rather than through a lambda. The
    /// validator is subscribed last, once all the objects it validates against exist.
    /// </summary>
    public async Task Initialize(bool isCopyToExisting = false)
    {
        await this.LoadTemplate();
        await SetAllowedFolders(isCopyToExisting);
        await SetAllowedSites();
        await SetAllowedAnimalTypes();
        FormContext = await CreateFormContext();
        IntermediateParameterGridViewModel =
            new IntermediateParameterGridViewModel<ProductMaster>(
                this.Entity,
                ProductMasterTemplate,
                UserSettingKey.ProductMaster_Intermediate_InputParametersGrid,
                _isCustomerSpecific,
                null);
        Validator = new ProductMasterValidator(this, ProductMasterTemplate, _wds.DataLanguageId);
        Validator.Subscribe(Entity, SubscriptionMode.Normal);
    }
    
    /// <summary>
    /// Public, unlike the site and animal-type steps, so the folder list can be rebuilt on its own.
    /// Only ProductMaster folders are kept before permission filtering, and the result is sorted by
    /// DisplayValue for display.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting)
    {
        var allFoldersList = await ApiClient.GetListObjects<ListFolder>();
        List<ListFolder> folderList =
            allFoldersList.Where(x => x.DomainTypeName == DomainTypes.BestmixDomainType.ProductMaster.Name).ToList();

        var requiredAccess = isCopyToExisting
                                 ? EntityPermission.Update
                                 : EntityPermission.Update;

        // Keeps the folders whose FolderId security property the user holds the required
        // permission for, under the entity's permission version or the fallback.
        folderList = Permissions
                     .FilterForGivenDomainTypeSecurityProperty(
                         folderList,
                         DomainTypes.BestmixDomainType.ProductMaster,
                         nameof(DomainObjectWithCodeDescFolder.FolderId),
                         requiredAccess,
                         new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                         true
                     );

        AllowedFolders = folderList
                         .OrderBy(x => x.DisplayValue).ToList();

        // If the entity's current folder is not permitted, the foreign key is cleared through the
        // API. For example, allowed ids {3, 7} and a FolderId of 5 leave the folder unset.
        var allowedFolderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));
        if (!allowedFolderIds.Contains(Entity.FolderId))
        {
            await NorrorelApplication.CurrentApplication.ApiClient
                                  .ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity,
                                                   new FunctionArgument()
                                                       .WithString(
                                                           nameof(DomainObjectWithCodeDescFolder.FolderId))
                                                       .WithInt((int?)null), null);
        }
    }
    
    /// <summary>
    /// Same pattern as folders, but with no domain-type prefilter and no sorting, so sites keep the
    /// order the permission filter returns.
    /// </summary>
    private async Task SetAllowedSites()
    {
        var allSitesList = await ApiClient.GetListObjects<ListSite>();
        var siteList = Permissions
                     .FilterForGivenDomainTypeSecurityProperty(
                         allSitesList,
                         DomainTypes.BestmixDomainType.ProductMaster,
                         nameof(ProductMaster.SiteId),
                         EntityPermission.Update,
                         new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                         true
                     );

        AllowedSites = siteList;

        var allowedSiteIds = new HashSet<int>(AllowedSites.Select(s => s.Id));
        // A SiteId outside the permitted set is cleared to null through the API SetForeignKey
        // function.
        if (!allowedSiteIds.Contains(Entity.SiteId))
        {
            await NorrorelApplication.CurrentApplication.ApiClient
                                  .ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity,
                                                   new FunctionArgument()
                                                       .WithString(
                                                           nameof(ProductMaster.SiteId))
                                                       .WithInt((int?)null), null);
        }
    }
    
    /// <summary>
    /// Same filtering as sites, applied to AnimalTypeId with Update permission.
    /// </summary>
    private async Task SetAllowedAnimalTypes()
    {
        var allAnimalTypesList = await ApiClient.GetListObjects<ListAnimalType>();
        var animalTypeList = Permissions
                     .FilterForGivenDomainTypeSecurityProperty(
                         allAnimalTypesList,
                         DomainTypes.BestmixDomainType.ProductMaster,
                         nameof(ProductMaster.AnimalTypeId),
                         EntityPermission.Update,
                         new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                         true
                     );

        AllowedAnimalTypes = animalTypeList;

        var allowedAnimalTypeIds = new HashSet<int>(AllowedAnimalTypes.Select(a => a.Id));
        // A disallowed animal type is cleared, but through the base class's ExecuteSharedFunction
        // rather than a direct ApiClient call.
        if (!allowedAnimalTypeIds.Contains(Entity.AnimalTypeId))
        {
            await ExecuteSharedFunction(SharedFunction.SetForeignKey, Entity,
                new FunctionArgument()
                    .WithString(
                        nameof(ProductMaster.AnimalTypeId))
                    .WithInt((int?)null));
        }
    }
    
    /// <summary>
    /// Resolves the entity's template reference to a domain type and id, fetches that object
    /// generically, and casts it; the cast throws if the fetched object is not a
    /// ProductMasterTemplate.
    /// </summary>
    private async Task LoadTemplate()
    {
        var templateTypedId = Entity.GetTemplateTypedId();

        var product =
            await ApiClient.Get(templateTypedId.DomainType.DomainObjectType, templateTypedId.Id);

        ProductMasterTemplate = (ProductMasterTemplate)product;
    }
    
    /// <summary>
    /// Sites and the customer pricelist filter are passed as lambdas, so the form reads their
    /// current values later. Animal types are passed as the list as it stands now. Template field
    /// settings are applied to the result before it is returned.
    /// </summary>
    private async Task<NorrorelFormContext<ProductMaster>> CreateFormContext()
    {
        var formContext = await ProductMasterViewModelHelper.CreateFormContext(this, ProductMasterTemplate, (() => AllowedSites), AllowedAnimalTypes, (() => CustomerPricelistFilter), CustomerChanged, CustomerFilter, _isCustomerSpecific,
            _isCustomerSelectedInFilter);
        return ApplyTemplateToFormContext(formContext);
    }
    
    /// <summary>
    /// Callback invoked by the form when the customer changes. It rebuilds the pricelist filter
    /// from Entity, not from the customer argument, and assigning the property makes the new filter
    /// visible through the lambda given to the form.
    /// </summary>
    private Task CustomerChanged(ListCustomer? customer)
    {
        CustomerPricelistFilter =
            CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientPricelist>(Entity, true);
        return Task.CompletedTask;
    }
    
    private NorrorelFormContext<ProductMaster> ApplyTemplateToFormContext(
        NorrorelFormContext<ProductMaster> formContext)
    {
        // Reads the intermediate-screen field settings from the template, in their "new entity"
        // form, for ProductMaster fields.
        var settings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<
            ProductMasterFormFieldKey>(
            this.ProductMasterTemplate.TemplateSettings
                .ProductMasterIntermediateScreenSettings,
            DomainTypes.BestmixDomainType.ProductMaster);

        // On customer-specific screens, the Customer field is forced to be available and mandatory
        // whatever the template says; First throws if the settings contain no Customer entry.
        if (_isCustomerSpecific)
        {
            settings
                .First(x => x.FieldKeyName == ProductMasterFormFieldKey.Customer.Name)
                .IsAvailable = true;
            settings.First(x => x.FieldKeyName == ProductMasterFormFieldKey.Customer.Name)
                    .IsMandatory = true;
        }

        formContext.ApplyTemplateSettings(settings);
        return formContext;
    }

    /// <summary>
    /// Validator is null-checked because cleanup can run without Initialize having created one.
    /// </summary>
    protected override async Task OnCleanup()
    {
        await base.OnCleanup();
        Validator?.Dispose();
    }
}
