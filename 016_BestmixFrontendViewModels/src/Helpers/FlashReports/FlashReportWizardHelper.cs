/*
 * Opens a wizard where the user picks a configuration, entities of type TList, flash report
 * definitions and settings, then previews the result. The method first loads saved configurations
 * and a default configuration seeded with the caller's selected entity ids, and it builds
 * permission filters for both lists. It then builds five pages that share one SharedConfiguration
 * instance, which is how a choice on one page reaches the others. A save plugin is tied to the
 * first page and to every page that exposes a selection. After the dialog completes, the default
 * configuration is closed against that shared state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.FlashReports;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.FlashReport;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Helpers.FlashReports;

public class FlashReportWizardHelper<TList>(ViewModelBase viewModelBase) where TList : class, IListObject, new()
{
    public async Task ShowFlashReportWizard(FlashReportWizardDto<TList> flashReportWizardDto)
    {
        var sharedState = new Wizard.Generic.ConfigurationBased.SharedConfiguration();
        var domainType = NorrorelDomainType.GetByType<TList>();

        //Configurations
        var configurationComposedType = BestmixConfigurationComposedType.GetConfigurationFlashReport(domainType.Name);
        var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);

        //SelectConfiguration page

        var selectConfigurationSettings = UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.FlashReportDefinition.Name, domainType.Name, BestmixConfigurationType.FlashReport.Name);

        //Entity page
        var entityFilter = CreateEntityFilter(flashReportWizardDto.EntityFilter);

        var allReportDefinitions = await viewModelBase.ApiClient.GetListObjects<ListFlashReportDefinition>();
        // Only definitions whose subtype matches the flash report definition type derived from the
        // current domain type are offered on the definition page.
        var reportDefinitions = allReportDefinitions.Where(x => x.DomainSubTypeName == BestmixFlashReportDefinitionType.GetFlashReportDefinitionTypeName(domainType.Name)).ToList();
        var reportDefinitionsFilter = CreateFlashReportDefinitionFilter(flashReportWizardDto.FlashReportFilter);

        //Create Configuration
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration([], flashReportWizardDto.SelectedEntityIds, false);
        // The selected entity ids and the key from the dto seed the default configuration, so the
        // wizard opens with the caller's selection already applied.
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration, null, flashReportWizardDto.SelectedNstKey);

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationPerfViewModel(sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, selectConfigurationSettings, viewModelBase.TabManager),
            new SelectWithListControlPerfViewModel<TList>(sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, entityFilter, null),
            new SelectWithListControlPerfViewModel<ListFlashReportDefinition>(sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, false, reportDefinitions, reportDefinitionsFilter, null, null, true, false, null, null, false, false, null, new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
            new ConfigurationSettingsPerfViewModel(sharedState, BestmixToken.UiLabel_Settings),
            new FlashReportPreviewViewModel(sharedState)
        };

        var saveConfigurationPlugin = CreateSaveConfigurationPlugin(wizardPages);

        var wizardContext = SetWizardContext(domainType, wizardPages, saveConfigurationPlugin);

        await viewModelBase.DialogProvider.ShowWizard(wizardContext, viewModelBase);

        // Runs only once ShowWizard has completed, using the same shared state the pages changed.
        await ConfigurationHelper.CloseConfiguration(sharedState, defaultConfiguration);
    }

    private static SaveConfigurationPerfPlugin CreateSaveConfigurationPlugin(List<IWizardPageViewModel> wizardPages)
    {
        // The configuration page must stay first in the page list, or this cast fails.
        var selectConfigurationViewModel = (SelectConfigurationPerfViewModel)wizardPages.First();

        // The plugin receives only the pages that implement IHasSelection, in page order.
        var selectionPages = wizardPages.OfType<IHasSelection>().ToList();

        return new SaveConfigurationPerfPlugin(selectConfigurationViewModel, selectionPages, 1);
    }

    private NorrorelFilter<TList> CreateEntityFilter(Norrorel.Framework.DynamicQueries.INorrorelFilter? entityFilter = null)
    {
        var workingDataSet = new WorkingDataSet(viewModelBase.ClientContext);

        var filterCollection = new List<Norrorel.Framework.DynamicQueries.INorrorelFilter>();

        // The filter casts each item to ISecurityItem, so it assumes TList implements that
        // interface, and it keeps only items the user may read.
        filterCollection.Add(new NorrorelFilter<TList>(x => ((ISecurityItem)x).HasReadPermission, NorrorelFilterOperator.EqualTo, true));

        // Site and customer restrictions from the working dataset are added only when TList
        // implements the matching interface.
        if (typeof(TList).Is<Domain.DomainObjectInterfaces.IHasSite>())
        {
            FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, filterCollection);
        }

        if (typeof(TList).Is<Domain.DomainObjectInterfaces.IHasCustomer>())
        {
            FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, filterCollection);
        }

        if (entityFilter != null)
        {
            filterCollection.Add(entityFilter);
        }

        // All collected filters are ANDed, so an entity must pass the read check, any working
        // dataset restrictions and the caller's filter.
        return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filterCollection.ToArray());
    }

    /// <summary>
    /// The read permission check always applies; a caller filter, when given, narrows the list
    /// further.
    /// </summary>
    private static NorrorelFilter<ListFlashReportDefinition> CreateFlashReportDefinitionFilter(Norrorel.Framework.DynamicQueries.INorrorelFilter? flashReportFilter = null)
    {
        if (flashReportFilter != null)
        {
            return new NorrorelFilter<ListFlashReportDefinition>(
                NorrorelBooleanOperator.And,
                flashReportFilter,
                 new NorrorelFilter<ListFlashReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true)
                );
        }

        return new NorrorelFilter<ListFlashReportDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
    }

    private WizardContext SetWizardContext(NorrorelDomainType domainType, List<IWizardPageViewModel> wizardPages, SaveConfigurationPerfPlugin saveConfigurationPlugin)
    {
        // The window setting key is built from the report definition, domain and flash report
        // configuration type names, so each entity type keeps its own stored wizard window
        // setting.
        var wizardSettings = new WizardSettings(
            BestmixToken.UILabel_FlashReportEntities.WithParamsToLower(domainType.TranslateTokenPlural.TokenTranslatedValue),
            BestmixImage.Report,
            viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ReportDefinition.Name, domainType.Name, BestmixConfigurationType.FlashReport.Name), 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);

        // The save plugin is the only plugin attached to the wizard.
        return new WizardContext(wizardPages, [saveConfigurationPlugin], wizardSettings);
    }
}
