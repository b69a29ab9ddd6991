using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using ApiFunction = Bestmix.Domain.ApiFunctions.ApiFunction;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Helper class for configuration-related logic.
/// </summary>
public static class ConfigurationHelper
{
    /// <summary>
    /// Customizes the header form context for a configuration header editor view-model.
    /// </summary>
    /// <param name="viewmodel">View model (used as the dynamic lookup owner).</param>
    /// <param name="owner">Owner view model used for dynamic lookups.</param>
    /// <param name="formContext">Configuration form context to customize.</param>
    /// <param name="folders">List of folders used for the Folder lookup.</param>
    public static void CustomizeHeaderFormContext(
        IHasEntity viewmodel,
        INorrorelViewModel owner,
        NorrorelFormContext<Configuration> formContext, 
        IList<ListFolder> folders)
    {
        // Get the 'Folder' field and remove it from the form context
        INorrorelFormField folderField = formContext.GetField(x => x.Folder);
        // The default Folder field is removed so it can be re-added below as a lookup limited to
        // permitted folders. Without the removal, the form would show two Folder fields.
        formContext.FormFields.Remove(folderField);
        
        // Filter folders by permission for the DomainType.Configuration
        IEnumerable<ListFolder> filteredFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(
            listObjects: folders,
            domainType: BestmixDomainType.Configuration,
            securityPropertyName: nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            minimumRequiredPermission: EntityPermission.Update);
        
        // Re-add the Folder field to the form context as a lookup field
        formContext.AddFieldForeignKeyLookup<Configuration, ListFolder>(
            viewmodel: viewmodel,
            owner: owner,
            NorrorelTranslateToken.Field_Folder,
            x => x.Folder,
            lookupItemList: filteredFolders,
            filter: new NorrorelFilter<ListFolder>(
                x => x.DomainTypeName, BestmixDomainType.Configuration.Name)
            );
    }
    
    /// <summary>
    /// Creates a form context for the general configuration header fields such as what to do in a context with layouts (normal/vertical/...)
    /// </summary>
    /// <returns>Single column FormContext for configuration</returns>
    public static NorrorelFormContext<Configuration> CreateGeneralFormContext(
        IHasEntity<Configuration> viewmodel,
        NorrorelFormContext<Configuration> formContext, 
        bool isTypeReadOnly,
        Func<BestmixConfigurationComposedType, Task> configurationComposedTypeChanged,
        Expression<Func<bool>>? isPublicReadOnly,
        Func<bool, Task> isPublicChanged, 
        bool showDropdown = true) 
    {
        // With the dropdown, the type is an editable enum lookup. Without it, the type is shown as
        // its translated text only.
        if (true == showDropdown)
        {
            // When there is no client context, compendium rules count as off.
            var clientContext = ViewModelBase.ApplicationServices?.ClientContext;
            bool useCompendiumRules = (null != clientContext ? 
                new ApplicationSettings(clientContext).UseCompendiumRules : false);
            // The offered types depend on the licensed features. Holding either Multiblend variant
            // counts as the Multiblend feature.
            formContext.AddFieldEnumLookup<Configuration, BestmixConfigurationComposedType>(
                    viewmodel: viewmodel,
                    NorrorelTranslateToken.Field_Type, // Field_Type	
                    enumNameProperty: x => x.ConfigurationComposedTypeName, 
                    enumList: BestmixConfigurationComposedType.GetAllUserDefinedAllowed(
                        hasBatchProcessingFeature: Permissions.HasFeature(BestmixFeature.BatchProcessing),
                        hasImportFeature: Permissions.HasFeature(BestmixFeature.Import),
                        hasExportFeature: Permissions.HasFeature(BestmixFeature.Export),
                        hasProcisionFeature: Permissions.HasFeature(BestmixFeature.Procision),
                        hasFeedFeature: Permissions.HasFeature(BestmixFeature.Feed),
                        hasUseProductsFeature: Permissions.HasFeature(BestmixFeature.UseProducts),
                        hasManageProjectsFeature: Permissions.HasFeature(BestmixFeature.ManageLargeProjects),
                        hasManageProductsFeature: Permissions.HasFeature(BestmixFeature.ManageProducts),
                        hasMultiblendFeature: Permissions.HasFeature(BestmixFeature.MultiblendGold) || Permissions.HasFeature(BestmixFeature.MultiblendSilver),
                        hasRecipePricelistFeature: Permissions.HasFeature(BestmixFeature.RecipePricelist),
                        useCompendiumRules: useCompendiumRules)
                        .OrderBy(x => x.DisplayValue),
                    functionToExecute: ApiFunction.SetConfigurationComposedType,
                    additionalOnSelectItemChanged: configurationComposedTypeChanged)
                .WithIsReadOnly(isTypeReadOnly)
                .WithHideClear(true)
                .WithIsRequired(true)
                .WithDisplayWidth(DisplayWidth.Width600);
        }
        else
        {
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, 
                    x => x.ConfigurationComposedType.TranslateToken.TokenTranslatedValue, 
                    DisplayWidth.Width600)
                .WithIsOneWayBinding(isTypeReadOnly)
                .WithIsReadOnly(isTypeReadOnly)
                .WithIsRequired(true);
        }

        // Add CheckBox for IsPublic
        formContext.AddFieldCheckBox(
                NorrorelTranslateToken.Field_Public, 
                x => x.IsPublic, 
                isPublicChanged)
            .WithIsOneWayBinding(true)
            .WithDynamicIsReadOnly(isPublicReadOnly);

        // Configure FormContext to use dynamic Configuration object
        formContext.DynamicEntity = () => viewmodel.Entity;

        // Return the customized FormContext
        return formContext;
    }

    /// <summary>
    /// Gets the current user's permission set from the client context, or returns an empty set if unavailable.
    /// </summary>
    private static PermissionSet Permissions => 
        ViewModelBase.ApplicationServices?.ClientContext?.Permissions ?? 
        PermissionSet.Unauthorized;

    /// <summary>
    /// Gets the API client used for backend communication.
    /// </summary>
    private static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Gets the user settings service.
    /// </summary>
    private static IUserSettingsService UserSettingsService =>
        ViewModelBase.ApplicationServices.UserSettingsService;
    
    /// <summary>
    /// Filters all list objects (recipes, nutrients, nutrient groups, ingredients) inside <paramref name="configuration"/> to only allow
    /// those the current user has permission on.
    /// </summary>
    /// <param name="configuration">The configuration to filter.</param>
    /// <param name="objectLevel">The level (recipe, nutrient, ...) of the items to filter.</param>
    /// <param name="requiredDataPermission">The permission required for a list object to remain in the configuration.</param>
    /// <param name="gridEntityIds">Entity ids currently shown in the grid; when given, only these ids are kept.</param>
    /// <param name="listEntities">When specified, these provide the set of CRUDable list objects directly instead of resolving them from the configuration.</param>
    public static void FilterAllowedConfigurationEntities(this Configuration configuration, 
        ConfigurationObjectIndex objectLevel, EntityPermission requiredDataPermission, 
        IEnumerable<int> gridEntityIds, 
        IEnumerable<IListObject>? listEntities = null)
    {
        // Import configurations are returned unchanged, and neither the permission nor the grid
        // filter applies to them.
        if (configuration.ConfigurationTypeName == BestmixConfigurationType.Import.Name) { return; }
        
        // Take ids of given level
        EntityIdBlobCollection entityIdColl = configuration.GetEntityIdCollection(objectLevel);

        // Take ids of list objects with given permission
        var crudListRecipes = listEntities ?? entityIdColl.ListObjects;
        // When listEntities is given, it decides which ids are allowed, instead of the list
        // objects held in the id collection.
        var allowedListEntities = 
            Permissions.FilterAllowedListObjects(
                listObjects: crudListRecipes, minimumRequiredPermission: requiredDataPermission);
        // A HashSet keeps each Contains check constant-time while the ids are scanned.
        var allowedIds = allowedListEntities.Select(l => l.Id).ToHashSet();
        
        // Remove unauthorized ids from configuration
        entityIdColl.EntityIds.RemoveRange(
            entityIdColl.EntityIds.Where(e => !allowedIds.Contains(e)).ToList());
        
        // Null means no grid restriction. An empty sequence removes every remaining id.
        if (null != gridEntityIds)
        {
            // Keep only the ids that are also shown in the grid
            entityIdColl.EntityIds.RemoveRange(
                entityIdColl.EntityIds.Where(e => !gridEntityIds.Contains(e)).ToList());
        }
    }
    
    /// <summary>
    /// Gets all configurations of the given configuration composed type that the user has read permission on.
    /// </summary>
    /// <param name="bestmixConfigurationComposedType">The configuration composed type to filter on.</param>
    /// <returns>List of <see cref="ListConfiguration"/>.</returns>
    public static async Task<List<ListConfiguration>> GetConfigurations(NorrorelEnum bestmixConfigurationComposedType)
    {
        // The server filter returns only configurations of this composed type that the user can
        // read.
        ApiFilter filter = new ApiFilter();
        filter.Add("HasReadPermission", "True");
        filter.Add(nameof(Configuration.ConfigurationComposedTypeName), bestmixConfigurationComposedType.Name);
        var configColl = await ApiClient.GetListObjects<ListConfiguration>(filter);
        return configColl.ToList();
    }

    /// <summary>
    /// Gets default configuration with given type and given selected entities
    /// </summary>
    /// <param name="sharedFunctionExecutor">Executor for shared functions</param>
    /// <param name="configurationComposedType"><see cref="ConfigurationComposedType"/> of the configuration</param>
    /// <param name="selectedEntities">Container of selected entities with ids</param>
    /// <param name="userSettingsKey">User settings key holding the stored configuration settings</param>
    /// <param name="nstSettingsKey">User settings key holding the stored nutrient selection table id</param>
    /// <returns>The default configuration</returns>
    public static async Task<Configuration> GetDefaultConfigurationNonWorkingCopy(
        ICanExecuteSharedFunction sharedFunctionExecutor,
        NorrorelEnum configurationComposedType, 
        SelectedEntitiesForConfiguration selectedEntities, 
        string? userSettingsKey = null, 
        string? nstSettingsKey = null)
    {
        // This local dummy is never sent to the API here. The code is the first 20 of the 32 hex
        // characters of a hyphen-free Guid, and FolderId -1 matches the SetInitialFolder value
        // used by GetDefaultConfiguration.
        Configuration configuration = new Configuration()
        {
            IsDummy = true,
            Code = Guid.NewGuid().ToString("N").Substring(0, 20),
            FolderId = -1
        };
        
        // The composed type is set first, so the id-adding functions below run on a configuration
        // that already has its type. GetDefaultConfiguration keeps the same order in its chain.
        await sharedFunctionExecutor.ExecuteSharedFunction(SharedFunction.SetConfigurationComposedType, 
            domainObject: configuration, arg: new FunctionArgument().WithEnum(configurationComposedType));
        
        // Maingrid!
        if (selectedEntities.ContainsMainEntities)
        {
            await sharedFunctionExecutor.ExecuteSharedFunction(SharedFunction.AddIdsToMainObjectCollection, 
                domainObject: configuration, arg: new FunctionArgument().WithIntList(selectedEntities.MainIds));
        }
                
        // Subgrid!
        if (selectedEntities.ContainsSubEntities)
        {
            await sharedFunctionExecutor.ExecuteSharedFunction(SharedFunction.AddIdsToObjectCollection2, 
                domainObject: configuration, arg: new FunctionArgument().WithIntList(selectedEntities.SubIds));
        }
        
        // Settings for recipe menu configuration
        if (null != userSettingsKey)
        {
            string? settingsRecipeMenu = UserSettingsService.Data.GetValueForKey(userSettingsKey);
            if (null != settingsRecipeMenu)
            {
                // This replaces the whole Settings object with the stored one. The NST assignment
                // below writes into these replaced settings, so this step must come first.
                configuration.Settings = settingsRecipeMenu
                    .FromJson<ConfigurationSettings>(null);
            }
        }
        
        // NST in userSettings
        if (null != nstSettingsKey)
        { 
            string? nstForConfiguration = UserSettingsService.Data.GetValueForKey(nstSettingsKey);
            
            // A missing or non-numeric stored value is ignored, and the NST ids stay as the
            // settings already hold them.
            if (null != nstForConfiguration && 
                Int32.TryParse(nstForConfiguration, out int nstIdFromSettings))
            {
                // Verify if nstId really exists
                int? nstId = (await ApiClient.GetListObjects<ListNutrientSelectionTable>(
                    ApiFilter.ForId(nstIdFromSettings))).FirstOrDefault()?.Id;
                // The stored id no longer resolves to a table, so the working data set's NST is
                // used instead.
                if (null == nstId)
                {
                    // If the configured NST does not exist anymore, take the base
                    WorkingDataSet wds = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext);
                    nstId = wds.NutrientSelectionTableId;
                }
                
                // Production-order reports use only their own NST slot. Every other type gets the
                // same id in both the formula and the ingredient slot.
                if (configurationComposedType.Name == BestmixConfigurationComposedType.ItemReportProductionOrders.Name)
                {
                    configuration.Settings.NutrientSelectionTableForProductionOrderId = nstId;
                }
                else
                {
                    // item report for formula and ingredient
                    configuration.Settings.NutrientSelectionTableForFormulaId = nstId;
                    configuration.Settings.NutrientSelectionTableForIngredientId = nstId;
                }
            }
        }
        
        return configuration;
    }
    
    /// <summary>
    /// Gets the default configuration with given type and given selected entities
    /// </summary>
    /// <param name="bestmixConfigurationComposedType"><see cref="ConfigurationComposedType"/> of the configuration</param>
    /// <param name="selectedEntities">Container of selected entities with ids</param>
    /// <param name="userSettingsKey">User settings key holding the stored configuration settings</param>
    /// <param name="nstSettingsKey">User settings key holding the stored nutrient selection table id</param>
    /// <returns>The default configuration</returns>
    public static async Task<Configuration> GetDefaultConfiguration(
        NorrorelEnum bestmixConfigurationComposedType, 
        SelectedEntitiesForConfiguration selectedEntities, 
        string? userSettingsKey = null, 
        string? nstSettingsKey = null)
    {
        // Null selected entities are rejected before any API work starts.
        if (null == selectedEntities)
        {
            throw new ArgumentNullException(nameof(selectedEntities));
        }
        
        // SetConfigurationComposedType must stay the first entry, the same order as in
        // GetDefaultConfigurationNonWorkingCopy.
        var functionsWithArgumentsCollection = new ApiFunctionWithArgumentCollection
        {
            new ApiFunctionWithArgument(ApiFunction.SetConfigurationComposedType, 
                new SetConfigurationComposedTypeArg(bestmixConfigurationComposedType?.Name, 
                    applyNst: true))
        };
                    
        // Maingrid!
        if (selectedEntities.ContainsMainEntities)
        {
            functionsWithArgumentsCollection.Add(
                new ApiFunctionWithArgument(ApiFunction.AddIdsToMainObjectCollection, 
                    new FunctionArgument().WithIntList(selectedEntities.MainIds)));
        }
                
        // Subgrid!
        if (selectedEntities.ContainsSubEntities)
        {
            functionsWithArgumentsCollection.Add(
                new ApiFunctionWithArgument(ApiFunction.AddIdsToObjectCollection2, 
                    new FunctionArgument().WithIntList(selectedEntities.SubIds)));
        }
        
        // These three steps match the dummy, code and folder values set locally in
        // GetDefaultConfigurationNonWorkingCopy. The code is 20 characters taken from a
        // hyphen-free Guid.
        functionsWithArgumentsCollection.Add(
            new ApiFunctionWithArgument(NorrorelApiFunction.SetIsDummy, 
                new FunctionArgument().WithBool(true)));
        functionsWithArgumentsCollection.Add(
            new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, 
                new FunctionArgument().WithString(Guid.NewGuid().ToString("N").Substring(0, 20))));
        functionsWithArgumentsCollection.Add(
            new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, 
                new FunctionArgument().WithInt(-1)));
        
        // Settings for recipe menu configuration
        if (null != userSettingsKey)
        {
            // When the key has no stored value, no settings function is added and the server
            // defaults stay in place.
            string? settingsRecipeMenu = UserSettingsService.Data.GetValueForKey(userSettingsKey);
            if (null != settingsRecipeMenu)
            {
                functionsWithArgumentsCollection.Add(
                    new ApiFunctionWithArgument(ApiFunction.SetConfigurationSettings, 
                        new FunctionArgument().WithJsonObject(settingsRecipeMenu
                            .FromJson<ConfigurationSettings>(null))));
            }
        }
        
        // NST in userSettings
        if (null != nstSettingsKey)
        { 
            string? nstForConfiguration = UserSettingsService.Data.GetValueForKey(nstSettingsKey);
            
            if (null != nstForConfiguration && 
                Int32.TryParse(nstForConfiguration, out int nstIdFromSettings))
            {
                // Verify if nstId really exists
                int? nstId = (await ApiClient.GetListObjects<ListNutrientSelectionTable>(
                    ApiFilter.ForId(nstIdFromSettings))).FirstOrDefault()?.Id;
                // The stored NST id was not found, so the working data set's NST is used instead.
                if (null == nstId)
                {
                    // If the configured NST does not exist anymore, take the base
                    WorkingDataSet wds = new WorkingDataSet(ViewModelBase.ApplicationServices.ClientContext);
                    nstId = wds.NutrientSelectionTableId;
                }
                
                // For production-order reports only one settings slot is set. Other types get two
                // SetConfigurationSettingsBlobForeignKey calls with the same id.
                if (bestmixConfigurationComposedType.Name == BestmixConfigurationComposedType.ItemReportProductionOrders.Name)
                {
                    functionsWithArgumentsCollection.Add(
                        new ApiFunctionWithArgument(ApiFunction.SetConfigurationSettingsBlobForeignKey, 
                            new FunctionArgument().WithInt(nstId).WithString(nameof(ConfigurationSettings.NutrientSelectionTableForProductionOrderId))));
                }
                else
                {
                    // item report for formula and ingredient
                    functionsWithArgumentsCollection.Add(
                        new ApiFunctionWithArgument(ApiFunction.SetConfigurationSettingsBlobForeignKey, 
                            new FunctionArgument().WithInt(nstId).WithString(nameof(ConfigurationSettings.NutrientSelectionTableForFormulaId))));
                    functionsWithArgumentsCollection.Add(
                        new ApiFunctionWithArgument(ApiFunction.SetConfigurationSettingsBlobForeignKey, 
                            new FunctionArgument().WithInt(nstId).WithString(nameof(ConfigurationSettings.NutrientSelectionTableForIngredientId))));
                }
            }
        }

        // All functions go to the server as one chained argument, so the configuration is created
        // in a single Create call, with the steps applied in the order they were added.
        var chainedFunctionArgument = functionsWithArgumentsCollection.ComposeChainedFunctionArgument();
        
        var defaultConfiguration = await ApiClient.Create<Configuration>(chainedFunctionArgument);
        
        return defaultConfiguration;
    }

    /// <summary>
    /// Closes the given default configuration using the api (used by the 'Manage Columns' dialog)
    /// If <paramref name="sharedState"/> has its own <see cref="Configuration"/> (so a chosen configuration),
    /// also close that configuration.
    /// </summary>
    /// <param name="sharedState">Describes the state of what is shared in the configuration-based-wizard between viewmodels</param>
    /// <param name="defaultConfiguration"><see cref="Configuration"/></param>
    public static async Task CloseConfiguration(ISharedConfiguration sharedState, Configuration defaultConfiguration)
    {
        // The key is read before anything is closed. It is compared with the default
        // configuration's key so that one configuration is not closed twice when the shared state
        // holds the default itself.
        string? configDomainKey = sharedState.Configuration?.DomainKey;

        // 1. Close default configuration (created explicitly for 'Manage Columns')
        await ApiClient.Close(defaultConfiguration);
            
        // 2. If another configuration is in the wizard, don't forget to close that one.
        if (configDomainKey != defaultConfiguration.DomainKey && 
            null != sharedState.Configuration)
        {
            // This runs only when the wizard holds a different, chosen configuration.
            await ApiClient.Close(sharedState.Configuration);
        }
    }
    
    /// <summary>
    /// Removes the id's of the blocked listobjects in the <see cref="ConfigurationSettings"/>.
    /// Use this function BEFORE saving a configuration (or running a batch-process)
    /// </summary>
    /// <param name="configuration"><see cref="Configuration"/></param>
    /// <param name="functionExecutor">ApiFunctionService</param>
    public static async Task RemoveBlockedListObjects(this Configuration configuration, ICanExecuteApiFunction functionExecutor)
    {
        // Each entry pairs a settings property name with null, and null clears that foreign key.
        var blockedForeignKeySettings = FillBlockedForeignKeys(configuration);

        // When nothing is blocked, no API function is executed.
        if (blockedForeignKeySettings.Any())
        {
            await functionExecutor.ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKeys, 
                configuration, 
                new SetConfigurationSettingsBlobForeignKeysArg(blockedForeignKeySettings));
        }
    }
    
    /// <summary>
    /// Removes the id's of the blocked listobjects in the <see cref="ConfigurationSettings"/>.
    /// Use this function BEFORE saving a configuration (or running a batch-process)
    /// </summary>
    /// <param name="configuration"><see cref="Configuration"/></param>
    /// <param name="sharedFunctionExecutor">SharedFunctionService</param>
    public static async Task RemoveBlockedListObjectsNonWorkingCopy(this Configuration configuration, ICanExecuteSharedFunction sharedFunctionExecutor)
    {
        // Same as RemoveBlockedListObjects, but the settings are changed through the
        // shared-function path instead of the API.
        var blockedForeignKeySettings = FillBlockedForeignKeys(configuration);

        if (blockedForeignKeySettings.Any())
        {
            await sharedFunctionExecutor.ExecuteSharedFunction(SharedFunction.SetConfigurationSettingsBlobForeignKeys, 
                configuration, 
                new SetConfigurationSettingsBlobForeignKeysArg(blockedForeignKeySettings));
        }
    }
    
    /// <summary>Goes through all PropertyInfo's to check for foreign keys</summary>
    /// <param name="configuration"><see cref="Configuration"/></param>
    /// <returns> list of all <see cref="ConfigurationSettings"/></returns>
    private static List<Tuple<string, int?>> FillBlockedForeignKeys(Configuration configuration)
    {
        // Entries are (property name, null), and the null value clears the id when applied.
        List<Tuple<string, int?>> blockedForeignKeySettings = new List<Tuple<string, int?>>();

        foreach (var propertyWithAttribute in 
            typeof(ConfigurationSettings).GetPropertiesWithAttribute<ForeignKeyIdAttribute>())
        {
            // Only non-zero int ids are checked. A zero or null value already counts as unset and
            // is skipped.
            var value = configuration.Settings.GetPropertyValue(propertyWithAttribute.Key);
            if (value is int valueId && 0 != valueId)
            {
                // Only the first ForeignKeyId attribute on the property is used to find the
                // matching object property.
                string foreignObjectPropertyName = propertyWithAttribute.Value[0].ForeignObjectPropertyName;
                var foreignObject = configuration.Settings.GetPropertyValue(foreignObjectPropertyName) as IListObject;
                // An id is cleared only when its object is loaded and lacks read permission. When
                // the object is null, the id is kept.
                if (null != foreignObject && 
                    false == foreignObject.HasReadPermission)
                {
                    blockedForeignKeySettings.Add(new Tuple<string, int?>(propertyWithAttribute.Key, null));
                }
            }
        }
        
        return blockedForeignKeySettings;
    }
}
