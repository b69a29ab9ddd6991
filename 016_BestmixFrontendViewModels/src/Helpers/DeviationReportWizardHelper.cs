/*
 * Shows a three-page deviation report wizard for one entity: configuration selection, then
 * settings, then the report itself. All pages share one SharedConfiguration state, which is also
 * passed to ConfigurationHelper.CloseConfiguration once the dialog returns. TList supplies the
 * domain type name used in the user-setting keys. TDomain is the entity type of an edit view
 * model, whose template-specific key selects the default configuration. When the wizard closes,
 * the stored view model and owner are set to null, so each instance serves one run.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Report;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Helper class for showing DeviationReport Wizard
/// </summary>
public class DeviationReportWizardHelper<TDomain, TList> where TDomain:class, IDomainObject, new() where TList:class, IListObject, new()
{
    private ViewModelBase _viewModelBase;
    /// <summary>
    /// Created once per helper and handed to every wizard page, so all pages read and write the
    /// same configuration state.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    private ViewModelBase _wizardOwner;

    public FormulaEditController Controller { get; private set; }

    public DeviationReportWizardHelper(ViewModelBase viewModelBase, bool isItemReport, ViewModelBase wizardOwner, FormulaEditController controller)
    {
        _viewModelBase = viewModelBase;
        _sharedState = new SharedConfiguration();
        _wizardOwner = wizardOwner;
        Controller = controller;
    }

    private NorrorelUserSettingCategory GetUserSettingsCategory(TDomain entity)
    {
        return entity.GetMappedDomainType().UserSettingCategory;
    }

    public async Task ShowDeviationReportWizard(IDomainObject entity)
    {
        // Derived from TList rather than from the entity, so both the selection keys and the
        // window-size key are stored per list type.
        NorrorelDomainType domainType = NorrorelDomainType.GetByType<TList>();
        
        var configurationComposedType = BestmixConfigurationComposedType.DeviationReport;
        List<ListConfiguration> configurations = await ConfigurationHelper.GetConfigurations( configurationComposedType);

        // The same instance goes to the default-configuration lookup and to the selection page.
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration();
        string userSettingKeyForSelectedView = _viewModelBase is EditViewModelBase<TDomain> ? GetOrCreateUserTemplateKey((_viewModelBase as EditViewModelBase<TDomain>).Entity).Name  : null;//Deviation report is linked to entity id, so we're using the view from the entity in the central window 
        // May be null; it is passed on as is to the selection page and later to
        // CloseConfiguration.
        Domain.DomainObjects.Configuration? defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration, null, userSettingKeyForSelectedView);
        Domain.Dtos.BatchProcessing.ISelectConfigurationUserSettingKeys selectConfigurationUserSettingKeys =
            UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.ReportDefinition.Name,
                                                        domainType.Name, BestmixConfigurationType.DeviationReport.Name);

        var enrichDeviationReport = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selectedEntitiesForConfiguration, selectConfigurationUserSettingKeys, _wizardOwner.TabManager),

            new DeviationReportSettingsViewModel(_sharedState, entity, BestmixToken.UiLabel_Settings),

            new DeviationReportViewModel(_sharedState, entity, Controller, _viewModelBase)
        };

        // Relies on the page order above: the selection page must stay first in the list for this
        // cast to hold.
        SelectConfigurationViewModel selectConfigurationPage = (SelectConfigurationViewModel)enrichDeviationReport.First();
        // The save plugin receives the selection page together with every page that implements
        // IHasSelection.
        var hasSelectionViewModels = enrichDeviationReport.OfType<IHasSelection>().ToList();
        var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationPage,hasSelectionViewModels, 1);
       
        // The title reads the entity from _viewModelBase as an EditViewModelBase<TDomain>. When
        // the view model is not an edit view model, the entity name is left empty. The
        // window defaults to 1400 x 800 when no stored size exists.
        var batchPartnerWizardSettings = new WizardSettings(
            BestmixToken.UILabel_DeviationReportEntities.WithParams($"- {(_viewModelBase as EditViewModelBase<TDomain>)?.Entity?.DisplayValue}"),
            BestmixImage.DeviationReport,
            _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ReportDefinition.Name, domainType.Name, BestmixConfigurationType.DeviationReport.Name), 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(enrichDeviationReport, [saveConfigurationPlugin], batchPartnerWizardSettings);

        // The wizard result does not change what follows: the configuration is closed and the
        // references are cleared either way.
        if (await _viewModelBase.DialogProvider.ShowWizard(wizardContext, _wizardOwner))
        {
            await Task.CompletedTask;
        }

        await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
        // After this, a second call on the same instance would meet a null _viewModelBase.
        _viewModelBase = null;
        _wizardOwner = null;
    }

    /// <summary>
    /// Expects entity to be a Formula, since GetTemplateTypedId is called on the result of an as
    /// cast. The key name joins the base key name, the template id and the domain type name with
    /// underscores, under the entity's setting category. For example, a template id of 42 with
    /// domain type name Premix gives the base name followed by _42_Premix.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(TDomain entity)
    {
        var templateTypedId = (entity as Formula).GetTemplateTypedId();
        NorrorelUserSettingCategory category = GetUserSettingsCategory(entity);
        NorrorelUserSettingKey baseKey = UserSettingKey.UserSettingsFormula_NutrientSelectionTable;
        return NorrorelUserSettingKey.GetOrCreateKey(category, $"{baseKey.Name}_{templateTypedId.Id}_{templateTypedId.DomainTypeName}");
    }
}
