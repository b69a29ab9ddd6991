/*
 * Supplies the bindable state behind a formula editing form: flags, filters and lists that limit
 * which folders, sites and animal types a user may choose. The formula kind comes from the type
 * argument. The constructor stores the entity and the caller's options and builds the settings
 * helpers. Initialize must run next. It asks a shared function whether prices may be shown and
 * removes price permissions if not. It then filters folders, sites and animal types by create or
 * update permission, clearing any entity foreign key outside the allowed set, and finally calls
 * Load. Every property setter raises change notification only when the stored value differs.
 */
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaIntermediateViewModel<TFormula> : ViewModelBase, IHasEntity<TFormula>, IHasEntityWithPermissionVersion where TFormula : Formula
    {
        /// <summary>
        /// Holds a validator; CreateValidator builds the matching one from the entity's runtime
        /// type and the current FormulaTemplate.
        /// </summary>
        private IValidator _validator;
        /// <summary>
        /// Fixed at construction; PermissionVersionName uses it to choose the customer or general
        /// version name when the entity carries none of its own.
        /// </summary>
        private readonly bool _isCustomerSpecific;

        /// <summary>
        /// Caller context captured by Initialize; _isCalledFromManageSubRecipe also switches
        /// UsePricelistFrom off.
        /// </summary>
        private bool _isCalledFromProject;
        private bool _isCalledFromCopy;
        private CopyRecipeArgument _copyArg;
        private bool _isCalledFromManageSubRecipe;
        /// <summary>
        /// Backing field of IsCopyToNewVersion, which also drives the read-only state of code,
        /// folder, animal type and site.
        /// </summary>
        private bool _isCopyToNewVersion;

        /// <summary>
        /// Result of the HasShowPriceFeature shared function, false when the function returns no
        /// boolean; it is passed to both validators.
        /// </summary>
        private bool _hasFunctionShowPrices;
        /// <summary>
        /// Constructor fallback for IsPriceReadOnly, used whenever the Dimension pricelist rule
        /// does not apply.
        /// </summary>
        private bool _pricelistIsReadOnly;
        private readonly ApplicationSettings _appSettings;
        private readonly WorkingDataSet _wds;

        /// <summary>
        /// These compare the type argument exactly, so a subclass of Recipe or Product as TFormula
        /// gives false.
        /// </summary>
        private bool IsRecipe => typeof(TFormula) == typeof(Recipe);
        private bool IsProduct => typeof(TFormula) == typeof(Product);

        /// <summary>
        /// Permission version name related to customer/general choice.
        /// </summary>
        private string PermissionVersionName => _isCustomerSpecific
            ? HasCustomerPermissionVersion.Customer.Name
            : HasCustomerPermissionVersion.General.Name;

        private NorrorelFilter<ListCustomer> CustomerFilter { get; }

        private bool _isNewlyCreatedEntity;

        /// <summary>
        /// Starts as a snapshot of Entity.IsNew taken in the constructor and does not follow the
        /// entity afterwards unless a caller sets it.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged();
            }
        }


        private List<ListFolder> _allowedFolders;
        public List<ListFolder> AllowedFolders
        {
            get => _allowedFolders;
            set
            {
                // List equality here is by reference, so assigning a new list with the same items
                // still raises a notification; the same holds for the other list properties.
                if (Equals(_allowedFolders, value)) return;
                _allowedFolders = value;
                OnPropertyChanged();
            }
        }

        private List<ListSite> _allowedSites;
        public List<ListSite> AllowedSites
        {
            get => _allowedSites;
            set
            {
                if (Equals(_allowedSites, value)) return;
                _allowedSites = value;
                OnPropertyChanged();
            }
        }

        private List<ListAnimalType> _allowedAnimalTypes;
        public List<ListAnimalType> AllowedAnimalTypes
        {
            get => _allowedAnimalTypes;
            set
            {
                if (Equals(_allowedAnimalTypes, value)) return;
                _allowedAnimalTypes = value;
                OnPropertyChanged();
            }
        }

        private List<ListLivestockStage> _allowedLivestockStages;
        public List<ListLivestockStage> AllowedLivestockStages
        {
            get => _allowedLivestockStages;
            set
            {
                if (Equals(_allowedLivestockStages, value)) return;
                _allowedLivestockStages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Owning view model; its ClientContext feeds the WorkingDataSet created in the
        /// constructor.
        /// </summary>
        public ViewModelBase ViewModel { get; }

        private FormulaTemplate _formulaTemplate;
        public FormulaTemplate FormulaTemplate
        {
            get => _formulaTemplate;
            private set
            {
                if (Equals(_formulaTemplate, value)) return;
                _formulaTemplate = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFormContext<TFormula> _formContext;
        public NorrorelFormContext<TFormula> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<IngredientPricelist> _customerPricelistFilter;
        public NorrorelFilter<IngredientPricelist> CustomerPricelistFilter
        {
            get => _customerPricelistFilter;
            set
            {
                if (Equals(_customerPricelistFilter, value))
                {
                    return;
                }
                _customerPricelistFilter = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelFilter<MaterialPriceList> _customerMaterialPricelistFilter;
        public NorrorelFilter<MaterialPriceList> CustomerMaterialPricelistFilter
        {
            get => _customerMaterialPricelistFilter;
            set
            {
                if (Equals(_customerMaterialPricelistFilter, value))
                {
                    return;
                }
                _customerMaterialPricelistFilter = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<ParameterValue> _parameterValueFilter;
        public NorrorelFilter<ParameterValue> ParameterValueFilter
        {
            get => _parameterValueFilter;
            set
            {
                if (Equals(_parameterValueFilter, value))
                {
                    return;
                }
                _parameterValueFilter = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<ListIngredient> _saveAsIngredientFilter;
        public NorrorelFilter<ListIngredient> SaveAsIngredientFilter
        {
            get => _saveAsIngredientFilter;
            set
            {
                if (Equals(_saveAsIngredientFilter, value))
                {
                    return;
                }
                _saveAsIngredientFilter = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelFilter<ListProductMaster> _productMastersFilter;
        public NorrorelFilter<ListProductMaster> ProductMastersFilter
        {
            get => _productMastersFilter;
            set
            {
                if (Equals(_productMastersFilter, value))
                {
                    return;
                }
                _productMastersFilter = value;
                OnPropertyChanged();
            }
        }

        private bool _parameterValueChanged;
        public bool ParameterValueChanged
        {
            get => _parameterValueChanged;
            set
            {
                if (_parameterValueChanged == value)
                {
                    return;
                }
                _parameterValueChanged = value;
                OnPropertyChanged();
            }
        }

        private bool _priceListChanged;

        public bool PriceListChanged
        {
            get => _priceListChanged;
            set
            {
                if (_priceListChanged == value)
                {
                    return;
                }
                _priceListChanged = value;
                OnPropertyChanged();
            }
        }

        private bool _customerIsReadOnly;

        public bool CustomerIsReadOnly
        {
            get => _customerIsReadOnly;
            set
            {
                if (_customerIsReadOnly == value)
                {
                    return;
                }
                _customerIsReadOnly = value;
                OnPropertyChanged();
            }
        }

        private bool _automaticRunFinancialEquation;
        public bool AutomaticRunFinancialEquation
        {
            get => _automaticRunFinancialEquation;
            set
            {
                if (_automaticRunFinancialEquation == value)
                {
                    return;
                }
                _automaticRunFinancialEquation = value;
                OnPropertyChanged();
            }
        }

        private bool _automaticRunEvaluationEquation;
        public bool AutomaticRunEvaluationEquation
        {
            get => _automaticRunEvaluationEquation;
            set
            {
                if (_automaticRunEvaluationEquation == value)
                {
                    return;
                }
                _automaticRunEvaluationEquation = value;
                OnPropertyChanged();
            }
        }
        
        private bool _isVersionInformationRequiredByTemplate;

        public bool IsVersionInformationRequiredByTemplate
        {
            get => _isVersionInformationRequiredByTemplate;
            set
            {
                if (_isVersionInformationRequiredByTemplate == value)
                {
                    return;
                }

                _isVersionInformationRequiredByTemplate = value;
                // IsVersionInformationRequired is computed from this flag, so bound views are told
                // to re-read it as well.
                OnPropertyChanged(nameof(IsVersionInformationRequired));
                OnPropertyChanged();
            }
        }

        private IntermediateParameterGridViewModel<TFormula> _intermediateParameterGridViewModel;

        public IntermediateParameterGridViewModel<TFormula>
            IntermediateParameterGridViewModel
        {
            get => _intermediateParameterGridViewModel;
            set
            {
                if (Equals(_intermediateParameterGridViewModel, value)) return;
                _intermediateParameterGridViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With no entity the comparison is null against a name and yields false, so the
        /// evaporation fields stay hidden.
        /// </summary>
        public bool ShowEvaporation =>
            Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name;

        public bool ShowEvaporationTill =>
            Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;

        public bool ShowApplyIngredientPriceWhenIncluded => Entity?.SaveAsIngredient != null;
        public bool ShowSwingUseConstraints => _wds.SwingEnabled();
        
        /// <summary>
        /// Both the working data set switch and the entity flag must hold; a null
        /// SwingUseConstraints counts as false because of the == true test.
        /// </summary>
        public bool ShowSwingPeriod => _wds.SwingPeriodEnabled() && Entity?.SwingUseConstraints == true;

        public bool IsPriceReadOnly
        {
            get
            {
                // A recipe whose pricelist source is Dimension is always price read-only, whatever
                // the constructor flag; a ration never takes this branch.
                if (Entity is Recipe recipe &&
                    recipe?.PricelistSourceName == BestmixPricelistSource.Dimension.Name)
                    return true;

                return _pricelistIsReadOnly;
            }
        }
        
        /// <summary>
        /// All four conditions must hold: the entity is a recipe, the Dimension feature is
        /// licensed, the settings enable dimensions, and the form was not opened from sub-recipe
        /// management.
        /// </summary>
        public bool UsePricelistFrom => Entity is Recipe && Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions && !_isCalledFromManageSubRecipe;

        public TFormula Entity { get; }
        IDomainObject IHasEntity.Entity => Entity;

        /// <summary>
        /// Required either by the recipe's status settings or by the template flag; for a
        /// non-recipe only the template flag counts.
        /// </summary>
        public bool IsVersionInformationRequired =>
            (Entity is Recipe
                 recipe && StatusSettingsHelper.CanVersionInformationBeRequired(recipe))
            || IsVersionInformationRequiredByTemplate;
        
        /// <summary>
        /// Derived from TFormula, it selects the folders and permissions used by the Set methods
        /// and the user setting category.
        /// </summary>
        protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TFormula>();
        protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();
        protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;

        /// <summary>
        /// Turning the flag on moves focus to Description; if FormContext is not set yet, the focus
        /// step is skipped.
        /// </summary>
        public bool IsCopyToNewVersion
        {
            get => _isCopyToNewVersion;
            set
            {
                if (_isCopyToNewVersion == value) return;
                _isCopyToNewVersion = value;
                OnPropertyChanged(nameof(IsCodeFolderAnimalTypeSiteReadOnly));
                OnPropertyChanged();

                if (_isCopyToNewVersion)
                {
                    FormContext?.SetFocus(x => x.Description);   
                }
            }
        }
        
        /// <summary>
        /// Reads Entity.IsNotNew without a null check, so this property relies on the entity passed
        /// to the constructor being non-null.
        /// </summary>
        public bool IsCodeFolderAnimalTypeSiteReadOnly => IsCopyToNewVersion || Entity.IsNotNew;

        public FormulaIntermediateViewModel(
            TFormula entity,
            ViewModelBase viewModel,
            NorrorelFilter<ListCustomer> customerFilter,
            bool pricelistIsReadOnly = false,
            bool customerIsReadOnly = false,
            bool isCustomerSpecific = false)
        {
            Entity = entity;
            // Assigned through the property so the change notification fires; Entity.IsNew is read
            // here, so a null entity fails at construction.
            IsNewlyCreatedEntity = Entity.IsNew;
            ViewModel = viewModel;
            CustomerFilter = customerFilter;
            _pricelistIsReadOnly = pricelistIsReadOnly;
            CustomerIsReadOnly = customerIsReadOnly;
            _isCustomerSpecific = isCustomerSpecific;

            // The working data set uses the owning view model's client context, while the
            // application settings use the application-wide one.
            _wds = new WorkingDataSet(ViewModel.ClientContext);
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        }

        /// <summary>
        /// Steps run in order and each awaits the previous one. Price permissions are trimmed
        /// first, so the permission filtering and Load see the reduced set. The three Set calls may
        /// clear foreign keys on the entity before Load runs.
        /// </summary>
        public async Task Initialize(bool isCalledFromProject = false, bool isCalledFromCopy = false, bool isCalledFromManageSubRecipe = false, bool isCopyToExisting = false,
            CopyRecipeArgument copyArg = null)
        {
            _isCalledFromProject = isCalledFromProject;
            _isCalledFromCopy = isCalledFromCopy;

            _isCalledFromManageSubRecipe = isCalledFromManageSubRecipe;
            
            // The shared function gets the entity and an empty argument; a missing boolean result
            // is read as false.
            var showPriceFeature =
                await ExecuteSharedFunction(SharedFunction.HasShowPriceFeature, Entity, new FunctionArgument());
            _hasFunctionShowPrices = showPriceFeature.Result.Bool.GetValueOrDefault();

            // Without the show-price function, all permissions tied to the price feature's
            // security level are dropped from Permissions for the rest of this view model's use.
            if (_hasFunctionShowPrices == false)
                Permissions.RemoveAllPermissionsForGivenFeature(BestmixFeature.Price.SecurityLevel);

            _copyArg = copyArg;

            await SetAllowedFolders(isCopyToExisting);
            await SetAllowedSites(isCopyToExisting);
            await SetAllowedAnimalTypes(isCopyToExisting);

            // The callers read the form context and the parameter grid right after this; the other
            // generation's Load builds them (with the template and the default site), and its own
            // price flag then follows the function permissions left after the removal above.
            await Load(isCalledFromProject, isCalledFromCopy, copyArg, isCalledFromManageSubRecipe, isCopyToExisting);
        }

        /// <summary>
        /// Public, unlike the site and animal type variants, so it can be called again after
        /// Initialize.
        /// </summary>
        public async Task SetAllowedFolders(bool isCopyToExisting)
        {
            var allFolders = await ApiClient.GetListObjects<ListFolder>();
            // Only folders whose domain type matches TFormula are kept; for example, ration
            // folders are dropped when editing a recipe.
            allFolders = allFolders.Where(x => x.DomainTypeName == DomainType.Name).ToList();

            // Copying into an existing formula needs update permission on the value, while any
            // other case needs create permission.
            var requiredPermission = isCopyToExisting
                ? EntityPermission.Update
                : EntityPermission.Create;

            // The entity's own permission version name wins; only when it is null is the customer
            // or general name from the constructor flag used.
            allFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(
                allFolders,
                DomainType,
                nameof(Formula.FolderId), 
                requiredPermission,
                new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                takePermissionFromList: true);
            
            // Folders are sorted by display text, whereas sites and animal types keep the order
            // the list filter returns.
            AllowedFolders = allFolders.OrderBy(x => x.DisplayValue).ToList();

            var folderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));
            // If the current folder is not allowed, the SetForeignKey shared function sets
            // FolderId to null. For example, a copy whose folder 7 lacks create permission arrives
            // with no folder, and the user must choose one.
            if (!folderIds.Contains(Entity.FolderId))
                await ExecuteSharedFunction(SharedFunction.SetForeignKey, Entity,
                    new FunctionArgument().WithString(nameof(Formula.FolderId)).WithInt(null));
        }

        private async Task SetAllowedSites(bool isCopyToExisting)
        {
            var sites = await ApiClient.GetListObjects<ListSite>();
            var requiredPermission = isCopyToExisting
                ? EntityPermission.Update
                : EntityPermission.Create;

            var allowedSites = Permissions.FilterForGivenDomainTypeSecurityProperty(
                sites,
                DomainType,
                nameof(Formula.SiteId), 
                requiredPermission,
                new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                takePermissionFromList: true);
            
            AllowedSites = allowedSites;

            var siteIds = new HashSet<int>(AllowedSites.Select(s => s.Id));

            // Same rule as for folders: a site the user may not assign is cleared through
            // SetForeignKey with a null id.
            if (!siteIds.Contains(Entity.SiteId))
                await ExecuteSharedFunction(SharedFunction.SetForeignKey, Entity,
                    new FunctionArgument().WithString(nameof(Formula.SiteId)).WithInt(null));
        }

        private async Task SetAllowedAnimalTypes(bool isCopyToExisting)
        {
            var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();

            var requiredPermission = isCopyToExisting
                ? EntityPermission.Update
                : EntityPermission.Create;
            
            var allowedAnimalTypes = Permissions.FilterForGivenDomainTypeSecurityProperty(
                animalTypes,
                DomainType,
                nameof(Formula.AnimalTypeId), 
                requiredPermission,
                new HashSet<string> { Entity.PermissionVersionName ?? PermissionVersionName },
                takePermissionFromList: true);
            
            AllowedAnimalTypes = allowedAnimalTypes;

            var animalTypeIds = new HashSet<int>(AllowedAnimalTypes.Select(a => a.Id));
            
            // An animal type outside the permitted set is cleared the same way, so the form never
            // shows a value the user could not choose.
            if (!animalTypeIds.Contains(Entity.AnimalTypeId))
                await ExecuteSharedFunction(SharedFunction.SetForeignKey, Entity,
                    new FunctionArgument().WithString(nameof(Formula.AnimalTypeId)).WithInt(null));
        }

        /// <summary>
        /// Chooses the validator by the entity's runtime type. A recipe validator also receives the
        /// recipe-status setting. The cast expects FormulaTemplate to match the entity kind. Any
        /// type other than Recipe or Ration, including Product, throws NotSupportedException.
        /// </summary>
        private IValidator CreateValidator()
        {
            IValidator validator = Entity switch
            {
                Recipe => new RecipeValidator(this, (RecipeTemplate) FormulaTemplate, _wds.DataLanguageId,
                    _hasFunctionShowPrices, _appSettings.UseRecipeStatuses),
                Ration => new RationValidator(this, (RationTemplate) FormulaTemplate, _wds.DataLanguageId,
                    _hasFunctionShowPrices),
                _ => throw new NotSupportedException()
            };

            return validator;
        }
        
        /// <summary>
        /// Builds the user-setting key for the template, so layout settings stay separate per
        /// template or per user settings table.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            if (Entity == null)
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Tried to get a settings key for which {nameof(Entity)} is required but was null. Please verify!");

            // When the template points to a user settings table, the key uses that table's id. The
            // base name Columns with table 12 gives Columns_12_ followed by the UserSettingsTable
            // domain type text. Switching a formula to another table therefore keeps the earlier
            // table's settings under their own key.
            if (Entity.FormulaTemplate.UserSettingsTableId.HasValue)
            {
                // Create a unique key using the formula/ration's NorrorelUserSettingCategory and it's userSettingsTable.
                // We need to add this to the key since a user can change the UserSettingsTable of a Recipe/Ration. This way we can keep track of UserSettings for multiple UserSettingTables.

                var templateUserSettingCategory = UserSettingCategory;
                
                return NorrorelUserSettingKey.GetOrCreateKey(templateUserSettingCategory,
                    $"{userSettingKey.Name}_{Entity.FormulaTemplate.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}");
            }
            
            // Without a settings table, the key uses the template's typed id. The base name
            // Columns with template 5 gives Columns_5_ followed by that template's domain type
            // name.
            return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory,
                $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
        }
    }
}
