// An older version of ImportExportWizardHelper.ShowExportFormulaProjectWizard, moved here unchanged from
// ImportExportWizardHelper.ExportTranslationsAndRoutes.cs.
// Its callers (ImportExportWizardHelper.Export.cs) use the version in ImportExportWizardHelper.ExportFormulaWizards.cs; this one is built on types that exist
// nowhere (SubObjectMerge, SelectRationTemplateExportJobViewModel, ListFormulaCoefficientSet, NorrorelFilterGroup,
// FilterCondition*), so nothing calls it and this file is left out of the build.
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Session;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Frontend.ViewModels.Wizard.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.ImportExport.Business;
using Bestmix.Domain.FunctionArguments;
using Bestmix.ImportExport.Domain.Helpers;
using System.Runtime.CompilerServices;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    /// <summary>
    /// Loads the configurations, picks the default one, builds the page list according to
    /// displayToken and opens it through ShowWizard. _defaultConfiguration and _sharedState are
    /// instance fields that the pages receive, so the default must be chosen before the pages are
    /// created.
    /// </summary>
    private async Task ShowExportFormulaProjectWizard<TListFormulaProject>(
        NorrorelTranslateToken displayToken,
        NorrorelEnum configurationComposedType,
        string formulaProjectDomainTypeName,
        INorrorelFilter? additionalFilter = null,
        SelectedEntitiesForConfiguration? selectedEntitiesForConfiguration = null,
        bool shouldCloseCurrentWindow = true
    )
        where TListFormulaProject : class, IListFormulaProject, new()
    {
        var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType, additionalFilter: additionalFilter);
        var projects = await ApiClient.GetListObjects<TListFormulaProject>();

        // Limits the user settings to those whose SubjectId equals the session's UserSubjectId.
        var filter = new NorrorelFilter
        {
            ConditionCollection = new FilterConditionCollection
            {
                new FilterCondition
                {
                    PropertyName = nameof(BestmixNamedDomainObjectWithSubject.SubjectId),
                    PropertyValue = ClientContext.Session.UserSubjectId,
                    ComparisonType = ComparisonType.Equal
                }
            }
        };

        var userSettings = await ApiClient.GetListObjects<ListUserSetting>(filter);

        // When there is no configuration, or the first has no selected ids, the default
        // configuration is fetched; otherwise the first configuration is used as it is.
        if (string.IsNullOrEmpty(configurations.FirstOrDefault()?.SelectedIds))
        {
            _defaultConfiguration =
                await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, additionalFilter: additionalFilter);
            if (selectedEntitiesForConfiguration != null)
            {
                // With preselected entities, only the second comma-separated id is kept:
                // SelectedIds "3,8,11" splits into three parts and becomes "8", while a single id
                // such as "3" is left unchanged.
                var splittedConfigurationIds = _defaultConfiguration.SelectedIds?.Split(',');
                if (splittedConfigurationIds?.Length > 1)
                {
                    _defaultConfiguration.SelectedIds = splittedConfigurationIds[1].TrimStart(',');
                }
            }
        }
        else
        {
            _defaultConfiguration = configurations.First();
        }

        // The configuration selection and settings pages come first; any extra page is appended
        // after them in the order of the checks below.
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(
                sharedConfigurationState: _sharedState,
                defaultConfiguration: _defaultConfiguration,
                configurations: configurations,
                selectedEntitiesForConfiguration: selectedEntitiesForConfiguration,
                userSettingKeys: UserSettingKey.CreateSelectConfigurationUserSettingKeysForImportExport(
                    isImport: false, domainTypeName: formulaProjectDomainTypeName),
                tabManager: _providedTabManager),
            new SettingsViewModel(
                sharedConfigurationState: _sharedState,
                tokenToDisplay: BestmixToken.UILabel_SetTheExportSettings)
        };

        // Every merge page added below receives this same prefix.
        string mergePrefix = "_MergeExport";
        // Each check compares displayToken with one token: coefficient sets and equations add a
        // merge page that also merges formula-product relations, report definitions add a merge
        // page without that option, and ration templates add a job selection page.
        if (displayToken == BestmixToken.UiLabel_ExportCoefficientSets)
        {
            wizardPages.Add(new SubObjectMerge(_sharedState, new List<Type>() { typeof(ListFormulaCoefficientSet), typeof(ListCoefficientSet) }, mergePrefix) { AddMergeForFormulaProductRelations = true });
        }

        if (displayToken == BestmixToken.UiLabel_ExportRationTemplates)
        { 
            wizardPages.Add(new SelectRationTemplateExportJobViewModel(_sharedState));
        }

        if (displayToken == BestmixToken.UiLabel_ExportReportDefinitions)
        {
            wizardPages.Add(new SubObjectMerge(_sharedState, new List<Type>() { typeof(ListFormulaPropertyRelation), typeof(ListProductProperty) }, mergePrefix));
        }

        if (displayToken == BestmixToken.UiLabel_ExportEquations)
        { 
            wizardPages.Add(new SubObjectMerge(_sharedState, new List<Type>()
                { typeof(ListFormulaPropertyRelation), typeof(ListProductProperty), typeof(ListCoefficientSet), typeof(ListFormulaCoefficientSet) }, mergePrefix){AddMergeForFormulaProductRelations = true});
        }

        // Routes for this domain type are loaded only to decide whether the route page is needed.
        var commRoutes =
            await ApiClient.GetListObjects<ListCommunicationRoute>(new NorrorelFilterGroup(
                NorrorelFilterGroup.AndOr.And,
                new NorrorelFilter(nameof(ListCommunicationRoute.DomainTypeName),
                    formulaProjectDomainTypeName)));

        // The route page is added only when at least one route opens automatically; it lists only
        // those routes, cannot save, is not required and can be skipped.
        if (commRoutes.Any(x => x.OpenAutomatically))
        {
            wizardPages.Add(new SelectWithListControlViewModel<ListCommunicationRoute>(
                    _sharedState,
                    ConfigurationObjectIndex.CommunicationRoute,
                    EntityPermission.Write, true, null, null, additionalFilter:
                    new NorrorelFilterGroup(NorrorelFilterGroup.AndOr.And,
                        new NorrorelFilter(nameof(ListCommunicationRoute.DomainTypeName), formulaProjectDomainTypeName),
                        new NorrorelFilter(nameof(ListCommunicationRoute.OpenAutomatically), true)),
                    canSave: false, isRequired: false)
                { IsSkippable = true });
        }

        // The wizard's user setting key is derived from configurationComposedType.Name, so each
        // configuration type keeps its own wizard settings.
        await ShowWizard(wizardPages, displayToken,
            UserSettingKey.GetOrCreateKeyForImportExportWizard(false, configurationComposedType.Name), BestmixImage.Export);
    }
}
