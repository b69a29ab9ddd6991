/*
 * Builds the general settings form for feeding-livestock rations: a customer lookup, a required
 * calculation-type enum lookup, and required lookups for equation, report definition and report
 * language. Each lookup is filled from an API list and narrowed by a filter. Choices are stored
 * through SetSettingsForeignKey or SetSettingsEnum, which take the settings property name as a
 * string. When the parent view model is a wizard page, every field except the calculation type is
 * hidden. The result is bound to Entity and stored in GeneralSettingsFormContext, the same
 * property the recipe-price-calculation builder assigns, so whichever of the two runs last wins.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    private async Task CreateAndSetFeedingLivestockRationSettingsGridContextAsync()
    {
        var ctx = new NorrorelFormContext<Configuration>();

        // Checked once at build time, so field visibility stays fixed for this context even if the
        // parent changes later.
        var isWizardView = _parentViewModel is IWizardExPageViewModel;

        var cullingGroupLabels = await ApiClient.GetListObjects<ListCustomer>();

        // The Id condition keeps every customer whose id is zero or above: an id of 0 passes,
        // while -1 fails.
        var opCullingGroupLabes = new NorrorelFilter<ListCustomer>(NorrorelBooleanOperator.And, new INorrorelFilter[]
        {
            new NorrorelFilter<ListCustomer>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true),
            new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.IsGreaterThan, -1)
        });

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Customer, x => x.Settings.FeedingLivestockCustomer,
                cullingGroupLabels, opCullingGroupLabes, null,
                o => SetSettingsForeignKey(o, "FeedingLivestockCustomerId"))
            .WithIsVisible(!isWizardView);

        // Every calculation type value is offered, and the selection is stored by name under
        // FeedingLivestockCalculationTypeName.
        var calculationTypes = NorrorelEnum.GetAll<BestmixFeedingLivestockCalculationType>();

        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_CalculationType, x => x.Settings.FeedingLivestockCalculationTypeName,
                calculationTypes, o => SetSettingsEnum(o, "FeedingLivestockCalculationTypeName"), DisplayWidth.Auto)
            .WithIsRequired(true);

        var equations = await ApiClient.GetListObjects<ListEquation>();
        // Despite its name, this filter checks no approval state; it keeps only equations whose
        // ForDomainType is Ration.
        var opIsApproved = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.IsEqualTo, BestmixDomainType.Ration.Name);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Equation, x => x.Settings.FeedingLivestockEquation, equations,
                opIsApproved, null, o => SetSettingsForeignKey(o, "FeedingLivestockEquationId"))
            .WithIsRequired(true)
            .WithIsVisible(!isWizardView);

        var reportDefinitions = await ApiClient.GetListObjects<ListReportDefinition>();

        var opIsLivestockRation = new NorrorelFilter<ListReportDefinition>(x => x.ReportTypeName, NorrorelFilterOperator.IsEqualTo,
            BestmixReportDefinitionType.RationLivestockFeedingReport.Name);

        // The report definitions are wrapped in a filtered collection built from the same filter
        // that is also passed to the lookup below.
        var livestockReports = new NorrorelObservableFilteredCollection<ListReportDefinition>(opIsLivestockRation, reportDefinitions);

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportDefinition, x => x.Settings.FeedingLivestockReportDefinition,
                livestockReports, opIsLivestockRation, null,
                o => SetSettingsForeignKey(o, "FeedingLivestockReportDefinitionId"))
            .WithIsRequired(true)
            .WithIsVisible(!isWizardView);

        var languageDefinitions = await ApiClient.GetListObjects<ListDataLanguage>();

        var opIsReadPossible = new NorrorelFilter<ListDataLanguage>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

        // Only languages with read permission are offered. The field is indented by 25 and, like
        // the other foreign-key lookups, is hidden in the wizard.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportLanguage, x => x.Settings.FeedingLivestockReportLanguage,
                languageDefinitions, opIsReadPossible, null,
                o => SetSettingsForeignKey(o, "FeedingLivestockReportLanguageId"))
            .WithIsRequired(true)
            .WithIndentation(25)
            .WithIsVisible(!isWizardView);

        ctx.Entity = Entity;
        GeneralSettingsFormContext = ctx;
    }
}
