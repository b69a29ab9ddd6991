/*
 * Drives the intermediate screen of a multiblend recipe project. It wraps a RecipeMultiblend
 * entity, loads its project template, and builds a header form whose fields, visibility and
 * read-only states depend on project type, enabled features, application settings and the
 * template's intermediate-screen settings. The constructor only stores its arguments, and
 * Initialize must be awaited before the form is used: it loads the template, computes the allowed
 * folders, creates the validator, builds FormContext and then the parameter grid view model. Most
 * field handlers forward the new value to a server or shared function that updates the entity. A
 * few also refresh local flags or customer filters, which the form's visibility, required and
 * read-only lambdas read each time they are evaluated.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Validation;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    /// <summary>
    /// Exposes the multiblend entity through IHasEntity and IHasEntityWithPermissionVersion. The
    /// view model owns the validator it creates and disposes it in OnCleanup and RefreshTemplate.
    /// </summary>
    public class RecipeMultiblendIntermediateViewModel : ViewModelBase, IHasEntity<RecipeMultiblend>, IHasEntityWithPermissionVersion
    {
        /// <summary>
        /// Created per instance from the client context. It supplies the data language for the
        /// validator, the consumption and composition weight units used as field postfixes, the
        /// fallback dimension id and the swing-constraints switch.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Null until Initialize runs, so Validate and OnCleanup depend on Initialize having
        /// completed. RefreshTemplate replaces it, because the validator is built against one
        /// specific loaded template.
        /// </summary>
        private IValidator _validator;
        /// <summary>
        /// Decides whether customer, location and animal group fields exist, which permission
        /// version filters folders, and whether the template's Customer setting is forced available
        /// and mandatory.
        /// </summary>
        private readonly bool _isCustomerSpecific;
        private readonly ApplicationSettings _appSettings;
        /// <summary>
        /// Null when the template has no ForecastList intermediate-screen setting. Otherwise it
        /// holds that setting's IsUserMandatory, which ApplyTemplateToFormContext uses only for
        /// batch projects.
        /// </summary>
        private bool? _forecastListRequired;

        public RecipeMultiblend Entity { get; }

        /// <summary>
        /// Explicit interface implementation returning the same entity instance as the typed Entity
        /// property.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        /// <summary>
        /// Seeded from entity.IsNew in the constructor. CreateFormContext reads it to choose
        /// whether the Folder field binds to the folder object or only to its display value.
        /// </summary>
        private bool _isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                // The equality check keeps PropertyChanged from firing when the value is set to
                // what it already holds.
                if (_isNewlyCreatedEntity == value)
                    return;

                _isNewlyCreatedEntity = value;            
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        /// <summary>
        /// These three flags are recomputed from the entity's ProjectTypeName on every read. They
        /// gate most of the conditional fields in CreateFormContext and the helper methods.
        /// </summary>
        public bool IsBatchProjectType => BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName);
        public bool IsSingleSiteType => BestmixFormulaProjectSpecificType.IsSingleSiteType(Entity.ProjectTypeName);
        public bool IsMultiDimensionType => BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName);

        /// <summary>
        /// The template passed to the constructor. Only IsDimensionVisible reads it; all other
        /// template checks use RecipeProjectTemplate, which LoadTemplate fetches fresh from the
        /// API.
        /// </summary>
        public RecipeProjectTemplate ProjectTemplate { get; }

        /// <summary>
        /// Filled by SetAllowedFolders with the RecipeMultiblend folders the user may update,
        /// sorted by display value.
        /// </summary>
        private List<ListFolder> _allowedFolders;

        public List<ListFolder> AllowedFolders
        {
            get => _allowedFolders;
            set
            {
                if (Equals(_allowedFolders, value))
                    return;
                _allowedFolders = value;
                OnPropertyChanged(nameof(AllowedFolders));
            }
        }

        /// <summary>
        /// Set only by LoadTemplate, so it is null until Initialize or RefreshTemplate has awaited
        /// that load.
        /// </summary>
        private RecipeProjectTemplate _recipeProjectTemplate;

        public RecipeProjectTemplate RecipeProjectTemplate
        {
            get => _recipeProjectTemplate;
            private set
            {
                if (Equals(_recipeProjectTemplate, value))
                    return;
                _recipeProjectTemplate = value;
                OnPropertyChanged(nameof(RecipeProjectTemplate));
            }
        }

        /// <summary>
        /// Optional extra filter applied to the editable customer lookup; it stays null when the
        /// caller does not pass one.
        /// </summary>
        private NorrorelFilter<ListCustomer> CustomerFilter { get; }

        /// <summary>
        /// Performs no I/O. IsNewlyCreatedEntity is assigned through its property, so
        /// PropertyChanged is raised when the entity is new.
        /// </summary>
        public RecipeMultiblendIntermediateViewModel(RecipeMultiblend entity, RecipeProjectTemplate projectTemplate, bool isCustomerSpecific, bool isCustomerReadonly, NorrorelFilter<ListCustomer> customerFilter = null)
        {
            Entity = entity;
            ProjectTemplate = projectTemplate;
            IsNewlyCreatedEntity = entity.IsNew;
            CustomerFilter = customerFilter;
            _isCustomerSpecific = isCustomerSpecific;
            CustomerIsReadOnly = isCustomerReadonly;
            _wds = new WorkingDataSet(ClientContext);
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        }

        /// <summary>
        /// The order matters: the validator, form context and grid all read RecipeProjectTemplate,
        /// so LoadTemplate must finish first. The visualize shared functions run after the form
        /// exists, on the same entity it binds to.
        /// </summary>
        public async Task Initialize()
        {
            await LoadTemplate();        
            await SetAllowedFolders();            
            // Once the validator exists and is subscribed to the entity, Validate can be called.
            _validator = CreateValidator();
            _validator.Subscribe(Entity, SubscriptionMode.InitialChanges);            
            FormContext = await CreateFormContext();
            await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.VisualizeMinimumForecast, Entity);
            await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendVisualizeProductionFactor, Entity);
            // The grid's user-setting key includes the template id and domain type name, so grid
            // layout is remembered separately for each template.
            IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<RecipeMultiblend>(Entity, RecipeProjectTemplate, GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Intermediate_InputParametersGrid), _isCustomerSpecific, BestmixToken.Button_FormulaProject_LoadCustomerParameterValues_Tooltip);

            // This uses the same MultiblendSilver and non-batch conditions under which
            // CreateFormContext adds the bin allocation fields.
            if (Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) && !BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName))
            {
                await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.VisualizeMinimumBinAllocation, Entity);
            }

            // When the lists already come from a dimension, the dimension-change server function
            // is run for the current dimension, exactly as a user change would run it.
            if (Entity.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name)
            {
                await OnDimensionChanged(Entity.Dimension);
            }
        }

        /// <summary>
        /// Fetches every folder, keeps those of the RecipeMultiblend domain type, then keeps only
        /// those on which the user holds Update permission for the FolderId property. The
        /// permission check uses a single permission version: the customer version for
        /// customer-specific projects, otherwise the entity's own version.
        /// </summary>
        public async Task SetAllowedFolders(bool isCopyToExisting = false)
        {
            var folders = await ApiClient.GetListObjects<ListFolder>(null, false);
            folders = folders.Where(x => x.DomainTypeName == DomainType.Name).OrderBy(x => x.DisplayValue).ToList();

            var permission = isCopyToExisting
                ? EntityPermission.Update
                : EntityPermission.Update;

            var permissionVersion = _isCustomerSpecific
                ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                : Entity.PermissionVersionName;

            folders = Permissions.FilterForGivenDomainTypeSecurityProperty(folders, DomainType, "FolderId", permission,
                new HashSet<string>() { permissionVersion });
            AllowedFolders = folders.ToList();

            // Example: if the allowed folder ids are {3, 7} and the entity's FolderId is 5,
            // FolderId is cleared to null through SetForeignKey. If FolderId is 7, nothing
            // changes.
            var allowedFolderIds = AllowedFolders.Select(f => f.Id).ToHashSet();
            if (!allowedFolderIds.Contains(Entity.FolderId))
            {
                await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("FolderId").WithInt(null));
            }
        }

        /// <summary>
        /// Must run after LoadTemplate, because the validator receives the currently loaded
        /// template together with the data language of the working data set.
        /// </summary>
        private IValidator CreateValidator()
        {
            return new RecipeMultiblendValidator(this, RecipeProjectTemplate, _wds.DataLanguageId);
        }

        /// <summary>
        /// If the key's name is N, the template id is 12 and the template's domain type name is T,
        /// the resulting key is N_12_T in the RecipeMultiblend user-setting category.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
        }

        /// <summary>
        /// Reloads the template and re-creates the validator. It clears the entity's field errors
        /// first, so errors raised under the old template's rules do not linger. The existing form
        /// and grid only receive the new template settings and are not rebuilt. Fields that
        /// CreateFormContext added or skipped based on template flags, such as the stock list
        /// lookups, therefore keep the set chosen at initialization.
        /// </summary>
        public async Task RefreshTemplate()
        {
            await LoadTemplate();
            _validator.Dispose();
            this.Entity.FieldErrors.Clear();
            _validator = CreateValidator();
            _validator.Subscribe(Entity, SubscriptionMode.InitialChanges);
            ApplyTemplateToFormContext(FormContext);
            IntermediateParameterGridViewModel.ApplyTemplateToGridContext(RecipeProjectTemplate);
        }

        /// <summary>
        /// Fetches the template by the entity's template typed id. The cast throws if the returned
        /// object is not a RecipeProjectTemplate.
        /// </summary>
        private async Task LoadTemplate()
        {
            var projectTemplate = await ApiClient.Get(TemplateTypedId.DomainType.DomainObjectType, TemplateTypedId.Id);
            RecipeProjectTemplate = (RecipeProjectTemplate)projectTemplate;

            // The null-conditional read below leaves _forecastListRequired null when the template
            // has no ForecastList setting.
            FormPropertySetting forecastListTemplateSettings = RecipeProjectTemplate.TemplateSettings.IntermediateScreenSettings.GetByDomainKey(FormulaProjectFormFieldKey.ForecastList.Name);
            _forecastListRequired = forecastListTemplateSettings?.IsUserMandatory;
        }

        /// <summary>
        /// Delegates to the validator, so it requires Initialize to have completed.
        /// </summary>
        public Task Validate()
        {
            return _validator.Validate(Entity);
        }

        /// <summary>
        /// Starts from the shared header form and re-keys its standard fields with
        /// FormulaProjectFormFieldKey values, so template settings can target them. It then adds
        /// the conditional fields and finishes with ApplyTemplateToFormContext. Several fields
        /// share one key, for example the stock list and stock pricelist both use
        /// CalculateWithStock, so a single template setting governs the whole group.
        /// </summary>
        private async Task<NorrorelFormContext<RecipeMultiblend>> CreateFormContext()
        {
            var headerFormContext = await HeaderFormContextBuilder.CreateHeaderForm(this);

            headerFormContext.GetField(x => x.Code).Key = FormulaProjectFormFieldKey.Code;
            headerFormContext.GetField(x => x.Description).Key = FormulaProjectFormFieldKey.Descr;
            headerFormContext.GetField(x => x.ExtendedDescription).Key = FormulaProjectFormFieldKey.ExtDescr;
            // New entities get the Folder lookup itself. Existing entities bind only the folder's
            // display value.
            if (IsNewlyCreatedEntity)
                headerFormContext.GetField(x => x.Folder).Key = FormulaProjectFormFieldKey.Folder;
            else
                headerFormContext.GetField(x => x.Folder.DisplayValue).Key = FormulaProjectFormFieldKey.Folder;

            // Customers and sites are fetched once and shared by several lookups below.
            var allCustomers = await ApiClient.GetListObjects<ListCustomer>(null, false);
            var allSites = await ApiClient.GetListObjects<ListSite>(null, false);

            if (IsSingleSiteType)
            {
                // Offers only sites the user can read and excludes the site with id -1.
                NorrorelFilter<ListSite> siteFilter = new NorrorelFilter<ListSite>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
                siteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1);

                headerFormContext.AddFieldForeignKeyLookup<RecipeMultiblend, ListSite>
                (this, this, BestmixToken.Field_Site,
                    x => x.Site, () => allSites, () => siteFilter)
                .WithKey(FormulaProjectFormFieldKey.Site);
            }

            if (_isCustomerSpecific)
            {
                // A read-only customer is shown as one-way text instead of a lookup, so it cannot
                // be changed from this form.
                if (CustomerIsReadOnly)
                {
                    headerFormContext
                        .AddFieldText(BestmixToken.Field_Customer, x => x.Customer)
                        .WithIsReadOnly(true)
                        .WithIsOneWayBinding(true)
                        .WithKey(FormulaProjectFormFieldKey.Customer);

                }
                else
                {
                    // The editable lookup offers only customers on which the user holds Update
                    // permission for CustomerId under the customer permission version. Selecting
                    // one runs OnCustomerChanged.
                    var customers = Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers, DomainType, "CustomerId", EntityPermission.Update,
                                new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

                    headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer, x => x.Customer,
                        customers, CustomerFilter, NorrorelApiFunction.Nothing, OnCustomerChanged, false, false, null, false, false, null, true)
                    .WithKey(FormulaProjectFormFieldKey.Customer);
                }

                // The location list is read through a lambda from the entity's current customer,
                // so it follows customer changes without rebuilding the grid context.
                var customerWithCodeDescFilter = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => this.Entity.Customer.Locations);
                customerWithCodeDescFilter.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Multiblend_Intermediate_LocationLookupGrid);
                customerWithCodeDescFilter.UserSettingsForLookupEdit = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_Intermediate_LocationLookup, 800, 600);

                // Edits go through SetLocation, which skips unchanged values and otherwise calls
                // the server function.
                headerFormContext
                    .AddFieldLookupedit<string>(BestmixToken.Field_Location, x => x.LocationCode, customerWithCodeDescFilter, DisplayWidth.W300, SetLocation)
                    .WithKey(FormulaProjectFormFieldKey.Location);

                var customerAnimalGroupFilter = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => this.Entity.Customer.AnimalGroups);
                customerAnimalGroupFilter.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Multiblend_Intermediate_AnimalGroupLookupGrid);
                customerAnimalGroupFilter.UserSettingsForLookupEdit = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_Intermediate_AnimalGroupLookup, 800, 600);

                headerFormContext
                    .AddFieldLookupedit<string>(BestmixToken.Field_AnimalGroup, x => x.AnimalGroupCode, customerAnimalGroupFilter, DisplayWidth.W300, SetAnimalGroup)
                    .WithKey(FormulaProjectFormFieldKey.AnimalGroup);

            }

            // Read-only text bound to the translated name of the project type.
            headerFormContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.ProjectType.TranslateToken.TokenTranslatedValue)
                    .WithIsReadOnly(true).WithKey(FormulaProjectFormFieldKey.Type);
            headerFormContext.AddFieldText(BestmixToken.Field_Template, x => x.RecipeProjectTemplate)
                    .WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormulaProjectFormFieldKey.Template);

            var animalTypes = await ApiClient.GetListObjects<ListAnimalType>(null, false);
            headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.AnimalType,
                animalTypes)
                .WithKey(FormulaProjectFormFieldKey.AnimalType);

           // Unlike the customer lookup, the report customer lookup offers every customer without
           // a permission filter.
           headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportCustomer, x => x.ReportCustomer,
                allCustomers, null, null, null, false, false, null, false, false, null, true)
                .WithKey(FormulaProjectFormFieldKey.ReportCustomer);

            headerFormContext
                .AddFieldText(BestmixToken.Field_OptimizationSolverOptions, t => t.OptimizationSolverOptions, 
                    DisplayWidth.W600)
                .WithDisplayHeightInPixels(100)
                .WithKey(FormulaProjectFormFieldKey.OptimizationSolverOptions)
                .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixImage.RecipeProjectTemplate, BestmixToken.Field_OptimizationSolverOptionsInfoTitle, BestmixToken.Field_OptimizationSolverOptionsInfo, this));

            headerFormContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.W600)
                .WithKey(FormulaProjectFormFieldKey.Memo).DisplayHeightInPixels = 200;

            // Multi-dimension projects show the lists source as read-only text. Otherwise an
            // editable source lookup and the Dimension lookup are added only when the Dimension
            // feature is present, UseDimensions is set and at least one of the Silver, Gold or
            // Platinum multiblend features is present.
            if (IsMultiDimensionType)
            {
                headerFormContext.AddFieldText(BestmixToken.Field_UseListsFrom, x => x.MultiDimensionListSorceName)
                    .WithIsOneWayBinding(true)
                    .WithKey(FormulaProjectFormFieldKey.UseListsFrom).WithIsReadOnly(true);
            }
            else if (Permissions.HasFeature(BestmixFeature.Dimension, false) && _appSettings.UseDimensions && (Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) || Permissions.HasFeature(BestmixFeature.MultiblendGold, false) || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum, false)))
            {
                headerFormContext
                    .AddFieldEnumLookup(this, BestmixToken.Field_UseListsFrom, x => x.ListsSourceName, NorrorelEnum.GetAll<BestmixMultiblendListsSource>(),
                        NorrorelApiFunction.Nothing, OnListsSourceChanged)
                    .WithKey(FormulaProjectFormFieldKey.UseListsFrom);

                // Visibility is re-evaluated through IsDimensionVisible, so the Dimension field
                // appears when the source switches to Dimension.
                var allDimensions = await ApiClient.GetListObjects<ListDimension>();
                headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Dimension, x => x.Dimension,
                        allDimensions, null, null, OnDimensionChanged)
                    .WithKey(FormulaProjectFormFieldKey.Dimension)
                    .WithDynamicIsVisible(() => IsDimensionVisible);
            }
            // Combines both branches above: the read-only OnlySaveDimensionChanges checkbox
            // appears wherever a UseListsFrom field was added.
            if (IsMultiDimensionType || (Permissions.HasFeature(BestmixFeature.Dimension, false) && _appSettings.UseDimensions && (Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) || Permissions.HasFeature(BestmixFeature.MultiblendGold, false) || Permissions.HasFeature(BestmixFeature.MultiblendPlatinum, false))))
            {
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_OnlySaveDimensionChanges, x => x.OnlySaveDimensionChanges).WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixImage.RecipeProjectTemplate, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_OnlySaveDimensionChanges), BestmixToken.Field_OnlySaveDimensionChangesInfo, this))
                    .WithKey(FormulaProjectFormFieldKey.OnlySaveDimensionChanges).WithIsReadOnly(true);
            }


            // Same rule as the site filter (readable sites, excluding id -1), built as a separate
            // filter instance for the analysis site lookup.
            NorrorelFilter<ListSite> analysisSiteFilter = new NorrorelFilter<ListSite>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
            analysisSiteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1);
            headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_AnalysisSite, x => x.AnalysisSite,
                    () => allSites, () => analysisSiteFilter)
                .WithKey(FormulaProjectFormFieldKey.AnalysisSite);

            // Stays null unless the Gold branch below loads stock lists. The lookups receive it
            // through lambdas built after that assignment.
            IList<ListStocklist> allStocklists = null;
            var allIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(null, false);

            // Pricelist and forecast list lookups exist only for projects that are not
            // multi-dimension, and both become read-only while lists are determined by a
            // dimension.
            if (!IsMultiDimensionType)
            {
                CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);
                headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Pricelist, x => x.IngredientPricelist,
                    () => allIngredientPricelists, () => CustomerPricelistFilter)
                .WithDisplayWidth(DisplayWidth.W600)
                .WithKey(FormulaProjectFormFieldKey.Pricelist).WithDynamicIsReadOnly(() => AreListsReadOnly);

                // The server-side filter returns only forecast lists the user can read.
                var allowedForecastLists = await ApiClient.GetListObjects<ListForecastList>(filter: new ApiFilter { { nameof(ListForecastList.HasReadPermission), "True" } });

                CustomerForecastListFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListForecastList>(Entity, true);
                headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ForecastList, x => x.ForecastList,
                        () => allowedForecastLists, () => CustomerForecastListFilter)
                    .WithDisplayWidth(DisplayWidth.W600)
                    .WithKey(FormulaProjectFormFieldKey.ForecastList).WithDynamicIsReadOnly(() => AreListsReadOnly);
            }

            // Values go through SetProductionFactor and are displayed with a percent postfix.
            headerFormContext.AddFieldNumeric(BestmixToken.Field_ProductionFactor, x => x.VisualProductionFactor, DisplayWidth.W150, SetProductionFactor)
                .WithKey(FormulaProjectFormFieldKey.ProductionFactor)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeMultiblend, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ProductionFactor), BestmixToken.Field_ProductionFactorInfo, this))
                .PostfixToken = NorrorelTranslateToken.FromText("%");

            // The local flag is seeded from the entity and then updated by SetMinimumForecast. It
            // controls whether the action field below is visible.
            HasMinimumForecast = Entity.HasMinimumForecast;
            var consumptionWeightUnitDescr = _wds.ConsumptionWeightUnit?.DescriptionOrNoDescription;
            var minValueField = headerFormContext
                    .AddFieldNumeric(BestmixToken.Field_MinimumForecast, x => x.VisualMinimumForecast, DisplayWidth.W150, SetMinimumForecast)
                    .WithActivateEditorOnLoad(true)
                    .WithKey(FormulaProjectFormFieldKey.MinimumForecast);
            // The postfix shows the consumption weight unit's description, and the value is
            // displayed with four decimals.
            minValueField.PostfixToken = NorrorelTranslateToken.FromText(consumptionWeightUnitDescr);
            minValueField.NumberOfDecimals = 4;

            // The offered actions depend on the project type. The field shares the MinimumForecast
            // key, so the template setting for that key covers both fields.
            headerFormContext
                .AddFieldEnumLookup(BestmixToken.Field_MinimumForecastAction, x => x.MinimumForecastAction.Name, BestmixMinimumForecastActionType.GetForProjectType(Entity?.ProjectTypeName),
                    SetMinimumForecastActionName, displayWidth: DisplayWidth.W300)
                .WithKey(FormulaProjectFormFieldKey.MinimumForecast).WithIndentation(25).WithDynamicIsVisible(() => HasMinimumForecast)
                .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixImage.RecipeProjectTemplate, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MinimumForecastAction), BestmixToken.Field_MinimumForecastActionInfo, this));

            // The transfer pricelist is added only if CalculateWithTransfer is already true when
            // the form is built. The checkbox is read-only, and the form is not rebuilt
            // afterwards.
            if (Entity.IsMultiDimension)
            {
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_CalculateWithTransfer, x => x.CalculateWithTransfer)
                .WithKey(FormulaProjectFormFieldKey.CalculateWithTransfer).WithIsReadOnly(true);

                if(Entity.CalculateWithTransfer)
                {
                    headerFormContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_TransferPricelist, x => x.TransferPricelist,
                    () => allIngredientPricelists, () => CustomerPricelistFilter)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithTransfer).WithIndentation(25)
                    .WithDisplayWidth(DisplayWidth.W600);
                }
            }

            // Stock, contract stock, contract and priority rule fields exist only for non-batch
            // projects with the MultiblendGold feature. Each helper applies further project-type
            // checks of its own.
            if (!IsBatchProjectType && Permissions.HasFeature(BestmixFeature.MultiblendGold, false))
            {
                // Stock lists are fetched only when the template applies stock or contract stock.
                // Those are the only cases in which the helpers add stock list lookups.
                if (RecipeProjectTemplate.ApplyStock == true || RecipeProjectTemplate.ApplyContractStock == true)
                {
                    IList<ListStocklist> allowedStocklists = await ApiClient.GetListObjects<ListStocklist>(null, false);
                    allStocklists = allowedStocklists;

                    CustomerStocklistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListStocklist>(Entity, true);
                }

                AddStockFields(headerFormContext, allStocklists, allIngredientPricelists);

                AddContractStockFields(headerFormContext, allStocklists, allIngredientPricelists);

                AddContractFields(headerFormContext);

                AddPriorityRule(headerFormContext, IsMultiDimensionType);
            }
            // Batch weight is labelled with the composition unit of the working data set's unit
            // system.
            var weightUnitDescr = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

            // The handler stores the chosen source and raises IsBatchWeightFieldVisible, so the
            // batch weight field below re-evaluates its visibility immediately.
            headerFormContext.AddFieldEnumLookup(BestmixToken.Field_UseBatchWeightFrom, x => x.BatchWeightSourceName,
                BestmixBatchWeightSource.GetAll(),
                    x =>
                    {
                        Entity.BatchWeightSourceName = x;
                        this.NotifyOfPropertyChange(nameof(IsBatchWeightFieldVisible));
                        return Task.CompletedTask;
                    }, DisplayWidth.Auto)
                .WithKey(FormulaProjectFormFieldKey.UseBatchWeightFrom);

            // Visible only when the source is Multiblend and the template makes UseBatchWeightFrom
            // available. The value is shown with two decimals.
            var batchWeightField = headerFormContext
                .AddFieldNumeric(BestmixToken.Field_BatchWeight, x => x.VisualBatchWeight, DisplayWidth.W150, SetBatchWeight)
                .WithKey(FormulaProjectFormFieldKey.BatchWeight).WithIndentation(25)
                .WithDynamicIsVisible(() => IsBatchWeightFieldVisible);
            batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(weightUnitDescr);
            batchWeightField.NumberOfDecimals = 2;

            if (Permissions.HasFeature(BestmixFeature.UseProducts, false))
            {
                CompareWithProduction = Entity.CompareWithProduction;
                // Editable only when the template's CompareWithProduction is true. Example: true
                // gives !true = false, so the field is editable. False or null gives true, so it
                // is read-only, because null falls through to the ?? default.
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_CompareWithProduction, x => x.CompareWithProduction, OnCompareWithProductionChanged)
                        .WithKey(FormulaProjectFormFieldKey.CompareWithProduction)
                        .WithIsReadOnly(!RecipeProjectTemplate.CompareWithProduction ?? true);

                // Visible only while the local CompareWithProduction flag is set;
                // OnCompareWithProductionChanged keeps that flag in sync.
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_CompareAnalysis, x => x.CompareAnalysis)
                    .WithKey(FormulaProjectFormFieldKey.CompareWithProduction).WithIndentation(25).WithDynamicIsVisible(() => CompareWithProduction)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixImage.RecipeMultiblend, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompareAnalysis), BestmixToken.Field_CompareAnalysisInfo, this));
            }

            headerFormContext.AddFieldCheckBox(BestmixToken.Field_UseLocalIntegerRestrictions, x => x.UseLocalIntegerRestrictions)
                .WithKey(FormulaProjectFormFieldKey.UseLocalIntegerRestrictions);

            headerFormContext.AddFieldCheckBox(BestmixToken.Field_UseLocalLowerUpperLimits, x => x.UseLocalLowerUpperLimits)
                .WithKey(FormulaProjectFormFieldKey.UseLocalLowerUpperLimits);

            // Single-blend optimization and sensitivity calculation are offered only for non-batch
            // projects.
            if (!IsBatchProjectType)
            {
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_ExecuteSingleblendOptimization, x => x.ExecuteSingleBlendOptimization)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.BestmixLogo, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ExecuteSingleblendOptimization), BestmixToken.Field_ExecuteSingleblendOptimizationInfo, this)
                        )
                    .WithKey(FormulaProjectFormFieldKey.ExecuteSingleBlend);
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_CalculateSensitivity, x => x.CalculateSensitivity)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.BestmixLogo, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CalculateSensitivity), BestmixToken.Field_CalculateSensitivityInfo, this)
                    )
                    .WithKey(FormulaProjectFormFieldKey.CalculateSensitivity);
            }

            // Uses the same rule as CompareWithProduction: editable only when the template's
            // CompareWithPreviousSolution is true, read-only when it is false or null.
            headerFormContext.AddFieldCheckBox(BestmixToken.Field_CompareWithPreviousSolution, x => x.CompareWithPreviousSolution)
                .WithIsReadOnly(!RecipeProjectTemplate.CompareWithPreviousSolution ?? true)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeMultiblend, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UILabel_PreviousSolution), BestmixToken.Field_CompareWithPreviousSolutionInfo, this)
                   )
                .WithKey(FormulaProjectFormFieldKey.CompareWithPreviousSolution);


            if (Permissions.HasFeature(BestmixFeature.MultiblendSilver, false))
            {
                if (!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName))
                {
                    // Seeded once from the entity. The checkbox is read-only and no handler
                    // changes UseBinAllocation, so the dependent fields keep the visibility they
                    // had when the form was built.
                    UseBinAllocation = Entity.CalculateWithBinAllocation;
                    headerFormContext.AddFieldCheckBox(BestmixToken.Field_CalculateWithBinAllocation, x => x.CalculateWithBinAllocation)
                        .WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation).WithIsReadOnly(true);

                    // Required and visible only while bin allocation is on. Negative input is
                    // clamped to zero by SetMinimumBinAllocation.
                    var minimumBinAllocationField = headerFormContext.AddFieldNumeric(BestmixToken.Field_MinimumAmountForBinAllocation,
                            x => x.VisualMinimumAmountForBinAllocation, DisplayWidth.W150, SetMinimumBinAllocation)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation).WithIndentation(25)
                    .WithDynamicIsVisible(() => UseBinAllocation).WithDynamicIsRequired(() => UseBinAllocation);
                    minimumBinAllocationField.PostfixToken = NorrorelTranslateToken.FromText(consumptionWeightUnitDescr);
                    minimumBinAllocationField.NumberOfDecimals = 2;

                    headerFormContext.AddFieldCheckBox(BestmixToken.Field_ShowAlternativeSolutions, x => x.ShowAlternativeSolutions)
                        .WithKey(FormulaProjectFormFieldKey.CalculateWithBinAllocation).WithIndentation(25)
                        .WithDynamicIsVisible(() => UseBinAllocation)
                        .WithInformationTokenDialogCommand(
                            FieldInformationDialogViewModel.CreateDialogCommand(
                                BestmixImage.RecipeProjectTemplate, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ShowAlternativeSolutions), BestmixToken.Field_ShowAlternativeSolutionsInfo, this)

                        );
                }

                if (_wds.SwingEnabled())
                {
                    // The handler stores the setting name and also sets
                    // CalculateWithSwingConstraints from it, keeping the two entity fields
                    // consistent. The field is read-only unless the template's own setting applies
                    // swing constraints.
                    headerFormContext
                        .AddFieldEnumLookup(BestmixToken.Field_ApplySwingConstraints, x => x.ApplySwingConstraintsSettingName,
                            BestmixApplySwingConstraintsSetting.GetAll(),
                            applySwingConstraintsSettingName =>
                            {
                                Entity.ApplySwingConstraintsSettingName = applySwingConstraintsSettingName;
                                Entity.CalculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
                                return Task.CompletedTask;
                            }, DisplayWidth.Auto)
                        .WithKey(FormulaProjectFormFieldKey.CalculateWithSwingConstraints)
                        .WithIsReadOnly(!BestmixApplySwingConstraintsSetting.ApplySwingConstraints(RecipeProjectTemplate.ApplySwingConstraintsSettingName));
                }

                // Auto-loading constraints is shown only for projects that are neither batch nor
                // multi-dimension.
                if (!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName) &&
                     !BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
                {
                    headerFormContext.AddFieldCheckBox(BestmixToken.Field_AutoLoadConstraintsBeforeOptimization, x => x.AutoLoadConstraintsBeforeOptimization)
                        .WithKey(FormulaProjectFormFieldKey.AutoLoadConstraintsBeforeOptimization).WithIsReadOnly(true);
                }
            }

            if (!BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
            {
                headerFormContext.AddFieldCheckBox(BestmixToken.Field_EnforceSavingBeforePostProcessing, x => x.EnforceSavingBeforePostProcessing)
                       .WithKey(FormulaProjectFormFieldKey.EnforceSavingBeforePostProcessing).WithIsReadOnly(true);
            }

            // Template settings are applied last, so they reach every field added above.
            return ApplyTemplateToFormContext(headerFormContext);
        }

        /// <summary>
        /// The read-only CalculateWithStock checkbox is always added here, and the local flag
        /// copies the entity value. The list lookups appear only for non-multi-dimension projects
        /// whose template applies stock. They are required while AreStockListsRequired holds and
        /// read-only while lists come from a dimension.
        /// </summary>
        private void AddStockFields(NorrorelFormContext<RecipeMultiblend> context, IList<ListStocklist> allStocklists, IList<ListIngredientPricelist> allIngredientPricelists)
        {
            context.AddFieldCheckBox(BestmixToken.Field_CalculateWithStock, x => x.CalculateWithStock)
                .WithKey(FormulaProjectFormFieldKey.CalculateWithStock).WithIsReadOnly(true);

            CalculateWithStock = Entity.CalculateWithStock;
            if (!IsMultiDimensionType)
            {
                if (RecipeProjectTemplate.ApplyStock == true)
                {
                    context.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_StockList, x => x.Stocklist,
                        () => allStocklists, () => CustomerStocklistFilter)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithStock).WithIndentation(25).WithDynamicIsRequired(() => AreStockListsRequired)
                    .WithDisplayWidth(DisplayWidth.W600).WithDynamicIsReadOnly(() => AreListsReadOnly);

                    context.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_StockPricelist, x => x.StockPricelist,
                        () => allIngredientPricelists, () => CustomerPricelistFilter)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithStock).WithIndentation(25).WithDynamicIsRequired(() => AreStockListsRequired)
                    .WithDisplayWidth(DisplayWidth.W600).WithDynamicIsReadOnly(() => AreListsReadOnly);
                }
            }
        }

        /// <summary>
        /// Not added for single-site or batch projects. Otherwise it mirrors AddStockFields, gated
        /// by the template's ApplyContractStock instead of ApplyStock.
        /// </summary>
        private void AddContractStockFields(NorrorelFormContext<RecipeMultiblend> context, IList<ListStocklist> allStocklists, IList<ListIngredientPricelist> allIngredientPricelists)
        {
            if (IsSingleSiteType || IsBatchProjectType)
                return;

            context.AddFieldCheckBox(BestmixToken.Field_CalculateWithContractStock, x => x.CalculateWithContractStock)
                .WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock).WithIsReadOnly(true);

            CalculateWithContractStock = Entity.CalculateWithContractStock;
            if (!IsMultiDimensionType)
            {
                if (RecipeProjectTemplate.ApplyContractStock == true)
                {
                    context.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ContractStockList, x => x.ContractStocklist,
                        () => allStocklists, () => CustomerStocklistFilter)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock).WithIndentation(25).WithDynamicIsRequired(() => AreStockListsRequired)
                    .WithDisplayWidth(DisplayWidth.W600).WithDynamicIsReadOnly(() => AreListsReadOnly);

                    context.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ContractStockPricelist, x => x.ContractStockPricelist,
                        () => allIngredientPricelists, () => CustomerPricelistFilter)
                    .WithKey(FormulaProjectFormFieldKey.CalculateWithContractStock).WithIndentation(25).WithDynamicIsRequired(() => AreStockListsRequired)
                    .WithDisplayWidth(DisplayWidth.W600).WithDynamicIsReadOnly(() => AreListsReadOnly);
                }
            }
        }

        /// <summary>
        /// The contract checkbox is skipped for multi-dimension and batch projects.
        /// </summary>
        private void AddContractFields(NorrorelFormContext<RecipeMultiblend> context)
        {
            if (IsMultiDimensionType || IsBatchProjectType)
                return;

            context.AddFieldCheckBox(BestmixToken.Field_CalculateWithContract, x => x.CalculateWithContract)
                .WithKey(FormulaProjectFormFieldKey.CalculateWithContract).WithIsReadOnly(true);
        }

        /// <summary>
        /// The priority rule checkbox is hidden only when ApplyStock, ApplyContractStock and
        /// ApplyContract all compare equal to false on the template.
        /// </summary>
        private void AddPriorityRule(NorrorelFormContext<RecipeMultiblend> context, bool isMultiDimenion)
        {
            if (RecipeProjectTemplate.ApplyStock == false && RecipeProjectTemplate.ApplyContractStock == false && RecipeProjectTemplate.ApplyContract == false)
                return;

            context.AddFieldCheckBox(BestmixToken.Field_UsePriorityRule, x => x.UsePriorityRule)
                .WithKey(FormulaProjectFormFieldKey.UsePriorityRule)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.BestmixLogo, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UsePriorityRule), BestmixToken.Field_UsePriorityRuleInfo, this)
                );
        }

        /// <summary>
        /// Passes the dimension id to the server function, or null when the dimension is cleared.
        /// </summary>
        private async Task OnDimensionChanged(ListDimension listDimension)
        {
            await ExecuteFunction(ApiFunction.RecipeMultiblendAfterDimensionChange, Entity, new FunctionArgument().WithInt(listDimension?.Id));
        }

        /// <summary>
        /// Switching to Dimension copies the template's DimensionId and runs the dimension change.
        /// Any other source reverts to the working data set's dimension id. AreStockListsRequired
        /// is raised last because it depends on AreListsReadOnly, which the new source name
        /// changes.
        /// </summary>
        private async Task OnListsSourceChanged(BestmixMultiblendListsSource listsSource)
        {
            Entity.ListsSourceName = listsSource.Name;
            NotifyOfPropertyChange(nameof(AreListsReadOnly));
            if (listsSource.Name == BestmixMultiblendListsSource.Dimension.Name)
            {
                Entity.DimensionId = RecipeProjectTemplate.DimensionId;
                await OnDimensionChanged(Entity.Dimension);
            }
            else
            {
                Entity.DimensionId = _wds.DimensionId;
            }
            NotifyOfPropertyChange(nameof(AreStockListsRequired));
        }
        /// <summary>
        /// An empty input hides the action field. Negative values are sent as 0. Examples: -5 gives
        /// 0, 12.5 gives 12.5, and null gives null, because null &lt; 0 is false.
        /// </summary>
        private async Task SetMinimumForecast(double? arg)
        {
            HasMinimumForecast = arg != null;
            await ExecuteFunction(ApiFunction.RecipeMultiblendSetMinimumForecast, Entity, new FunctionArgument().WithDouble(arg < 0 ? 0 : arg));
        }

        /// <summary>
        /// Stores the raw name on the entity and returns the matching action type for the lookup to
        /// display.
        /// </summary>
        private Task<BestmixMinimumForecastActionType> SetMinimumForecastActionName(string arg)
        {
            Entity.MinimumForecastActionName = arg;
            var prop = BestmixMinimumForecastActionType.GetByName(arg);
            return Task.FromResult(prop);
        }
        /// <summary>
        /// Unchecking also clears CompareAnalysis, whose checkbox is hidden while
        /// CompareWithProduction is false.
        /// </summary>
        private Task OnCompareWithProductionChanged(bool compareWithProduction)
        {
            CompareWithProduction = compareWithProduction;
            if(!compareWithProduction)
            {
                Entity.CompareAnalysis = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares by string form, so re-selecting the current location code makes no server call.
        /// A null argument is sent as a null string.
        /// </summary>
        public async Task SetLocation(object arg)
        {
            if (Entity == null || Entity.LocationCode == arg?.ToString())
                return;

            await ExecuteFunction(ApiFunction.SetLocation, Entity, new FunctionArgument().WithString(arg?.ToString()));
        }

        /// <summary>
        /// Same pattern as SetLocation, using the animal group code.
        /// </summary>
        public async Task SetAnimalGroup(object arg)
        {
            if (Entity == null || Entity.AnimalGroupCode == arg?.ToString())
                return;

            await ExecuteFunction(ApiFunction.SetAnimalGroup, Entity, new FunctionArgument().WithString(arg?.ToString()));
        }

        /// <summary>
        /// After the server sets the customer, the three customer-dependent list filters are
        /// rebuilt. Their setters raise PropertyChanged, and the lookups read them through lambdas,
        /// so they pick up the new customer's lists.
        /// </summary>
        private async Task OnCustomerChanged(ListCustomer customer)
        {
            await ExecuteFunction(ApiFunction.RecipeMultiblendSetCustomer, Entity, new FunctionArgument().WithInt(customer?.Id));
            CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);
            CustomerForecastListFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListForecastList>(Entity, true);
            CustomerStocklistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListStocklist>(Entity, true);
        }

        /// <summary>
        /// The value is forwarded unchanged, with no clamping, unlike the minimum forecast and
        /// minimum bin allocation values.
        /// </summary>
        public Task SetBatchWeight(double? arg)
        {
            return ExecuteSharedFunction<RecipeMultiblend>(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeMultiblendSetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
        }

        /// <summary>
        /// Builds the settings from the intermediate-screen template settings and caches whether
        /// UseBatchWeightFrom is available. First throws if that key is absent. For
        /// customer-specific projects the customer is forced available and mandatory. For batch
        /// projects, the forecast list's mandatory flag comes from the template's IsUserMandatory.
        /// </summary>
        private NorrorelFormContext<RecipeMultiblend> ApplyTemplateToFormContext(NorrorelFormContext<RecipeMultiblend> formContext)
        {
            List<NorrorelFormTemplateSetting> formTemplateSettingsForNew = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaProjectFormFieldKey>(
                RecipeProjectTemplate.TemplateSettings.IntermediateScreenSettings, RecipeProjectTemplate.ForDomainType, RecipeProjectTemplate.DomainSubType);

            _isBatchWeightFieldVisibleInTemplate = formTemplateSettingsForNew.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.UseBatchWeightFrom.Name).IsAvailable;

            if (_isCustomerSpecific)
                MakeCustomerAvailable(formTemplateSettingsForNew);

            if (Entity.IsBatchProject)
            {
                var forecastListTemplateSetting = formTemplateSettingsForNew.FirstOrDefault(x => x.FieldKeyName == FormulaProjectFormFieldKey.ForecastList.Name);
                if (forecastListTemplateSetting != null && _forecastListRequired.HasValue)
                {
                    forecastListTemplateSetting.IsMandatory = _forecastListRequired.Value;
                }
            }

            formContext.ApplyTemplateSettings(formTemplateSettingsForNew);

            // The batch weight value field has a different key from its source field, so it copies
            // the source field's templated visibility and required state to follow it.
            var batchWeight = formContext.GetField(x => x.BatchWeightSourceName);

            formContext.GetField(x => x.VisualBatchWeight).TemplatedIsVisible = batchWeight.TemplatedIsVisible;
            formContext.GetField(x => x.VisualBatchWeight).IsRequired = batchWeight.IsRequired;
            return formContext;
        }

        /// <summary>
        /// Both lookups use First, so a settings list without a Customer entry throws.
        /// </summary>
        private void MakeCustomerAvailable(List<NorrorelFormTemplateSetting> templateSettings)
        {
            templateSettings.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.Customer.Name).IsAvailable = true;
            templateSettings.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.Customer.Name).IsMandatory = true;
        }

        /// <summary>
        /// Disposes the validator after base cleanup; this relies on Initialize having created it.
        /// </summary>
        protected override async Task OnCleanup()
        {
            await base.OnCleanup();
            _validator.Dispose();
        }

        /// <summary>
        /// Negative minimum amounts are sent as 0; null is sent as null.
        /// </summary>
        private async Task SetMinimumBinAllocation(double? arg)
        {
            await ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.SetMinimumBinAllocation, Entity,
                new FunctionArgument().WithDouble(arg < 0 ? 0 : arg));
        }

        private async Task SetProductionFactor(double? arg)
        {
            await ExecuteSharedFunction<RecipeMultiblend>(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeMultiblendSetProductionFactor, Entity, new FunctionArgument().WithDouble(arg));
        }

        /// <summary>
        /// Written by ApplyTemplateToFormContext every time template settings are applied.
        /// </summary>
        public bool _isBatchWeightFieldVisibleInTemplate;

        /// <summary>
        /// Example: source Multiblend with UseBatchWeightFrom available in the template gives true.
        /// Any other source, or an unavailable setting, gives false.
        /// </summary>
        public bool IsBatchWeightFieldVisible => Entity?.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name && _isBatchWeightFieldVisibleInTemplate;
        protected NorrorelDomainType DomainType => BestmixDomainType.RecipeMultiblend;
        /// <summary>
        /// Null when there is no entity. LoadTemplate and the grid key both depend on this value.
        /// </summary>
        protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();
        protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;
        private IntermediateParameterGridViewModel<RecipeMultiblend> _intermediateParameterGridViewModel;

        public IntermediateParameterGridViewModel<RecipeMultiblend> IntermediateParameterGridViewModel
        {
            get => _intermediateParameterGridViewModel;
            set
            {
                if (Equals(_intermediateParameterGridViewModel, value))
                    return;
                _intermediateParameterGridViewModel = value;
                OnPropertyChanged(nameof(IntermediateParameterGridViewModel));
            }
        }
        
        /// <summary>
        /// The dimension-lists flag feeds AreListsReadOnly, which in turn feeds
        /// AreStockListsRequired.
        /// </summary>
        public bool ListsAreDeterminedByDimension => Entity?.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name;
        public bool AreListsReadOnly => ListsAreDeterminedByDimension;
        /// <summary>
        /// Example: CalculateWithStock true with lists not from a dimension gives true. A dimension
        /// source, or stock off, gives false.
        /// </summary>
        public bool AreStockListsRequired => (Entity?.CalculateWithStock ?? false) && !AreListsReadOnly;

        /// <summary>
        /// Reads the constructor's template rather than the reloaded one. The Dimension field shows
        /// when lists come from a dimension or that template sets OnlySaveDimensionChanges.
        /// </summary>
        public bool IsDimensionVisible => ListsAreDeterminedByDimension || ProjectTemplate?.OnlySaveDimensionChanges == true;

        private NorrorelFormContext<RecipeMultiblend> _formContext;

        public NorrorelFormContext<RecipeMultiblend> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value))
                    return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// The three customer filters are assigned during form building and again in
        /// OnCustomerChanged. Lookups read them through lambdas, so the current instance is used.
        /// </summary>
        private NorrorelFilter<ListForecastList> _customerForecastListFilter;

        public NorrorelFilter<ListForecastList> CustomerForecastListFilter
        {
            get => _customerForecastListFilter;
            set
            {
                if (Equals(_customerForecastListFilter, value))
                    return;
                _customerForecastListFilter = value;
                OnPropertyChanged(nameof(CustomerForecastListFilter));
            }
        }

        private NorrorelFilter<ListIngredientPricelist> _customerPricelistFilter;

        public NorrorelFilter<ListIngredientPricelist> CustomerPricelistFilter
        {
            get => _customerPricelistFilter;
            set
            {
                if (Equals(_customerPricelistFilter, value))
                    return;
                _customerPricelistFilter = value;
                OnPropertyChanged(nameof(CustomerPricelistFilter));
            }
        }

        private NorrorelFilter<ListStocklist> _customerStocklistFilter;

        public NorrorelFilter<ListStocklist> CustomerStocklistFilter
        {
            get => _customerStocklistFilter;
            set
            {
                if (Equals(_customerStocklistFilter, value))
                    return;
                _customerStocklistFilter = value;
                OnPropertyChanged(nameof(CustomerStocklistFilter));
            }
        }

        /// <summary>
        /// Set only in the constructor. It decides between the read-only text and the editable
        /// lookup for the customer.
        /// </summary>
        public bool CustomerIsReadOnly { get; }

        /// <summary>
        /// Local mirrors of entity flags, seeded while the form is built. The dynamic visibility
        /// and required lambdas read them.
        /// </summary>
        private bool _hasMinimumForecast;
        private bool _compareWithProduction;
        private bool _calculateWithStock;
        private bool _calculateWithContractStock;
        private bool _useBinAllocation;

        /// <summary>
        /// Private setters raise PropertyChanged only on an actual change, so the bound visibility
        /// lambdas are re-queried only when needed.
        /// </summary>
        public bool HasMinimumForecast
        {
            get => _hasMinimumForecast;
            private set
            {
                if (_hasMinimumForecast == value)
                    return;
                _hasMinimumForecast = value;
                OnPropertyChanged(nameof(HasMinimumForecast));
            }
        }

        public bool CompareWithProduction
        {
            get => _compareWithProduction;
            private set
            {
                if (_compareWithProduction == value)
                    return;
                _compareWithProduction = value;
                OnPropertyChanged(nameof(CompareWithProduction));
            }
        }

        public bool CalculateWithStock
        {
            get => _calculateWithStock;
            private set
            {
                if (_calculateWithStock == value)
                    return;
                _calculateWithStock = value;
                OnPropertyChanged(nameof(CalculateWithStock));
            }
        }

        public bool CalculateWithContractStock
        {
            get => _calculateWithContractStock;
            private set
            {
                if (_calculateWithContractStock == value)
                    return;
                _calculateWithContractStock = value;
                OnPropertyChanged(nameof(CalculateWithContractStock));
            }
        }

        public bool UseBinAllocation
        {
            get => _useBinAllocation;
            private set
            {
                if (_useBinAllocation == value)
                    return;
                _useBinAllocation = value;
                OnPropertyChanged(nameof(UseBinAllocation));
            }
        }
    }
}
