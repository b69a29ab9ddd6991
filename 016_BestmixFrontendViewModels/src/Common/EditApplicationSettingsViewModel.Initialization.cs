/*
 * Builds the view model for the application settings dialog. The constructor sets up the window
 * and grid layout settings, the on-premise flag, the navigation items and the async commands.
 * OnInitialized then loads two separate copies of all settings: the context's settings cloned one
 * by one, plus secure settings fetched through the API, with any DairySim secrets masked. It reads
 * list objects from the API to decide which switches are locked. After that it builds the form and
 * grid contexts, and some of them are built only when the user has the matching feature.
 * WorkingCopy is assigned first because the read-only flags and the contexts read it.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Jaldatia.Launcher.Shared;
using Jaldatia.Shared.Environment;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using SystemColors = System.Windows.SystemColors;
using ApplicationSetting = Bestmix.Domain.DomainObjects.ApplicationSetting;
using DevExpress.Xpf.Editors.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// These start as empty instances, not null. They hold no entries until something fills or
    /// replaces them, even when the feature-gated setup in OnInitialized is skipped.
    /// </summary>
    private ProductMasterDetailsSettingValueCollection _productMasterDetailsSettingValues = new ProductMasterDetailsSettingValueCollection();
    private EvaluationOptimizationSettingValueCollection _evaluationOptimizationSettingValues = new EvaluationOptimizationSettingValueCollection();
    private List<ConnectorSettingsDto> _connectorSettings = new List<ConnectorSettingsDto>();

    /// <summary>
    /// Indicates whether the Compliance API read-only verification should be shown.
    /// </summary>
    public bool IsComplianceCheckVisible { get; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="EditApplicationSettingsViewModel"/> class.
    /// </summary>
    public EditApplicationSettingsViewModel(List<ITabManager> tabManagers, bool isAnyDetailsScreenFromMainTabOpened)
    {
        this.AreDetailsScreenFromMainTabOpened = isAnyDetailsScreenFromMainTabOpened;
        this.TabManagers = tabManagers;

        this.UseModernStyle = false;
        // GetOrCreate returns the stored grid layout for this key, or a new setting when none
        // exists yet.
        this.GridLayoutUserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditApplicationSettings_GridLayout);

        // The window gets 1000 by 600 as its size when no stored window setting exists for this
        // dialog key.
        this.WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.EditApplicationSettings_Dialog, 1000, 600);

        // The config value is a string, and null means the key is absent, which gives false.
        // Convert.ToBoolean accepts "true" or "false" in any case, so "True" gives true. A value
        // such as "yes" throws a FormatException.
        var useOnPremiseBackend = ConfigurationAppSettings.Get("UseOnPremiseBackend");
        this.IsOnPremiseAvailable = useOnPremiseBackend != null && Convert.ToBoolean(useOnPremiseBackend);

        // Navigation items are created here in the constructor, so they exist before OnInitialized
        // builds the form contexts they lead to.
        this.NavigationItems = this.CreateNavigationItems();

        // Each handler is wrapped as an async command. The one exception is ActivateGurobiCommand,
        // built synchronously with a lambda that ignores the command parameter.
        this.UserInfoCommand = this.CommandBuilder.CreateAsync(this.UserInfoClicked);
        this.BulkBlendingCommand = CommandBuilder.CreateAsync(this.BulkBlendingClicked);
        this.PublicAPICommand = CommandBuilder.CreateAsync(this.PublicAPIClicked);
        this.TableParameterCleanupCommand = this.CommandBuilder.CreateAsync(this.TableParameterCleanUpClicked);
        this.ParameterValuesCleanupCommand = CommandBuilder.CreateAsync(this.ParameterValuesCleanUpClicked);
        this.UpdateRefMapsCommand = CommandBuilder.CreateAsync(this.UpdateRefMapsClicked);
        this.VerifyBackendNotificationsCommand = CommandBuilder.CreateAsync(this.VerifyBackendNotificationsClicked);
        this.CancelVerifyBackendNotificationsCommand = CommandBuilder.CreateAsync(this.CancelVerifyBackendNotificationsClicked);
        this.VerifyQueuedBackendNotificationsCommand = CommandBuilder.CreateAsync(this.VerifyQueuedBackendNotificationsClicked);
        this.CancelVerifyQueuedBackendNotificationsCommand = CommandBuilder.CreateAsync(this.CancelVerifyQueuedBackendNotificationsClicked);
        this.UpdateReadDataCommand = CommandBuilder.CreateAsync(this.UpdateReadDataClicked);
        this.ReadTableVerificationCommand = CommandBuilder.CreateAsync(this.ReadTableVerificationClicked);
        this.RecalculateAnalysisBatch = CommandBuilder.CreateAsync(this.RecalculateAnalysisBatchClicked);
        this.RecalculateConsolidatedCompositionBatch = CommandBuilder.CreateAsync(this.RecalculateConsolidatedCompositionBatchClicked);
        this.AuditTrailCleanUpCommand = CommandBuilder.CreateAsync(this.AuditTrailCleanUpClicked);
        this.CompareIngredientAnalysisOverlayReadData = CommandBuilder.CreateAsync(this.CompareIngredientAnalysisReadTablesClicked);
        // This reads a fresh ApplicationSettings over the live ClientContext, because WorkingCopy
        // is not yet loaded while the constructor runs. When the date is null, ToString is skipped
        // and the ?? passes " - " as the token parameter instead.
        this.LastRefMapGenerateDate = (string)BestmixApplicationSettingKey.LastRefMapRegenerateDate.TranslateToken.WithParams(new ApplicationSettings((INorrorelContext)ClientContext).LastRefMapRegenerateDate?.ToString() ?? " - ");
        this.ActivateGurobiCommand = this.CommandBuilder.Create(_ => this.ActivateGurobiClicked());
    }

    #region General

    /// <summary>
    /// Clones the application settings in the current context as a new list
    /// 
    /// Done, because in case of editing a value the value isn't saved forever until we want to commit it. 
    /// The clone of applyon setting is the copy we use to edit the settings and then save them back to the original application settings when we want to commit them.
    /// </summary>
    private async Task<ApplicationSettings> CloneApplicationSettingsFromContext()
    {
        // Keys from the context settings and the secure settings share one dictionary. Add throws
        // an ArgumentException if the same key arrives twice from either source.
        var applicationSettingsClone = new Dictionary<string, IApplicationSetting>();
        // Each context value is cloned, so edits made through the working copy do not change the
        // context's live settings. The secure settings need no clone, because each call fetches
        // them from the API and deserializes them into new objects.
        this.ClientContext.ApplicationSettings.ForEach(x => applicationSettingsClone.Add(x.Key, NorrorelCloner.Clone(x.Value)));
        (await this.ApiClient.ExecuteFunction(NorrorelApiFunction.GetSecureApplicationSettings, new ApplicationSetting())).Result.Json
            .FromJson<List<ApplicationSetting>>().ForEach(x => applicationSettingsClone.Add(x.Key, x));

        var workingCopy = new ApplicationSettings(applicationSettingsClone);
        // When a DairySim secret has a value, its display field gets _hiddenValue, so the form
        // shows the placeholder rather than the secret. Empty secrets leave their display field
        // untouched. The same check is repeated below for the company key and the client secret.
        if (workingCopy.DairySimAPIKey.IsNotNullOrEmpty())
        {
            workingCopy.DisplayDairySimAPIKey = _hiddenValue;
        }

        if (workingCopy.DairySimCompanyKey.IsNotNullOrEmpty())
        {
            workingCopy.DisplayDairySimCompanyKey = _hiddenValue;
        }

        if (workingCopy.DairySimClientSecret.IsNotNullOrEmpty())
        {
            workingCopy.DisplayDairySimClientSecret = _hiddenValue;
        }

        return workingCopy;
    }

    /// <summary>
    /// After the base view model is initialized, also load the information of connectors.
    /// </summary>
    public override async Task OnInitialized()
    {
        // The clone is called twice to get two independent instances, each with its own API round
        // trip. Edits to WorkingCopy therefore leave OriginalCopy as it was loaded.
        this.WorkingCopy = await this.CloneApplicationSettingsFromContext();
        this.OriginalCopy = await this.CloneApplicationSettingsFromContext();
        // Keeps the constraint id as it was at load time, separate from later edits to
        // WorkingCopy.
        this._referenceExternalConstraintId = this.WorkingCopy.ReferenceExternalConstraintId;

        var allDomainTypes = await this.ApiClient.GetListObjects<ListParameter>();
        // Where is deferred, so this filter over allDomainTypes runs again each time
        // _allParameters is enumerated.
        this._allParameters = allDomainTypes.Where(x => x.HasReadPermission);

        var listCompendiumRules = await this.ApiClient.GetListObjects<ListCompendiumRule>();
        // The switch locks only when it is already on and at least one rule exists. For example,
        // with the setting on and zero rules it stays editable, and with rules present but the
        // setting off it also stays editable.
        this.CompendiumRuleReadOnly = listCompendiumRules.Any() && this.WorkingCopy.UseCompendiumRules;

        var listTags = await this.ApiClient.GetListObjects<ListTag>();
        this.UseTagsReadOnly = listTags.Any() && this.WorkingCopy.UseTags;

        var statusTypes = await this.ApiClient.GetListObjects<ListStatus>();
        // The statuses are split by DomainSubTypeName: the recipe status subtype locks
        // UseRecipeStatuses, and any other subtype locks UseStatuses. Each lock still needs its
        // own setting to be on.
        this.UseRecipeStatusesReadOnly = this.WorkingCopy.UseRecipeStatuses && statusTypes.Where(x => x.DomainSubTypeName == BestmixStatusType.RecipeStatus.Name).Any();
        this.UseStatusesReadOnly = this.WorkingCopy.UseStatuses && statusTypes.Where(x => x.DomainSubTypeName != BestmixStatusType.RecipeStatus.Name).Any();

        var packagingMaterials = await this.ApiClient.GetListObjects<ListPackagingMaterial>();
        var packagingTemplates = await this.ApiClient.GetListObjects<ListPackagingMaterialTemplate>();
        var packagingGroups = await this.ApiClient.GetListObjects<ListPackagingGroup>();
        var packagingProperty = await this.ApiClient.GetListObjects<ListPackagingProperty>();
        var materialPriceLists = await this.ApiClient.GetListObjects<ListMaterialPriceList>();
        // All five lists are fetched one after another before this check. Packaging locks when it
        // is enabled and any one of them has at least one entry.
        this.EnablePackagingReadOnly = this.WorkingCopy.EnablePackaging && (packagingMaterials.Any() ||
                                                                            packagingTemplates.Any() ||
                                                                            packagingGroups.Any() ||
                                                                            packagingProperty.Any() ||
                                                                            materialPriceLists.Any());
        this.Wds = new WorkingDataSet((INorrorelContext)this.ClientContext);

        // AreSomeDetailsScreenOpen?
        this.AreDetailsScreenOpen = this.TabManagers?.SelectMany(x => x.Tabs).Any(x => (x as INorrorelViewModel)?.IsDetailScreen ?? false) ?? false;

        // These contexts receive a lambda, not the current value, so they read
        // AreDetailsScreenOpen each time they call it rather than a snapshot taken here.
        this.GeneralFormContext = await this.Setup(() => this.AreDetailsScreenOpen);
        this.GeneralAdditionalFormContext = this.CreateGeneralAdditionalFormContext(() => this.AreDetailsScreenOpen);
        this.MaintenanceFormContext = this.CreateMaintenanceFormContext();
        this.GeneralSingleblendSolverFormContext = this.CreateGeneralSingleblendSolverFormContext(() => this.AreDetailsScreenOpen);
        this.BaseUnitsFormContext = await this.CreateDefaultUnitsFormCtx();
        this.CodeSettingsGridContext = this.CreateCodeSettingsGridContext();
        this.AuditTrailIngredientFormContext = this.CreateAuditTrailIngredientSettingsFormContext();
        this.AuditTrailRecipeFormContext = await this.CreateAuditTrailRecipeSettingsFormContext();
        this.AuditTrailProductionOrderFormContext = this.CreateAuditTrailProductionOrderSettingsFormContext();
        this.GlobalReportingFormContext = await this.CreateGlobalReportingFormContext();
        this.OnPremiseFormContext = this.CreateOnPremiseFormContext();
        this.CreateFormulaSettingsFormContexts();

        // Either multiblend tier is enough. Without one, MultiblendSettingsFormContext is not
        // assigned by this method.
        if (this.Permissions.HasFeature(BestmixFeature.MultiblendSilver) ||
            this.Permissions.HasFeature(BestmixFeature.MultiblendGold))
        {
            this.MultiblendSettingsFormContext = await this.CreateMultiblendSettingsFormContext();
        }

        if (this.Permissions.HasFeature(BestmixFeature.EvaluationOptimization))
        {
            this.EvaluationOptimizationSettingsFormContext = await this.CreateEvaluationOptimizationSettingsFormContext();
            // The grid setup is awaited but nothing is assigned from it here.
            await this.CreateEvaluationOptimizationSettingsGridContext();
        }

        if (this.Permissions.HasFeature(BestmixFeature.Procision))
        {
            // The Procision form comes from GetFormContext and is built only when the Procision
            // feature is present.
            this.ProcisionSettingsFormContext = await this.GetFormContext();
        }

        await this.CreateIngredientSettingsFormContexts();

        // All four product contexts depend on the ManageProducts feature; without it none of them
        // is created here.
        if (this.Permissions.HasFeature(BestmixFeature.ManageProducts))
        {
            this.CreateProductMasterFormContext();
            this.CreateProductVersionFormContext();
            await this.CreateProductTagFormContext();
            await this.CreateProductMasterDetailsSettingsGridContext();
        }

        // The connector contexts are created without an assignment here, the same as the formula
        // and ingredient setup above.
        await this.CreateConnectorsFormContexts();
        this.HelpdeskFormContext = this.CreateHelpdeskFormContexts();
        this.DiagnosticsContext = await this.CreateDiagnosticsFormContext();
        // These last steps run after every form above, including the feature-gated ones, has been
        // set up.
        this.CreateConfigSettings();
        this.CreateDotNetFrameworkFormContext();
        this.MonitorContext = this.CreateMonitorContext();
        this.ParallelizationContext = this.CreateParallelizationContext();
    }

    #endregion
}
