/*
 * Drives the edit screen for a ration on top of the generic formula edit view model. OpenEntity
 * calls the OpenRation API function, deserializes the result, may start a constraint backup in the
 * background, maps the row models into RationInitializationData and hydrates the main ration from
 * it; OnAfterEntityOpened then loads the main customer, runs the base logic and sets up the
 * validator. Each tab is shown only when a ration function permission and the template's tab
 * settings both allow it, and the factory methods for tabs that are always hidden return null. The
 * button bar adds livestock, update-recipe, post-processing, material-evaluation and
 * save-as-ingredient actions. The save-as-ingredient paths share one wizard builder, and the
 * SaveEntireRationAsIngredient flag makes it work on either the whole ration or only its
 * concentrate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Tracking;
using Autofac;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// ViewModel for Ration edit.
    /// </summary>
    [UseViewFrom(typeof(FormulaEditViewModel<>))]
    public class RationEditViewModel : FormulaEditViewModel<Domain.DomainObjects.Formulas.Ration>,
                                       ICanSaveAs
    {
        #region ApplicationSettings

        /// <summary>
        /// Built once per instance in each constructor. UpdateRecipe and ShowPostProcessingWizard
        /// read its audit-trail switches to decide whether to ask for a reason for change, and
        /// SaveRationAsIngredient reads its description-copy switch.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// ClientContext is read only after the base constructor has finished, so the settings
        /// object is built from the context that the base set up.
        /// </summary>
        public RationEditViewModel(FormulaOpenedFrom formulaOpenedFrom) : base(formulaOpenedFrom)
        {
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// Constructor for a ComponentViewModel.
        /// </summary>
        public RationEditViewModel(FormulaOpenedFrom formulaOpenedFrom, Func<Task> onAfterEquationExecuted = null) : base(formulaOpenedFrom, onAfterEquationExecuted)
        {
            // A call that passes only formulaOpenedFrom binds to the one-parameter constructor,
            // because C# prefers the overload that needs no default arguments. This overload is
            // chosen only when a callback is passed explicitly, and the base receives that
            // callback to run after an equation is executed.
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        #endregion

        #region Properties

        /// <summary>
        /// A direct cast. A null template gives null, which the visibility properties absorb
        /// through their null-conditional chains. A template of any other type throws
        /// InvalidCastException. ActivateDefaultTab and GetPropertySettings dereference this value
        /// without null checks, so they need the template to be loaded first.
        /// </summary>
        public RationTemplate RationTemplate => (RationTemplate) FormulaRelatedTemplate;

        #region private Customer mainCustomer

        /// <summary>
        /// This is the backing field for the property <see cref="MainCustomer"/>.
        /// </summary>
        private Customer mainCustomer;

        #endregion

        #region public Customer MainCustomer

        /// <summary>
        /// The main customer of the related formula
        /// </summary>
        public Customer MainCustomer
        {
            // Set in OpenEntity from the open result and, if still null, fetched in
            // SetMainCustomer. The setter is private, so only this class changes it.
            get => mainCustomer;
            private set
            {
                // The static Equals handles null on either side and lets an overridden Equals
                // decide. Assigning the same customer again therefore raises no PropertyChanged.
                if(Equals(mainCustomer, value))
                {
                    return;
                }
                mainCustomer = value;
                OnPropertyChanged(nameof(MainCustomer));
            }
        }

        #endregion

        #region Main Visibilities

        /// <summary>
        /// Every configurable tab follows this pattern: the ration-specific function permission and
        /// the template's tab setting must both hold. The comparison "== true" turns a null
        /// template, settings object or tab settings object into false. For example, if
        /// RationTemplate is null, the chain yields null, null == true is false, and the tab stays
        /// hidden even when the permission is granted.
        /// </summary>
        public override bool IsParametersVisible => 
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_Parameters) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Parameters.Name) == true;

        /// <summary>
        /// Gets a value indicating whether composition tab is visible or not.
        /// </summary>
        public override bool IsCompositionVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_Composition) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Composition.Name) == true;

        /// <summary>
        /// Gets a value indicating whether consolidated tab is visible or not.
        /// </summary>
        public override bool IsConsolidatedVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_ConsComposition) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Consolidated.Name) == true;
        
        /// <summary>
        /// Uses the same permission-and-template rule as the other tabs, here with the internal
        /// constraints permission and tab key.
        /// </summary>
        public override bool IsInternalConstraintsVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_InternalConstraints) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.InternalConstraints.Name) == true;
        
        public override bool IsConsolidatedInternalConstraintsVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_ConsInternalConstraints) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.ConsolidatedInternalConstraints.Name) == true;
        
        public override bool IsExternalConstraintsVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_ExternalConstraints) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.ExternalConstraints.Name) == true;
        
        
        /// <summary>
        /// These tabs never show for a ration. Their matching factory methods further down return
        /// null.
        /// </summary>
        public override bool IsSwingVisible => false;
        public override bool IsCostConstraintsVisible => false;
        public override bool IsNutrientDeviationVisible => false;
        public override bool IsGhsVisible => false;
        

        /// <summary>
        /// Adds a third condition: the template must formulate rations as concentrates. If
        /// FormulateRationsAsConcentrates is false or the template is null, the tab is hidden
        /// whatever the permission and tab settings say.
        /// </summary>
        public override bool IsGeneralConstraintsVisible => 
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_GenConstraints) 
            && (RationTemplate?.FormulateRationsAsConcentrates == true) 
            && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.GeneralConstraints.Name) == true;

        public override bool IsServingsVisible => false;
        public override bool IsAllergensVisible => false;
        public override bool IsClaimsVisible => false;
        
        public override bool IsProductMastersVisible => false;
        
        public override bool IsDeclarationVisible => false;
        
        public override bool IsPackagingSetsVisible => false;

        /// <summary>
        /// Uses the same permission-and-template rule, with the loading sheet permission and tab
        /// key.
        /// </summary>
        public override bool IsLoadingSheetVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_LoadingSheet) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.LoadingSheet.Name) == true;
        
        /// <summary>
        /// Also needs the template to name a feeding sheet equation. With FeedingSheetEquationId
        /// null the tab is hidden even if permission and tab settings allow it.
        /// </summary>
        public override bool IsFeedingSheetVisible =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_FeedingSheet) && RationTemplate?.FeedingSheetEquationId != null && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.FeedingSheet.Name) == true;

        public override bool IsProductCommunicationStatusVisible => false;

        public override bool IsMeasuresVisible => false;

        public override bool IsLibraryVisible => false;
        
        /// <summary>
        /// Links is the last configurable tab. Its factory method returns a generic link values
        /// view model rather than a ration-specific one.
        /// </summary>
        public override bool IsLinksVisible => 
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_Links) && RationTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaTabKey.Links.Name) == true;

        /// <summary>
        /// Paired with GetFrameworkViewModel returning null and SetFrameworkViewModel doing
        /// nothing.
        /// </summary>
        public override bool IsFrameworkVisible => false;
        
        #endregion

        #region SaveRationAsIngredient

        #region private bool saveEntireRationAsIngredient

        /// <summary>
        /// This is the backing field for the property <see cref="SaveEntireRationAsIngredient"/>.
        /// </summary>
        private bool saveEntireRationAsIngredient = true;

        #endregion

        #region public bool SaveEntireRationAsIngredient

        /// <summary>
        /// When saving as ingredient: if set to false it saves only the refreshed concentrate. If true it saves the entire ration.
        /// </summary>
        public bool SaveEntireRationAsIngredient
        {
            // The default true means the whole ration is saved unless the concentrate dropdown
            // item has set it to false. Both dropdown commands assign it just before the modal
            // opens, and SaveRationAsIngredient reads it to choose the pricelist, the price, the
            // wizard title and the prices page.
            get => saveEntireRationAsIngredient;
            set
            {
                // Returns early on an unchanged value, so no PropertyChanged is raised for it.
                if (saveEntireRationAsIngredient == value)
                {
                    return;
                }
                saveEntireRationAsIngredient = value;
                OnPropertyChanged(nameof(SaveEntireRationAsIngredient));
            }
        }

        #endregion

        #region private bool enableSaveAsIngredientDropdown

        /// <summary>
        /// This is the backing field for the property <see cref="EnableSaveAsIngredientDropdown"/>.
        /// </summary>
        private bool enableSaveAsIngredientDropdown;

        #endregion

        #region public bool EnableSaveAsIngredientDropdown

        /// <summary>
        /// Gets or sets a value indicating whether the 'SaveAsIngredient' dropdown menu should be enable.
        /// </summary>
        public bool EnableSaveAsIngredientDropdown
        {
            // Set once per open in OnAfterEntityOpened. It serves as the enabled predicate of the
            // save-as-ingredient dropdown button built in CustomizeGroupedButtonBar.
            get => enableSaveAsIngredientDropdown;
            set
            {
                // Returns early on an unchanged value, so bindings are notified only on a real
                // change.
                if (enableSaveAsIngredientDropdown == value)
                {
                    return;
                }
                enableSaveAsIngredientDropdown = value;
                OnPropertyChanged(nameof(EnableSaveAsIngredientDropdown));
            }
        }

        #endregion

        #endregion

        #endregion

        #region Methods


        #region UI Events

        /// <summary>
        /// Opens the entity identified by the given <paramref name="entityId"/> and <paramref name="entityPassword"/>.
        /// </summary>
        /// <param name="entityId"> The entity id. </param>
        /// <param name="entityPassword"> The entity password. </param>
        public override Task OpenEntity(int entityId, string entityPassword = null)
        {
            // The lambda is the fetcher handed to the base helper. It returns the hydrated ration
            // and assigns the ration-specific properties on the way. Its steps run in order:
            // fetch, deserialize, optional backup, map, hydrate, then store the side data.
            return OpenEntityUsingFetcher(entityId, async () =>
            {
                // Asks the server for the ration with the given id through the OpenRation API
                // function. The reply carries the ration, its recipes, products, ingredients,
                // dimensions and production property lookups as one JSON result.
                var openFormulaResultFunctionResponse = await ApiClient.ExecuteFunction(ApiFunction.OpenRation, NorrorelDomainType.GetByType<Ration>(), entityId);

                OpenRationResult openFormulaResult;

                // Each expensive step runs inside its own NorrorelTracker request scope. The scope
                // is disposed when its using block ends.
                using (NorrorelTracker.StartRequest("RationEditViewModel FromJson"))
                {
                    openFormulaResult = openFormulaResultFunctionResponse.Result.Json.FromJson<OpenRationResult>();
                }

                // The constraint backup is built on a thread-pool task from the raw open result,
                // so mapping and hydration can go on meanwhile. It is skipped when the view model
                // is in the saved-as state or when constraints are always saved.
                if (!IsSavedAsState && !AlwaysSaveConstraints)
                {
                    BackupTask = Task.Run(() => new FormulaBackupConstraintsManager(openFormulaResult));
                }

                RationInitializationData rationInitializationData;

                using (NorrorelTracker.StartRequest("RationEditViewModel MapToRationInitializationData"))
                {
                    // Runs synchronously. It needs RationTemplate, because the template is
                    // attached to the mapped ration here.
                    rationInitializationData = MapToRationInitializationData(openFormulaResult);
                }

                Ration rationToOpen;

                using (NorrorelTracker.StartRequest("RationEditViewModel InitializeEntity"))
                {
                    // The helper receives the mapped data and returns the fully hydrated main
                    // ration, which becomes the opened entity.
                    rationToOpen = await new FormulaInitializeOnClientHelper(new BestmixSharedBusinessServices(SharedBusinessServices)).HydrateMainRation(rationInitializationData);
                }

                // These three assignments run only after hydration has succeeded. An exception in
                // any earlier step leaves their previous values in place.
                IngredientIdsAssignedToSite = openFormulaResult.IngredientIdsAssignedToSite;
                MainCustomer = openFormulaResult.MainCustomer;
                // Taken from the mapped data rather than the raw result, so it is the product
                // domain object chosen in the mapping step, or null when the result's id is 0.
                LinkedActiveProduct = rationInitializationData.LinkedActiveProduct;

                return rationToOpen;
            });
        }

        #region Helpers

        /// <summary>
        /// Converts every row model in the open result into domain objects. It attaches per-formula
        /// production property lookups to the ration, its recipes and its products, and chooses
        /// whether material constraints come from the ration dimension or from the ration. It then
        /// projects those constraints into client rows and returns everything bundled in one
        /// object.
        /// </summary>
        public RationInitializationData MapToRationInitializationData(OpenRationResult openRationResult)
        {
            // The helper is built from the cached site list and is used only to build the formula
            // cache below.
            var hierarchyHelper = HierarchyHelper.Create(SharedBusinessServices.ListObjectCache.Get<ListSite>().ToList());

            var recipes = openRationResult.RecipeRowModels.Select(x => x.ToDomainObject()).ToList();
            var recipeDimensions = openRationResult.RecipeDimensionRowModels.Select(x => x.ToDomainObject()).ToList();

            var products = openRationResult.ProductRowModels.Select(x => x.ToDomainObject()).ToList();
            var ingredients = openRationResult.IngredientRowModels.Select(x => x.ToDomainObject()).ToList();

            // ToDictionary throws ArgumentException if two ingredient rows share an Id, so the
            // open result must hold each ingredient once.
            var formulaCache = openRationResult.FormulaCacheRowModel.ToFormulaCache(hierarchyHelper, ingredients.ToDictionary(x => x.Id));
            var ration = openRationResult.RationRowModel.ToDomainObject();

            // The template currently loaded in this view model is attached, not one taken from the
            // open result.
            ration.FormulaRelatedData.FormulaCache = formulaCache;
            ration.FormulaRelatedData.RationTemplate = RationTemplate;
            // Recipe production properties are looked up by the ration's SiteId, while ingredient
            // and customer properties are looked up by the ration's typed id as a string. When a
            // lookup gives null, an empty dictionary is stored instead so later code can read it
            // without null checks.
            ration.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = openRationResult.RecipeProductionPropertiesPerRecipePerSite.GetValueForKey(ration.SiteId) ?? new Dictionary<int, ProductionProperties>();
            ration.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = openRationResult.IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(ration.GetTypedId().ToString()) ?? new Dictionary<int, ProductionProperties>();
            ration.FormulaRelatedData.CustomerProductionProperties = openRationResult.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(ration.GetTypedId().ToString()) ?? new Dictionary<string, ProductionProperties>();

            // Each recipe gets the same three lookups as the ration, keyed by its own SiteId and
            // typed id.
            foreach (var recipe in recipes)
            {
                recipe.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = openRationResult.RecipeProductionPropertiesPerRecipePerSite.GetValueForKey(recipe.SiteId) ?? new Dictionary<int, ProductionProperties>();
                recipe.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = openRationResult.IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(recipe.GetTypedId().ToString()) ?? new Dictionary<int, ProductionProperties>();
                recipe.FormulaRelatedData.CustomerProductionProperties = openRationResult.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(recipe.GetTypedId().ToString()) ?? new Dictionary<string, ProductionProperties>();
            }

            // Products get only the ingredient and customer lookups, keyed by their typed id. No
            // recipe production properties by site are attached to them.
            foreach (var product in products)
            {
                product.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = openRationResult.IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(product.GetTypedId().ToString()) ?? new Dictionary<int, ProductionProperties>();
                product.FormulaRelatedData.CustomerProductionProperties = openRationResult.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(product.GetTypedId().ToString()) ?? new Dictionary<string, ProductionProperties>();
            }

            // A LinkedActiveProductId of 0 means no linked product. Any other id must match
            // exactly one mapped product, otherwise Single throws InvalidOperationException. For
            // example, id 57 with no product 57 among ProductRowModels fails the whole open.
            var linkedActiveProduct = openRationResult.LinkedActiveProductId == 0 ? null : products.Single(x => x.Id == openRationResult.LinkedActiveProductId);

            RationDimension rationDimension = null;

            // A ration dimension exists only when the result holds its row model. Otherwise
            // rationDimension stays null.
            if (openRationResult.RationDimensionRowModel != null)
            {
                rationDimension = openRationResult.RationDimensionRowModel.ToDomainObject();
            }

            MaterialConstraintCollection materialConstraints;
            MainMaterialConstraintCollection mainMaterialConstraints;

            // Dimension constraints are used only when a ration dimension row exists and the
            // dimension enables dimension composition constraints. The null check comes first, so
            // Dimension is not read when there is no row model, and rationDimension is non-null
            // inside this branch.
            if (openRationResult.RationDimensionRowModel != null && openRationResult.Dimension.UseDimensionCompositionConstraints)
            {
                materialConstraints = rationDimension.MaterialConstraints;
                mainMaterialConstraints = rationDimension.MainMaterialConstraints;
            }
            else
            {
                materialConstraints = ration.MaterialConstraints;
                mainMaterialConstraints = ration.MainMaterialConstraints;
            }

            // Since && binds tighter than ||, a row is kept when it has an overlay description, or
            // when its enzyme type is neither Unknown nor None. For example, a row with an empty
            // description and EnzymeType None is dropped, while one with an empty description and
            // any other known enzyme type is kept. LimitsEmpty is true only when both LowerLimit
            // and UpperLimit are null.
            var materialsData = materialConstraints
                .Where(x => !string.IsNullOrEmpty(x.IngredientOverlayDescription) || x.EnzymeType != EnzymeType.Unknown && x.EnzymeType != EnzymeType.None)
                .Select(x => new FormulaDataForClientMaterialRow
                {
                    DomainKey = x.DomainKey,
                    IngredientOverlayDescription = x.IngredientOverlayDescription,
                    EnzymeTypeName = x.EnzymeTypeName,
                    EnzymeModel = x.EnzymeModel,
                    ConstraintTypeName = x.ConstraintTypeName,
                    Minimum = x.Minimum,
                    Maximum = x.Maximum,
                    RootMinimum = x.RootMinimum,
                    RootMaximum = x.RootMaximum,
                    LimitsEmpty = x.LowerLimit == null && x.UpperLimit == null
                })
                .ToList();

            // Main material constraints are projected without any filter, so every one of them
            // gets a client row.
            var mainMaterialsData = mainMaterialConstraints
                .Select(x => new FormulaDataForClientMainMaterialRow
                {
                    Id = x.Id,
                    MaterialTypeName = x.MaterialTypeName,
                    IsConcentrate = x.IsConcentrate,
                    FormulaId = x.FormulaId,
                    FormulaTypeName = x.FormulaTypeName,
                    ConstraintTypeName = x.ConstraintTypeName,
                    Minimum = x.Minimum,
                    Maximum = x.Maximum,
                    LowerLimit = x.LowerLimit,
                    UpperLimit = x.UpperLimit,
                    RootMinimum = x.RootMinimum,
                    RootMaximum = x.RootMaximum
                })
                .ToList();

            // The full production property dictionaries are passed on as well, alongside the
            // per-object lookups attached above, so hydration can resolve lookups for objects
            // other than these.
            var rationInitializationData = new RationInitializationData
            {
                MainRation = ration,
                Recipes = recipes,
                LinkedActiveProduct = linkedActiveProduct,
                Dimension = openRationResult.Dimension,
                RationDimension = rationDimension,
                RecipeDimensions = recipeDimensions,
                Products = products,
                Prices = openRationResult.Prices,
                CustomerOverlayDescriptions = openRationResult.CustomerOverlayDescriptions,
                ActiveProductTypedIdByProductMasterId = openRationResult.ActiveProductTypedIdByProductMasterId,
                MaterialsData = materialsData,
                MainMaterialsData = mainMaterialsData,
                RecipeProductionPropertiesPerRecipePerSite = openRationResult.RecipeProductionPropertiesPerRecipePerSite,
                IngredientProductionPropertiesPerIngIdPerFormula = openRationResult.IngredientProductionPropertiesPerIngIdPerFormula,
                CustomerProductionPropertiesPerDomainKeyPerRecipe = openRationResult.CustomerProductionPropertiesPerDomainKeyPerRecipe
            };
            
            return rationInitializationData;
        }

        #endregion

        /// <summary>
        /// SetMainCustomer runs before the base logic and pushes the customer into the general tab
        /// and, when it is visible, the composition tab. After the base logic finishes, the
        /// dropdown flag is computed from read-only status and save access, and a new validator
        /// replaces the previous one.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await SetMainCustomer();

            await base.OnAfterEntityOpened();

            EnableSaveAsIngredientDropdown = !Permissions.IsReadOnlyUser && HasAccessSave;
            Validator = new RationValidator(this, RationTemplate, Wds.DataLanguageId, HasFunctionShowPrices);
        }

        /// <summary>
        /// Fetches the customer only when the ration belongs to a customer other than the system id
        /// and OpenEntity left MainCustomer null. For a general ration, MainCustomer keeps whatever
        /// value it already had.
        /// </summary>
        private async Task SetMainCustomer()
        {
            if (Entity.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID && MainCustomer == null)
            {
                MainCustomer = await ApiClient.Get<Customer>(Entity.CustomerId);
            }

            ((RationGeneralViewModel)FormulaGeneralViewModel).SetMainCustomer(MainCustomer);
            // The composition tab gets the customer only when it is visible. The general tab
            // receives it on every call.
            if (IsCompositionVisible)
            {
                FormulaCompositionViewModel.SetMainCustomer(MainCustomer);
            }
        }
        /// <summary>
        /// Reads the ration-specific user settings. A missing or null value falls back to true, so
        /// both equations run automatically by default.
        /// </summary>
        protected override void GetUserSettings()
        {
            AutomaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
            AutomaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
        }

        /// <summary>
        /// Loads every product master and keeps those whose RecipeId is the ration's concentrate
        /// recipe or one of its concentrate sub recipes. A master with a null RecipeId is treated
        /// as 0 and kept only if 0 is in the set. For example, concentrate sub recipes 3 and 8 plus
        /// ConcentrateRecipeId 5 keep the masters with RecipeId 3, 5 or 8.
        /// </summary>
        protected override async Task<IEnumerable<ListProductMaster>> GetProductMasters()
        {
            var productMasters = await ApiClient.GetListObjects<ListProductMaster>(null);
            // The collection expression spreads the ids into a HashSet, so a recipe that appears
            // twice is held once and lookups are constant time.
            HashSet<int> allRecipeIds = [.. Entity.IncludedSubRecipes.Where(x => x.IsConcentrate).Select(x => x.Id)];

            if (Entity.ConcentrateRecipeId.HasValue)
            {
                allRecipeIds.Add(Entity.ConcentrateRecipeId.Value);
            }

            return productMasters.Where(x => allRecipeIds.Contains(x.RecipeId.GetValueOrDefault()));
        }

        #endregion

        #region Norrorel Form

        /// <summary>
        /// Form field settings come from the ration template's intermediate screen settings for the
        /// Ration domain type. A null template or template settings throws here.
        /// </summary>
        public override List<NorrorelFormTemplateSetting> GetPropertySettings()
        {
            return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(RationTemplate.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.Ration);
        }

        #endregion

        #region Tabs

        /// <summary>
        /// Activates the tab that the template names as default. A named tab that is not visible
        /// falls back to the general tab, and a name that matches no case activates nothing. The
        /// template and its tab settings must be non-null.
        /// </summary>
        protected override async Task ActivateDefaultTab()
        {
            switch(RationTemplate.TemplateSettings.TabSettings.DefaultTabName)
            {
                // The general tab has no visibility check, so it serves as the fallback for every
                // other case.
                case "General":
                    await ActivateItemAsync(FormulaGeneralViewModel);
                    break;
                case "Parameters":
                    if (IsParametersVisible)
                    {
                        await ActivateItemAsync(FormulaParameterViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "Composition":
                    if (IsCompositionVisible)
                    {
                        await ActivateItemAsync(FormulaCompositionViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "Consolidated":
                    if (IsConsolidatedVisible)
                    {
                        await ActivateItemAsync(FormulaConsolidatedCompositionViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "InternalConstraints":
                    if (IsInternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaInternalConstraintsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "ConsolidatedInternalConstraints":
                    if (IsConsolidatedInternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaConsolidatedInternalConstraintsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "ExternalConstraints":
                    if (IsExternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaExternalConstraintsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "GeneralConstraints":
                    if (IsGeneralConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaGeneralConstraintsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "LoadingSheet":
                    if (IsLoadingSheetVisible)
                    {
                        await ActivateItemAsync(FormulaLoadingSheetViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "FeedingSheet":
                    if (IsFeedingSheetVisible)
                    {
                        await ActivateItemAsync(FormulaFeedingSheetViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                // IsLibraryVisible is always false for a ration, so this case always opens the
                // general tab.
                case "Library":
                    if (IsLibraryVisible)
                    {
                        await ActivateItemAsync(FormulaLibraryValuesViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
                case "Links":
                    if (IsLinksVisible)
                    {
                        await ActivateItemAsync(FormulaLinkValuesViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel);
                    }
                    break;
            }
        }

        /// <summary>
        /// The factory methods are overridden for each tab. Those for tabs that are always hidden
        /// return null, and those for visible tabs build ration-specific view models, mostly around
        /// the shared Controller.
        /// </summary>
        public override FormulaGeneralViewModel<Domain.DomainObjects.Formulas.Ration> GetFormulaGeneralViewModel()
        {
            return new RationGeneralViewModel(FormulaOpenedFrom);
        }

        /// <summary>
        /// Gets both the controller and this edit view model.
        /// </summary>
        public override FormulaParameterViewModel<Domain.DomainObjects.Formulas.Ration> GetFormulaParameterViewModel()
        {
            return new RationParameterViewModel(Controller, this);
        }

        /// <summary>
        /// The composition tab also receives the shared formula passed in by the caller and where
        /// the formula was opened from.
        /// </summary>
        public override FormulaCompositionViewModel<Domain.DomainObjects.Formulas.Ration> GetFormulaCompositionViewModel(ISharedFormula sharedFormula)
        {
            return new RationCompositionViewModel(Controller, sharedFormula, FormulaOpenedFrom);
        }

        public override FormulaConsolidatedCompositionViewModel<Domain.DomainObjects.Formulas.Ration> GetFormulaConsolidatedCompositionViewModel()
        {
            // Grid settings come from FormulaRelatedTemplate.CompositionGridSettings, converted
            // through the template settings helper for the composition grid keys.
            return new RationConsolidatedCompositionViewModel(Controller, this, TemplateSettingsHelper.GetCompositionGridSettings<FormulaCompositionGridFieldKey>(FormulaRelatedTemplate.CompositionGridSettings), FormulaOpenedFrom);
        }

        public override FormulaLoadingSheetViewModel<Domain.DomainObjects.Formulas.Ration> GetFormulaLoadingSheetViewModel()
        {
            return new RationLoadingSheetViewModel(Controller);
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaInternalConstraintsViewModel()
        {
            return new RationInternalConstraintsViewModel(Controller, FormulaOpenedFrom);
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaConsolidatedInternalConstraintsViewModel()
        {
            return new RationConsolidatedInternalConstraintsViewModel(Controller, FormulaOpenedFrom);
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaExternalConstraintsViewModel()
        {
            return new RationExternalConstraintsViewModel(Controller, FormulaOpenedFrom);
        }

        /// <summary>
        /// Returns null, which matches IsSwingVisible being false. The same pairing holds for the
        /// other factory methods below that return null.
        /// </summary>
        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaSwingViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaCostConstraintsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaNutrientDeviationViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaGhsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaServingsViewModel()
        {
            return null;
        } 

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaAllergensViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaClaimsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaProductMastersViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaDeclarationViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaPackagingSetsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaGeneralConstraintsViewModel()
        {
            // Built whenever the base asks for it, even though IsGeneralConstraintsVisible can
            // still hide the tab when the template does not formulate rations as concentrates.
            return new RationGeneralConstraintsViewModel(Controller);
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaFeedingSheetViewModel()
        {
            // Built without extra arguments. IsFeedingSheetVisible separately needs a feeding
            // sheet equation in the template.
            return new RationFeedingSheetViewModel(Controller);
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaCommunicationStatusViewModel()
        {
            return null;
        }

        public override EditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetMeasuresViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaLibraryValuesViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFormulaLinkValuesViewModel()
        {
            // Unlike the other ration tabs, this one is the generic link values view model and
            // receives no controller.
            return new FormulaLinkValuesViewModel<Domain.DomainObjects.Formulas.Ration>();
        }

        public override FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Ration> GetFrameworkViewModel()
        {
            return null;
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Most function flags map one-to-one onto a ration function permission. Flags for features
        /// that rations do not support return a constant false.
        /// </summary>
        protected override bool HasFunctionOptimize => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_Optimize);

        protected override bool HasFunctionRootOptimization => false;

        protected override bool HasFunctionOptimizeWithCostConstraints => false;

        protected override bool HasFunctionRequirementsEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ReqEquation);

        protected override bool HasFunctionEvaluationEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_EvalEquation);

        protected override bool HasFunctionFinancialEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_FinanEquation);

        protected override bool HasFunctionNutrientControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_NutrientControl);

        protected override bool HasFunctionAllergenControl => false;

        protected override bool HasFunctionClaimControl => false;

        protected override bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ItemReport);

        protected override bool HasFunctionOverviewReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_OverviewReport);

        /// <summary>
        /// False while no entity is loaded, and false for general rations whose CustomerId is the
        /// system id.
        /// </summary>
        public bool IsCustomerSpecific => Entity != null && Entity.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID;

        /// <summary>
        /// Customer values need both the permission and a customer-specific ration.
        /// </summary>
        public override bool HasFunctionCustomerValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_CustomerValues) && IsCustomerSpecific;

        protected override bool HasFunctionSnapshotComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SnapshotComparison);

        protected override bool HasFunctionTakeSnapshot => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SetSnapshot);

        protected override bool HasFunctionSetReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SetReference);

        protected override bool HasFunctionShowReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowReference);

        protected override bool HasFunctionResetReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ResetReference);

        protected override bool HasFunctionRestoreReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_RestoreReference);

        protected override bool HasFunctionOptimizationParametrics => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_OptiParametrics);

        protected override bool HasFunctionEvaluationParametrics => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_EvalParametrics);

        protected override bool HasFunctionPriceComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_Pricecomparison);

        protected bool HasFunctionUpdateRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_UpdateConcentrateRecipe);

        protected override bool HasFunctionShowResultParameters => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowResultParameters);

        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices);

        protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterValues);

        protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterTargets);

        protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterMinMax);

        /// <summary>
        /// Post-processing needs the function permission and also the ManageProducts feature.
        /// </summary>
        protected bool HasFunctionPostProcessing => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_PostProcessing) 
                                                    && Permissions.HasFeature(BestmixFeature.ManageProducts);
        
        protected bool HasFunctionSaveConcentrateAsIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SaveConcentrateAsIngredient);

        protected bool HasFunctionSaveRationAsIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SaveRationAsIngredient);

        protected bool HasFunctionSaveAsIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SaveAsIngredient);

        /// <summary>
        /// The livestock button needs the function permission and also the Feed feature.
        /// </summary>
        protected bool HasFunctionLivestock => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_LivestockFeeding)
                                               && Permissions.HasFeature(BestmixFeature.Feed);
        protected bool HasFunctionMaterialEvaluation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_MaterialEvaluation);

        #endregion

        #region Buttons

        /// <summary>
        /// The base buttons are added first. The livestock button is added before the early return
        /// for rations opened from another entity, so it can appear in that case too. Every button
        /// after that return is added only when the ration was opened on its own. Ration buttons go
        /// into group 40 with priorities 144 to 150, and the save-as dropdown goes into group 10.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            ButtonCalveTixLivestock(buttonGroupsCollection);

            // The livestock button is offered only when the ration was opened from the overview,
            // and it is enabled only for rations that are not concentrate rations.
            if (HasFunctionLivestock &&
                FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Overview))
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.Button_LivestockFeeding, BestmixImage.LivestockFeeding, 
                    CommandBuilder.CreateAsync(ShowLivestockFeedingWizard), () => IsNotConcentrateRation, priority: 145));
            }

            if (IsOpenedFromOtherEntity)
            {
                return;
            }

            // Update recipe is enabled only for concentrate rations. The command also checks the
            // permission and view mode itself.
            if (HasFunctionUpdateRecipe)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.Button_UpdateRecipe, BestmixImage.UpdateRecipe, 
                    CommandBuilder.CreateAsync(UpdateRecipe), () => IsConcentrateRation, priority: 146));
            }

            // The command can run only for concentrate rations and is bound to F6. The button
            // itself is enabled by EnableButtons. PostProcessRecipe from the base is passed in as
            // the step that performs the post-processing.
            if (HasFunctionPostProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.UILabel_PostProcessing, BestmixImage.PostProcessing, 
                    CommandBuilder.CreateAsync(() => ShowPostProcessingWizard(PostProcessRecipe), () => IsConcentrateRation,
                    System.Windows.Input.Key.F6), () => EnableButtons, priority: 150));
            }

            // The dropdown exists only if the general save-as-ingredient permission holds and at
            // least one of the concentrate or ration variants is granted. For example, with the
            // general and concentrate permissions but not the ration permission, the dropdown
            // holds only the concentrate item.
            if (HasFunctionSaveAsIngredient)
            {
                var mainGroup = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);

                var saveConcentrateAsIngredient = HasFunctionSaveConcentrateAsIngredient;
                var saveRationAsIngredient = HasFunctionSaveRationAsIngredient;

                if (HasFunctionSaveAsIngredient && (saveRationAsIngredient || saveConcentrateAsIngredient))
                {
                    // The dropdown parent has no command of its own. Its enabled state comes from
                    // EnableSaveAsIngredientDropdown.
                    var button = new NorrorelMenuButton(BestmixToken.Button_SaveAsIngredient, BestmixImage.SaveRecipeAsIngredient, null, () => EnableSaveAsIngredientDropdown, priority: 45) { Type = NorrorelMenuButton.ButtonType.Dropdown };
                    if (saveConcentrateAsIngredient)
                    {
                        button.Add(new NorrorelMenuButton(BestmixToken.Button_SaveConcentrateAsIngredient, BestmixImage.SaveRecipeAsIngredient,
                            CommandBuilder.CreateAsync(() =>
                            {
                                // The flag must be set before the modal opens, because the two
                                // save callbacks read it through SaveRationAsIngredient. This item
                                // can run only for a concentrate ration, by a user who is not
                                // read-only, while buttons are enabled, and it is bound to F12.
                                SaveEntireRationAsIngredient = false;
                                return OpenSaveAsIngredientModalScreen(SaveAsExistingIngredient, SaveAsNewIngredient, BestmixToken.UiLabel_SaveConcentrateAsIngredient);
                            },
                            () => HasFunctionSaveConcentrateAsIngredient && !Permissions.IsReadOnlyUser && EnableButtons && IsConcentrateRation, System.Windows.Input.Key.F12),
                            () => HasFunctionSaveConcentrateAsIngredient));
                    }
                    if (saveRationAsIngredient)
                    {
                        button.Add(new NorrorelMenuButton(BestmixToken.Button_SaveRationAsIngredient, BestmixImage.SaveRecipeAsIngredient,
                            CommandBuilder.CreateAsync(() =>
                            {
                                // The whole-ration variant sets the flag to true. Unlike the
                                // concentrate item, it does not need a concentrate ration.
                                SaveEntireRationAsIngredient = true;
                                return OpenSaveAsIngredientModalScreen(SaveAsExistingIngredient, SaveAsNewIngredient, BestmixToken.UiLabel_SaveRationAsIngredient);
                            },
                            () => HasFunctionSaveRationAsIngredient && !Permissions.IsReadOnlyUser && EnableButtons),
                            () => HasFunctionSaveRationAsIngredient));
                    }
                    mainGroup.Add(button);
                }
            }

            // Material evaluation is enabled only for concentrate rations. The command also checks
            // that the ration has a pricelist.
            if (HasFunctionMaterialEvaluation)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.Button_RationMaterialEvaluation, BestmixImage.MaterialEvaluation, 
                    CommandBuilder.CreateAsync(MaterialEvaluationWizard), () => IsConcentrateRation, priority: 144));
            }
        }


        /// <summary>
        /// A general ration passes null as the customer id, and a customer-specific ration passes
        /// its own CustomerId.
        /// </summary>
        private async Task ShowLivestockFeedingWizard()
        {
            await new LivestockFeedingWizardHelper(this).ShowLivestockFeedingWizard(Entity.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID ? Entity.CustomerId : null, Entity);
        }

        /// <summary>
        /// The wizard opens only when the ration has an ingredient pricelist. Otherwise a warning
        /// is shown and nothing else happens.
        /// </summary>
        private async Task MaterialEvaluationWizard()
        {
            var helper = new RationMaterialEvaluationWizardHelper(this);
            
            if(Entity.FormulaIngredientPricelistId != null)
            {
                await helper.ShowRationMaterialEvaluationWizard();
            }
            else
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_MaterialEvaluationNotPossibleBecauseNoPricelist, buttons: MsgBoxButton.OK, image: MsgBoxImage.Warning);
            }
        }

        /// <summary>
        /// The enabled predicate for several buttons. It is false with no entity, for rations not
        /// formulated as concentrates, and when read access is missing.
        /// </summary>
        public bool IsConcentrateRation => Entity != null && Entity.FormulateAsConcentrate && HasAccessRead;

        public bool IsNotConcentrateRation => !IsConcentrateRation;

        /// <summary>
        /// True only for a concentrate ration that is not open in view mode.
        /// </summary>
        public bool HasAccessSaveConcentrateAsIngredient => IsConcentrateRation && !IsViewMode;

        /// <summary>
        /// Runs in order: permission, view mode, concentrate lock, blocked-recipe check, optional
        /// reason-for-change dialog, the shared update function, then lock cleanup. Every check
        /// that fails stops the whole action.
        /// </summary>
        private async Task UpdateRecipe()
        {
            // When we cannot update the recipe we show no message nor action on the button
            if (!HasFunctionUpdateRecipe)
            {
                return;
            }

            // In view mode a message explains why the update cannot run. Because of this return,
            // IsViewMode is always false in the argument built further down.
            if (IsViewMode)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_UpdateConcentrateNotPossibleInViewMode, BestmixToken.UiLabel_UpdateConcentrate, buttons: MsgBoxButton.OK, image: MsgBoxImage.Exclamation);
                return;
            }

            // Do a mass lock here if possible. If we already have an edit lock, this will not change the functionality, as this only adds locks if we have an unlocked concentrate (meaning the ration was opened in view mode)
            if (Entity.ConcentrateRecipe != null && ShouldLockEntities)
            {
                // If the lock strategy reports that the user cancelled, for example in the
                // multi-user dialog, the update stops before any change is made.
                if (await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.UpdatingConcentrateRecipeInRation, Entity.ConcentrateRecipe?.GetTypedId(), this) == LockResult.CancelCurrentAction)
                {
                    return;
                }
            }

            // BlockedRecipe is compared with true, so a null concentrate recipe or a null flag
            // counts as not blocked. Users with the ignore-blocked-recipe permission may update
            // blocked recipes.
            if (Entity.ConcentrateRecipe?.BlockedRecipe == true && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotUpdateBlockedRecipe, BestmixToken.Button_UpdateRecipe, buttons: MsgBoxButton.OK, image: MsgBoxImage.Exclamation);
                return;
            }

            // Show reason for change dialog 

            if (Entity.ConcentrateRecipeId.HasValue && _applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                // The dialog appears only when a concentrate recipe exists, the application asks
                // for a reason for change, and the nutrient or material constraint audit trail is
                // switched on. Cancelling the dialog stops the update, and a confirmed reason is
                // read from ReasonForChange when the argument is built.
                if (_applicationSettings.RecipeAuditTrailNutrientConstraints ||
                    _applicationSettings.RecipeAuditTrailMaterialConstraints)
                {
                    var dialog = new ReasonForChangeViewModel(ReasonForChange, BestmixToken.UILabel_ChangesWereMadeConcentrate);

                    if (!await DialogProvider.ShowDialog(dialog, this))
                    {
                        return;
                    }
                }
            }

            // The second argument is the read-only flag. Since view mode has already returned
            // above, it reduces to missing update access here.
            var functionArgument = new RationUpdateConcentrateRecipeArg(ReasonForChange.ReasonForChange, !HasAccessUpdate || IsViewMode);
            await ExecuteSharedFunction(SharedFunction.RationUpdateConcentrateRecipe, functionArgument);

            // Lock cleanup runs whether the shared function succeeded or not, but only when entity
            // locking is active, which matches the locking step above.
            if (ShouldLockEntities)
            {
                // This will make sure that the lock for the formula will be kept if the formula is in edit mode (and the concentrate was opened in view mode).
                await Controller.FormulaEditLockStrategy.RemoveUnneededLocks();
            }
        }

        /// <summary>
        /// Returns without action when the permission for the requested report kind is missing.
        /// Report definitions are refreshed before the template's default selections are read. The
        /// wizard gets a clone of the ration, and the entity's own-material dictionary is assigned
        /// onto that clone before it is passed on.
        /// </summary>
        protected override async Task ShowReportWizard(bool isItemReport)
        {
            if (isItemReport ? !HasFunctionItemReport : !HasFunctionOverviewReport)
            {
                return;
            }

            var selectedIds = new List<int> { Entity.Id };
            var helper = new ReportWizardHelper<Domain.DomainObjects.Formulas.Ration, ListRation>(this, isItemReport, this);

            await RefreshTemplateReportDefinitions();
            var defaultReportDefinitionIds = RationTemplate.ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();
            var ownMaterialsDict = Entity.OwnMaterialValuesDictionary;
            var replacedEntity = Entity.Clone();
            replacedEntity.OwnMaterialValuesDictionary = ownMaterialsDict;

            await helper.ShowReportWizard(replacedEntity, new NorrorelFilter<ListReportDefinition>(x => x.Id, defaultReportDefinitionIds, true), selectedEntityItems: selectedIds);
        }

        /// <summary>
        /// Needs the post-processing permission, a concentrate recipe that is not blocked (or the
        /// ignore-blocked permission), and an optional reason for change. It then updates the
        /// concentrate recipe, reopens it, initializes it and runs the given post-processing step
        /// with locks held, and may close this tab afterwards.
        /// </summary>
        private async Task ShowPostProcessingWizard(Func<Recipe, Task<bool>> executePostProcessRecipe)
        {
            if (!HasFunctionPostProcessing)
            {
                return;
            }

            // Without a concentrate recipe there is nothing to post-process, so a warning is shown
            // and the action ends.
            if (Entity.ConcentrateRecipeId == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_RecipeForConcentrateIsRequired, BestmixToken.UILabel_PostProcessing, buttons: MsgBoxButton.OK, image: MsgBoxImage.Warning);
                return;
            }

            if (Entity.ConcentrateRecipe.BlockedRecipe == true && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingNotPossibleForBlockedRecipeForConcententrate, BestmixToken.UILabel_PostProcessing, buttons: MsgBoxButton.OK, image: MsgBoxImage.Exclamation);
                return;
            }

            // Show reason for change dialog 

            if (Entity.ConcentrateRecipeId.HasValue && _applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                if (_applicationSettings.RecipeAuditTrailNutrientConstraints ||
                    _applicationSettings.RecipeAuditTrailMaterialConstraints)
                {
                    var dialog = new ReasonForChangeViewModel(ReasonForChange, BestmixToken.UILabel_ChangesWereMadeConcentrate);

                    if (!await DialogProvider.ShowDialog(dialog, this))
                    {
                        return;
                    }
                }
            }

            // Computed once and used for every later branch. In read-only mode no locks are taken,
            // none are removed, and the shared function is told to run read-only.
            var isReadonly = !HasAccessUpdate || IsViewMode;

            // Locks the concentrate recipe only when changes can be saved. A cancel from the lock
            // strategy ends the action before the shared function runs.
            if (!isReadonly && await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.PostProcessing, Entity.ConcentrateRecipe?.GetTypedId(), this) == LockResult.CancelCurrentAction)
            {
                return;
            }

            var functionArgument = new RationUpdateConcentrateRecipeArg(ReasonForChange.ReasonForChange, isReadonly);

            // Everything below runs only if updating the concentrate recipe succeeded. On failure
            // the method ends without reopening the recipe or removing locks.
            if ((await ExecuteSharedFunction(SharedFunction.RationUpdateConcentrateRecipe, functionArgument)).Success)
            {
                // Opens the concentrate recipe from the server through the general OpenFormula
                // function and attaches its client-side formula data before it is used.
                var recipeForConcentrateFunctionResponse = await ApiClient.ExecuteFunction(ApiFunction.OpenFormula, NorrorelDomainType.GetByType<Recipe>(), Entity.ConcentrateRecipeId.Value);
                var recipeForConcentrateResult = recipeForConcentrateFunctionResponse.Result.Json.FromJson<OpenFormulaResult>();
                var recipeForConcentrate = recipeForConcentrateResult.Recipe;

                await new SetFormulaRelatedDataHelper(SharedBusinessServices).SetFormulaDataForClient(recipeForConcentrateResult.FormulaDataForClientResult, recipeForConcentrate);

                // The concentrate pricelist takes priority, then the ration's pricelist, then 0.
                // For example, ConcentrateIngredientPricelistId null with IngredientPricelistId 12
                // gives 12, and both null give 0.
                recipeForConcentrate.IngredientPricelistIdOverride = Entity.ConcentrateIngredientPricelistId ?? Entity.IngredientPricelistId.GetValueOrDefault();

                // The recipe is initialized with a default FormulaInitializeArg, then takes over
                // the ration's optimization status.
                await ExecuteSharedFunction(SharedFunction.FormulaInitialize, recipeForConcentrate, new FunctionArgument().WithJsonObject(new FormulaInitializeArg()));
                recipeForConcentrate.OptimizationStatusName = Entity.OptimizationStatusName;

                // Stays null in read-only mode. Both later uses are inside the not-read-only
                // branches, so it is never dereferenced while null.
                List<NorrorelTypedId> fixedSubRecipeIds = null;

                if (!isReadonly)
                {
                    // Collects the fixed-included sub recipes of both the concentrate recipe and
                    // the ration, with duplicate typed ids removed so each is locked once.
                    fixedSubRecipeIds = recipeForConcentrate.IncludedSubRecipes.Concat(Entity.IncludedSubRecipes).Where(r => r.IsFixedInc).Select(r => r.GetTypedId()).Distinct().ToList();

                    // Extra locks are requested only when fixed sub recipes exist. A cancel here
                    // returns before post-processing, so the locks released below are not released
                    // on this path.
                    if (fixedSubRecipeIds.Any() && await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.PostProcessing, fixedSubRecipeIds, this) == LockResult.CancelCurrentAction)
                    {
                        return;
                    }
                }
                // The given step decides success. Its result controls only the optional close
                // below, not the lock cleanup.
                var resultPP = await executePostProcessRecipe(recipeForConcentrate);

                if (!isReadonly)
                {
                    // General cleanup runs first, then the fixed sub recipe locks are released by
                    // their numeric ids.
                    await Controller.FormulaEditLockStrategy.RemoveUnneededLocks();

                    if (fixedSubRecipeIds.Any())
                    {
                        await Controller.FormulaEditLockStrategy.RemoveFixedSubRecipeLocks(fixedSubRecipeIds.Select(x => x.Id));
                    }
                }

                if (resultPP)
                {
                    // Only an explicit true closes the tab. A missing setting or false keeps the
                    // ration open.
                    var closeAfterPP = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CloseItemAfterPP.Name).FromJson<bool?>();
                    if (closeAfterPP == true)
                    {
                        await TryCloseAsync(); // This closes without the changes check since this item would have been closed without question before we created the UserSetting
                    }
                }
            }
        }

        /// <summary>
        /// Records a sub-formula change for each included sub recipe that is not in the fixed
        /// composition state and whose feeding rate changed. It then syncs composition remarks, and
        /// only after both steps does the base pre-save logic run and decide the result.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            // Check for changed sub recipes
            foreach (var subRecipe in Entity.IncludedSubRecipes.Where(x => x.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name && x.FeedingRateChanged))
            {
                if (subRecipe.FeedingRateChanged)
                {
                    Entity.SubFormulaChanges.AddChange(subRecipe.GetTypedId());
                }
            }

            CompositionRemarkHelper.SyncCompositionRemarksInFormula(Entity);
            return await base.OnBeforeEntitySave();
        }

        #endregion

        #region On Save

        /// <summary>
        /// Builds one message from up to three parts: a not-unique line, a still-required-fields
        /// line and a livestock stage line. The livestock wording depends on whether the ration
        /// belongs to a customer. If none of the checks match, the message box still appears, with
        /// empty text.
        /// </summary>
        protected override void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse response = null)
        {
            NorrorelFieldErrors uniqueErrors = entity.GetUniqueErrors();
            var stringBuilder = new StringBuilder();

            if (HasUniqueErrorType(uniqueErrors))
            {
                stringBuilder.AppendLine(NorrorelTranslateToken.MsgBox_CombinationNotUnique.TokenTranslatedValue);
            }

            if (HasNonUniqueErrorType(uniqueErrors))
            {
                stringBuilder.AppendLine(NorrorelTranslateToken.MsgBox_StillRequiredFields.TokenTranslatedValue);
            }

            if (HasLivestockErrorType(uniqueErrors))
            {
                if (Entity.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID)
                {
                    stringBuilder.AppendLine(BestmixToken.MsgBox_RationCustomerCannotUseLivestockStage);
                }
                else
                {
                    stringBuilder.AppendLine(BestmixToken.MsgBox_RationGeneralCannotUseLivestockStage);
                }
            }

            DialogProvider.ShowMessageBox(this, stringBuilder.ToString().AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle, buttons: MsgBoxButton.OK, image: MsgBoxImage.Warning);
        }

        /// <summary>
        /// True if any field error carries either the general or the customer livestock-stage token
        /// name. Other errors are ignored.
        /// </summary>
        protected bool HasLivestockErrorType(NorrorelFieldErrors uniqueErrors)
        {
            return uniqueErrors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_RationGeneralAlreadyUsedLivestockStage.TokenName || x.ErrorTokenName == BestmixToken.ErrMsg_RationCustomerAlreadyUsedLivestockStage.TokenName);
        }


        #endregion

        #region Save As

        /// <summary>
        /// Requires create access for the domain type and a completed initialization.
        /// </summary>
        public bool CanSaveAs => HasAccessCreateForDomainType && _isInitialized;

        /// <summary>
        /// The permission check is limited to the general permission version, and the next property
        /// to the customer version. The dialog receives both to decide which kinds of copy it
        /// offers.
        /// </summary>
        public bool CanSaveAsNewGeneral => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false, [PermissionVersions.HasCustomerPermissionVersion.General.Name]);

        public bool CanSaveAsNewCustomerSpecific => Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create, false, [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);

        /// <summary>
        /// Save-as is hidden when the ration was opened from a project or from its usage in a
        /// project.
        /// </summary>
        public bool SaveAsIsVisible => FormulaOpenedFrom != FormulaOpenedFrom.Project &&
                                       FormulaOpenedFrom != FormulaOpenedFrom.UsageInProject;

        public Task<bool> SaveAs()
        {
            // The callback receives the dialog's choice of a customer-specific or a general copy.
            var dialog = new SaveAsIntermediateDialogViewModel<RationEditViewModel>(this, isCustomerSpecific => SaveAsCallback(this, isCustomerSpecific), CanSaveAsNewGeneral, CanSaveAsNewCustomerSpecific);

            return DialogProvider.ShowDialog(dialog);
        }

        /// <summary>
        /// Saves the current ration, copies it, closes the current tab and opens the copy in a new
        /// tab. If constraints had changed, the constraint backup and the dirty formula change
        /// markers carry over to the copy. Any failed save or missing copy stops before the tab is
        /// closed.
        /// </summary>
        private static async Task SaveAsCallback(RationEditViewModel viewModel, bool isCustomerSpecific)
        {
            // Ingredient site overlays are saved as well only when the ration includes sub
            // recipes.
            var saveIngredientSiteOverlays = viewModel.Entity.IncludedSubRecipes.Any();
            var saveSucceeded = (await viewModel.CheckEntityChanges(false, saveIngredientSiteOverlays)).continueSave;

            if (!saveSucceeded)
                return;

            await viewModel.ExecuteSharedFunction(SharedFunction.FormulaSaveIncludedSubRecipes);

            // Read after the save and before the copy, while the original entity still holds this
            // state.
            var constraintsHaveChanged = viewModel.Entity.ChangeManagement.ConstraintsChanged;

            var viewModelFactory = new FormulaEditViewModelFactory();

            // Calculate concentrate, because in Basis it saves the concentrate...
            await viewModel.ExecuteSharedFunction(SharedFunction.FormulaCalculateAmounts);

            // The copy must be a Ration. Any other result, or null, ends the callback with the
            // current tab left open.
            var copy = await CopyFactory.Copy(viewModel, viewModel.Entity, isCustomerSpecific) as Ration;

            if (copy == null)
                return;

            // The template is fetched by the copy's TemplateId, so the new view model is built for
            // the copy's template and as if opened from the overview.
            var templateRetrievalResult = await viewModel.ApiClient.Get<RationTemplate>(copy.TemplateId);

            var newVm = viewModelFactory.CreateRationEditViewModelOpenedFromOverview(templateRetrievalResult, viewModel.TabManager);

            if (constraintsHaveChanged)
            {
                // The cloned backup is in place before the new view model opens the copy.
                newVm.Backup = viewModel.Backup.Clone();
            }

            if (copy != null)
            {
                // The copy is closed through the API client and the old view model is refreshed
                // before the tabs change. The new view model takes over the old TabManager, and
                // the old tab is closed before the copy opens in a new one.
                await viewModel.ApiClient.Close(copy);
                await viewModel.RefreshData(false, false);
                newVm.TabManager = viewModel.TabManager;

                await viewModel.TabManager.CloseTab(viewModel);

                await newVm.TabManager.OpenTab(newVm, newVm.DomainType, copy.Id);
                await newVm.OpenEntity(copy.Id);

                // The dirty formula changes are read from the old entity after it was refreshed
                // and are marked dirty on the newly opened copy. The new view model is flagged as
                // being in the saved-as state.
                if (constraintsHaveChanged)
                {
                    var dirtyChanges = viewModel.Entity.ChangeManagement.FormulaChanges.GetDirty();
                    newVm.Entity.ChangeManagement.FormulaChanges.MakeDirty(dirtyChanges);
                    newVm.IsSavedAsState = true;
                }
            }
        }

        #endregion

        #region SaveAsIngredient

        /// <summary>
        /// Runs the wizard for an existing ingredient. On success it closes the ingredient through
        /// the API client, links it to the ration and opens it in a tab. On failure it closes the
        /// ingredient only if one was picked and has a working copy.
        /// </summary>
        private async Task SaveAsExistingIngredient()
        {
            var sharedState = new SharedIngredient();
            
            var success = await SaveRationAsIngredient(sharedState,false);

            if (success)
            {
                await ApiClient.Close(sharedState.Ingredient!);

                var ingredient = sharedState.Ingredient!;

                if (Permissions.HasDataPermission(Entity, EntityPermission.Update))
                {
                    // The ??= assignment links the ingredient only if the ration has none linked
                    // yet, and only with update permission. For example, a ration already linked
                    // to ingredient 40 keeps 40 after saving into ingredient 55.
                    Entity.SaveAsIngredientId ??= ingredient.Id;
                }

                await OpenIngredient(false, sharedState.Ingredient!.Id);
            }
            else if(sharedState.Ingredient!= null && sharedState.Ingredient.WorkingCopyId != default)
            {
                await ApiClient.Close(sharedState.Ingredient!);
            }
        }

        /// <summary>
        /// Runs the wizard for a new ingredient and, on success, applies the follow-up steps that
        /// only new ingredients need. On failure it closes the created ingredient if it has a
        /// working copy.
        /// </summary>
        private async Task SaveAsNewIngredient(bool isCustomerSpecific, bool isCustomerReadonly)
        {
            var sharedState = new SharedIngredient();

            var success = await SaveRationAsIngredient(sharedState, true, isCustomerSpecific, isCustomerReadonly);

            if (success)
            {
                await ApiClient.Close(sharedState.Ingredient!);
                
                // A new ingredient that belongs to a customer is added to that customer's own
                // materials, passed as a pair of the ingredient id and true.
                if (sharedState.Ingredient.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID)
                {
                    await ExecuteFunction(ApiFunction.UpdateCustomerOwnMaterials, new FunctionArgument().WithJsonObject(new List<(int ingredientId, bool isSaveAsNew)> {(sharedState.Ingredient.Id, true)}).WithInt(sharedState.Ingredient.CustomerId));
                }

                var applicationSettings = new ApplicationSettings(ClientContext);

                // Applies the default site availability to the new ingredient when the application
                // setting asks for it.
                if (applicationSettings.IngredientsDefaultSiteAvailability)
                {
                    await ExecuteFunction(ApiFunction.SetIngredientsDefaultSiteAvailability, new IngredientProductionProperty(), new FunctionArgument().WithIntList([sharedState.Ingredient.Id]));
                }

                var ingredient = sharedState.Ingredient!;

                if (Permissions.HasDataPermission(Entity, EntityPermission.Update))
                {
                    Entity.SaveAsIngredientId ??= ingredient.Id;
                }

                // A new ingredient always opens in a fresh tab. An existing one may reuse its open
                // tab.
                await OpenIngredient(true, sharedState.Ingredient!.Id);
            }
            else if (sharedState.Ingredient != null && sharedState.Ingredient.WorkingCopyId != default)
            {
                await ApiClient.Close(sharedState.Ingredient!);
            }
        }

        /// <summary>
        /// Works out which site and customer the overlays and pricelists are saved for, first
        /// trying the concentrate recipe's and then falling back to the ration's. It builds the
        /// helper and the wizard pages in order (ingredient pages, analysis page, optional prices
        /// page), shows the wizard and returns its result.
        /// </summary>
        private async Task<bool> SaveRationAsIngredient(ISharedIngredient sharedState, bool isNew, bool isCustomerSpecific = false, bool isCustomerReadonly = false)
        {
            var entity = Entity;
            // The concentrate recipe is loaded only when the ration has one. Otherwise every
            // concentrate-based value below is null or false.
            Recipe concentrateRecipe = entity.ConcentrateRecipeId != null ? await ApiClient.Get<Recipe>(entity.ConcentrateRecipeId.Value) : null;

            // Both user settings default to false when they are missing or null.
            var savePricesAnalysisSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>() ?? false;
            var savePricesSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>() ?? false;

            var concentrateSite = concentrateRecipe?.Site;            
            var concentrateCustomer = concentrateRecipe?.HasCustomer == true ? concentrateRecipe.Customer : null;

            var rationSite = entity.Site;
            var rationCustomer = entity.HasCustomer ? entity.Customer : null;
            

            // Update permission is checked on the ingredient site and customer overlays, and
            // separately on the pricelist site and customer overlays, each for the concentrate's
            // own site or customer.
            var canSeeConcentrateSite = concentrateSite != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(concentrateSite, BestmixDomainType.IngredientSiteOverlay, "SiteId", concentrateSite.Id.ToString(), EntityPermission.Update);
            var canSeeConcentrateCustomer = concentrateCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(concentrateCustomer, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", concentrateCustomer.Id.ToString(), EntityPermission.Update);

            var canSeeConcentrateSitePricelists = concentrateSite != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(concentrateSite, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", concentrateSite.Id.ToString(), EntityPermission.Update);
            var canSeeConcentrateCustomerPricelists = concentrateCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(concentrateCustomer, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", concentrateCustomer.Id.ToString(), EntityPermission.Update);

            var siteForPrices = canSeeConcentrateSite ? concentrateSite : null;
            var customerForPrices = canSeeConcentrateCustomer ? concentrateCustomer : null;
            
            var defaultSiteForPrices = canSeeConcentrateSitePricelists ? concentrateSite : null;
            var defaultCustomerForPrices = canSeeConcentrateCustomerPricelists ? concentrateCustomer : null;

            // Each fallback uses the ration's site or customer when the concentrate's one is not
            // allowed. For example, if the concentrate site fails the overlay check but the ration
            // site passes, siteForPrices becomes the ration site. If neither passes, it stays
            // null.
            if (!canSeeConcentrateSite)
            {
                siteForPrices = rationSite != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(rationSite, BestmixDomainType.IngredientSiteOverlay, "SiteId", rationSite.Id.ToString(), EntityPermission.Update) ? rationSite : null;
            }

            if (!canSeeConcentrateCustomer)
            {
                canSeeConcentrateCustomer = rationCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(rationCustomer, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", rationCustomer.Id.ToString(), EntityPermission.Update);
                customerForPrices = canSeeConcentrateCustomer ? rationCustomer : null;
            }

            if (!canSeeConcentrateSitePricelists)
            {
                canSeeConcentrateSitePricelists = rationSite != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(rationSite, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", rationSite.Id.ToString(), EntityPermission.Update);
                defaultSiteForPrices = canSeeConcentrateSitePricelists ? rationSite : null;
            }

            if (!canSeeConcentrateCustomerPricelists)
            {
                canSeeConcentrateCustomerPricelists = rationCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(rationCustomer, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", rationCustomer.Id.ToString(), EntityPermission.Update);
                defaultCustomerForPrices = canSeeConcentrateCustomerPricelists ? rationCustomer : null;
            }

            // The whole ration uses the ration pricelist and total price, and the concentrate
            // variant uses the concentrate pricelist and concentrate price.
            var ingredientPricelist = SaveEntireRationAsIngredient ? entity.IngredientPricelist! : entity.ConcentrateIngredientPricelist!;
            var priceOverride = SaveEntireRationAsIngredient ? entity.VisualTotalPriceOnProduct : entity.VisualConcentratePriceOnProduct;
            
            var saveAsIngredientHelper = new SaveAsIngredientHelper(
                this, Entity.Site, Entity.Site, Entity.Customer, savePricesAnalysisSiteSpecific,
                savePricesSiteSpecific, true, priceOverride, Entity, Entity, ingredientPricelist,
                Entity.SiteId, isNew, isCustomerSpecific, Entity.Id);

            sharedState.SaveAsIngredientHelper = saveAsIngredientHelper;

            // The analysis site falls back to the ration's SiteId when there is no concentrate
            // site.
            var saveAsIngredientAnalysisPage = new SaveAsIngredientAnalysisViewModel(sharedState, concentrateSite?.Id ?? Entity.SiteId, siteForPrices, 
                customerForPrices, savePricesAnalysisSiteSpecific, isNew, isCustomerSpecific, entity, SaveEntireRationAsIngredient);

            // The title has the same parameters in both variants (the mapped domain type name in
            // lower case and the display value) and differs only by token. The window size is read
            // from the user setting, with defaults of 1200 by 600.
            var wizardSettings = new WizardSettings(SaveEntireRationAsIngredient ? BestmixToken.UILabel_SaveRationAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue) :
                BestmixToken.UILabel_SaveConcentrateAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue),
                BestmixImage.SaveRecipeAsIngredient, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, 1200, 600), isProgressBarCollapsedKey: UserSettingKey.WizardProgressBarIsCollapsed);

            List<IWizardPageViewModel> wizardPages = new();

            if (isNew)
            {
                // Stays -1 for a general ingredient. For a customer-specific one it becomes the
                // ration's customer when the ration belongs to one, in which case the customer
                // field is not read-only. Otherwise it becomes the working data customer when that
                // id is above the system id, and 0 in any other case.
                int customerId = -1;
                if (isCustomerSpecific)
                {
                    if (Entity.CustomerId != Norrorel.Framework.Constants.SYSTEM_ID)
                    {
                        customerId = Entity.CustomerId;
                        isCustomerReadonly = false;
                    }
                    else if (Wds.CustomerId > Norrorel.Framework.Constants.SYSTEM_ID)
                    {
                        customerId = Wds.CustomerId;
                    }
                    else
                    {
                        customerId = 0;
                    }
                }


                // Built from the ration's customer, not from the customerId chosen above.
                var customerFilter = CreateCustomerFilterForSaveAsNewIngredient(Entity.CustomerId);

                // The new ingredient is created with the ration's code and the chosen CustomerId
                // in one chained function argument.
                var functionArgument = new ApiFunctionWithArgumentCollection(
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument { String = Entity.Code }),
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "CustomerId", Int = customerId }));

                var newIngredient = await ApiClient.Create<Bestmix.Domain.DomainObjects.Ingredient>(functionArgument.ComposeChainedFunctionArgument());

                // Descriptions are copied from the ration only when the application setting
                // enables it.
                if (_applicationSettings.UpdateIngredientDecriptions)
                {
                    newIngredient.Description = Entity.Description;
                    newIngredient.ExtendedDescription = Entity.ExtendedDescription;
                }

                // The template page offers only templates of the customer or the general
                // permission version, to match the kind of ingredient being created.
                wizardPages.Add(new SelectIngredientTemplateViewModel(newIngredient, isCustomerSpecific ? [PermissionVersions.HasCustomerPermissionVersion.Customer.Name] : [PermissionVersions.HasCustomerPermissionVersion.General.Name]));

                wizardPages.Add(new ChangeNewIngredientFieldsViewModel(newIngredient, customerFilter, IngredientFormOrigin.SaveAsNew, isCustomerSpecific: isCustomerSpecific, isCustomerReadonly: isCustomerReadonly));

                // Only the new-ingredient branch sets the shared ingredient here. In the other
                // branch the callers read it from the shared state after the wizard.
                sharedState.Ingredient = newIngredient;
            }
            else
            {
                // The select page starts from the ingredient the ration already saves into, and
                // gets the concentrate recipe's customer id or -1.
                wizardPages.Add(new SaveAsSelectIngredientPageViewModel(sharedState, Entity.SaveAsIngredient, concentrateRecipe?.CustomerId ?? -1));
            }
            wizardPages.Add(saveAsIngredientAnalysisPage);

            // The prices page is added only when prices are shown. It gets the analysis page's
            // SaveAnalysis value as it stands when the page is built, not a later change on that
            // page.
            if (ShowPrices)
            {
                if (SaveEntireRationAsIngredient)
                {
                    wizardPages.Add(new SaveAsIngredientPricesFinisherViewModel(sharedState, isNew, Entity.VisualTotalPriceOnProduct, defaultSiteForPrices, defaultCustomerForPrices, Entity, Entity.IngredientPricelist, savePricesSiteSpecific, Entity.SiteId, isCustomerSpecific, saveAsIngredientAnalysisPage.SaveAnalysis, saveEntireRation: SaveEntireRationAsIngredient));
                }
                else
                {
                    wizardPages.Add(new SaveAsIngredientPricesFinisherViewModel(sharedState, isNew, Entity.VisualConcentratePriceOnProduct, defaultSiteForPrices, defaultCustomerForPrices, Entity, Entity.ConcentrateIngredientPricelist, savePricesSiteSpecific, Entity.SiteId, isCustomerSpecific, saveAsIngredientAnalysisPage.SaveAnalysis, saveEntireRation: SaveEntireRationAsIngredient));
                }
            }

            // The wizard's bool result is what the two callers use to choose between the success
            // and cleanup paths.
            return await DialogProvider.ShowWizard(new WizardContext(wizardPages, wizardSettings), this);
        }

        /// <summary>
        /// For an existing ingredient, an already open edit tab is brought forward and refreshed
        /// instead of opening a second one. A new ingredient, or an existing one with no open tab,
        /// gets a new edit view model that shares this TabManager.
        /// </summary>
        private async Task OpenIngredient(bool isNew, int ingredientId)
        {
            IngredientEditViewModel ingredientViewModel;
            if (!isNew)
            {
                ingredientViewModel = (IngredientEditViewModel)TabManager.GetEditTab<Bestmix.Domain.DomainObjects.Ingredient>(ingredientId);
                if (ingredientViewModel != null)
                {
                    await TabManager.OpenTab(ingredientViewModel);
                    await ingredientViewModel.RefreshData();
                    return;
                }
            }

            ingredientViewModel = new IngredientEditViewModel { TabManager = TabManager };
            await TabManager.OpenTab(ingredientViewModel, NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Ingredient>(), ingredientId);
            await ingredientViewModel.OpenEntity(ingredientId);
        }

        /// <summary>
        /// A general ration gets an empty filter. A customer ration allows only the system id and
        /// its own customer. For example, ration customer 7 gives the ids SYSTEM_ID and 7.
        /// </summary>
        private NorrorelFilter<ListCustomer> CreateCustomerFilterForSaveAsNewIngredient(int rationCustomerId)
        {
            var customerFilter = new NorrorelFilter<ListCustomer>();

            if (rationCustomerId != Norrorel.Framework.Constants.SYSTEM_ID)
            {
                var customerIds = new List<int> { Norrorel.Framework.Constants.SYSTEM_ID, rationCustomerId };
                customerFilter = new NorrorelFilter<ListCustomer>(x => x.Id, customerIds, false);
            }

            return customerFilter;
        }

        #endregion

        /// <summary>
        /// Completes at once without doing anything, consistent with IsFrameworkVisible being false
        /// and GetFrameworkViewModel returning null.
        /// </summary>
        public override Task PushPullFrameworkChanged()
        {
            return Task.CompletedTask;
        }

        public override void SetFrameworkViewModel()
        {
            /*no framework view model for ration*/
        }
        #endregion
    }
}
